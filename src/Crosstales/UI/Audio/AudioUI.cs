/*
 * Binds one panel of knobs, sliders, TMP and legacy texts and toggles to the AudioManager
 * singleton. Enabling the panel registers it, and it immediately receives the current values; the
 * manager then calls RefreshFromManager after every change. Control callbacks forward user input
 * to the manager's Set methods, while button methods call its step, toggle, reset and refresh
 * helpers. Every control reference is optional.
 */
namespace Crosstales.UI.Audio
{
	using UnityEngine;
	using UnityEngine.UI;

	public class AudioUI : MonoBehaviour
	{
		[Header("Volume")]
		public KnobUI.Knob volumeKnob;
		public Slider volumeSlider;

		[Header("Pitch")]
		public KnobUI.Knob pitchKnob;
		public Slider pitchSlider;

		[Header("Stereo Pan")]
		public KnobUI.Knob panKnob;
		public Slider panSlider;

		[Header("Texts (TMP)")]
		public TMPro.TMP_Text volumeTMP;
		public TMPro.TMP_Text pitchTMP;
		public TMPro.TMP_Text panTMP;

		[Header("Texts (Legacy UI)")]
		public Text volumeText;
		public Text pitchText;
		public Text panText;

		[Header("Optional")]
		public Toggle muteToggle;
		public Toggle loopToggle;

		private bool ignoreEvents;

		/// <summary>
		/// If no manager exists yet when this runs, the panel is not registered and gets no
		/// refreshes until it is enabled again.
		/// </summary>
		private void OnEnable()
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.Register(this);
			}
		}

		private void OnDisable()
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.Unregister(this);
			}
		}

		public void RefreshFromManager(float volume, float pitch, float pan, bool mute, bool loop)
		{
			// Setting slider values and toggle states raises their change events; this flag makes
			// those callbacks return, so values pushed by the manager are not sent back to it.
			ignoreEvents = true;

			if (volumeKnob != null)
				volumeKnob.SetKnobValue(volume);
			if (volumeSlider != null)
				volumeSlider.value = volume;
			string volumeLabel = Mathf.RoundToInt(volume * 100f).ToString() + "%";
			if (volumeTMP != null)
				volumeTMP.text = volumeLabel;
			if (volumeText != null)
				volumeText.text = volumeLabel;

			if (pitchKnob != null)
				pitchKnob.SetKnobValue(pitch);
			if (pitchSlider != null)
				pitchSlider.value = pitch;
			// The label shows the mapped pitch: 0.2 gives 1.0 and reads 100%.
			string pitchLabel = Mathf.RoundToInt(Mathf.Lerp(0.5f, 3f, pitch) * 100f).ToString() + "%";
			if (pitchTMP != null)
				pitchTMP.text = pitchLabel;
			if (pitchText != null)
				pitchText.text = pitchLabel;

			// The knob holds 0..1 while the slider holds the pan itself: pan 0 puts the knob at
			// 0.5.
			if (panKnob != null)
				panKnob.SetKnobValue((pan + 1f) * 0.5f);
			if (panSlider != null)
				panSlider.value = pan;
			string panLabel = Mathf.RoundToInt((pan + 1f) * 50f).ToString() + "%";
			if (panTMP != null)
				panTMP.text = panLabel;
			if (panText != null)
				panText.text = panLabel;

			if (muteToggle != null)
				muteToggle.isOn = mute;
			if (loopToggle != null)
				loopToggle.isOn = loop;

			ignoreEvents = false;
		}

		public void OnVolumeSliderChanged(float value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetVolume(value);
		}

		public void OnPitchSliderChanged(float value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetPitch(value);
		}

		public void OnPanSliderChanged(float value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetStereoPan(value);
		}

		public void OnVolumeKnobChanged(float value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetVolume(value);
		}

		public void OnPitchKnobChanged(float value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetPitch(value);
		}

		public void OnPanKnobChanged(float value)
		{
			if (ignoreEvents)
				return;
			// Converts the knob's 0..1 back to pan: 0.25 gives -0.5.
			AudioManager.Instance.SetStereoPan(Mathf.Lerp(-1f, 1f, value));
		}

		public void OnMuteChanged(bool value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetMute(value);
		}

		public void OnLoopChanged(bool value)
		{
			if (ignoreEvents)
				return;
			AudioManager.Instance.SetLoop(value);
		}

		/// <summary>
		/// The button helpers skip the ignoreEvents check because RefreshFromManager never fires
		/// them.
		/// </summary>
		public void VolumeUp()
		{
			AudioManager.Instance.IncreaseVolume(0.05f);
		}

		public void VolumeDown()
		{
			AudioManager.Instance.DecreaseVolume(0.05f);
		}

		public void PitchUp()
		{
			AudioManager.Instance.IncreasePitch(0.05f);
		}

		public void PitchDown()
		{
			AudioManager.Instance.DecreasePitch(0.05f);
		}

		public void PanLeft()
		{
			AudioManager.Instance.DecreasePan(0.05f);
		}

		public void PanRight()
		{
			AudioManager.Instance.IncreasePan(0.05f);
		}

		public void ToggleMute()
		{
			AudioManager.Instance.ToggleMute();
		}

		public void ToggleLoop()
		{
			AudioManager.Instance.ToggleLoop();
		}

		public void ResetAudio()
		{
			AudioManager.Instance.ResetSettings();
		}

		public void RefreshAudioSources()
		{
			AudioManager.Instance.RefreshAudioSources();
		}
	}
}
