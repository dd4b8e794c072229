/*
 * Relays pointer enter and exit on a layout button to its LayoutManager, showing the stored
 * layoutName as popup text or clearing it; without an assigned manager both events do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LayoutButtonHover : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    [HideInInspector]
    public string layoutName;

    [HideInInspector]
    public LayoutManager manager;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (manager != null)
        {
            manager.SetHoverText(layoutName);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (manager != null)
        {
            manager.ClearHoverText();
        }
    }
}
