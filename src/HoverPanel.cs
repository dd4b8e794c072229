/*
 * Shows a tooltip panel after a hover delay and fades it in, while fading out and then
 * deactivating a list of other objects; leaving reverses both fades. Pointer enter and exit each
 * replace currentRoutine, the tooltip fade. The tooltip routines in turn replace objectsRoutine,
 * the object fade. isHovered lets a pending or running show stop once the pointer has left. Start
 * must run first because it creates the CanvasGroups that every routine fades. Clicking a Button
 * on the same object calls ForceHide, which snaps everything back to idle without fading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoverPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Tooltip Panel")]
    public GameObject Hoverover;

    [Header("Optional Hover Image")]
    public Image hoverImage;
    public Sprite imageToShow;

    [Header("Objects To Hide While Hovering")]
    public GameObject[] objectsToFadeOut;

    [Header("Help Texts")]
    public GameObject[] helpTexts;

    [Header("Timing")]
    public float showDelay = 0.5f;
    public float fadeDuration = 0.25f;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Index-aligned with objectsToFadeOut; slots for null objects stay null and are skipped by the
    /// fade loops.
    /// </summary>
    private CanvasGroup[] fadeTargets;
    private Coroutine currentRoutine;
    private Coroutine objectsRoutine;
    private bool isHovered;
    private Button button;

    private void Awake()
    {
        // The Button is optional; without one, only pointer exit hides the tooltip.
        button = GetComponent<Button>();

        if (button != null)
        {
            button.onClick.AddListener(ForceHide);
        }
    }
    void Start()
    {
        // A CanvasGroup is added when missing so the panel's alpha can be faded whatever it
        // contains.
        canvasGroup = Hoverover.GetComponent<CanvasGroup>();

        if (canvasGroup == null)
        {
            canvasGroup = Hoverover.AddComponent<CanvasGroup>();
        }

        canvasGroup.alpha = 0f;
        Hoverover.SetActive(false);

        if (hoverImage != null)
        {
            hoverImage.gameObject.SetActive(false);
        }

        ResetHelpTexts();

        fadeTargets = new CanvasGroup[objectsToFadeOut.Length];

        for (int i = 0; i < objectsToFadeOut.Length; i++)
        {
            if (objectsToFadeOut[i] == null)
                continue;

            fadeTargets[i] = objectsToFadeOut[i].GetComponent<CanvasGroup>();

            if (fadeTargets[i] == null)
            {
                fadeTargets[i] = objectsToFadeOut[i].AddComponent<CanvasGroup>();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;

        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        // Each enter restarts the delay from zero: with showDelay 0.5, leaving after 0.3 s and
        // re-entering shows the tooltip 0.5 s after the second enter.
        currentRoutine = StartCoroutine(ShowTooltip());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;

        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        // Runs even if the tooltip never appeared; it then fades from alpha 0 and still brings the
        // hidden objects back.
        currentRoutine = StartCoroutine(HideTooltip());
    }

    public void ForceHide()
    {
        isHovered = false;

        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
            currentRoutine = null;
        }

        // Also ends the objects' fade coroutine, which stopping currentRoutine does not cover.
        StopAllCoroutines();

        // Set directly rather than faded, since all coroutines were just stopped.
        canvasGroup.alpha = 0f;

        if (hoverImage != null)
        {
            hoverImage.gameObject.SetActive(false);
        }

        ResetHelpTexts();

        Hoverover.SetActive(false);

        foreach (GameObject obj in objectsToFadeOut)
        {
            if (obj == null)
                continue;

            // Objects are reactivated and forced to full alpha, undoing a fade-out at any stage.
            obj.SetActive(true);

            CanvasGroup group = obj.GetComponent<CanvasGroup>();

            if (group != null)
            {
                group.alpha = 1f;
            }
        }
    }

    private IEnumerator ShowTooltip()
    {
        // If the pointer left during the delay, nothing is shown.
        yield return new WaitForSeconds(showDelay);

        if (!isHovered)
            yield break;

        ResetHelpTexts();

        Hoverover.SetActive(true);

        if (hoverImage != null)
        {
            hoverImage.sprite = imageToShow;
            hoverImage.gameObject.SetActive(true);
        }

        if (objectsRoutine != null)
            StopCoroutine(objectsRoutine);

        // The objects fade over the same fadeDuration as the tooltip, in parallel.
        objectsRoutine = StartCoroutine(FadeObjectsOut());

        float time = 0f;

        while (time < fadeDuration)
        {
            // Leaving mid-fade keeps the current alpha, which HideTooltip then fades down from.
            if (!isHovered)
                yield break;

            time += Time.deltaTime;
            // With fadeDuration 0.25, after 0.1 s alpha is 0.4; Lerp clamps an overshooting ratio,
            // and a fadeDuration of 0 skips the loop so alpha jumps straight to 1 below.
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, time / fadeDuration);
            yield return null;
        }

        canvasGroup.alpha = 1f;
        currentRoutine = null;
    }

    private IEnumerator HideTooltip()
    {
        if (objectsRoutine != null)
            StopCoroutine(objectsRoutine);

        objectsRoutine = StartCoroutine(FadeObjectsIn());

        // Starting from the current alpha avoids a jump: from 0.6 at exit, alpha is 0.3 halfway
        // through.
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

        if (hoverImage != null)
        {
            hoverImage.gameObject.SetActive(false);
        }

        ResetHelpTexts();

        Hoverover.SetActive(false);

        currentRoutine = null;
    }

    private IEnumerator FadeObjectsOut()
    {
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            float alpha = Mathf.Lerp(1f, 0f, time / fadeDuration);

            foreach (CanvasGroup group in fadeTargets)
            {
                if (group != null)
                {
                    group.alpha = alpha;
                }
            }

            yield return null;
        }

        // Objects are deactivated only after their alpha reaches 0, so they vanish without a
        // visible pop.
        foreach (GameObject obj in objectsToFadeOut)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }

    private IEnumerator FadeObjectsIn()
    {
        // Activated before the fade starts so their rising alpha is visible.
        foreach (GameObject obj in objectsToFadeOut)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }

        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            float alpha = Mathf.Lerp(0f, 1f, time / fadeDuration);

            foreach (CanvasGroup group in fadeTargets)
            {
                if (group != null)
                {
                    group.alpha = alpha;
                }
            }

            yield return null;
        }

        foreach (CanvasGroup group in fadeTargets)
        {
            if (group != null)
            {
                group.alpha = 1f;
            }
        }
    }

    /// <summary>
    /// Called on every show and hide, so no help text stays visible from an earlier hover.
    /// </summary>
    private void ResetHelpTexts()
    {
        foreach (GameObject txt in helpTexts)
        {
            if (txt != null)
            {
                txt.SetActive(false);
            }
        }
    }
}
