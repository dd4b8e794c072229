/*
 * Shows one on-screen tooltip that fades in and out and trails the mouse. The first instance
 * registers itself as the shared Instance, and any later copy destroys itself. ShowTooltip
 * activates the object, sets both texts, rebuilds the layout and fades alpha up. HideTooltip fades
 * alpha down, and only when that fade ends does the coroutine clear the visible flag and
 * deactivate the object. While visible, Update repositions the tooltip every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.EventSystems;

public class TooltipManager : MonoBehaviour
{
    public static TooltipManager Instance;

    [Header("References")]
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform tooltipRoot;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;

    [Header("Behaviour")]
    [SerializeField] private float fadeDuration = 0.2f;
    [SerializeField] private Vector2 mouseOffset = new Vector2(20, -20);

    private Coroutine fadeRoutine;
    private bool visible;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        canvasGroup.alpha = 0f;
        // It starts inactive, so Update does not run until ShowTooltip activates the object.
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!visible) return;
        FollowMouse();
    }

    public void ShowTooltip(string title, string description)
    {
        gameObject.SetActive(true);

        titleText.text = title;
        descriptionText.text = description;

        // The rebuild makes tooltipRoot.rect.size match the new text now, so FollowMouse clamps
        // with the current size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipRoot);

        StartFade(1f);
        visible = true;
    }

    public void HideTooltip()
    {
        // Unity cannot start a coroutine on an inactive object, so hiding an already hidden
        // tooltip stops here.
        if (!gameObject.activeInHierarchy) return;

        StartFade(0f);
    }

    private void StartFade(float target)
    {
        // The running fade is stopped so two fades never fight over alpha; the new one starts from
        // whatever alpha was reached.
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(Fade(target));
    }

    private IEnumerator Fade(float target)
    {
        float start = canvasGroup.alpha;
        float timer = 0f;

        while (timer < fadeDuration)
        {
            timer += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Lerp(start, target, timer / fadeDuration);
            yield return null;
        }

        // If fadeDuration is zero or less the loop is skipped, and this line sets the final alpha
        // directly.
        canvasGroup.alpha = target;

        if (target <= 0f)
        {
            visible = false;
            gameObject.SetActive(false);
        }
    }

    private void FollowMouse()
    {
        Vector2 position = (Vector2)Input.mousePosition + mouseOffset;
        Vector2 size = tooltipRoot.rect.size;

        // Prevent right screen overflow
        if (position.x + size.x > Screen.width)
            position.x = Screen.width - size.x;

        // Prevent bottom screen overflow
        if (position.y - size.y < 0)
            position.y = size.y;

        tooltipRoot.position = position;
    }

    // OPTIONAL: direct manual text set
    public void SetText(string title, string description)
    {
        titleText.text = title;
        descriptionText.text = description;
    }
}
