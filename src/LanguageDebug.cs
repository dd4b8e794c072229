/*
 * Logs the current I2 Localization language when TestLanguage is called.
 */
using UnityEngine;

public class LanguageDebug : MonoBehaviour
{
    public void TestLanguage()
    {
        Debug.Log(
            "Current Language = " +
            I2.Loc.LocalizationManager.CurrentLanguage
        );
    }
}
