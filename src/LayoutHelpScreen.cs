/*
 * Controls one help screen that can be opened on demand or just once, with the once state kept in
 * PlayerPrefs under a key built from oneTimeID plus a flag for the current session. Awake builds
 * the key, can clear it for testing, prepares the CanvasGroup and hides the screen. Opening and
 * closing both go through StartFade, which stops any running fade so one coroutine drives the
 * alpha, and input is accepted only while the screen is visibly faded in.
 */
using System.Collections;
using UnityEngine;

public class LayoutHelpScreen : MonoBehaviour
{
    [Tooltip("Wenn aktiviert, wird der Status automatisch beim Start gelöscht. Nur zum Testen!")]
    public bool resetSavedState = false;

    [Header("One Time Settings")]
    [Tooltip("Eindeutiger Name für diesen einmaligen Help Screen.")]
    public string oneTimeID = "MainHelp";

    [Header("Help Screen")]
    [Tooltip("Das Help-Screen-Fenster.")]
    public GameObject helpScreen;

    [Header("Fade Settings")]
    [Tooltip("CanvasGroup des Help Screens.")]
    public CanvasGroup helpCanvasGroup;

    [Tooltip("Dauer für Fade In.")]
    [Min(0f)]
    public float fadeInDuration = 0.35f;

    [Tooltip("Dauer für Fade Out.")]
    [Min(0f)]
    public float fadeOutDuration = 0.25f;

    private string saveKey;

    private Coroutine fadeCoroutine;

    private bool openedOnceThisSession = false;

    /// <summary>
    /// saveKey is built here, so the once methods depend on Awake having run first.
    /// </summary>
    private void Awake()
    {
        if (string.IsNullOrWhiteSpace(oneTimeID))
        {
            // A blank ID shares the stored key with any screen whose ID is MainHelp.
            oneTimeID = "MainHelp";
        }

        // Eindeutiger Save Key pro HelpScreen
        saveKey = "MIDEBEX_HELP_ONCE_" + oneTimeID;

        if (resetSavedState)
        {
            PlayerPrefs.DeleteKey(saveKey);
            PlayerPrefs.Save();

            openedOnceThisSession = false;

            Debug.Log("[MIDEBEX HelpScreen] Reset ausgeführt: " + saveKey);
        }

        // Prepared before deactivation so the screen starts fully transparent and not blocking
        // input.
        SetupCanvasGroup();

        if (helpScreen != null)
        {
            helpScreen.SetActive(false);
        }
    }

    public void OpenHelpScreenOnce()
    {
        // The session flag is checked first, so repeat calls skip PlayerPrefs entirely.
        if (openedOnceThisSession)
        {
            Debug.Log("[MIDEBEX HelpScreen] OpenHelpScreenOnce ignoriert - bereits in dieser Session geöffnet.");
            return;
        }

        int savedValue = PlayerPrefs.GetInt(saveKey, 0);

        Debug.Log(
            "[MIDEBEX HelpScreen] OpenHelpScreenOnce Prüfung: "
            + saveKey
            + " = "
            + savedValue
        );

        if (savedValue == 1)
        {
            // Marked for the session as well, so later calls return at the first check.
            openedOnceThisSession = true;

            Debug.Log("[MIDEBEX HelpScreen] Bereits dauerhaft angezeigt. Keine automatische Anzeige.");
            return;
        }

        openedOnceThisSession = true;

        // Written and saved before opening, so the screen counts as shown even if the app quits
        // during the fade.
        PlayerPrefs.SetInt(saveKey, 1);
        PlayerPrefs.Save();

        // Read back only to log what was stored.
        int controlValue = PlayerPrefs.GetInt(saveKey, 0);

        Debug.Log(
            "[MIDEBEX HelpScreen] Einmalige Anzeige gespeichert: "
            + saveKey
            + " = "
            + controlValue
        );

        OpenHelpScreen();
    }

    public void OpenHelpScreen()
    {
        if (helpScreen == null)
        {
            Debug.LogWarning("[MIDEBEX HelpScreen] Kein Help Screen zugewiesen.");
            return;
        }

        StopFade();

        helpScreen.SetActive(true);
        StartFade(1f, fadeInDuration);

        Debug.Log("[MIDEBEX HelpScreen] Help Screen geöffnet.");
    }

