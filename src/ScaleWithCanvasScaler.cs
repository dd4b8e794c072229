/*
 * Each frame, scales this object to baseScale times the canvas scaler's current scale factor.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleWithCanvasScaler : MonoBehaviour
{
    public CanvasScaler canvasScaler;

    public Vector3 baseScale = Vector3.one;

    void Update()
    {
        if (canvasScaler == null)
        {
            return;
        }

        transform.localScale =
            baseScale * canvasScaler.scaleFactor;
    }
}
