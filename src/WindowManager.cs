/*
 * Manages a set of UI windows by string id, each faded through a CanvasGroup. InitializeWindows
 * fills a lookup from the inspector list, adding a CanvasGroup where missing and zeroing inactive
 * ones. ShowWindow hides every other window and fades the chosen one in; HideWindow fades a window
 * out and deactivates it afterward. Each window keeps its own running fade, so a new request on
 * the same window cancels the old one.
 */
using System.Collections;

using System.Collections.Generic;
using UnityEngine;

public class WindowManager : MonoBehaviour
{
    /// <summary>
    /// Per-window settings plus runtime state: the CanvasGroup found or added at initialization and
    /// the fade coroutine currently running on it.
    /// </summary>
    [System.Serializable]
    public class Window
    {
        public string id;

        public GameObject windowObject;

        [Header(
            "Fade Settings")]
        public float fadeInTime = 0.3f;

        public float fadeOutTime = 0.3f;

        [HideInInspector]
        public CanvasGroup canvasGroup;

        [HideInInspector]
        public Coroutine activeFade;
    }

    [Header(
        "Registered Windows")]
    [SerializeField]
    private List<Window>
      windows
      = new List<Window>();

    /// <summary>
    /// Built from windows at startup; later edits to the windows list are not seen until
    /// InitializeWindows runs again.
    /// </summary>
    private readonly
      Dictionary<string, Window>
          windowLookup
          =
          new Dictionary<
            string,
            Window
          >();

    private void Awake()
    {
        InitializeWindows();
    }

    private void OnEnable()
    {
        // Awake already ran the setup; this only repeats it if the lookup is still empty, such as
        // when no entry had an object.
        if (windowLookup.Count == 0)
        {
            InitializeWindows();
        }
    }

    private void InitializeWindows()
    {
        windowLookup.Clear();

        foreach (Window window in windows)
        {
            if (
              window.windowObject == null)
            {
                continue;
            }

            CanvasGroup cg =
              window.windowObject
              .GetComponent<CanvasGroup>();

            if (cg == null)
            {
                cg =
                  window.windowObject
                  .AddComponent<CanvasGroup>();
            }

            window.canvasGroup = cg;

            // On a duplicate id the first entry wins; later entries still get a CanvasGroup but
            // cannot be shown by id.
            if (!windowLookup
              .ContainsKey(window.id))
            {
                windowLookup.Add(
                  window.id,
                  window
                );
            }

            if (!window
              .windowObject
              .activeSelf)
            {
                cg.alpha = 0f;

                cg.interactable = false;

                cg.blocksRaycasts = false;
            }
        }
    }

    // Show a specific window.
    public void ShowWindow(string windowId)
    {
        if (!windowLookup.TryGetValue(
          windowId,
          out Window window))
        {
            Debug.LogWarning(
              "Window '" +
              windowId +
              "' not found on " +
              gameObject.name);

            return;
        }

        // Hiding every other id leaves only the chosen window open once the fades finish; windows
        // already inactive return early in HideWindow.
        foreach (
          var kvp in windowLookup)
        {
            if (
              kvp.Key != windowId)
            {
                HideWindow(
                  kvp.Key);
            }
        }

        if (window.activeFade != null)
        {
            StopCoroutine(
              window.activeFade);
        }

        // Activated first so the window is visible while its alpha rises from its current value.
        window.windowObject
          .SetActive(true);

        window.activeFade =
          StartCoroutine(
            FadeWindow(
              window,
              1f,
              window.fadeInTime
            ));
    }

    // Hide a specific window.
    public void HideWindow(string windowId)
    {
        if (!windowLookup.TryGetValue(
          windowId,
          out Window window))
        {
            return;
        }

        if (!window
          .windowObject
          .activeSelf)
        {
            return;
        }

        if (window.activeFade != null)
        {
            // Stopping the old fade lets a hide interrupt a fade-in from its current alpha.
            StopCoroutine(
              window.activeFade);
        }

        window.activeFade =
          StartCoroutine(
            HideRoutine(window));
    }

    // Toggle a specific window.
    public void ToggleWindow(
      string windowId)
    {
        if (!windowLookup.TryGetValue(
          windowId,
          out Window window))
        {
            Debug.LogWarning(
              "Window '" +
              windowId +
              "' not found on " +
              gameObject.name);

            return;
        }

        if (window
          .windowObject
          .activeSelf)
        {
            HideWindow(windowId);
        }
        else
        {
            ShowWindow(windowId);
        }
    }

    // Hide all windows.
    public void HideAllWindows()
    {
        foreach (
          var kvp in windowLookup)
        {
            HideWindow(kvp.Key);
        }
    }

    // Check whether window exists.
    public bool HasWindow(string windowId)
    {
        return windowLookup
          .ContainsKey(windowId);
    }

    // Get all window IDs.
    public string[] GetWindowIds()
    {
        // Lists ids from the inspector list, so it includes entries skipped or de-duplicated in
        // the lookup.
        string[] ids =
          new string[windows.Count];

        for (int i = 0;
             i < windows.Count;
             i++)
        {
            ids[i] = windows[i].id;
        }

        return ids;
    }

    private IEnumerator HideRoutine(
      Window window)
    {
        yield return FadeWindow(
          window,
          0f,
          window.fadeOutTime
        );

        window.canvasGroup.interactable
          = false;

        window.canvasGroup
          .blocksRaycasts = false;

        window.windowObject.SetActive(
          false
        );
    }

    private IEnumerator FadeWindow(
      Window window,
      float targetAlpha,
      float duration)
    {
        CanvasGroup cg =
          window.canvasGroup;

        float startAlpha =
          cg.alpha;

        float elapsed = 0f;

        // Input turns on as soon as a fade-in starts; for a fade-out it stays as it is until
        // HideRoutine clears it after the fade.
        if (targetAlpha > 0f)
        {
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }

        // A zero or negative duration sets the alpha at once and ends without waiting a frame.
        if (duration <= 0f)
        {
            cg.alpha = targetAlpha;
            yield break;
        }

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Elapsed can overshoot duration on the last frame; Mathf.Lerp clamps t to 1 and the
            // line after the loop sets the exact target.
            cg.alpha =
              Mathf.Lerp(
                startAlpha,
                targetAlpha,
                elapsed / duration
              );

            yield return null;
        }

        cg.alpha = targetAlpha;
    }
}
