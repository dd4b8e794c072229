/*
 * Saves a Toggle's on/off state in PlayerPrefs under saveKey, restoring it on Awake and writing it
 * on every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSave : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private Toggle targetToggle;

    [Header("PlayerPrefs")]
    [SerializeField]
    private string saveKey = "ToggleState";

    private void Awake()
    {
        if (targetToggle == null)
        {
            targetToggle = GetComponent<Toggle>();
        }

        // The saved state is applied before the listener is added, so restoring it does not write
        // back. With no stored key it loads as off.
        LoadState();

        targetToggle.onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        PlayerPrefs.SetInt(saveKey, isOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void LoadState()
    {
        bool savedValue = PlayerPrefs.GetInt(saveKey, 0) == 1;

        targetToggle.isOn = savedValue;
    }

    private void OnDestroy()
    {
        if (targetToggle != null)
        {
            targetToggle.onValueChanged.RemoveListener(OnToggleChanged);
        }
    }

    public void ResetSavedState()
    {
        PlayerPrefs.DeleteKey(saveKey);
        // If the toggle was on, switching it off writes 0 again through the listener. If it was
        // already off, the key stays deleted.
        targetToggle.isOn = false;
    }
}
