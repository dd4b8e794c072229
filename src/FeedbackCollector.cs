/*
 * Sends player feedback as a form POST and reports its progress in a popup that hides itself after
 * a delay. Start caches the button label, hides the popup and wires the submit button.
 * OnSubmitClicked checks the input and starts SendFeedback, which appends system details to the
 * text and locks the button until the request and a 1.5 s pause finish. ShowPopup owns a single
 * hide timer, restarting it for each message.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class FeedbackCollector : MonoBehaviour
{
    [Header("Input Fields")]
    [SerializeField] private TMP_InputField inpName;
    [SerializeField] private TMP_Dropdown ddlCategory;
    [SerializeField] private TMP_InputField inpFeedback;

    [Header("Submit Button")]
    [SerializeField] private Button btnSubmit;
    [SerializeField] private TMP_Text btnSubmitText;

    [Header("Popup")]
    [SerializeField] private GameObject popupPanel;
    [SerializeField] private TMP_Text popupText;
    [SerializeField] private float popupDuration = 3f;

    [Header("Popup Colors")]
    [SerializeField] private Color successColor = Color.green;
    [SerializeField] private Color errorColor = Color.red;
    [SerializeField] private Color infoColor = Color.white;

    /// <summary>
    /// True from the start of SendFeedback until its very last step; it blocks a second submission
    /// while a request is running.
    /// </summary>
    private bool isSending;
    /// <summary>
    /// Handle of the running hide timer, kept so a new popup can cancel the previous one.
    /// </summary>
    private Coroutine popupCoroutine;
    private string defaultButtonText;

    // Google Form Base URL
    [SerializeField] private string kGFormBaseURL =
        "https://docs.google.com/forms/d/e/YOUR_FORM_ID/";

    // Entry IDs — must match actual form entry IDs
    private const string kEntryName = "entry.2073682704";
    private const string kEntryCategory = "entry.2113896106";
    private const string kEntryFeedback = "entry.1770301015";

    private void Start()
    {
        // Captured before any change so the label can be restored after it shows "Sending..." or
        // "Try Again".
        defaultButtonText = btnSubmitText.text;

        popupPanel.SetActive(false);

        btnSubmit.onClick.AddListener(OnSubmitClicked);
    }

    private void OnDestroy()
    {
        // The button may already be destroyed during teardown; Unity's overloaded null check
        // treats it as null then.
        if (btnSubmit != null)
        {
            btnSubmit.onClick.RemoveListener(OnSubmitClicked);
        }
    }

    private void OnSubmitClicked()
    {
        // A second guard beside the disabled button, covering calls that reach this listener while
        // a send is running.
        if (isSending)
        {
            return;
        }

        // Only the feedback text is required; the name may be empty, and whitespace-only feedback
        // is rejected.
        if (string.IsNullOrWhiteSpace(inpFeedback.text))
        {
            ShowPopup("Please enter feedback first.", errorColor);
            return;
        }

        StartCoroutine(SendFeedback());
    }

    private IEnumerator SendFeedback()
    {
        isSending = true;

        btnSubmit.interactable = false;
        btnSubmitText.text = "Sending...";

        ShowPopup("Feedback is being sent...", infoColor);

        // Get selected category text
        string selectedCategory = ddlCategory.options[ddlCategory.value].text;

        // Add system information to feedback
        string feedbackWithSystemInfo = inpFeedback.text +
            "\n\n------------------------\n" +
            "System Information\n" +
            "------------------------\n" +
            "Player Name: " + inpName.text + "\n" +
            "Game Version: " + Application.version + "\n" +
            "Platform: " + Application.platform.ToString() + "\n" +
            "Unity Version: " + Application.unityVersion + "\n" +
            "Operating System: " + SystemInfo.operatingSystem + "\n" +
            "Language: " + Application.systemLanguage.ToString() + "\n" +
            "Device Name: " + SystemInfo.deviceName + "\n" +
            "Device Model: " + SystemInfo.deviceModel + "\n" +
            "CPU: " + SystemInfo.processorType + "\n" +
            "RAM: " + SystemInfo.systemMemorySize.ToString() + " MB\n" +
            "GPU: " + SystemInfo.graphicsDeviceName + "\n" +
            "Timestamp: " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Prepare form data
        WWWForm form = new WWWForm();

        // The category is sent as the visible option text, not the dropdown index.
        form.AddField(kEntryName, inpName.text);
        form.AddField(kEntryCategory, selectedCategory);
        form.AddField(kEntryFeedback, feedbackWithSystemInfo);

        // kGFormBaseURL needs its trailing slash, since "formResponse" is appended directly to it.
        string url = kGFormBaseURL + "formResponse";

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            // Google Forms may return:
            // - 200 OK
            // - 302 Found
            if (www.result == UnityWebRequest.Result.Success ||
                www.responseCode == 200 ||
                www.responseCode == 302)
            {
                // Reached when the result is Success or the status code is 200 or 302, so a 302
                // response counts as sent whatever result reports.
                Debug.Log("Feedback successfully sent.");

                inpName.text = "";
                inpFeedback.text = "";
                // Resetting value alone does not update the dropdown caption; RefreshShownValue
                // redraws it.
                ddlCategory.value = 0;
                ddlCategory.RefreshShownValue();

                ShowPopup("✓ Thank you! Your feedback has been sent.", successColor);

                btnSubmitText.text = "✓ Sent";
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                Debug.LogError(
                    "Failed to send feedback.\n" +
                    "Error: " + www.error + "\n" +
                    $"Response Code: {www.responseCode}"
                );

                ShowPopup("✗ Feedback could not be sent.", errorColor);

                btnSubmitText.text = "Try Again";
                yield return new WaitForSeconds(1.5f);
            }
        }

        // Runs after either branch, so the button always returns to its cached label; isSending is
        // cleared last.
        btnSubmit.interactable = true;
        btnSubmitText.text = defaultButtonText;
        isSending = false;
    }

    /// <summary>
    /// Stopping the earlier timer keeps it from hiding a newer message early: with a 3 s duration,
    /// messages at 0 s and 2 s hide at 5 s, not 3 s.
    /// </summary>
    private void ShowPopup(string message, Color color)
    {
        popupText.text = message;
        popupText.color = color;
        popupPanel.SetActive(true);

        if (popupCoroutine != null)
        {
            StopCoroutine(popupCoroutine);
        }

        popupCoroutine = StartCoroutine(HidePopupAfterDelay());
    }

    private IEnumerator HidePopupAfterDelay()
    {
        // WaitForSeconds follows scaled time, so with Time.timeScale at 0 the popup stays visible.
        yield return new WaitForSeconds(popupDuration);

        popupPanel.SetActive(false);
        popupCoroutine = null;
    }
}
