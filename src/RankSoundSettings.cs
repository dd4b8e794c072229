/*
 * Binds a toggle to the ranking system's rank-up sound setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankSoundSettings : MonoBehaviour
{
    [SerializeField]
    private Toggle soundToggle;

    private void Start()
    {
        // The toggle is set before the listener is added, so loading the saved value does not
        // write it straight back.
        soundToggle.isOn =
            UserRankingSystem.Instance
            .IsRankUpSoundEnabled();

        soundToggle.onValueChanged.AddListener(
            OnToggleChanged
        );
    }

    private void OnToggleChanged(bool value)
    {
        UserRankingSystem.Instance
            .SetRankUpSoundEnabled(value);
    }
}
