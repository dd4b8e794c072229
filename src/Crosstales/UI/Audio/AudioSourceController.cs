/*
 * Drives a set of AudioSources directly from knobs, sliders and texts, without the manager,
 * keeping volume, 0..1 pitch and pan in public fields. Start finds the sources, loads the saved
 * volume, pitch and pan, writes them into the controls and sets a flag. From then on, Update reads
 * the first knob of each kind every frame and applies the values. Every apply writes the values
 * back into all knobs and sliders, stores the three values in PlayerPrefs and rewrites the
 * percentage labels.
 */
namespace Crosstales.UI.Audio
{
	using UnityEngine;
	using UnityEngine.UI;

	public class AudioSourceController : MonoBehaviour
	{
		public AudioSource[] AudioSources;
		public bool Mute;
		public bool Loop;

		[Range(-1f, 1f)]
		public float StereoPan;

		[Header("Knobs")]
		public KnobUI.Knob[] VolumeKnobs;
		public KnobUI.Knob[] PitchKnobs;
		public KnobUI.Knob[] PanKnobs;

		[Header("Slider (optional)")]
		public Slider[] VolumeSliders;
		public Slider[] PitchSliders;
		public Slider[] PanSliders;

		[Header("UI Text")]
		public Text[] VolumeTexts;
		public Text[] PitchTexts;
		public Text[] StereoPanTexts;

		[Header("Audio Sources")]
		public bool FindAllAudioSourcesOnStart = true;

		[Header("Settings")]
		public bool ResetAudioSourcesOnStart = true;

		[Range(0f, 1f)]
		public float Volume = 1f;

		[Range(0f, 1f)]
		public float PitchKnobValue = 0.2f;

		/// <summary>
		/// These are the same key strings AudioManager uses, so both share stored volume, pitch and
		/// pan; mute and loop are not stored here.
		/// </summary>
		private const string VolumeKey = "MasterVolume";
		private const string PitchKey = "MasterPitch";
		private const string PanKey = "MasterPan";

		private bool initialized;

		private void Start()
		{
			if (FindAllAudioSourcesOnStart)
			{
				FindAllAudioSources();
			}
			Volume = PlayerPrefs.GetFloat(VolumeKey, 1f);
			PitchKnobValue = PlayerPrefs.GetFloat(PitchKey, 0.2f);
			StereoPan = PlayerPrefs.GetFloat(PanKey, 0f);
			SyncUI();
			if (ResetAudioSourcesOnStart)
				ResetAllAudioSources();
			// Set last so Update cannot read the knobs before SyncUI has loaded the saved values
			// into them; otherwise the knobs' own values would overwrite the saved ones.
			initialized = true;
		}

		private void Update()
		{
			if (!initialized)
				return;

			// Only the first knob of each array is read; the others follow it through SyncUI
			// inside ApplyAudio.
			if (VolumeKnobs != null && VolumeKnobs.Length != 0 && VolumeKnobs[0] != null)
			{
				Volume = VolumeKnobs[0].getKnobValue();
			}
			if (PitchKnobs != null && PitchKnobs.Length != 0 && PitchKnobs[0] != null)
			{
				PitchKnobValue = PitchKnobs[0].getKnobValue();
			}
			if (PanKnobs != null && PanKnobs.Length != 0 && PanKnobs[0] != null)
			{
				// The knob's 0..1 becomes pan -1..1: a knob at 0.5 gives pan 0.
				StereoPan = Mathf.Lerp(-1f, 1f, PanKnobs[0].getKnobValue());
			}
			ApplyAudio();
		}

