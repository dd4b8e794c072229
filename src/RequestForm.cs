/*
 * RequestConfig and DJEntry give the shape of a JSON config that holds a list of DJs. RequestForm
 * reads only their names, which fill a dropdown. When the form is enabled without a profile name,
 * it shows a localized notice and switches itself off. Otherwise it waits until RequestManager
 * exists and returns a non-empty config, loads the DJ list and marks itself initialized.
 * SendRequest fills a SongRequest from the inputs, the chosen DJ and the profile name, hands it to
 * the manager and empties the inputs.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RequestConfig
{
    public List<DJEntry> djs;
}

[System.Serializable]
public class DJEntry
{
    public string name;
    public string password;
}

public class RequestForm : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TMP_InputField songInput;
    [SerializeField] private TMP_InputField recipientInput;
    [SerializeField] private TMP_InputField greetingInput;
    [SerializeField] private TMP_InputField commentInput;
   
    [SerializeField] private TMP_Dropdown djDropdown;
    [SerializeField] private Button submitButton;

    /// <summary>
    /// Set once the DJ list is loaded. Until then, SendRequest does nothing.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Holds the names in the same order as the dropdown options, so a dropdown index maps straight
    /// onto this list.
    /// </summary>
    private List<string> djList = new List<string>();

    private void Awake()
    {
        if (submitButton != null)
        {
            submitButton.onClick.AddListener(SendRequest);
        }
    }

    private void OnEnable()
    {
        if (
            ProfileManager.Instance == null ||
            string.IsNullOrEmpty(
                ProfileManager.Instance.GetPlayerName()
            )
        )
        {
            if (ErrorPopupUI.Instance != null)
            {
                ErrorPopupUI.Instance.ShowLocalized(
                    "REQUEST_PROFILE_REQUIRED"
                );
            }

            gameObject.SetActive(false);
            return;
        }

        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        yield return new WaitUntil(() =>
            RequestManager.Instance != null
        );

        string json = RequestManager.Instance.GetChatConfig();

        // The lambda reassigns json on every check, so when the wait ends json holds the first
        // non-empty config returned.
        yield return new WaitUntil(() =>
            !string.IsNullOrEmpty(json = RequestManager.Instance.GetChatConfig())
        );

        LoadDJList(json);

        initialized = true;
    }

    private void LoadDJList(string json)
    {
        djList.Clear();

        RequestConfig config = JsonUtility.FromJson<RequestConfig>(json);

        // When the config is unreadable or has no djs array, the list stays empty and SendRequest
        // refuses to send.
        if (config == null || config.djs == null)
            return;

        foreach (DJEntry dj in config.djs)
        {
            djList.Add(dj.name);
        }

        djDropdown.ClearOptions();
        djDropdown.AddOptions(djList);
    }

    public void SendRequest()
    {
        if (!initialized)
            return;

        if (djList.Count == 0)
            return;

        SongRequest request = new SongRequest();

        request.song = songInput.text;
        request.recipient = recipientInput.text;
        request.greeting = greetingInput.text;
        request.comment = commentInput.text;
        // The dropdown index picks the DJ. Both targetDJ and djName get the same name.
        request.targetDJ = djList[djDropdown.value];

        request.requester = ProfileManager.Instance.GetPlayerName();
        request.djName = request.targetDJ;

        RequestManager.Instance.AddRequest(request);

        ClearInputs();
    }
    
    private void ClearInputs()
    {
        songInput.text = "";
        recipientInput.text = "";
        greetingInput.text = "";
        commentInput.text = "";
    }
}
