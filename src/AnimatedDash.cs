/*
 * Scrolls the LineRenderer's main texture sideways at Speed texture units per second, so a dashed
 * pattern appears to travel along the line.
 */
using System.Collections;
using UnityEngine;

public class AnimatedDash : MonoBehaviour
{
    public float Speed;
    LineRenderer LR;
    private float textureOffset;

    Coroutine Move;


    void Start()
    {
        LR = GetComponent<LineRenderer>();

        StartCoroutine(Animate());
    }
    IEnumerator Animate()
    {

        while (true)
        {
            // Scaling by deltaTime keeps the scroll rate independent of frame rate.
            textureOffset += Speed * Time.deltaTime;
            LR.material.SetTextureOffset("_MainTex", new Vector2(textureOffset, 0));
            yield return null;
        }
    }
}
