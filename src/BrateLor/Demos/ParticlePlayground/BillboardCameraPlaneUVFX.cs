/*
 * Keeps this object facing the main camera's view plane and re-aims it every frame in LateUpdate,
 * after Update-driven camera movement.
 */
namespace BrateLor.Demos.ParticlePlayground {

    using UnityEngine;

    public class BillboardCameraPlaneUVFX : MonoBehaviour
    {
        Transform cameraTransform;

        void Awake()
        {

        }

        void Start()
        {
            cameraTransform = Camera.main.transform;
        }

        void Update()
        {

        }

        void LateUpdate()
        {
            // Opposite of the camera's forward, so the object's front points back towards the
            // camera.
            transform.forward = -cameraTransform.forward;
        }
    }
}
