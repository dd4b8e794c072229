/*
 * One playlist row: it shows a title, passes button clicks to a supplied callback, and marks
 * selection by enlarging by 5% and switching the background color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PlaylistItemUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Button button;
    [SerializeField] private Image backgroundImage;

    [Header("Selection Colors")]
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color selectedColor = new Color(0.25f, 0.6f, 1f, 1f);

    /// <summary>
    /// Reads back the displayed title, which FilterPlaylist matches against; it is empty when no
    /// text component is assigned.
    /// </summary>
    public string TrackName
    {
        get
        {
            if (titleText == null)
                return string.Empty;

            return titleText.text;
        }
    }

    public void Initialize(string trackName, UnityAction onClick)
    {
        if (titleText != null)
        {
            titleText.text = trackName;
        }

        if (button != null)
        {
            // Clearing first means a row that is initialized again keeps only the newest callback.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClick);
        }
    }

    public void SetSelected(bool selected)
    {
        transform.localScale = selected ? Vector3.one * 1.05f : Vector3.one;

        if (backgroundImage != null)
        {
            backgroundImage.color = selected ? selectedColor : normalColor;
        }
    }
}
