/*
 * Renders a 3D model into a RawImage through a camera and a 1024×1024 render texture created in
 * Start. ShowModel replaces the current model with a new instance of the chosen prefab at the
 * origin. FocusCameraOnModel then frames that instance from its combined renderer bounds.
 * OnDestroy releases the texture and destroys the camera object and the model.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI3DModelViewer : MonoBehaviour
{
    [SerializeField] private RawImage displayImage;

    [SerializeField] private GameObject[] modelPrefabs;

    private Camera viewerCamera;
    private RenderTexture renderTexture;

    private GameObject currentModel;

    void Start()
    {
        renderTexture = new RenderTexture(1024, 1024, 24);

        GameObject camObj = new GameObject("ViewerCamera");
        viewerCamera = camObj.AddComponent<Camera>();

        viewerCamera.clearFlags = CameraClearFlags.SolidColor;
        // A clear colour with zero alpha lets the UI behind the RawImage show around the model.
        viewerCamera.backgroundColor = Color.clear;

        viewerCamera.targetTexture = renderTexture;
        displayImage.texture = renderTexture;

        if (modelPrefabs.Length > 0)
            ShowModel(0);

    }

    public void ShowModel(int index)
    {
        if (currentModel != null)
            Destroy(currentModel);

        // index must be a valid position in modelPrefabs.
        currentModel = Instantiate(modelPrefabs[index]);

        currentModel.transform.position = Vector3.zero;
        currentModel.transform.rotation = Quaternion.identity;

        FocusCameraOnModel(currentModel);
    }

    void FocusCameraOnModel(GameObject model)
    {
        Renderer[] renderers =
            model.GetComponentsInChildren<Renderer>();

        if (renderers.Length == 0)
        {
            Debug.LogError("No Renderer found on model!");
            return;
        }

        // Starting from the first renderer's bounds, rather than an empty Bounds, keeps the origin
        // from being pulled into the box.
        Bounds bounds = renderers[0].bounds;

        foreach (var r in renderers)
        {
            bounds.Encapsulate(r.bounds);
        }

        Vector3 center = bounds.center;
        // This is half the box diagonal. For a 2×2×2 box, extents are (1,1,1), size is about 1.73,
        // and the camera sits about 5.2 units toward −Z from the center.
        float size = bounds.extents.magnitude;

        viewerCamera.transform.position =
            center + new Vector3(0, 0, -size * 3f);

        viewerCamera.transform.LookAt(center);

        viewerCamera.nearClipPlane = 0.01f;
        // The camera is 3×size from the center, so a model with size above about 33 has its center
        // beyond this far plane.
        viewerCamera.farClipPlane = 100f;
    }

    void OnDestroy()
    {
        if (renderTexture != null)
            renderTexture.Release();

        if (viewerCamera != null)
            Destroy(viewerCamera.gameObject);

        if (currentModel != null)
            Destroy(currentModel);
    }
}
