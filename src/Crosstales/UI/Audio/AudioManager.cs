/*
 * Keeps one audio manager alive across scene loads. It holds volume, pitch, stereo pan, mute and
 * loop, stores them in PlayerPrefs, and pushes them to a set of AudioSources and to registered
 * AudioUI panels. Awake loads the saved values, and Start gathers the sources and applies them.
 * After that, each Set method clamps its input, skips unchanged values, then saves, applies to the
 * sources and refreshes every panel, in that order.
 */
namespace Crosstales.UI.Audio
{
	using System.Collections.Generic;
	using UnityEngine;

	public class AudioManager : MonoBehaviour
	{
		[SerializeField]
		private AudioSource[] audioSources;

		[Range(-1f, 1f)]
		[SerializeField]
		private float stereoPan;

		[SerializeField]
		private bool mute;

		[SerializeField]
		private bool loop;

		/// <summary>
		/// These key strings match the ones in AudioSourceController, so both classes read and
		/// write the same stored volume, pitch and pan.
		/// </summary>
		private const string VolumeKey = "MasterVolume";
		private const string PitchKey = "MasterPitch";
		private const string PanKey = "MasterPan";
		private const string MuteKey = "MasterMute";
		private const string LoopKey = "MasterLoop";

		public static AudioManager Instance { get; private set; }

		public float Volume
		{
			get { return volume; }
		}

		public float Pitch
		{
			get { return pitch; }
		}

		public float StereoPan
		{
			get { return stereoPan; }
		}

		public bool Mute
		{
			get { return mute; }
		}

		public bool Loop
		{
			get { return loop; }
		}

		[Header("Audio Sources")]
		[SerializeField]
		private bool findAllAudioSourcesOnStart = true;

		[Header("Settings")]
		[Range(0f, 1f)]
		[SerializeField]
		private float volume = 1f;

		[Range(0f, 1f)]
		[SerializeField]
		private float pitch = 0.2f;

		private readonly List<AudioUI> registeredUI = new List<AudioUI>();

		private void Awake()
		{
			// A second manager destroys its own GameObject and returns, so the first instance and
			// the settings it loaded stay in use.
			if (Instance != null && Instance != this)
			{
				Destroy(gameObject);
				return;
			}
			Instance = this;
			DontDestroyOnLoad(gameObject);
			// Saved values are loaded before any UI registers or the first apply, so sources and UI
			// never start at the inspector values.
			LoadSettings();
		}

		private void Start()
		{
			if (findAllAudioSourcesOnStart)
			{
				RefreshAudioSources();
			}
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void Register(AudioUI ui)
		{
			if (ui == null)
				return;

			// Duplicates are ignored, but the panel still gets the current values at once.
			if (!registeredUI.Contains(ui))
			{
				registeredUI.Add(ui);
			}
			ui.RefreshFromManager(volume, pitch, stereoPan, mute, loop);
		}

		public void Unregister(AudioUI ui)
		{
			if (ui == null)
				return;

			registeredUI.Remove(ui);
		}

		public void RefreshAudioSources()
		{
			// Replaces the array with the AudioSources found at this moment; sources created later
			// need another call.
			audioSources = FindObjectsOfType<AudioSource>();
			ApplyToAudioSources();
		}

		public void SetVolume(float value)
		{
			value = Mathf.Clamp01(value);
			// Returning early on an unchanged value avoids rewriting prefs and also ends the loop
			// when a UI callback reports back the value it was just given.
			if (Mathf.Approximately(volume, value))
				return;

			volume = value;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void SetPitch(float value)
		{
			value = Mathf.Clamp01(value);
			if (Mathf.Approximately(pitch, value))
				return;

			pitch = value;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void SetStereoPan(float value)
		{
			value = Mathf.Clamp(value, -1f, 1f);
			if (Mathf.Approximately(stereoPan, value))
				return;

			stereoPan = value;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void SetMute(bool value)
		{
			if (mute == value)
				return;

			mute = value;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void SetLoop(bool value)
		{
			if (loop == value)
				return;

			loop = value;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		private void ApplyToAudioSources()
		{
			// Maps 0..1 onto 0.5..3: pitch 0.2 gives 0.5 + 2.5 × 0.2 = 1.0.
			float actualPitch = Mathf.Lerp(0.5f, 3f, pitch);
			foreach (AudioSource source in audioSources)
			{
				if (source == null)
					continue;

				source.volume = volume;
				source.pitch = actualPitch;
				source.panStereo = stereoPan;
				source.mute = mute;
				source.loop = loop;
			}
		}

		private void RefreshAllUI()
		{
			// Walks backward so RemoveAt never shifts an unvisited entry; destroyed panels compare
			// equal to null and are dropped here.
			for (int i = registeredUI.Count - 1; i >= 0; i--)
			{
				if (registeredUI[i] == null)
				{
					registeredUI.RemoveAt(i);
				}
				else
				{
					registeredUI[i].RefreshFromManager(volume, pitch, stereoPan, mute, loop);
				}
			}
		}

		/// <summary>
		/// All five values are written on any single change, and Save flushes them.
		/// </summary>
		private void SaveSettings()
		{
			PlayerPrefs.SetFloat(VolumeKey, volume);
			PlayerPrefs.SetFloat(PitchKey, pitch);
			PlayerPrefs.SetFloat(PanKey, stereoPan);
			PlayerPrefs.SetInt(MuteKey, mute ? 1 : 0);
			PlayerPrefs.SetInt(LoopKey, loop ? 1 : 0);
			PlayerPrefs.Save();
		}

		private void LoadSettings()
		{
			// These defaults match the field initializers and ResetSettings.
			volume = PlayerPrefs.GetFloat(VolumeKey, 1f);
			pitch = PlayerPrefs.GetFloat(PitchKey, 0.2f);
			stereoPan = PlayerPrefs.GetFloat(PanKey, 0f);
			mute = PlayerPrefs.GetInt(MuteKey, 0) == 1;
			loop = PlayerPrefs.GetInt(LoopKey, 0) == 1;
		}

		public void ToggleMute()
		{
			SetMute(!mute);
		}

		public void ToggleLoop()
		{
			SetLoop(!loop);
		}

		public void IncreaseVolume(float step = 0.05f)
		{
			// SetVolume clamps the sum, so 0.98 + 0.05 ends at 1.
			SetVolume(volume + step);
		}

		public void DecreaseVolume(float step = 0.05f)
		{
			SetVolume(volume - step);
		}

		public void IncreasePitch(float step = 0.05f)
		{
			SetPitch(pitch + step);
		}

		public void DecreasePitch(float step = 0.05f)
		{
			SetPitch(pitch - step);
		}

		public void IncreasePan(float step = 0.05f)
		{
			SetStereoPan(stereoPan + step);
		}

		public void DecreasePan(float step = 0.05f)
		{
			SetStereoPan(stereoPan - step);
		}

		public void ResetSettings()
		{
			// Writes the fields directly instead of through the Set methods, so the save, apply
			// and refresh still run when the values were already at their defaults.
			volume = 1f;
			pitch = 0.2f;
			stereoPan = 0f;
			mute = false;
			loop = false;
			SaveSettings();
			ApplyToAudioSources();
			RefreshAllUI();
		}

		public void ForceRefresh()
		{
			RefreshAudioSources();
			RefreshAllUI();
		}
	}
}
