/*
 * After the pointer rests on this element for hoverDelay seconds, shows its title and description
 * through the shared tooltip manager, and hides the tooltip when the pointer leaves.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipSystem
    : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    [Header("Tooltip Content")]
    [TextArea(3, 10)]
    public string description;

    public string title;

    [Header("Tooltip Settings")]
    public float hoverDelay = 0.5f;

    private Coroutine hoverRoutine;

    public void OnPointerEnter(
        PointerEventData eventData)
    {
        if (TooltipManager.Instance == null)
        {
            return;
        }

        hoverRoutine =
            StartCoroutine(
                ShowTooltip());
    }

    public void OnPointerExit(
        PointerEventData eventData)
    {
        if (hoverRoutine != null)
        {
            // Stopping the pending coroutine means a quick pass over the element never shows the
            // tooltip. The hide call runs even if nothing was shown.
            StopCoroutine(hoverRoutine);
        }

        if (TooltipManager.Instance != null)
        {
            TooltipManager.Instance
                .HideTooltip();
        }
    }

    private IEnumerator ShowTooltip()
    {
        yield return new WaitForSeconds(
            hoverDelay);

        TooltipManager.Instance
            .ShowTooltip(
                title,
                description);
    }
}
