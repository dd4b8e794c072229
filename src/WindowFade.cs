/*
 * Fades this window's CanvasGroup in or out and turns the object on and off around the fade. Show
 * and Hide each stop any running fade before starting a new one, so the latest call wins; the
 * GameObject is deactivated only after a fade-out completes.
 */
using System.Collections;

using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class WindowFade : MonoBehaviour
{
    [Header(
        "Fade Settings")]
    [SerializeField]
    private float fadeInTime = 0.3f;

    [SerializeField]
    private float fadeOutTime = 0.3f;

    private CanvasGroup canvasGroup;

    private Coroutine fadeCoroutine;

    private void Awake()
    {
        canvasGroup =
          GetComponent<CanvasGroup>();
    }

    // Show this window.
    public void Show()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        gameObject.SetActive(true);

        fadeCoroutine =
          StartCoroutine(
            Fade(
              1f,
              fadeInTime
            ));
    }

    // Hide this window.
    public void Hide()
    {
        // An inactive object cannot run coroutines, so Hide on an already hidden window does
        // nothing.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        fadeCoroutine =
          StartCoroutine(
            HideRoutine());
    }

    private IEnumerator HideRoutine()
    {
        yield return Fade(
          0f,
          fadeOutTime
        );

        canvasGroup.interactable
          = false;

        canvasGroup.blocksRaycasts
          = false;

        gameObject.SetActive(
          false
        );
    }

    // Handles fading.
    private IEnumerator Fade(
      float targetAlpha,
      float duration)
    {
        float startAlpha =
          canvasGroup.alpha;

        float elapsed = 0f;

        // If this window is visible,
        // allow clicking.
        canvasGroup.interactable =
          targetAlpha > 0.9f;

        // Input is enabled at the start of a fade-in and cut at the start of a fade-out, so a
        // window that is fading out ignores clicks.
        canvasGroup.blocksRaycasts =
          targetAlpha > 0.9f;

        // With a duration of 0 or less the loop is skipped and alpha jumps straight to the target.
        while (elapsed < duration)
        {
            elapsed +=
              Time.deltaTime;

            // Example: fading from 0 to 1 over 0.3 s, after 0.15 s alpha is 0.5.
            canvasGroup.alpha =
              Mathf.Lerp(
                startAlpha,
                targetAlpha,
                elapsed / duration
              );

            yield return null;
        }

        canvasGroup.alpha =
          targetAlpha;
    }
}
