/*
 * Letterboxes or pillarboxes this object's camera so its viewport keeps the target aspect ratio.
 * It then adds a black-clearing camera behind it to fill the unused screen area. The calculation
 * runs once in Start, so later resolution changes are not applied.
 */
namespace EasyAspectRatio {
    using UnityEngine;

    [AddComponentMenu("Easy Aspect Ratio/Aspect Ratio Control")]
    public class AspectRatioControl : MonoBehaviour
    {
        public Vector2 targetAspectRatio = new Vector2(16, 9);

        Camera blackBarCamera;

        void Start()
        {
            float target       = targetAspectRatio.x / targetAspectRatio.y;
            float device       = (float)Screen.width / Screen.height;
            // For example, a 16:9 target (1.778) on a 4:3 screen (1.333) gives 0.75, so the
            // viewport takes 75% of the height, centred at y = 0.125.
            float aspectFactor = device / target;

            var camera = GetComponent<Camera>();

            if(aspectFactor < 1)
            {
                var rect = camera.rect;

                rect.width = 1;

                rect.height = aspectFactor;

                rect.x = 0;
                rect.y = (1 - aspectFactor) / 2f;

                camera.rect = rect;
            }
            else
            {
                // The screen is wider than the target, so the width shrinks to 1/aspectFactor and
                // is centred horizontally.
                float ratio = 1.0f / aspectFactor;

                var rect = camera.rect;

                rect.width = ratio;

                rect.height = 1;

                rect.x = (1 - ratio) / 2f;

                rect.y = 0;

                camera.rect = rect;
            }

            blackBarCamera = new GameObject("BlackBar Camera").AddComponent<Camera>();

            blackBarCamera.clearFlags = CameraClearFlags.SolidColor;
            blackBarCamera.backgroundColor = Color.black;
            // With an empty culling mask it renders nothing and only clears to black; one depth
            // below Camera.main makes it draw first.
            blackBarCamera.cullingMask = 0;

            blackBarCamera.depth = Camera.main.depth - 1;

            blackBarCamera.transform.SetParent(Camera.main.transform);
            blackBarCamera.transform.position = Vector3.zero;
        }
    }
}
