/*
 * Holds the inspector references for one profile layout: edit inputs, display texts, avatar
 * previews and button containers, and action buttons. ProfileManager fills, reads and wires every
 * array, skipping null entries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfileUIGroup : MonoBehaviour
{
    [Header("Editable Inputs")]
    public TMP_InputField[] usernameInputs;
    public TMP_InputField[] ageInputs;
    public TMP_InputField[] dutyTimeInputs;
    public TMP_Dropdown[] genderDropdowns;

    [Header("Display Outputs")]
    public TMP_Text[] usernameTexts;
    public TMP_Text[] ageTexts;
    public TMP_Text[] genderTexts;
    public TMP_Text[] dutyTimeTexts;

    [Header("Avatar Selection")]
    public Image[] selectedAvatarPreviews;
    /// <summary>
    /// Each container gets one instantiated button per avatar sprite when ProfileManager starts.
    /// </summary>
    public Transform[] avatarButtonContainers;

    [Header("Current Avatar Displays")]
    public Image[] currentAvatarDisplays;

    [Header("Actions")]
    public Button[] saveProfileButtons;
    public Button[] resetButtons;
    public Button[] deleteProfileButtons;
}
