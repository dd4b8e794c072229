/*
 * Shows one help panel per layout with a fade, automatically only the first time a layout is
 * reached across sessions. LayoutManager calls CheckHelpForLayout after each switch; it marks that
 * layout index in PlayerPrefs and fades in the panel at the same index in helpPanels. A single
 * fade coroutine is tracked, so any new show or hide stops the previous one, and IsHelpOpen
 * follows the panel state. ResetTutorials clears the marks so each panel appears again.
 */
using System.Collections;
using UnityEngine;

public class LayoutHelpManager : MonoBehaviour
{
    [Header("References")]
    public LayoutManager layoutManager;

    [Header("Help Panels (same order as layouts)")]
    public CanvasGroup[] helpPanels;

    [Header("Fade Settings")]
    public float fadeDuration = 0.25f;

    private Coroutine fadeRoutine;

    /// <summary>
    /// Combined with the layout index, so layout 2 is stored under LayoutHelpShown_2.
    /// </summary>
    private const string HelpKeyPrefix = "LayoutHelpShown_";

    public bool IsHelpOpen { get; private set; }

    private void Awake()
    {
        // Starts with every panel hidden and not blocking input, whatever the scene had active.
        HideAllInstant();
    }

    public void CheckHelpForLayout(int layoutIndex)
    {
        if (layoutIndex < 0 || layoutIndex >= helpPanels.Length)
        {
            return;
        }

        string key = HelpKeyPrefix + layoutIndex.ToString();

        // The key is written before showing, so the layout counts as seen even when its panel slot
        // is null and ShowHelp returns early.
        if (!PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.SetInt(key, 1);
            PlayerPrefs.Save();

            ShowHelp(layoutIndex);
        }
    }

    public void ShowCurrentLayoutHelp()
    {
        if (layoutManager == null)
        {
            return;
        }

        ShowHelp(layoutManager.CurrentLayoutIndex);
    }

    public void ShowHelp(int layoutIndex)
    {
        if (layoutIndex < 0 || layoutIndex >= helpPanels.Length)
        {
            return;
        }

        CanvasGroup panel = helpPanels[layoutIndex];

        if (panel == null)
        {
            return;
        }

        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        fadeRoutine = StartCoroutine(FadeIn(panel));
    }

    public void HideCurrentHelp()
    {
        // Fades out only the first active panel found; FadeIn leaves at most one active because it
        // hides all panels first.
        for (int i = 0; i < helpPanels.Length; i++)
        {
            if (helpPanels[i] != null && helpPanels[i].gameObject.activeSelf)
            {
                if (fadeRoutine != null)
                {
                    StopCoroutine(fadeRoutine);
                }

                fadeRoutine = StartCoroutine(FadeOut(helpPanels[i]));
                break;
            }
        }
    }

    private IEnumerator FadeIn(CanvasGroup panel)
    {
        // Hiding everything first makes a switch between panels instant, with only the new one
        // fading.
        HideAllInstant();

        IsHelpOpen = true;

        panel.gameObject.SetActive(true);
        panel.alpha = 0f;
        panel.interactable = false;
        // Raycasts are blocked at once so clicks cannot reach the UI behind, while the panel's own
        // controls stay disabled until it is fully visible.
        panel.blocksRaycasts = true;

        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            // Lerp clamps the fraction, so an overshooting timer still gives at most 1; with
            // fadeDuration 0 the loop is skipped and the alpha below is set directly.
            panel.alpha = Mathf.Lerp(0f, 1f, timer / fadeDuration);
            yield return null;
        }

        panel.alpha = 1f;
        panel.interactable = true;
    }

    private IEnumerator FadeOut(CanvasGroup panel)
    {
        panel.interactable = false;

        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            panel.alpha = Mathf.Lerp(1f, 0f, timer / fadeDuration);
            yield return null;
        }

        panel.alpha = 0f;
        // Deactivated only after reaching alpha 0; a fade-out stopped early leaves the panel
        // active until the next FadeIn hides it.
        panel.gameObject.SetActive(false);

        IsHelpOpen = false;
    }

    private void HideAllInstant()
    {
        for (int i = 0; i < helpPanels.Length; i++)
        {
            if (helpPanels[i] == null)
            {
                continue;
            }

            helpPanels[i].alpha = 0f;
            helpPanels[i].interactable = false;
            helpPanels[i].blocksRaycasts = false;
            helpPanels[i].gameObject.SetActive(false);
        }

        IsHelpOpen = false;
    }

    public void ResetTutorials()
    {
        for (int i = 0; i < helpPanels.Length; i++)
        {
            // Clears keys only for indexes 0 to helpPanels.Length - 1.
            PlayerPrefs.DeleteKey(HelpKeyPrefix + i.ToString());
        }

        PlayerPrefs.Save();
        Debug.Log("Alle Hilfe-Tutorials zurückgesetzt.");
    }
}
