/*
 * Gives this install a lasting random identifier stored under one PlayerPrefs key. Get creates a
 * GUID on first use and saves it at once, Exists checks for a stored ID without creating one, and
 * ResetID deletes it so that the next Get makes a fresh one.
 */
using UnityEngine;

public static class SRClientID
{
    private const string
        PlayerPrefsKey =
            "SR_CLIENT_ID";

    // =========================
    // GET
    // =========================

    public static string Get()
    {
        if (
            !PlayerPrefs.HasKey(
                PlayerPrefsKey
            )
        )
        {
            string newID =
                System.Guid.NewGuid()
                    .ToString();

            PlayerPrefs.SetString(
                PlayerPrefsKey,
                newID
            );

            // Saving right away writes the new ID to disk, so the same ID comes back on later
            // launches even if the app ends before the next regular save.
            PlayerPrefs.Save();

            Debug.Log(
                "Neue ClientID erzeugt: "
                + newID
            );
        }

        // Both paths read the stored value back, so callers always get what PlayerPrefs holds.
        return PlayerPrefs.GetString(
            PlayerPrefsKey
        );
    }

    // =========================
    // EXISTS
    // =========================

    public static bool Exists()
    {
        return
            PlayerPrefs.HasKey(
                PlayerPrefsKey
            );
    }

    // =========================
    // RESET
    // =========================

    public static void ResetID()
    {
        PlayerPrefs.DeleteKey(
            PlayerPrefsKey
        );

        PlayerPrefs.Save();
    }
}
