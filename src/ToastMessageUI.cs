/*
 * Shows localized status messages raised by the radio player's status event in a panel that hides
 * itself after displayTime seconds. The handler is added in OnEnable and removed in OnDisable.
 * Each message restarts the hide timer, and an empty key hides the panel at once.
 */
using System.Collections;
using Crosstales.Radio;
using I2.Loc;
using TMPro;
using UnityEngine;

public class ToastMessageUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private SimplePlayer player;

    [SerializeField]
    private GameObject messagePanel;

    [SerializeField]
    private TMP_Text messageText;

    [Header("Settings")]
    [SerializeField]
    private float displayTime = 4f;

    private Coroutine hideRoutine;

    private void Awake()
    {
        if (messagePanel != null)
        {
            messagePanel.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (player != null)
        {
            player.OnStatusMessage += ShowMessage;
        }
    }

    private void OnDisable()
    {
        if (player != null)
        {
            player.OnStatusMessage -= ShowMessage;
        }
    }

    private void ShowMessage(string localizationKey)
    {
        if (messagePanel == null || messageText == null)
        {
            return;
        }

        // A blank key hides the panel immediately and cancels the pending hide.
        if (string.IsNullOrWhiteSpace(localizationKey))
        {
            if (hideRoutine != null)
            {
                StopCoroutine(hideRoutine);
                hideRoutine = null;
            }

            messagePanel.SetActive(false);
            return;
        }

        messageText.text =
            LocalizationManager.GetTranslation(localizationKey);

        messagePanel.SetActive(true);

        if (hideRoutine != null)
        {
            // Restarting the timer keeps the panel up for displayTime after the latest message
            // rather than the first.
            StopCoroutine(hideRoutine);
        }

        hideRoutine =
            StartCoroutine(
                HideAfterDelay());
    }

    private IEnumerator HideAfterDelay()
    {
        yield return new WaitForSeconds(
            displayTime);

        messagePanel.SetActive(false);

        hideRoutine = null;
    }
}
