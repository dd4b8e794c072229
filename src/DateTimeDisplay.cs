/*
 * Shows the local date and 24-hour time in the assigned text, refreshed every frame.
 */
using TMPro;
using UnityEngine;

public class DateTimeDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI dateTimeText;

    void Update()
    {
        dateTimeText.text =
            System.DateTime.Now.ToString("dd.MM.yy - HH:mm:ss");
    }
}
