/*
 * Checks a remote JSON manifest for a newer build, shows the result on a startup panel or on extra
 * panels, and can download and run the platform's installer. Start hides all update UI, wires the
 * buttons and runs CheckForUpdates in startup mode; the check buttons run it again in manual mode.
 * A check caches the manifest values in fields that ShowStartupPanel, ShowAdditionalPanels,
 * SkipUpdate and DownloadUpdate then read, so the update and skip buttons depend on a finished
 * check. The isChecking and isDownloading flags keep checks and downloads from overlapping. In
 * startup mode every path that shows no panel loads the main scene.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

using TMPro;

public class AppUpdateChecker : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that holds the latest version the user chose to skip; a later non-manual
    /// check stays silent while the manifest still reports that same version.
    /// </summary>
    private const string SKIPPED_VERSION_KEY = "SKIPPED_UPDATE_VERSION";

    /// <summary>
    /// Address the check requests with UnityWebRequest.Get; the response must be JSON whose field
    /// names match VersionManifest.
    /// </summary>
    [Header("Manifest")]
    [SerializeField]
    private string manifestUrl =
        "https://yourserver.com/version.json";

    /// <summary>
    /// Scene loaded when a startup check ends with no panel shown, or when the user skips from the
    /// startup panel.
    /// </summary>
    [Header("Bootstrap")]
    [SerializeField]
    private string mainSceneName = "MainMenu";

    /// <summary>
    /// Startup panel and its widgets, shown only for a startup check that finds a newer version;
    /// ShowStartupPanel uses these references without null checks.
    /// </summary>
    [Header("Startup Update Panel")]
    [SerializeField]
    private GameObject startupUpdatePanel;

    [SerializeField]
    private TMP_Text startupTitleText;

    [SerializeField]
    private TMP_Text startupInstalledVersionText;

    [SerializeField]
    private TMP_Text startupAvailableVersionText;

    [SerializeField]
    private TMP_Text startupReleaseDateText;

    [SerializeField]
    private TMP_Text startupUpdateTypeText;

    [SerializeField]
    private TMP_Text startupChangelogText;

    [SerializeField]
    private TMP_Text startupProgressText;

    [SerializeField]
    private TMP_Text startupCheckingText;

    [SerializeField]
    private Slider startupProgressBar;

    [SerializeField]
    private Button startupUpdateButton;

    [SerializeField]
    private Button startupSkipButton;

    /// <summary>
    /// Panels and widget arrays for manual checks; each array may hold null entries, which every
    /// loop skips.
    /// </summary>
    [Header("Additional Update Panels")]
    [SerializeField]
    private GameObject[] additionalUpdatePanels;

    [Header("Manual Check Buttons")]
    [SerializeField]
    private Button[] checkUpdateButtons;

    [Header("Update Buttons")]
    [SerializeField]
    private Button[] updateButtons;

    [Header("Skip Buttons")]
    [SerializeField]
    private Button[] skipButtons;

    [Header("Title Texts")]
    [SerializeField]
    private TMP_Text[] titleTexts;

    [Header("Installed Version Texts")]
    [SerializeField]
    private TMP_Text[] installedVersionTexts;

    [Header("Available Version Texts")]
    [SerializeField]
    private TMP_Text[] availableVersionTexts;

    [Header("Release Date Texts")]
    [SerializeField]
    private TMP_Text[] releaseDateTexts;

    [Header("Update Type Texts")]
    [SerializeField]
    private TMP_Text[] updateTypeTexts;

    [Header("Changelog Texts")]
    [SerializeField]
    private TMP_Text[] changelogTexts;

    [Header("Progress Texts")]
    [SerializeField]
    private TMP_Text[] progressTexts;

    [Header("Checking Texts")]
    [SerializeField]
    private TMP_Text[] checkingTexts;

    [Header("Progress Bars")]
    [SerializeField]
    private Slider[] progressBars;

    /// <summary>
    /// Values cached from the last manifest that got past parsing; the panel, skip and download
    /// methods read them later.
    /// </summary>
    private string latestVersion;
    private string releaseDate;
    private string updateType;
    private string changelog;
    private string downloadUrl;

    /// <summary>
    /// True when the manifest marks the update mandatory; it hides the skip buttons and makes
    /// SkipUpdate do nothing.
    /// </summary>
    private bool mandatoryUpdate;
    /// <summary>
    /// Set while CheckForUpdates runs and cleared on every exit path, so a second check started
    /// meanwhile returns at once.
    /// </summary>
    private bool isChecking;
    /// <summary>
    /// Guards StartUpdate so only one download coroutine runs at a time.
    /// </summary>
    private bool isDownloading;
    /// <summary>
    /// Mode of the latest check; SkipUpdate reads it to decide whether skipping should go on to the
    /// main scene.
    /// </summary>
    private bool currentCheckIsStartup;

    /// <summary>
    /// Handle to the running AnimateChecking coroutine, kept so that it can be stopped; null when
    /// no animation runs.
    /// </summary>
    private Coroutine checkingCoroutine;

    /// <summary>
    /// Target of JsonUtility, which fills public fields by matching names; a field absent from the
    /// JSON stays null, or false for mandatory.
    /// </summary>
    [Serializable]
    private class VersionManifest
    {
        public string latestVersion;
        public bool mandatory;
        public string releaseDate;
        public string updateType;

        public string windowsUrl;
        public string linuxUrl;
        public string macUrl;

        public string changelogUrl;
    }

    /// <summary>
    /// Resets the UI and wires the buttons before the startup check starts, so no panel shows stale
    /// content and the buttons work once the check finishes.
    /// </summary>
    void Start()
    {
        InitializeUI();
        RegisterButtons();

        StartCoroutine(
            CheckForUpdates(
                ignoreSkippedVersion: false,
                startupCheck: true
            )
        );
    }

    /// <summary>
    /// Puts every update widget into its hidden, empty state: panels off, progress bars at zero and
    /// hidden, and progress and checking texts cleared and hidden.
    /// </summary>
    void InitializeUI()
    {
        if (startupUpdatePanel != null)
        {
            startupUpdatePanel.SetActive(false);
        }

        foreach (GameObject panel in additionalUpdatePanels)
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }

        if (startupTitleText != null)
        {
            startupTitleText.text =
                "Checking for Updates";
        }

        if (startupProgressBar != null)
        {
            startupProgressBar.value = 0f;

            startupProgressBar
                .gameObject.SetActive(false);
        }

        if (startupProgressText != null)
        {
            startupProgressText.text = "";

            startupProgressText
                .gameObject.SetActive(false);
        }

        foreach (Slider bar in progressBars)
        {
            if (bar == null)
            {
                continue;
            }

            bar.value = 0f;

            bar.gameObject.SetActive(false);
        }

        foreach (TMP_Text text in progressTexts)
        {
            if (text == null)
            {
                continue;
            }

            text.text = "";

            text.gameObject.SetActive(false);
        }

        if (startupCheckingText != null)
        {
            startupCheckingText.text = "";

            startupCheckingText.gameObject
                .SetActive(false);
        }

        foreach (TMP_Text checkingText in checkingTexts)
        {
            if (checkingText == null)
            {
                continue;
            }

            checkingText.text = "";

            checkingText.gameObject
                .SetActive(false);
        }
    }

    /// <summary>
    /// Adds click listeners; it runs once from Start, and each further call would add duplicate
    /// listeners, so a click would fire twice.
    /// </summary>
    void RegisterButtons()
    {
        if (startupUpdateButton != null)
        {
            startupUpdateButton
                .onClick
                .AddListener(StartUpdate);
        }

        if (startupSkipButton != null)
        {
            startupSkipButton
                .onClick
                .AddListener(SkipUpdate);
        }

        foreach (Button button in updateButtons)
        {
            if (button != null)
            {
                button
                    .onClick
                    .AddListener(StartUpdate);
            }
        }

        foreach (Button button in skipButtons)
        {
            if (button != null)
            {
                button
                    .onClick
                    .AddListener(SkipUpdate);
            }
        }

        foreach (Button button in checkUpdateButtons)
        {
            if (button != null)
            {
                button
                    .onClick
                    .AddListener(CheckForUpdatesManually);
            }
        }
    }

    /// <summary>
    /// Stops any earlier animation first, so two coroutines never write the same texts, then shows
    /// the checking texts and starts a new cycle.
    /// </summary>
    void StartCheckingAnimation()
    {
        if (checkingCoroutine != null)
        {
            StopCoroutine(checkingCoroutine);
        }

        if (startupCheckingText != null)
        {
            startupCheckingText.gameObject
                .SetActive(true);
        }

        foreach (TMP_Text text in checkingTexts)
        {
            if (text == null)
            {
                continue;
            }

            text.gameObject
                .SetActive(true);
        }

        checkingCoroutine =
            StartCoroutine(
                AnimateChecking()
            );
    }

    /// <summary>
    /// Stops the animation and clears and hides the checking texts; calling it when nothing runs
    /// only clears the texts.
    /// </summary>
    void StopCheckingAnimation()
    {
        if (checkingCoroutine != null)
        {
            StopCoroutine(checkingCoroutine);

            checkingCoroutine = null;
        }

        if (startupCheckingText != null)
        {
            startupCheckingText.text = "";

            startupCheckingText.gameObject
                .SetActive(false);
        }

        foreach (TMP_Text text in checkingTexts)
        {
            if (text == null)
            {
                continue;
            }

            text.text = "";

            text.gameObject
                .SetActive(false);
        }
    }

    /// <summary>
    /// Runs until it is stopped, writing one of four dot states to every checking text every 0.4
    /// seconds, which gives a full cycle of 1.6 seconds.
    /// </summary>
    IEnumerator AnimateChecking()
    {
        string[] states =
        {
            "Checking",
            "Checking.",
            "Checking..",
            "Checking..."
        };

        int index = 0;

        while (true)
        {
            string value = states[index];

            if (startupCheckingText != null)
            {
                startupCheckingText.text = value;
            }

            SetAllTexts(checkingTexts, value);

            // Wraps the index back to the first state: from index 3, (3 + 1) % 4 gives 0.
            index =
                (index + 1) % states.Length;

            yield return new WaitForSeconds(0.4f);
        }
    }

    /// <summary>
    /// Manual check, which ignores the skipped-version setting so that a version skipped earlier
    /// still shows, and uses the additional panels.
    /// </summary>
    public void CheckForUpdatesManually()
    {
        StartCoroutine(
            CheckForUpdates(
                ignoreSkippedVersion: true,
                startupCheck: false
            )
        );
    }

    /// <summary>
    /// Fetches and parses the manifest, caches its values, drops out when the version was skipped
    /// or is not newer, fetches the optional changelog, then shows the panel for the mode. When the
    /// request fails, the JSON does not parse or no manifest comes back, the coroutine logs the
    /// error, clears isChecking and loads the main scene in startup mode.
    /// </summary>
    IEnumerator CheckForUpdates(
        bool ignoreSkippedVersion,
        bool startupCheck
    )
    {
        // Returns before touching any state, so an overlapping call leaves the running check and
        // its animation alone.
        if (isChecking)
        {
            yield break;
        }

        currentCheckIsStartup = startupCheck;

        isChecking = true;

        StartCheckingAnimation();

        // The using block disposes the request when the coroutine leaves it, including through the
        // yield break exits below.
        using (UnityWebRequest request =
            UnityWebRequest.Get(manifestUrl))
        {
            yield return request.SendWebRequest();

            StopCheckingAnimation();

            Debug.Log(
                "================================"
            );

            Debug.Log(
                "UPDATE CHECK"
            );

            Debug.Log(
                "Manifest URL: " +
                manifestUrl
            );

            Debug.Log(
                "HTTP Status: " +
                request.responseCode
            );

            Debug.Log(
                "Downloaded Bytes: " +
                request.downloadedBytes
            );

            // The body text is read and logged before the result is checked, so a failed request
            // still logs whatever body came back.
            string json =
                request.downloadHandler.text;

            Debug.Log(
                "Response Length: " +
                json.Length
            );

            Debug.Log(
                "Raw Response:"
            );

            Debug.Log(
                "[" +
                json +
                "]"
            );

            Debug.Log(
                "================================"
            );

            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                StopCheckingAnimation();

                Debug.LogError(
                    request.error
                );

                isChecking = false;

                if (startupCheck &&
                    currentCheckIsStartup)
                {
                    SceneManager.LoadScene(
                        mainSceneName
                    );
                }

                yield break;
            }

            VersionManifest manifest = null;

            try
            {
                // FromJson throws on malformed JSON, and the catch sends that case down the same
                // exit as a failed request.
                manifest =
                    JsonUtility.FromJson<
                        VersionManifest
                    >(
                        request
                            .downloadHandler
                            .text
                    );

                Debug.Log(
                    "JSON parsed successfully"
                );
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "JSON Parse Error: " +
                    e.Message
                );

                isChecking = false;

                if (startupCheck &&
                    currentCheckIsStartup)
                {
                    SceneManager.LoadScene(
                        mainSceneName
                    );
                }

                yield break;
            }

            // Covers a parse that returned no object rather than throwing.
            if (manifest == null)
            {
                Debug.LogError(
                    "Manifest is NULL"
                );

                isChecking = false;

                if (startupCheck &&
                    currentCheckIsStartup)
                {
                    SceneManager.LoadScene(
                        mainSceneName
                    );
                }

                yield break;
            }

            Debug.Log(
                "latestVersion = " +
                manifest.latestVersion
            );

            Debug.Log(
                "mandatory = " +
                manifest.mandatory
            );

            Debug.Log(
                "releaseDate = " +
                manifest.releaseDate
            );

            Debug.Log(
                "updateType = " +
                manifest.updateType
            );

            latestVersion =
                manifest.latestVersion;

            releaseDate =
                manifest.releaseDate;

            updateType =
                manifest.updateType;

            mandatoryUpdate =
                manifest.mandatory;

            // LinuxPlayer takes linuxUrl and OSXPlayer takes macUrl; every other platform,
            // including the editor platforms, falls through to windowsUrl.
            downloadUrl =
                Application.platform ==
                RuntimePlatform.LinuxPlayer
                    ? manifest.linuxUrl
                    : Application.platform ==
                      RuntimePlatform.OSXPlayer
                        ? manifest.macUrl
                        : manifest.windowsUrl;

            Debug.Log(
                "Selected download URL = " +
                downloadUrl
            );

            // Fills the manual-panel texts right away; ShowAdditionalPanels writes the same values
            // again, and changelog here still holds the previous check's text until the fetch
            // below.
            SetAllTexts(
                titleTexts,
                mandatoryUpdate
                    ? "Update Required"
                    : "Update Available"
            );

            SetAllTexts(
                installedVersionTexts,
                "Installed Version: " +
                Application.version
            );

            SetAllTexts(
                availableVersionTexts,
                "Available Version: " +
                latestVersion
            );

            SetAllTexts(
                releaseDateTexts,
                "Release Date: " +
                releaseDate
            );

            SetAllTexts(
                updateTypeTexts,
                updateType
            );

            SetAllTexts(
                changelogTexts,
                changelog
            );

            // Hides any additional panels left open by an earlier check before this result decides
            // what to show.
            foreach (GameObject panel
                in additionalUpdatePanels)
            {
                if (panel != null)
                {
                    panel.SetActive(false);
                }
            }

            // Only a non-mandatory update can be silenced by a skip; for example, with "1.4.0"
            // stored and the manifest reporting "1.4.0" but mandatory, the check goes on.
            if (!ignoreSkippedVersion)
            {
                string skippedVersion =
                    PlayerPrefs.GetString(
                        SKIPPED_VERSION_KEY,
                        ""
                    );

                if (
                    !mandatoryUpdate &&
                    skippedVersion ==
                    latestVersion
                )
                {
                    StopCheckingAnimation();

                    isChecking = false;

                    if (startupCheck &&
                        currentCheckIsStartup)
                    {
                        SceneManager.LoadScene(
                            mainSceneName
                        );
                    }

                    yield break;
                }
            }

            Version currentVersion =
                ParseVersion(
                    Application.version
                );

            Version serverVersion =
                ParseVersion(
                    latestVersion
                );

            if (serverVersion <=
                currentVersion)
            {
                StopCheckingAnimation();

                isChecking = false;

                if (startupCheck)
                {
                    SceneManager.LoadScene(
                        mainSceneName
                    );
                }

                yield break;
            }

            // Reset before the fetch, so a missing changelogUrl or a failed changelog request
            // shows an empty changelog and not the previous one.
            changelog = "";

            if (!string.IsNullOrEmpty(
                manifest.changelogUrl))
            {
                using (UnityWebRequest changelogRequest =
                    UnityWebRequest.Get(
                        manifest.changelogUrl
                    ))
                {
                    yield return
                        changelogRequest
                            .SendWebRequest();

                    if (changelogRequest.result ==
                        UnityWebRequest.Result.Success)
                    {
                        changelog =
                            changelogRequest
                                .downloadHandler
                                .text;

                        SetAllTexts(
                            changelogTexts,
                            changelog
                        );
                    }
                }
            }

            // Startup checks use the single startup panel, and manual checks use the additional
            // panels.
            if (startupCheck)
            {
                ShowStartupPanel();
            }
            else
            {
                ShowAdditionalPanels();
            }

            isChecking = false;
        }
    }

    /// <summary>
    /// Fills and shows the startup panel from the cached fields; any unassigned startup reference
    /// throws NullReferenceException here.
    /// </summary>
    void ShowStartupPanel()
    {
        startupUpdatePanel.SetActive(true);

        startupTitleText.text =
            mandatoryUpdate
                ? "Update Required"
                : "Update Available";

        startupInstalledVersionText.text =
            "Installed Version: " +
            Application.version;

        startupAvailableVersionText.text =
            "Available Version: " +
            latestVersion;

        startupReleaseDateText.text =
            "Release Date: " +
            releaseDate;

        startupUpdateTypeText.text =
            updateType;

        startupChangelogText.text =
            changelog;

        // Hiding the skip button makes a mandatory update leave the startup panel only through
        // updating.
        startupSkipButton.gameObject.SetActive(
            !mandatoryUpdate
        );
    }

    /// <summary>
    /// Shows every additional panel and writes the cached values into all matching text arrays,
    /// hiding the skip buttons for a mandatory update.
    /// </summary>
    void ShowAdditionalPanels()
    {
        foreach (GameObject panel
            in additionalUpdatePanels)
        {
            if (panel != null)
            {
                panel.SetActive(true);
            }
        }

        SetAllTexts(
            titleTexts,
            mandatoryUpdate
                ? "Update Required"
                : "Update Available"
        );

        SetAllTexts(
            installedVersionTexts,
            "Installed Version: " +
            Application.version
        );

        SetAllTexts(
            availableVersionTexts,
            "Available Version: " +
            latestVersion
        );

        SetAllTexts(
            releaseDateTexts,
            "Release Date: " +
            releaseDate
        );

        SetAllTexts(
            updateTypeTexts,
            updateType
        );

        SetAllTexts(
            changelogTexts,
            changelog
        );

        foreach (Button button in skipButtons)
        {
            if (button == null)
            {
                continue;
            }

            button.gameObject.SetActive(
                !mandatoryUpdate
            );
        }
    }

    /// <summary>
    /// Entry point for every update button; a click during a download is ignored.
    /// </summary>
    public void StartUpdate()
    {
        if (isDownloading)
        {
            return;
        }

        StartCoroutine(
            DownloadUpdate()
        );
    }

    /// <summary>
    /// Downloads the installer into the application's folder, showing progress each frame, then
    /// writes it to disk and launches it. The whole file is held in memory by the download handler
    /// until File.WriteAllBytes runs. It relies on downloadUrl having been set by a check that
    /// reached the platform selection.
    /// </summary>
    IEnumerator DownloadUpdate()
    {
        isDownloading = true;

        // Removes any query or fragment before taking the file name; for example,
        // ".../files/Setup.exe?t=1" splits at '?' and GetFileName returns "Setup.exe".
        string fileName =
            Path.GetFileName(
                downloadUrl.Split('?', '#')[0]
            );

        // In a standalone player dataPath is the game's data folder, so its parent directory is
        // the folder that holds the executable, and the installer is saved next to it.
        string applicationDirectory =
            Path.GetDirectoryName(
                Application.dataPath
            );

        string installerPath =
            Path.Combine(
                applicationDirectory,
                fileName
            );

        using (UnityWebRequest request =
               UnityWebRequest.Get(
                   downloadUrl
               ))
        {
            // Not yielding on the operation lets the loop below refresh progress once per frame
            // until isDone.
            request.SendWebRequest();

            while (!request.isDone)
            {
                UpdateProgressUI(
                    request.downloadProgress,
                    request.downloadedBytes,
                    request.GetResponseHeader(
                        "Content-Length"
                    )
                );

                yield return null;
            }

            // On failure the flag is cleared so the update button works again; the partial data is
            // not saved.
            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                StopCheckingAnimation();

                Debug.LogError(
                    request.error
                );

                isDownloading = false;

                yield break;
            }

            try
            {
                Debug.Log(
                    "Update downloaded to: " +
                    installerPath
                );

                // Overwrites any file of the same name; an IO or permission error is logged and
                // ends the coroutine with isDownloading cleared.
                File.WriteAllBytes(
                    installerPath,
                    request.downloadHandler.data
                );
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "Could not save update " +
                    "file to application " +
                    "directory: " +
                    e.Message
                );

                isDownloading = false;

                yield break;
            }

            LaunchInstaller(
                installerPath
            );

            isDownloading = false;
        }
    }

    /// <summary>
    /// Runs the saved installer through the shell with the "runas" verb, which asks Windows for
    /// administrator rights, then quits the application.
    /// </summary>
    void LaunchInstaller(
        string installerPath
    )
    {
        try
        {
            if (!File.Exists(
                installerPath))
            {
                Debug.LogError(
                    "Update installer does " +
                    "not exist: " +
                    installerPath
                );

                return;
            }

            Debug.Log(
                "Starting update installer: " +
                installerPath
            );

            // With UseShellExecute set, the file opens through the shell, so it does not have to
            // be a native executable.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo
                {
                    FileName =
                        installerPath,

                    UseShellExecute =
                        true,

                    Verb =
                        "runas"
                }
            );

            // Runs only when Process.Start did not throw, so a failed launch leaves the
            // application running with the error logged; Quit has no effect in the editor.
            Application.Quit();
        }
        catch (Exception e)
        {
            Debug.LogError(
                e.Message
            );
        }
    }

    /// <summary>
    /// Saves the current latestVersion as skipped, closes every update panel and, after a startup
    /// check, goes on to the main scene; it does nothing for a mandatory update.
    /// </summary>
    public void SkipUpdate()
    {
        if (mandatoryUpdate)
        {
            return;
        }

        // Save writes the preference to disk at once, so the skip survives a crash or forced exit
        // before a normal shutdown.
        PlayerPrefs.SetString(
            SKIPPED_VERSION_KEY,
            latestVersion
        );

        PlayerPrefs.Save();

        if (startupUpdatePanel != null)
        {
            startupUpdatePanel.SetActive(false);
        }

        foreach (GameObject panel
            in additionalUpdatePanels)
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }

        if (startupTitleText != null)
        {
            startupTitleText.text =
                "Checking for Updates";
        }

        // After a manual check the user stays in the current scene with the panels closed.
        if (currentCheckIsStartup)
        {
            SceneManager.LoadScene(
                mainSceneName
            );
        }
    }

    /// <summary>
    /// Builds one progress string and applies it, with the fraction in progress, to the startup bar
    /// and text and to every extra bar and progress text, showing each.
    /// </summary>
    void UpdateProgressUI(
        float progress,
        ulong downloadedBytes,
        string totalBytesString
    )
    {
        float totalBytes = 0f;

        if (!string.IsNullOrEmpty(
            totalBytesString))
        {
            // A header that does not parse leaves totalBytes at 0, which selects the percent-only
            // format below.
            float.TryParse(
                totalBytesString,
                out totalBytes
            );
        }

        string progressString;

        // Example: with a Content-Length of 52428800, 26214400 bytes received and progress 0.5,
        // the text reads "50%" then "25.0 MB / 50.0 MB" on the next line; without the header it is
        // just "50%".
        if (totalBytes > 0)
        {
            float downloadedMB =
                downloadedBytes /
                1024f /
                1024f;

            float totalMB =
                totalBytes /
                1024f /
                1024f;

            progressString =
                string.Format(
                    "{0:0}%\n",
                    progress * 100f
                ) +
                string.Format(
                    "{0:0.0} MB / {1:0.0} MB",
                    downloadedMB,
                    totalMB
                );
        }
        else
        {
            progressString =
                string.Format(
                    "{0:0}%",
                    progress * 100f
                );
        }

        if (startupProgressBar != null)
        {
            startupProgressBar
                .gameObject.SetActive(true);

            startupProgressBar.value =
                progress;
        }

        if (startupProgressText != null)
        {
            startupProgressText
                .gameObject.SetActive(true);

            startupProgressText.text =
                progressString;
        }

        foreach (Slider bar in progressBars)
        {
            if (bar == null)
            {
                continue;
            }

            bar.gameObject.SetActive(true);

            bar.value =
                progress;
        }

        SetAllTexts(
            progressTexts,
            progressString
        );
    }

    /// <summary>
    /// Turns the first run of up to four dot-separated numbers in a string into a four-part
    /// Version, with missing parts set to 0; a null or digitless string gives 0.0.0.0.
    /// </summary>
    static Version ParseVersion(
        string value
    )
    {
        System.Text.RegularExpressions.Match match =
            System.Text.RegularExpressions.Regex.Match(
                value ?? "",
                @"(\d+)(?:\.(\d+))?(?:\.(\d+))?(?:\.(\d+))?"
            );

        int[] parts = new int[4];

        for (int i = 0; i < parts.Length; i++)
        {
            if (match.Groups[i + 1].Success)
            {
                parts[i] =
                    int.Parse(match.Groups[i + 1].Value);
            }
        }

        return new Version(
            parts[0],
            parts[1],
            parts[2],
            parts[3]
        );
    }

    /// <summary>
    /// Writes one value into every non-null text in the array; the array itself must not be null,
    /// or the foreach throws.
    /// </summary>
    void SetAllTexts(
        TMP_Text[] texts,
        string value
    )
    {
        foreach (TMP_Text text in texts)
        {
            if (text == null)
            {
                continue;
            }

            text.text =
                value;
        }
    }
}
