/*
 * Tints the button's background and label together while the pointer is over it, using the
 * EventSystem enter and exit callbacks. Both fields must be assigned, and normalColor is first
 * applied on the first exit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonHoverColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image buttonImage;   // Assign the background Image
    public TMP_Text buttonText; // Assign the Text component

    public Color normalColor = Color.white;
    public Color hoverColor = Color.yellow;

    public void OnPointerEnter(PointerEventData eventData)
    {
        buttonImage.color = hoverColor;
        buttonText.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        buttonImage.color = normalColor;
        buttonText.color = normalColor;
    }
}
