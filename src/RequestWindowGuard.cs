/*
 * Opens and closes the request window that belongs to the layout LayoutManager currently reports.
 * Every 0.1 seconds SyncLayout copies the matching layouts entry into activeLayout, so the array
 * must share LayoutManager's indexing. Opening requires a player name from ProfileManager, hides
 * the layout's deactivateObjects and shows the window. Closing hides the window and activates
 * activateObjects. Both can use a CanvasGroup fade, and only one fade runs at a time through
 * fadeRoutine.
 */
using UnityEngine;

public class RequestWindowGuard : MonoBehaviour
{
    [Header("Layout Manager Reference")]
    [SerializeField] private LayoutManager layoutManager;

    [Header("Layouts")]
    [SerializeField] private RequestUILayout[] layouts;

    [Header("Fade Settings")]
    [SerializeField] private bool useFade = true;
    [SerializeField] private float fadeDuration = 0.25f;

    private RequestUILayout activeLayout;
    private Coroutine fadeRoutine;

    private void Start()
    {
        // Polling starts at once and repeats every 0.1 seconds, so activeLayout can lag a layout
        // change by up to that long.
        InvokeRepeating(
            nameof(SyncLayout),
            0f,
            0.1f
        );
    }

    private void SyncLayout()
    {
        if (layoutManager == null || layouts == null)
            return;

        int layoutIndex =
            layoutManager.CurrentLayoutIndex;

        // An out-of-range index keeps the previous activeLayout instead of clearing it.
        if (
            layoutIndex < 0 ||
            layoutIndex >= layouts.Length
        )
        {
            return;
        }

        activeLayout =
            layouts[layoutIndex];
    }

    public void TryOpenRequestWindow()
    {
        if (activeLayout == null)
        {
            Debug.LogWarning(
                "No active layout yet!"
            );
            return;
        }

        if (
            ProfileManager.Instance == null ||
            string.IsNullOrEmpty(
                ProfileManager
                .Instance
                .GetPlayerName()
            )
        )
        {
            ErrorPopupUI.Instance.ShowLocalized(
                "REQUEST_PROFILE_REQUIRED"
            );

            return;
        }

        // Closing does not switch these back on; only activateObjects are enabled then, so objects
        // to restore must be listed there as well.
        SetObjects(
            activeLayout.deactivateObjects,
            false
        );

        if (
            activeLayout.requestWindow != null
        )
        {
            if (useFade)
            {
                StartFadeIn(
                    activeLayout.requestWindow
                );
            }
            else
            {
                activeLayout.requestWindow
                    .SetActive(true);
            }
        }
    }

    public void CloseRequestWindow()
    {
        if (activeLayout == null)
            return;

        if (
            activeLayout.requestWindow != null
        )
        {
            if (useFade)
            {
                StartFadeOut(
                    activeLayout.requestWindow
                );
            }
            else
            {
                activeLayout.requestWindow
                    .SetActive(false);
            }
        }

        SetObjects(
            activeLayout.activateObjects,
            true
        );
    }

    /// <summary>
    /// Stops any running fade, including a fade-out that has not yet deactivated the window, then
    /// restarts from alpha 0.
    /// </summary>
    private void StartFadeIn(
        GameObject obj
    )
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        CanvasGroup cg =
            GetOrAddCanvasGroup(obj);

        obj.SetActive(true);

        cg.alpha = 0f;

        fadeRoutine =
            StartCoroutine(
                FadeCanvas(
                    cg,
                    0f,
                    1f
                )
            );
    }

    /// <summary>
    /// The fade-out always starts from alpha 1, so closing during a fade-in jumps to full opacity
    /// first.
    /// </summary>
    private void StartFadeOut(
        GameObject obj
    )
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        CanvasGroup cg =
            GetOrAddCanvasGroup(obj);

        fadeRoutine =
            StartCoroutine(
                FadeOutRoutine(obj, cg)
            );
    }

    private System.Collections.IEnumerator
    FadeOutRoutine(
        GameObject obj,
        CanvasGroup cg
    )
    {
        yield return FadeCanvas(
            cg,
            1f,
            0f
        );

        // Runs only if the fade completes; a fade-in that stops this routine leaves the window
        // active.
        obj.SetActive(false);
    }

    private System.Collections.IEnumerator
    FadeCanvas(
        CanvasGroup cg,
        float from,
        float to
    )
    {
        // With fadeDuration 0.25 and 0.1-second frames, alpha goes 0.4, 0.8, then 1 (the
        // interpolation factor is clamped) and the loop ends. A duration of 0 or less skips the
        // loop and jumps straight to the target. It uses scaled time, so at timeScale 0 the fade
        // does not advance.
        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;

            cg.alpha =
                Mathf.Lerp(
                    from,
                    to,
                    t / fadeDuration
                );

            yield return null;
        }

        cg.alpha = to;
    }

    /// <summary>
    /// Adds a CanvasGroup on first use, and it stays on the object afterwards.
    /// </summary>
    private CanvasGroup
    GetOrAddCanvasGroup(
        GameObject obj
    )
    {
        CanvasGroup cg =
            obj.GetComponent<CanvasGroup>();

        if (cg == null)
        {
            cg =
                obj.AddComponent<CanvasGroup>();
        }

        return cg;
    }

    private void SetObjects(
        GameObject[] objects,
        bool state
    )
    {
        // Null arrays and null entries are skipped.
        if (objects == null)
            return;

        foreach (GameObject obj in objects)
        {
            if (obj != null)
            {
                obj.SetActive(state);
            }
        }
    }
}
