/*
 * Shows or hides a set of CanvasGroups, either at once or through a timed alpha fade.
 * SetObjectsActive applies the configured activeState to every group. ToggleObjects flips each
 * group from its own active flag, so groups that start in different states stay different. Both
 * skip null entries and, when fading, start one FadeObject coroutine per group.
 */
using System.Collections;
using UnityEngine;

public class ObjectActivator : MonoBehaviour
{
    [SerializeField] private CanvasGroup[] objectsToControl;

    [SerializeField] private bool activeState = true;

    [Header("Fade")]
    [SerializeField] private bool useFade = false;
    [SerializeField] private float fadeInDuration = 0.5f;
    [SerializeField] private float fadeOutDuration = 0.5f;
    [SerializeField] private float fadeInDelay = 0f;

    public void SetObjectsActive()
    {
        foreach (CanvasGroup cg in objectsToControl)
        {
            if (cg == null) continue;

            if (useFade)
                StartCoroutine(FadeObject(cg, activeState));
            else
            {
                cg.gameObject.SetActive(activeState);
                cg.alpha = activeState ? 1f : 0f;
            }
        }
    }

    public void ToggleObjects()
    {
        foreach (CanvasGroup cg in objectsToControl)
        {
            if (cg == null) continue;

            bool newState = !cg.gameObject.activeSelf;

            if (useFade)
                StartCoroutine(FadeObject(cg, newState));
            else
            {
                cg.gameObject.SetActive(newState);
                cg.alpha = newState ? 1f : 0f;
            }
        }
    }

    /// <summary>
    /// A fade in activates the object first so it can render while alpha rises; a fade out
    /// deactivates it only after alpha reaches 0. The final assignments pin alpha at exactly 1 or 0
    /// when the last frame overshoots, for example a timer of 0.52 against 0.5.
    /// </summary>
    private IEnumerator FadeObject(CanvasGroup canvasGroup, bool fadeIn)
    {
        if (fadeIn)
        {
            canvasGroup.gameObject.SetActive(true);

            if(fadeInDelay > 0)
            {
                yield return new WaitForSeconds(fadeInDelay);
            }

            float timer = 0f;
            while (timer < fadeInDuration)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(0f, 1f, timer / fadeInDuration);
                yield return null;
            }
            canvasGroup.alpha = 1f;
        }
        else
        {
            float timer = 0f;
            while (timer < fadeOutDuration)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(1f, 0f, timer / fadeOutDuration);
                yield return null;
            }

            canvasGroup.alpha = 0f;
            canvasGroup.gameObject.SetActive(false);
        }
    }
}
