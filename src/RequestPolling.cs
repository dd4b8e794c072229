/*
 * Polls a version endpoint and asks RequestManager to reload the request list when the returned
 * number changes. The first successful answer only stores the version and triggers no refresh.
 * Failed requests, unparsable answers and answers with success false leave currentVersion as it
 * is.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class RequestPolling : MonoBehaviour
{
    [Header("Polling")]
    [SerializeField] private float interval = 3f;

    [Header("URL")]
    [SerializeField] private string getVersionURL;

    [Header("Debug")]
    [SerializeField] private bool showDebug;

    /// <summary>
    /// -1 means no version seen yet. If the server itself returns -1, the next different value is
    /// again treated as the first one and triggers no refresh.
    /// </summary>
    private int currentVersion = -1;
    /// <summary>
    /// Stops a second CheckVersion from running while one is in flight.
    /// </summary>
    private bool isChecking;

    void Start()
    {
        StartCoroutine(PollRoutine());
    }

    IEnumerator PollRoutine()
    {
        // Each check is awaited before the wait begins, so the period is the request time plus
        // interval, not a fixed rate.
        while (true)
        {
            yield return CheckVersion();
            yield return new WaitForSeconds(interval);
        }
    }

    IEnumerator CheckVersion()
    {
        if (isChecking)
            yield break;

        isChecking = true;

        using UnityWebRequest req =
            UnityWebRequest.Get(getVersionURL);

        yield return req.SendWebRequest();

        if (req.result == UnityWebRequest.Result.Success)
        {
            VersionResponse response = null;

            // JsonUtility throws on malformed JSON; the exception is logged only when showDebug is
            // set and leaves response null.
            try
            {
                response =
                    JsonUtility.FromJson<VersionResponse>(
                        req.downloadHandler.text
                    );
            }
            catch (System.Exception e)
            {
                if (showDebug)
                {
                    Debug.LogWarning(e.Message);
                }
            }

            if (response != null && response.success)
            {
                if (currentVersion == -1)
                {
                    currentVersion = response.version;

                    if (showDebug)
                    {
                        Debug.Log(
                            "Initial Version: " +
                            currentVersion
                        );
                    }
                }
                else if (response.version != currentVersion)
                {
                    currentVersion = response.version;

                    if (showDebug)
                    {
                        Debug.Log(
                            "Version geändert -> Refresh"
                        );
                    }

                    if (RequestManager.Instance != null)
                    {
                        Debug.Log(
    "REQUEST POLLING -> REFRESH"
);
                        RequestManager.Instance.Refresh();
                    }
                }
            }
        }
        else
        {
            if (showDebug)
            {
                Debug.LogWarning(req.error);
            }
        }

        isChecking = false;
    }

    [System.Serializable]
    private class VersionResponse
    {
        public bool success;
        public int version;
    }
}
