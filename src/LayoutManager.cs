/*
 * Switches between UI layouts with a cross-fade, keeping many arrays in step by layout index:
 * names, icons, scroll views, labels, popup texts, button containers and effects. Start hides
 * everything, builds one button per layout in each container, then restores the layout saved in
 * PlayerPrefs. Every switch goes through SwitchLayout, which lets one SwitchRoutine run at a time;
 * the routine fades the old layout out and the new one in, then commits currentIndex and updates
 * the matching objects, achievements, chat session, help and audio. Hover buttons drive the
 * current layout's popup text through a separate fade coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Crosstales.UI.Audio;

public class LayoutManager : MonoBehaviour
{
    [Header("Layouts")]
    public GameObject[] layouts;

    [Header("Layout Names (same order as layouts)")]
    public string[] layoutNames;

    [Header("Button Icons (same order as layouts)")]
    public Sprite[] layoutIcons;

    [Header("Scroll Views (same order as layouts)")]
    public ScrollRect[] layoutScrollRects;

    [Header("Current Layout Labels (same order as layouts)")]
    public TMP_Text[] currentLayoutTexts;

    [Header("Layout Popup Labels (same order as layouts)")]
    public TMP_Text[] layoutPopupTexts;

    [Header("Button Containers (same order as layouts)")]
    public GameObject[] layoutButtonContainers;

    [Header("Visual Effects (same order as layouts)")]
    public GameObject[] layoutEffects;

    [Header("Global Fade Image")]
    public GameObject fadeImage;

    [Header("Layout Fade")]
    public float fadeDuration = 0.3f;

    [Header("Hover Text Fade")]
    public float hoverFadeDuration = 0.15f;

    [Header("Button Containers (same order as layouts)")]
    public Transform[] buttonContainers;

    public GameObject buttonPrefab;

    /// <summary>
    /// -1 means no layout shown yet, so the first switch has no old layout and passes the
    /// same-index check.
    /// </summary>
    private int currentIndex = -1;
    /// <summary>
    /// Last requested target, kept so OnEnable can restart a switch cut off by deactivation.
    /// </summary>
    private int switchingIndex = -1;
    private bool isSwitching;
    private Coroutine hoverTextCoroutine;
    private Coroutine effectCoroutine;
    private bool isDestroyed;

    /// <summary>
    /// Lets the initial restore from Start happen without counting as a switch for achievements.
    /// </summary>
    private bool firstLayoutLoaded;

    private const string LayoutPrefKey = "LastSelectedLayout";
    public LayoutHelpManager helpManager;
    public AudioSourceController audioController;

    public int CurrentLayoutIndex
    {
        get
        {
            return currentIndex;
        }
    }

    private TMP_Text CurrentPopupText
    {
        get
        {
            // Null before any layout is shown or when the popup array is shorter than the layout
            // index.
            if (currentIndex < 0 || currentIndex >= layoutPopupTexts.Length)
            {
                return null;
            }

            return layoutPopupTexts[currentIndex];
        }
    }

    private TMP_Text CurrentLayoutText
    {
        get
        {
            if (currentIndex < 0 || currentIndex >= currentLayoutTexts.Length)
            {
                return null;
            }

            return currentLayoutTexts[currentIndex];
        }
    }

    void Start()
    {
        foreach (GameObject layout in layouts)
        {
            if (layout == null)
            {
                continue;
            }

            // Added up front so every layout already has a CanvasGroup for the cross-fade.
            EnsureCanvasGroup(layout);
            layout.SetActive(false);
        }

        foreach (ScrollRect scrollRect in layoutScrollRects)
        {
            if (scrollRect != null)
            {
                scrollRect.gameObject.SetActive(false);
            }
        }

        foreach (GameObject container in layoutButtonContainers)
        {
            if (container != null)
            {
                container.SetActive(false);
            }
        }

        foreach (GameObject effect in layoutEffects)
        {
            if (effect != null)
            {
                effect.SetActive(false);
            }
        }

        CreateButtons();

        for (int i = 0; i < layoutPopupTexts.Length; i++)
        {
            if (layoutPopupTexts[i] != null)
            {
                // Each popup starts empty at full alpha, so the first hover fade begins from
                // opaque.
                layoutPopupTexts[i].text = "";

                Color c = layoutPopupTexts[i].color;
                c.a = 1f;
                layoutPopupTexts[i].color = c;
            }
        }

        int lastLayout = PlayerPrefs.GetInt(LayoutPrefKey, 0);

        // A stale saved index falls back to 0, e.g. 5 saved with only 3 layouts.
        if (lastLayout < 0 || lastLayout >= layouts.Length)
        {
            lastLayout = 0;
        }

        // With currentIndex still -1, this call is never rejected as the same layout.
        SwitchLayout(lastLayout);
    }

    void CreateButtons()
    {
        if (buttonPrefab == null)
        {
            return;
        }

        for (int c = 0; c < buttonContainers.Length; c++)
        {
            Transform container = buttonContainers[c];

            if (container == null)
            {
                continue;
            }

            // Replaces whatever the container already held with a fresh set of buttons.
            foreach (Transform child in container)
            {
                Destroy(child.gameObject);
            }

            for (int i = 0; i < layouts.Length; i++)
            {
                // Copied per iteration so each click listener keeps its own index instead of the
                // shared loop variable.
                int index = i;

                GameObject btnObj =
                    Instantiate(buttonPrefab, container);

                Button btn =
                    btnObj.GetComponent<Button>();

                if (btn == null)
                {
                    continue;
                }

                // Missing names fall back to a generated one, e.g. with 3 names layout 4 becomes
                // "Layout 4".
                string layoutName =
                    i < layoutNames.Length
                    ? layoutNames[i]
                    : "Layout " + i;

                TMP_Text txt =
                    btnObj.GetComponentInChildren<TMP_Text>();

                if (txt != null)
                {
                    txt.text = layoutName;
                }

                // The icon goes into the second Image found, inactive ones included; the first is
                // left unchanged.
                Image[] images =
                    btnObj.GetComponentsInChildren<Image>(true);

                if (images.Length > 1 &&
                    i < layoutIcons.Length &&
                    layoutIcons[i] != null)
                {
                    images[1].sprite = layoutIcons[i];
                }

                // Added at runtime so each button reports hover with its own name to this manager.
                LayoutButtonHover hover =
                    btnObj.AddComponent<LayoutButtonHover>();

                hover.layoutName = layoutName;
                hover.manager = this;

                btn.onClick.AddListener(() =>
                {
                    SwitchLayout(index);
                });
            }
        }
    }

    public void SetHoverText(string text)
    {
        TMP_Text popupText = CurrentPopupText;

        if (popupText == null)
        {
            return;
        }

        // Only one text fade runs; a new hover cancels the last one, and the next fade starts
        // again from full opacity.
        if (hoverTextCoroutine != null)
        {
            StopCoroutine(hoverTextCoroutine);
        }

        hoverTextCoroutine =
            StartCoroutine(FadeToText(popupText, text));
    }

    public void ClearHoverText()
    {
        TMP_Text popupText = CurrentPopupText;

        if (popupText == null)
        {
            return;
        }

        if (hoverTextCoroutine != null)
        {
            StopCoroutine(hoverTextCoroutine);
        }

        hoverTextCoroutine =
            StartCoroutine(FadeToText(popupText, ""));
    }

    /// <summary>
    /// Fades the text out over hoverFadeDuration, swaps it while invisible, then fades back in;
    /// with 0.15 s the whole change takes about 0.3 s of scaled time.
    /// </summary>
    IEnumerator FadeToText(TMP_Text target, string newText)
    {
        if (target == null)
        {
            yield break;
        }

        Color c = target.color;

        float t = 0f;

        while (t < hoverFadeDuration)
        {
            t += Time.deltaTime;

            c.a = Mathf.Lerp(1f, 0f, t / hoverFadeDuration);

            target.color = c;

            yield return null;
        }

        c.a = 0f;
        target.color = c;

        target.text = newText;

        t = 0f;

        while (t < hoverFadeDuration)
        {
            t += Time.deltaTime;

            c.a = Mathf.Lerp(0f, 1f, t / hoverFadeDuration);

            target.color = c;

            yield return null;
        }

        c.a = 1f;
        target.color = c;

        hoverTextCoroutine = null;
    }

    /// <summary>
    /// On the first enable switchingIndex is -1 and the call is rejected; after a completed switch
    /// it equals currentIndex and is ignored.
    /// </summary>
    void OnEnable()
    {
        // Ein beim Deaktivieren abgebrochener Wechsel startet neu
        SwitchLayout(switchingIndex);
    }

    void OnDisable()
    {
        // This also kills a running SwitchRoutine, so isSwitching is cleared here; otherwise every
        // later SwitchLayout call would be refused.
        StopAllCoroutines();

        hoverTextCoroutine = null;
        effectCoroutine = null;

        isSwitching = false;
    }

    void OnDestroy()
    {
        // Checked inside the fade loop to end a switch on a destroyed manager.
        isDestroyed = true;

        StopAllCoroutines();
    }

    public void SwitchLayout(int index)
    {
        // Requests during a running switch are dropped, not queued.
        if (isSwitching)
        {
            return;
        }

        if (index < 0 || index >= layouts.Length)
        {
            return;
        }

        if (index == currentIndex)
        {
            return;
        }

        switchingIndex = index;
        StartCoroutine(SwitchRoutine(index));
    }

    IEnumerator SwitchRoutine(int newIndex)
    {
        isSwitching = true;

        // On the first switch currentIndex is -1, so there is no old layout to fade out.
        GameObject oldLayout =
            currentIndex >= 0
            ? layouts[currentIndex]
            : null;

        GameObject newLayout =
            layouts[newIndex];

        // Unity's object-to-bool check also treats a destroyed layout as absent.
        CanvasGroup oldGroup =
            oldLayout
            ? EnsureCanvasGroup(oldLayout)
            : null;

        CanvasGroup newGroup =
            EnsureCanvasGroup(newLayout);

        newLayout.SetActive(true);

        // Activated at alpha 0 so the new layout fades in instead of appearing at once.
        newGroup.alpha = 0f;

        if (fadeImage != null)
        {
            fadeImage.SetActive(true);

            Animator fadeAnimator =
                fadeImage.GetComponent<Animator>();

            if (fadeAnimator != null)
            {
                // Rebind and a zero-time update reset the animator so the fade image plays from
                // its start on layer 0 each switch, even if it ran before.
                fadeAnimator.Rebind();
                fadeAnimator.Update(0f);
                fadeAnimator.Play(0, 0, 0f);
            }
        }

        // Cancels a pending delayed activation so an earlier layout's effect cannot switch on
        // during this fade.
        if (effectCoroutine != null)
        {
            StopCoroutine(effectCoroutine);
            effectCoroutine = null;
        }

        // Every effect is switched off with its animator disabled until the fade ends; only the
        // new layout's effect comes back afterwards.
        for (int i = 0; i < layoutEffects.Length; i++)
        {
            if (layoutEffects[i] != null)
            {
                Animator effectAnimator =
                    layoutEffects[i]
                    .GetComponent<Animator>();

                if (effectAnimator != null)
                {
                    effectAnimator.enabled = false;
                }

                layoutEffects[i].SetActive(false);
            }
        }

        PlayAnimator(oldLayout, "Hide");

        float t = 0f;

        // Cross-fade by the same progress: with fadeDuration 0.3 and 0.15 s elapsed, both layouts
        // sit at alpha 0.5.
        while (t < fadeDuration)
        {
            // These checks end the routine before anything is committed when the manager or a
            // layout goes away mid-fade.
            if (isDestroyed)
            {
                yield break;
            }

            // SZENE/OBJEKT WIRD GERADE ENTLADEN
            if (newLayout == null || newGroup == null)
            {
                yield break;
            }

            if (oldLayout != null &&
                oldGroup == null)
            {
                yield break;
            }

            t += Time.deltaTime;

            float progress =
                Mathf.Clamp01(t / fadeDuration);

            if (oldGroup != null)
            {
                oldGroup.alpha =
                    1f - progress;
            }

            if (newGroup != null)
            {
                newGroup.alpha =
                    progress;
            }

            yield return null;
        }

        if (oldLayout != null)
        {
            oldLayout.SetActive(false);
        }

        if (newGroup != null)
        {
            newGroup.alpha = 1f;
        }

        // Committed only after the fade, so hover text and help still refer to the old layout
        // until here.
        currentIndex = newIndex;

        // The first completed switch is the restore from Start and is not counted; every later one
        // adds progress to all three counters.
        if (firstLayoutLoaded)
        {
            if (AchievementSystem.Instance != null)
            {
                AchievementSystem.Instance.AddProgress("LAYOUT_SWITCH1");
                AchievementSystem.Instance.AddProgress("LAYOUT_SWITCH50");
                AchievementSystem.Instance.AddProgress("LAYOUT_SWITCH150");
            }
        }
        else
        {
            firstLayoutLoaded = true;
        }

        if (ChatSessionManager.Instance != null)
        {
            ChatSessionManager.Instance.RefreshLayout(currentIndex);
        }

        if (helpManager != null)
        {
            helpManager.CheckHelpForLayout(currentIndex);
        }

        // Only the current layout's scroll view and button container stay active.
        for (int i = 0; i < layoutScrollRects.Length; i++)
        {
            if (layoutScrollRects[i] != null)
            {
                layoutScrollRects[i].gameObject.SetActive(i == currentIndex);
            }
        }

        for (int i = 0; i < layoutButtonContainers.Length; i++)
        {
            if (layoutButtonContainers[i] != null)
            {
                layoutButtonContainers[i].SetActive(i == currentIndex);
            }
        }

        // Started delayed so the effect appears after the cross-fade rather than during it.
        if (currentIndex >= 0 && currentIndex < layoutEffects.Length)
        {
            if (layoutEffects[currentIndex] != null)
            {
                effectCoroutine = StartCoroutine(ActivateEffectDelayed(layoutEffects[currentIndex]));
            }
        }

        string currentLayoutName =
            newIndex < layoutNames.Length
            ? layoutNames[newIndex]
            : "Layout " + newIndex;

        if (newIndex < currentLayoutTexts.Length &&
            currentLayoutTexts[newIndex] != null)
        {
            currentLayoutTexts[newIndex].text =
                currentLayoutName;
        }

        // Saved after each switch so the next Start restores this layout.
        PlayerPrefs.SetInt(
            LayoutPrefKey,
            currentIndex
        );

        PlayerPrefs.Save();

        PlayAnimator(newLayout, "Show");

        if (audioController != null)
        {
            audioController.RefreshAudioSources();
        }

        isSwitching = false;
    }

    CanvasGroup EnsureCanvasGroup(GameObject obj)
    {
        // Null in gives null out, which SwitchRoutine treats as having no old layout.
        if (obj == null)
        {
            return null;
        }

        CanvasGroup group =
            obj.GetComponent<CanvasGroup>();

        if (group == null)
        {
            group =
                obj.AddComponent<CanvasGroup>();
        }

        return group;
    }

    void PlayAnimator(GameObject obj, string triggerName)
    {
        if (obj == null)
        {
            return;
        }

        Animator animator =
            obj.GetComponent<Animator>();

        if (animator != null)
        {
            // Both triggers are cleared first so one left pending from an earlier call cannot fire
            // after the new one.
            animator.ResetTrigger("Show");
            animator.ResetTrigger("Hide");
            animator.SetTrigger(triggerName);
        }
    }

    /// <summary>
    /// Waits 0.5 s of scaled time, past the default 0.3 s fade, then activates the effect and
    /// re-enables the animator that SwitchRoutine disabled; a new switch cancels it first.
    /// </summary>
    IEnumerator ActivateEffectDelayed(GameObject effect)
    {
        // Warten bis Fade abgeschlossen ist
        yield return new WaitForSeconds(0.5f);

        // The effect may have been destroyed during the wait.
        if (effect != null)
        {
            // Jetzt erst aktivieren und starten
            effect.SetActive(true);

            Animator animator = effect.GetComponent<Animator>();
            
            if (animator != null)
            {
                animator.enabled = true;
            }
        }
    }

    public void NextLayout()
    {
        if (layouts.Length == 0)
        {
            return;
        }

        // Wraps around: with 3 layouts, index 2 goes to 0, and from -1 the first step lands on 0.
        int next =
            (currentIndex + 1)
            % layouts.Length;

        SwitchLayout(next);
    }

    public void PreviousLayout()
    {
        if (layouts.Length == 0)
        {
            return;
        }

        // Adding the length keeps the value non-negative before the modulo, so index 0 of 3
        // layouts goes to 2.
        int previous =
            (
                currentIndex
                - 1
                + layouts.Length
            )
            % layouts.Length;

        SwitchLayout(previous);
    }

    /// <summary>
    /// Without the key the next Start falls back to layout 0.
    /// </summary>
    public void ResetSavedLayout()
    {
        PlayerPrefs.DeleteKey(
            LayoutPrefKey
        );

        PlayerPrefs.Save();
    }
}
