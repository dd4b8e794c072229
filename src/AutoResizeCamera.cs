/*
 * Keeps an orthographic camera's visible width no smaller than at the reference resolution.
 * Screens at least as wide as the reference aspect keep the reference size, and narrower ones get
 * a larger size so nothing is cropped at the sides. Update recomputes only when the screen size
 * changes.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class AutoResizeCamera : MonoBehaviour
{
    [Header("Reference Resolution")]
    [Tooltip("Resolution your game was designed for.")]
    [SerializeField] private Vector2 referenceResolution = new Vector2(1920f, 1080f);

    [Header("Camera")]
    [Tooltip("Orthographic size at the reference resolution.")]
    [SerializeField] private float referenceOrthographicSize = 5f;

    private Camera cam;
    private int lastWidth;
    private int lastHeight;

    private void Awake()
    {
        cam = GetComponent<Camera>();

        if (!cam.orthographic)
        {
            Debug.LogWarning("AutoResizeCamera is intended for Orthographic cameras.");
        }

        UpdateCameraSize();
    }

    private void Update()
    {
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            UpdateCameraSize();
        }
    }

    private void UpdateCameraSize()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;

        float referenceAspect = referenceResolution.x / referenceResolution.y;
        float currentAspect = (float)Screen.width / Screen.height;

        if (currentAspect >= referenceAspect)
        {
            cam.orthographicSize = referenceOrthographicSize;
        }
        else
        {
            // At 4:3 against 16:9, ratio is 1.778 / 1.333 = 1.333, so size 5 becomes 6.67 and the
            // half-width stays 6.67 × 1.333 ≈ 8.89, as at the reference.
            float ratio = referenceAspect / currentAspect;
            cam.orthographicSize = referenceOrthographicSize * ratio;
        }
    }
}
