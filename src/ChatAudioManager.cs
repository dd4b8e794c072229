/*
 * Plays short one-shot chat sounds through one 2D AudioSource and keeps a volume and mute setting
 * saved in PlayerPrefs. Awake makes the first instance the static Instance, keeps it across scene
 * loads and restores both settings. Other code then calls the Play methods, which all pass through
 * one private Play that skips silently when muted or when that clip is unassigned. SetVolume,
 * SetMuted and ResetAudioSettings each write PlayerPrefs and save at once, so the values survive a
 * restart.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ChatAudioManager : MonoBehaviour
{
    public static ChatAudioManager Instance;

    [Header("Audio Clips")]
    [SerializeField]
    private AudioClip messageSound;

    [SerializeField]
    private AudioClip djMessageSound;

    [SerializeField]
    private AudioClip mentionSound;

    [SerializeField]
    private AudioClip systemSound;

    [SerializeField]
    private AudioClip requestPopupSound;

    [SerializeField]
    private bool muted = false;

    private AudioSource audioSource;

    private const string PREF_MUTED = "CHAT_MUTED";
    private const string PREF_VOLUME = "CHAT_VOLUME";

    private void Awake()
    {
        // A second copy destroys its own GameObject before touching Instance, so only the first
        // one survives.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);

        audioSource =
            GetComponent<AudioSource>();

        audioSource.playOnAwake = false;
        audioSource.loop = false;

        // 0 makes the source fully 2D, so camera position does not change loudness.
        audioSource.spatialBlend = 0f;

        // Saved values override whatever the inspector set; with no saved key, volume is 1 and
        // muted is false.
        volume =
            PlayerPrefs.GetFloat(
                PREF_VOLUME,
                1f
            );

        muted =
            PlayerPrefs.GetInt(
                PREF_MUTED,
                0
            ) == 1;
    }

    [Header("Audio Settings")]
    [SerializeField]
    [Range(0f, 1f)]
    private float volume = 1f;

    // VOLUME

    public void SetVolume(float value)
    {
        // Out-of-range input is clamped before saving, e.g. 1.4 becomes 1 and -0.2 becomes 0.
        volume =
            Mathf.Clamp01(value);

        PlayerPrefs.SetFloat(
            PREF_VOLUME,
            volume
        );

        PlayerPrefs.Save();
    }

    public float GetVolume()
    {
        return volume;
    }

    // MUTE

    public void SetMuted(bool value)
    {
        muted = value;

        PlayerPrefs.SetInt(
            PREF_MUTED,
            value ? 1 : 0
        );

        PlayerPrefs.Save();
    }

    public bool IsMuted()
    {
        return muted;
    }

    // PLAY

    private void Play(AudioClip clip)
    {
        if (muted)
        {
            return;
        }

        if (clip == null)
        {
            return;
        }

        // Volume is passed as the one-shot scale, so it applies per sound and overlapping sounds
        // are not cut off.
        audioSource.PlayOneShot(
            clip,
            volume
        );
    }

    public void PlayMessage()
    {
        Play(messageSound);
    }

    public void PlayDJMessage()
    {
        Play(djMessageSound);
    }

    public void PlayMention()
    {
        Play(mentionSound);
    }

    public void PlaySystem()
    {
        Play(systemSound);
    }

    public void PlayRequestPopup()
    {
        Play(requestPopupSound);
    }

    // RESET

    public void ResetAudioSettings()
    {
        volume = 1f;
        muted = false;

        // The keys are deleted rather than overwritten, so the next Awake falls back to the
        // defaults of 1 and unmuted.
        PlayerPrefs.DeleteKey(
            PREF_VOLUME
        );

        PlayerPrefs.DeleteKey(
            PREF_MUTED
        );

        PlayerPrefs.Save();
    }
}