    public void CloseHelpScreen()
    {
        if (helpScreen == null)
        {
            return;
        }

        // Fades from the current alpha, so closing during a fade-in reverses from where it stands;
        // the screen is deactivated at the end.
        StartFade(0f, fadeOutDuration);
    }

    private void SetupCanvasGroup()
    {
        if (helpScreen == null)
        {
            Debug.LogWarning("[MIDEBEX HelpScreen] Help Screen nicht zugewiesen.");
            return;
        }

        if (helpCanvasGroup == null)
        {
            // Uses the assigned group, else one on the screen, else adds one, so a fade always has
            // a target.
            helpCanvasGroup = helpScreen.GetComponent<CanvasGroup>();
        }

        if (helpCanvasGroup == null)
        {
            helpCanvasGroup = helpScreen.AddComponent<CanvasGroup>();
        }

        helpCanvasGroup.alpha = 0f;
        helpCanvasGroup.interactable = false;
        helpCanvasGroup.blocksRaycasts = false;
    }

    private void StartFade(float targetAlpha, float duration)
    {
        StopFade();
        fadeCoroutine = StartCoroutine(FadeRoutine(targetAlpha, duration));
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration)
    {
        // Covers a fade started before the group was prepared; if helpScreen is null no group can
        // be found and the fade ends without effect.
        if (helpCanvasGroup == null)
        {
            SetupCanvasGroup();

            if (helpCanvasGroup == null)
            {
                yield break;
            }
        }

        // Activated before fading in so the change is visible.
        if (targetAlpha > 0f)
        {
            helpScreen.SetActive(true);
        }

        // Starting from the current alpha lets one fade take over from another without a jump.
        float startAlpha = helpCanvasGroup.alpha;
        float elapsed = 0f;

        // Zero duration snaps to the target at once, including deactivation when closing.
        if (duration <= 0f)
        {
            helpCanvasGroup.alpha = targetAlpha;
            UpdateInteraction(targetAlpha);

            if (targetAlpha <= 0f)
            {
                helpScreen.SetActive(false);
            }

            fadeCoroutine = null;
            yield break;
        }

        while (elapsed < duration)
        {
            // Unscaled time keeps the fade running while Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;

            float progress = Mathf.Clamp01(elapsed / duration);
            // SmoothStep eases both ends: with fadeInDuration 0.35 and 0.0875 s elapsed, linear
            // progress 0.25 becomes 0.15625.
            progress = Mathf.SmoothStep(0f, 1f, progress);

            helpCanvasGroup.alpha =
                Mathf.Lerp(startAlpha, targetAlpha, progress);

            // Updated every frame so a fade-out stops taking clicks as soon as alpha drops to 0.01
            // or below.
            UpdateInteraction(helpCanvasGroup.alpha);

            yield return null;
        }

        helpCanvasGroup.alpha = targetAlpha;
        UpdateInteraction(targetAlpha);

        if (targetAlpha <= 0f)
        {
            helpScreen.SetActive(false);
        }

        // Cleared so StopFade has nothing to stop once the fade has finished.
        fadeCoroutine = null;
    }

    private void UpdateInteraction(float alpha)
    {
        if (helpCanvasGroup == null)
        {
            return;
        }

        // A small threshold instead of zero, so alpha 0.005 already counts as hidden and no longer
        // blocks input.
        bool visible = alpha > 0.01f;

        helpCanvasGroup.interactable = visible;
        helpCanvasGroup.blocksRaycasts = visible;
    }

    private void StopFade()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
    }

    public void ResetHelpScreenOnce()
    {
        PlayerPrefs.DeleteKey(saveKey);
        PlayerPrefs.Save();

        // Clearing the session flag too lets OpenHelpScreenOnce show the screen again in this
        // session.
        openedOnceThisSession = false;

        Debug.Log("[MIDEBEX HelpScreen] Once-Status zurückgesetzt: " + saveKey);
    }

    public bool HasBeenOpenedOnce()
    {
        // True if shown this session or recorded earlier; any stored value other than 1 counts as
        // not shown.
        return openedOnceThisSession
            || PlayerPrefs.GetInt(saveKey, 0) == 1;
    }
}
