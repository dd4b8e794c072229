/*
 * Keeps a TMP dropdown's option labels in step with the active I2 Localization language. While
 * enabled it listens for the localize event and rebuilds the labels. Each refresh resizes the
 * option list to match localizationTerms one-to-one, writes each term's translation, restores the
 * previous selection within range, and asks ProfileManager to refresh its texts. GetLocalizedText
 * gives the translation for one index.
 */
using I2.Loc;

using TMPro;
using UnityEngine;

public class LocalizedDropdown
    : MonoBehaviour
{
    [Header("Dropdown")]
    [SerializeField]
    private TMP_Dropdown dropdown;

    [Header(
        "I2 Terms (gleiche Reihenfolge wie die Optionen)")]
    [SerializeField]
    private string[] localizationTerms;

    private void OnEnable()
    {
        LocalizationManager
            .OnLocalizeEvent
            +=
            RefreshDropdown;

        // Runs once immediately so the labels match a language that changed while this component
        // was disabled and not listening.
        RefreshDropdown();
    }

    private void OnDisable()
    {
        LocalizationManager
            .OnLocalizeEvent
            -=
            RefreshDropdown;
    }

    public void RefreshDropdown()
    {
        if (dropdown == null)
            return;

        if (localizationTerms == null ||
            localizationTerms.Length == 0)
            return;

        // Saved before resizing so the user's choice survives, then clamped back into range below.
        int selectedIndex =
            dropdown.value;

        while (
            dropdown.options.Count
            <
            localizationTerms.Length
        )
        {
            dropdown.options.Add(
                new TMP_Dropdown.OptionData()
            );
        }

        // Removes surplus options from the end, so earlier options keep their index positions.
        while (
            dropdown.options.Count
            >
            localizationTerms.Length
        )
        {
            dropdown.options.RemoveAt(
                dropdown.options.Count - 1
            );
        }

        for (
            int i = 0;
            i < localizationTerms.Length;
            i++
        )
        {
            dropdown
                .options[i]
                .text =

                LocalizationManager
                    .GetTranslation(
                        localizationTerms[i]
                    );
        }

        // Example: with 3 terms and a saved index of 5, the value becomes 2.
        dropdown.value =
            Mathf.Clamp(
                selectedIndex,
                0,
                dropdown.options.Count - 1
            );

        dropdown.RefreshShownValue();

        if (
            ProfileManager.Instance != null
        )
        {
            ProfileManager
                .Instance
                .RefreshLocalizedTexts();
        }

        Debug.Log(

            "LocalizedDropdown: option0=" +

            dropdown.options[0].text +

            "  option1=" +

            (dropdown.options.Count > 1 ? dropdown.options[1].text : "")

        );
    }

    /// <summary>
    /// Returns an empty string for null terms or an out-of-range index.
    /// </summary>
    public string GetLocalizedText(
        int index
    )
    {
        if (
            localizationTerms == null
        )
            return "";

        if (
            index < 0
            ||
            index >= localizationTerms.Length
        )
            return "";

        return
            LocalizationManager
                .GetTranslation(
                    localizationTerms[index]
                );
    }
}
