/*
 * After the other updates each frame, scales the object by the canvas scaler's current factor,
 * relative to the scale it had at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleCanvasScaler : MonoBehaviour
{
    [SerializeField] private CanvasScaler canvasScaler;
    [SerializeField] private Vector3 initialScale = Vector3.one;

    void Start()
    {
        initialScale = transform.localScale;
    }

    void LateUpdate()
    {
        if(canvasScaler == null) return;

        transform.localScale = initialScale * canvasScaler.scaleFactor;
    }
}
