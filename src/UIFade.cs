/*
 * Fades one canvas group in or out over fadeDuration, triggered by the public methods, by a key
 * checked in Update, or by an optional timer after each fade-in. isFading blocks new fades while
 * one runs, and starting a fade stops any pending auto-fade. After fading out, the listed groups
 * are set back to alpha 1 and the controlled object is deactivated; fading in activates it again
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFade : MonoBehaviour
{
    [Header("Zu steuerndes UI")]
    public CanvasGroup canvasGroup;

    /// <summary>
    /// Set back to alpha 1 only at the end of a fade-out.
    /// </summary>
    [Header("CanvasGroups nach FadeOut zurücksetzen")]
    public List<CanvasGroup> resetCanvasGroups = new List<CanvasGroup>();

    [Header("Fade Einstellungen")]
    public float fadeDuration = 1f;
    public KeyCode fadeOutKey = KeyCode.Space;

    [Header("Auto Fade Out")]
    public bool autoFadeOut = false;
    public float autoFadeDelay = 5f;

    /// <summary>
    /// True for a fade's whole duration; FadeIn and FadeOut calls made meanwhile are ignored, not
    /// queued.
    /// </summary>
    private bool isFading = false;
    private Coroutine autoFadeCoroutine;

    /// <summary>
    /// Checked every frame while this component is enabled; pressing fadeOutKey starts a fade-out.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(fadeOutKey))
        {
            FadeOut();
        }
    }

    // =========================
    // PUBLIC FUNCTIONS
    // =========================

    public void FadeOut()
    {
        if (!isFading)
        {
            if (autoFadeCoroutine != null)
                StopCoroutine(autoFadeCoroutine);

            StartCoroutine(FadeOutRoutine());
        }
    }

    public void FadeIn()
    {
        if (!isFading)
        {
            if (autoFadeCoroutine != null)
                StopCoroutine(autoFadeCoroutine);

            StartCoroutine(FadeInRoutine());
        }
    }

    // =========================
    // FADE COROUTINES
    // =========================

    IEnumerator FadeOutRoutine()
    {
        isFading = true;

        // Starts from the current alpha, so a partly visible group fades from where it is. With
        // alpha 0.5 and fadeDuration 1, halfway gives 0.25.
        float startAlpha = canvasGroup.alpha;
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            canvasGroup.alpha = Mathf.Lerp(
                startAlpha,
                0f,
                time / fadeDuration
            );

            yield return null;
        }

        canvasGroup.alpha = 0f;

        // Liste an CanvasGroups zurücksetzen
        foreach (var group in resetCanvasGroups)
        {
            if (group != null)
                group.alpha = 1f;
        }

        canvasGroup.gameObject.SetActive(false);

        isFading = false;
    }

    IEnumerator FadeInRoutine()
    {
        isFading = true;

        // Activated before the loop so the rising alpha is visible.
        canvasGroup.gameObject.SetActive(true);

        canvasGroup.alpha = 0f;
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            canvasGroup.alpha = Mathf.Lerp(
                0f,
                1f,
                time / fadeDuration
            );

            yield return null;
        }

        canvasGroup.alpha = 1f;

        isFading = false;

        // Automatisches Ausblenden
        if (autoFadeOut)
        {
            // Kept so that a manual FadeIn or FadeOut can cancel the timer; the timer itself also
            // checks isFading before fading out.
            autoFadeCoroutine = StartCoroutine(AutoFadeOutRoutine());
        }
    }

    IEnumerator AutoFadeOutRoutine()
    {
        yield return new WaitForSeconds(autoFadeDelay);

        if (!isFading)
        {
            FadeOut();
        }
    }
}
