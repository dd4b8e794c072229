/*
 * Holds eight band gains, pushes them into exposed AudioMixer parameters, mirrors them on optional
 * sliders and saves them in PlayerPrefs. Start loads the saved values, hooks up the sliders,
 * copies the values onto them and applies everything. After that, each slider change, Set method,
 * preset or reset writes the fields, applies them to the mixer and saves. The eight key strings
 * serve both as PlayerPrefs keys and as exposed parameter names, so the mixer must expose
 * parameters with exactly those names.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class Unity2022Equalizer : MonoBehaviour
{
    [Header("Audio Mixer")]
    [SerializeField]
    private AudioMixer mixer;

    [Header("Optional UI Sliders")]
    public Slider subBassSlider;
    public Slider bassSlider;
    public Slider lowMidSlider;
    public Slider midSlider;
    public Slider upperMidSlider;
    public Slider presenceSlider;
    public Slider trebleSlider;
    public Slider airSlider;

    [Header("Sub Bass (31 Hz)")]
    [Range(0.05f, 3f)]
    public float subBass = 1f;

    [Header("Bass (125 Hz)")]
    [Range(0.05f, 3f)]
    public float bass = 1f;

    [Header("Low Mid (250 Hz)")]
    [Range(0.05f, 3f)]
    public float lowMid = 1f;

    [Header("Mid (500 Hz)")]
    [Range(0.05f, 3f)]
    public float mid = 1f;

    [Header("Upper Mid (2 kHz)")]
    [Range(0.05f, 3f)]
    public float upperMid = 1f;

    [Header("Presence (4 kHz)")]
    [Range(0.05f, 3f)]
    public float presence = 1f;

    [Header("Treble (8 kHz)")]
    [Range(0.05f, 3f)]
    public float treble = 1f;

    [Header("Air (16 kHz)")]
    [Range(0.05f, 3f)]
    public float air = 1f;

    // ==============================
    // Saving Keys
    // ==============================

    private const string KEY_SUBBASS = "EQ_SubBass";
    private const string KEY_BASS = "EQ_Bass";
    private const string KEY_LOWMID = "EQ_LowMid";
    private const string KEY_MID = "EQ_Mid";
    private const string KEY_UPPERMID = "EQ_UpperMid";
    private const string KEY_PRESENCE = "EQ_Presence";
    private const string KEY_TREBLE = "EQ_Treble";
    private const string KEY_AIR = "EQ_Air";

    // ==============================
    // Lifecycle
    // ==============================

    void Start()
    {
        // Listeners are attached before the sliders are synced. Setting each slider's value
        // therefore fires its Set method, which applies and saves once per changed slider. The
        // final ApplyEQ covers bands that have no slider.
        LoadEQ();
        SetupSliderEvents();
        SyncSlidersToValues();
        ApplyEQ();
    }

    void OnValidate()
    {
        // Runs on Inspector edits and pushes the changes to the mixer without saving them.
        ApplyEQ();
    }

    void OnApplicationQuit()
    {
        // A last save on quit; the setters already save after each change.
        SaveEQ();
    }

    // ==============================
    // UI Slider Setup
    // ==============================

    void SetupSliderEvents()
    {
        // Slider events pass the new value straight into the field, so each slider's own range
        // sets the limits; the Range attributes only limit the Inspector.
        if (subBassSlider != null)
            subBassSlider.onValueChanged.AddListener(SetSubBass);

        if (bassSlider != null)
            bassSlider.onValueChanged.AddListener(SetBass);

        if (lowMidSlider != null)
            lowMidSlider.onValueChanged.AddListener(SetLowMid);

        if (midSlider != null)
            midSlider.onValueChanged.AddListener(SetMid);

        if (upperMidSlider != null)
            upperMidSlider.onValueChanged.AddListener(SetUpperMid);

        if (presenceSlider != null)
            presenceSlider.onValueChanged.AddListener(SetPresence);

        if (trebleSlider != null)
            trebleSlider.onValueChanged.AddListener(SetTreble);

        if (airSlider != null)
            airSlider.onValueChanged.AddListener(SetAir);
    }

    void SyncSlidersToValues()
    {
        if (subBassSlider != null)
            subBassSlider.value = subBass;

        if (bassSlider != null)
            bassSlider.value = bass;

        if (lowMidSlider != null)
            lowMidSlider.value = lowMid;

        if (midSlider != null)
            midSlider.value = mid;

        if (upperMidSlider != null)
            upperMidSlider.value = upperMid;

        if (presenceSlider != null)
            presenceSlider.value = presence;

        if (trebleSlider != null)
            trebleSlider.value = treble;

        if (airSlider != null)
            airSlider.value = air;
    }

    // ==============================
    // Save / Load
    // ==============================

    public void SaveEQ()
    {
        // PlayerPrefs.Save writes to disk, and the setters call it after every slider change.
        PlayerPrefs.SetFloat(KEY_SUBBASS, subBass);
        PlayerPrefs.SetFloat(KEY_BASS, bass);
        PlayerPrefs.SetFloat(KEY_LOWMID, lowMid);
        PlayerPrefs.SetFloat(KEY_MID, mid);
        PlayerPrefs.SetFloat(KEY_UPPERMID, upperMid);
        PlayerPrefs.SetFloat(KEY_PRESENCE, presence);
        PlayerPrefs.SetFloat(KEY_TREBLE, treble);
        PlayerPrefs.SetFloat(KEY_AIR, air);

        PlayerPrefs.Save();
    }

    public void LoadEQ()
    {
        // Missing keys fall back to 1, which matches the flat reset values.
        subBass = PlayerPrefs.GetFloat(KEY_SUBBASS, 1f);
        bass = PlayerPrefs.GetFloat(KEY_BASS, 1f);
        lowMid = PlayerPrefs.GetFloat(KEY_LOWMID, 1f);
        mid = PlayerPrefs.GetFloat(KEY_MID, 1f);
        upperMid = PlayerPrefs.GetFloat(KEY_UPPERMID, 1f);
        presence = PlayerPrefs.GetFloat(KEY_PRESENCE, 1f);
        treble = PlayerPrefs.GetFloat(KEY_TREBLE, 1f);
        air = PlayerPrefs.GetFloat(KEY_AIR, 1f);
    }

    public void DeleteSavedEQ()
    {
        // ResetEQ saves the flat values again, so afterwards the keys exist and hold 1.
        PlayerPrefs.DeleteKey(KEY_SUBBASS);
        PlayerPrefs.DeleteKey(KEY_BASS);
        PlayerPrefs.DeleteKey(KEY_LOWMID);
        PlayerPrefs.DeleteKey(KEY_MID);
        PlayerPrefs.DeleteKey(KEY_UPPERMID);
        PlayerPrefs.DeleteKey(KEY_PRESENCE);
        PlayerPrefs.DeleteKey(KEY_TREBLE);
        PlayerPrefs.DeleteKey(KEY_AIR);

        ResetEQ();
    }

    // ==============================
    // Apply EQ
    // ==============================

    public void ApplyEQ()
    {
        if (mixer == null)
            return;

        // Values go to the mixer unchanged, so the exposed parameters receive 0.05 to 3 exactly as
        // the Inspector shows them. SetFloat returns false and applies nothing for a name the
        // mixer does not expose.
        mixer.SetFloat(KEY_SUBBASS, subBass);
        mixer.SetFloat(KEY_BASS, bass);
        mixer.SetFloat(KEY_LOWMID, lowMid);
        mixer.SetFloat(KEY_MID, mid);
        mixer.SetFloat(KEY_UPPERMID, upperMid);
        mixer.SetFloat(KEY_PRESENCE, presence);
        mixer.SetFloat(KEY_TREBLE, treble);
        mixer.SetFloat(KEY_AIR, air);
    }

    // ==============================
    // Slider Methods
    // ==============================

    public void SetSubBass(float value)
    {
        // Each setter updates one field, then applies and saves all eight, so one slider move
        // writes every key.
        subBass = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetBass(float value)
    {
        bass = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetLowMid(float value)
    {
        lowMid = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetMid(float value)
    {
        mid = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetUpperMid(float value)
    {
        upperMid = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetPresence(float value)
    {
        presence = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetTreble(float value)
    {
        treble = value;
        ApplyEQ();
        SaveEQ();
    }

    public void SetAir(float value)
    {
        air = value;
        ApplyEQ();
        SaveEQ();
    }

    public void ResetEQ()
    {
        subBass = 1f;
        bass = 1f;
        lowMid = 1f;
        mid = 1f;
        upperMid = 1f;
        presence = 1f;
        treble = 1f;
        air = 1f;

        // Syncing the sliders here fires their listeners, which apply and save again for each
        // slider whose value changed.
        ApplyEQ();
        SyncSlidersToValues();
        SaveEQ();
    }

    // ==============================
    // Presets
    // ==============================

    public void PresetFlat()
    {
        // Flat is the same as reset, with every band at 1.
        ResetEQ();
    }

    public void PresetBassBoost()
    {
        // Every preset value lies inside the 0.05..3 Range used in the Inspector.
        subBass = 2.5f;
        bass = 2.0f;
        lowMid = 1.2f;
        mid = 1f;
        upperMid = 1f;
        presence = 1f;
        treble = 1.1f;
        air = 1.1f;

        // This is the same apply, sync and save sequence as ResetEQ, and every preset uses it.
        ApplyEQ();
        SyncSlidersToValues();
        SaveEQ();
    }

    public void PresetVShape()
    {
        // Raises both ends and cuts the mids, with the lowest cut at 0.6 for mid.
        subBass = 2.2f;
        bass = 2.0f;
        lowMid = 0.8f;
        mid = 0.6f;
        upperMid = 0.8f;
        presence = 1.8f;
        treble = 2.2f;
        air = 2.0f;

        ApplyEQ();
        SyncSlidersToValues();
        SaveEQ();
    }

    public void PresetVocalBoost()
    {
        subBass = 0.8f;
        bass = 0.9f;
        lowMid = 1.2f;
        // Lifts the mid-range bands, peaking at 2.5 for upperMid, and lowers the two bass bands
        // slightly.
        mid = 2.0f;
        upperMid = 2.5f;
        presence = 2.0f;
        treble = 1.2f;
        air = 1.0f;

        ApplyEQ();
        SyncSlidersToValues();
        SaveEQ();
    }

    public void PresetTrebleBoost()
    {
        subBass = 1f;
        bass = 1f;
        lowMid = 1f;
        mid = 1.2f;
        upperMid = 1.8f;
        presence = 2.2f;
        // Gains rise steadily from mid upward, peaking at 2.8 for treble.
        treble = 2.8f;
        air = 2.4f;

        ApplyEQ();
        SyncSlidersToValues();
        SaveEQ();
    }
}
