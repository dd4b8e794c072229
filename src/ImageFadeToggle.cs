/*
 * Toggles an Image between transparent and opaque with a timed alpha fade; isVisible holds the
 * target state and flips on each call, so a call mid-fade reverses direction from the current
 * alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ImageFadeToggle : MonoBehaviour
{
    [Header("Referenzen")]
    public Image targetImage;

    [Header("Fade Einstellungen")]
    public float fadeDuration = 1f;

    private bool isVisible = false;
    private Coroutine fadeCoroutine;

    void Start()
    {
        if (targetImage != null)
        {
            // The initial state comes from the image's alpha; anything up to 0.01 counts as
            // hidden.
            isVisible = targetImage.color.a > 0.01f;
        }
    }

    public void ToggleFade()
    {
        if (targetImage == null)
        {
            Debug.LogWarning("Kein Image zugewiesen!");
            return;
        }

        float targetAlpha = isVisible ? 0f : 1f;

        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        fadeCoroutine = StartCoroutine(FadeImage(targetAlpha));

        // Flipped when the fade starts, not when it ends, so the next call always targets the
        // opposite alpha.
        isVisible = !isVisible;
    }

    private IEnumerator FadeImage(float targetAlpha)
    {
        Color color = targetImage.color;
        // Fading starts from the current alpha, so reversing at 0.4 goes from 0.4 to 0 over the
        // full fadeDuration.
        float startAlpha = color.a;
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            color.a = Mathf.Lerp(startAlpha, targetAlpha, time / fadeDuration);
            targetImage.color = color;
            yield return null;
        }

        color.a = targetAlpha;
        targetImage.color = color;
    }
}
