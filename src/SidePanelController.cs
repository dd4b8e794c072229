/*
 * Slides a side panel between a hidden and a shown anchored position, mirrors an arrow on its x
 * axis, and fades a set of content groups in or out. Open, close and toggle all go through
 * StartPanelAnimation. It stops the three running coroutines, flips isOpen at once and starts
 * fresh ones, so a click during an animation reverses it. Each coroutine eases with SmoothStep
 * over its own duration and snaps to its final value at the end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SidePanelController : MonoBehaviour
{
    [Header("Panel")]
    public RectTransform panel;

    public Vector2 hiddenPosition;

    public Vector2 shownPosition;

    [Header("Panel Animation")]
    public float panelAnimationDuration = 0.3f;

    [Header("Arrow")]
    public RectTransform arrowTransform;

    [Header("Arrow Animation")]
    public float arrowFlipDuration = 0.2f;

    [Header("Content")]
    public CanvasGroup[] panelObjects;

    [Header("Content Fade In")]
    public float contentFadeInDelay = 0f;

    public float contentFadeInDuration = 0.25f;

    [Header("Content Fade Out")]
    public float contentFadeOutDelay = 0f;

    public float contentFadeOutDuration = 0.15f;

    /// <summary>
    /// Set at the start of an animation, not at its end, so repeated clicks always see the
    /// requested state.
    /// </summary>
    private bool isOpen;

    private Coroutine panelCoroutine;

    private Coroutine arrowCoroutine;

    private Coroutine contentCoroutine;

    void Start()
    {
        // The panel starts hidden, and the content groups start invisible, inactive and
        // unclickable, matching isOpen being false.
        panel.anchoredPosition = hiddenPosition;

        if (arrowTransform != null)
        {
            arrowTransform.localScale = Vector3.one;
        }

        foreach (CanvasGroup group in panelObjects)
        {
            if (group == null)
            {
                continue;
            }

            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;

            group.gameObject.SetActive(false);
        }
    }

    public void TogglePanel()
    {
        if (isOpen)
        {
            ClosePanel();
            return;
        }

        OpenPanel();
    }

    public void OpenPanel()
    {
        if (isOpen)
        {
            return;
        }

        StartPanelAnimation(true);
    }

    public void ClosePanel()
    {
        if (!isOpen)
        {
            return;
        }

        StartPanelAnimation(false);
    }

    private void StartPanelAnimation(bool open)
    {
        if (panelCoroutine != null)
        {
            StopCoroutine(panelCoroutine);
        }

        if (arrowCoroutine != null)
        {
            StopCoroutine(arrowCoroutine);
        }

        if (contentCoroutine != null)
        {
            StopCoroutine(contentCoroutine);
        }

        // AnimateArrow reads this flag to pick its direction, so it must be set before the arrow
        // coroutine starts.
        isOpen = open;

        Vector2 targetPosition =
            open ? shownPosition : hiddenPosition;

        panelCoroutine =
            StartCoroutine(AnimatePanel(targetPosition));

        arrowCoroutine =
            StartCoroutine(AnimateArrow());

        contentCoroutine =
            StartCoroutine(AnimateContent(open));
    }

    private IEnumerator AnimatePanel(Vector2 targetPosition)
    {
        // Starting from the current position lets an interrupted slide continue from where it
        // stopped instead of jumping.
        Vector2 startPosition = panel.anchoredPosition;

        float elapsed = 0f;

        while (elapsed < panelAnimationDuration)
        {
            elapsed += Time.deltaTime;

            float t =
                Mathf.Clamp01(
                    elapsed /
                    panelAnimationDuration);

            // Example: halfway through a 0.3 s slide, t is 0.5 and stays 0.5. At 0.075 s the
            // linear 0.25 eases to about 0.16.
            t =
                Mathf.SmoothStep(
                    0f,
                    1f,
                    t);

            panel.anchoredPosition =
                Vector2.Lerp(
                    startPosition,
                    targetPosition,
                    t);

            yield return null;
        }

        // Snapping to the target covers a last frame that lands short. A zero duration skips the
        // loop and jumps straight there.
        panel.anchoredPosition =
            targetPosition;
    }

    private IEnumerator AnimateArrow()
    {
        if (arrowTransform == null)
        {
            yield break;
        }

        Vector3 startScale =
            arrowTransform.localScale;

        // Open mirrors the arrow horizontally; closed restores its normal scale.
        Vector3 targetScale =
            new Vector3(
                isOpen ? -1f : 1f,
                1f,
                1f);

        float elapsed = 0f;

        while (elapsed < arrowFlipDuration)
        {
            elapsed += Time.deltaTime;

            float t =
                Mathf.Clamp01(
                    elapsed /
                    arrowFlipDuration);

            t =
                Mathf.SmoothStep(
                    0f,
                    1f,
                    t);

            arrowTransform.localScale =
                Vector3.Lerp(
                    startScale,
                    targetScale,
                    t);

            yield return null;
        }

        arrowTransform.localScale =
            targetScale;
    }

    private IEnumerator AnimateContent(bool opening)
    {
        if (opening)
        {
            // During a delay the groups keep whatever state they had when the animation began.
            if (contentFadeInDelay > 0f)
            {
                yield return new WaitForSeconds(
                    contentFadeInDelay);
            }

            foreach (CanvasGroup group in panelObjects)
            {
                if (group == null)
                {
                    continue;
                }

                // Groups are activated and reset to transparent and unclickable before the fade,
                // so an opening always fades up from zero.
                group.gameObject.SetActive(true);

                group.alpha = 0f;
                group.interactable = false;
                group.blocksRaycasts = false;
            }

            float elapsed = 0f;

            while (elapsed < contentFadeInDuration)
            {
                elapsed += Time.deltaTime;

                float t =
                    Mathf.Clamp01(
                        elapsed /
                        contentFadeInDuration);

                t =
                    Mathf.SmoothStep(
                        0f,
                        1f,
                        t);

                foreach (CanvasGroup group in panelObjects)
                {
                    if (group == null)
                    {
                        continue;
                    }

                    group.alpha = t;
                }

                yield return null;
            }

            foreach (CanvasGroup group in panelObjects)
            {
                if (group == null)
                {
                    continue;
                }

                group.alpha = 1f;
                // Clicks are enabled only after the fade completes, so content cannot be used
                // while it is still appearing.
                group.interactable = true;
                group.blocksRaycasts = true;
            }
        }
        else
        {
            if (contentFadeOutDelay > 0f)
            {
                yield return new WaitForSeconds(
                    contentFadeOutDelay);
            }

            foreach (CanvasGroup group in panelObjects)
            {
                if (group == null)
                {
                    continue;
                }

                // Clicks are blocked before the fade-out starts.
                group.interactable = false;
                group.blocksRaycasts = false;
            }

            float elapsed = 0f;

            while (elapsed < contentFadeOutDuration)
            {
                elapsed += Time.deltaTime;

                float t =
                    Mathf.Clamp01(
                        elapsed /
                        contentFadeOutDuration);

                t =
                    Mathf.SmoothStep(
                        0f,
                        1f,
                        t);

                foreach (CanvasGroup group in panelObjects)
                {
                    if (group == null)
                    {
                        continue;
                    }

                    // Alpha follows 1 - t from full opacity, whatever value the groups had when
                    // the close began.
                    group.alpha =
                        1f - t;
                }

                yield return null;
            }

            foreach (CanvasGroup group in panelObjects)
            {
                if (group == null)
                {
                    continue;
                }

                group.alpha = 0f;

                // Groups are deactivated only at the end. If an open interrupts the close, the
                // opening branch reactivates and resets them.
                group.gameObject.SetActive(false);
            }
        }
    }
}
