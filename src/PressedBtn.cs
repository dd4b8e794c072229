/*
 * Scales this object's first child to 1.2 when the pointer enters or presses, and back to 1 when
 * it leaves; with no children nothing scales.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PressedBtn : MonoBehaviour, IPointerDownHandler, IPointerClickHandler,
IPointerEnterHandler, IPointerExitHandler
{
    private Button btn;
    private Transform myIcon;

    private void Start()
    {
        btn = GetComponent<Button>();

        // Only the first child is treated as the icon, captured once at Start.
        if (transform.childCount > 0)
        {
            myIcon = transform.GetChild(0);
        }
    }

    // NORMAL STATE
    public void OnClick()
    {
        if (myIcon != null)
        {
            myIcon.localScale = Vector3.one;
        }
    }

    // PRESSED STATE
    public void OnPressed()
    {
        if (myIcon != null)
        {
            myIcon.localScale =
                Vector3.one * 1.2f;
        }
    }

    public void OnPointerDown(
        PointerEventData eventData)
    {
        OnPressed();
    }

    /// <summary>
    /// Clicks change nothing, so the icon stays enlarged until the pointer leaves.
    /// </summary>
    public void OnPointerClick(
        PointerEventData eventData)
    {
    }

    public void OnPointerEnter(
        PointerEventData eventData)
    {
        OnPressed();
    }

    public void OnPointerExit(
        PointerEventData eventData)
    {
        OnClick();
    }
}
