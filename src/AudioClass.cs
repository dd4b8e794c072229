/*
 * Binds two knobs to an AudioSource. OnEnable restores the saved knob positions, then each frame
 * Update applies volume and pitch, saves both positions and refreshes the optional percentage
 * labels.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AudioClass : MonoBehaviour
{
    [SerializeField] private KnobUI.Knob volume_knob;
    [SerializeField] private KnobUI.Knob pitch_knob;

    [SerializeField] private AudioSource audio_source;

    [Header("UI Text")]
    [SerializeField] private Text volumeText;
    [SerializeField] private Text pitchText;

    private const string VolumeKey = "AudioKnobVolume";
    private const string PitchKey = "AudioKnobPitch";

    private void OnEnable()
    {
        float savedVolume = PlayerPrefs.GetFloat(VolumeKey, 1f);
        float savedPitch = PlayerPrefs.GetFloat(PitchKey, 0.2f);

        volume_knob.SetKnobValue(savedVolume);
        pitch_knob.SetKnobValue(savedPitch);
    }

    private void Update()
    {
        float volume = volume_knob.getKnobValue();
        float pitch = pitch_knob.getKnobValue();

        audio_source.volume = volume;
        // Lerp clamps the knob value to 0–1 and maps it to a pitch of 0.5–3, so the default 0.2
        // gives 0.5 + 2.5 × 0.2 = 1.0, shown as 100%.
        audio_source.pitch = Mathf.Lerp(0.5f, 3f, pitch);

        // The raw knob positions are saved rather than the mapped pitch, matching what OnEnable
        // feeds back into the knobs.
        PlayerPrefs.SetFloat(VolumeKey, volume);
        PlayerPrefs.SetFloat(PitchKey, pitch);

        if (volumeText != null)
            volumeText.text = Mathf.RoundToInt(volume * 100f) + "%";

        if (pitchText != null)
            pitchText.text = Mathf.RoundToInt(audio_source.pitch * 100f) + "%";
    }
}