		private void SyncUI()
		{
			if (VolumeKnobs != null)
			{
				foreach (KnobUI.Knob knob in VolumeKnobs)
				{
					if (knob)
						knob.SetKnobValue(Volume);
				}
			}
			if (PitchKnobs != null)
			{
				foreach (KnobUI.Knob knob in PitchKnobs)
				{
					if (knob)
						knob.SetKnobValue(PitchKnobValue);
				}
			}
			// Pan knobs hold 0..1: pan -1 gives 0 and pan 0 gives 0.5. Pan sliders hold the pan itself.
			if (PanKnobs != null)
			{
				foreach (KnobUI.Knob knob in PanKnobs)
				{
					if (knob)
						knob.SetKnobValue((StereoPan + 1f) * 0.5f);
				}
			}
			if (VolumeSliders != null)
			{
				foreach (Slider slider in VolumeSliders)
				{
					if (slider)
						slider.value = Volume;
				}
			}
			if (PitchSliders != null)
			{
				foreach (Slider slider in PitchSliders)
				{
					if (slider)
						slider.value = PitchKnobValue;
				}
			}
			if (PanSliders != null)
			{
				foreach (Slider slider in PanSliders)
				{
					if (slider)
						slider.value = StereoPan;
				}
			}
		}

		private void ApplyAudio()
		{
			float actualPitch = Mathf.Lerp(0.5f, 3f, PitchKnobValue);
			if (AudioSources != null)
			{
				foreach (AudioSource source in AudioSources)
				{
					if (source)
					{
						source.mute = Mute;
						source.loop = Loop;
						source.volume = Volume;
						source.pitch = actualPitch;
						source.panStereo = StereoPan;
					}
				}
			}
			// Values are set in PlayerPrefs here but not flushed with Save.
			PlayerPrefs.SetFloat(VolumeKey, Volume);
			PlayerPrefs.SetFloat(PitchKey, PitchKnobValue);
			PlayerPrefs.SetFloat(PanKey, StereoPan);
			SyncUI();
			UpdateUI();
		}

		private void UpdateUI()
		{
			string volumeLabel, pitchLabel, panLabel;
			// Example: volume 0.75 gives 75%; pitch 0.2 gives 0.5 + 2.5 × 0.2 = 1.0, shown as
			// 100%; pan -1, 0 and 1 give 0%, 50% and 100%.
			int percent = Mathf.RoundToInt(Volume * 100f);
			volumeLabel = percent.ToString() + "%";
			percent = Mathf.RoundToInt(Mathf.Lerp(0.5f, 3f, PitchKnobValue) * 100f);
			pitchLabel = percent.ToString() + "%";
			percent = Mathf.RoundToInt((StereoPan + 1f) * 50f);
			panLabel = percent.ToString() + "%";

			if (VolumeTexts != null)
			{
				foreach (Text text in VolumeTexts)
				{
					if (text)
						text.text = volumeLabel;
				}
			}
			if (PitchTexts != null)
			{
				foreach (Text text in PitchTexts)
				{
					if (text)
						text.text = pitchLabel;
				}
			}
			if (StereoPanTexts != null)
			{
				foreach (Text text in StereoPanTexts)
				{
					if (text)
						text.text = panLabel;
				}
			}
		}

		/// <summary>
		/// Each UI event handler sets one field and runs the full apply, including the write-back
		/// to every control.
		/// </summary>
		public void VolumeChanged(float value)
		{
			Volume = value;
			ApplyAudio();
		}

		public void PitchChanged(float value)
		{
			PitchKnobValue = value;
			ApplyAudio();
		}

		public void StereoPanChanged(float value)
		{
			StereoPan = value;
			ApplyAudio();
		}

		public void MuteEnabled(bool enabled)
		{
			Mute = enabled;
			ApplyAudio();
		}

		public void LoopEnabled(bool enabled)
		{
			Loop = enabled;
			ApplyAudio();
		}

		public void FindAllAudioSources()
		{
			AudioSources = FindObjectsOfType<AudioSource>();
		}

		/// <summary>
		/// Applies the current fields as they stand; nothing is reset to defaults.
		/// </summary>
		public void ResetAllAudioSources()
		{
			ApplyAudio();
		}

		public void RefreshAudioSources()
		{
			FindAllAudioSources();
			ApplyAudio();
		}
	}
}
