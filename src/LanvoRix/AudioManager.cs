/*
 * Plays background music and sound effects through the AudioSource this singleton requires. Music
 * starts and stops on that component, and effects play on it as one-shots or at world positions,
 * gated by SFXEnabled. Mute and Unmute save and restore that gate. Volume fades run as one tracked
 * coroutine on any given AudioSource.
 */
using UnityEngine;
using IXBERO.Core;
using System.Collections;
using System.Collections.Generic;

namespace LanvoRix
{
	[RequireComponent(typeof(AudioSource))]
	public abstract class AudioManager<T> : SingletonMonobehaviour<T> where T : AudioManager<T>
	{
		bool MusicEnabled { get; set; }
		bool SFXEnabled { get; set; }
		bool _sfxSetting;
		bool _muted;

		AudioSource _audio;

		/// <summary>
		/// _audio is assigned here, so every other member needs Awake to have run first.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_audio = GetComponent<AudioSource>();
		}

		public void Mute()
		{
			if (MusicEnabled)
				_audio.Stop();

			// Unmute restores the SFX setting from before the first Mute; a second Mute keeps it.
			if (!_muted)
				_sfxSetting = SFXEnabled;
			_muted = true;
			SFXEnabled = false;
		}

		public void Unmute()
		{
			if (MusicEnabled)
				_audio.Play();

			SFXEnabled = _sfxSetting;
			_muted = false;
		}

		public void EnableMusic(bool enabled)
		{
			MusicEnabled = enabled;

			// Play or Stop runs only when the wanted state differs from the current one, so
			// enabling music that is already playing does not restart it.
			if (_audio.isPlaying != enabled)
			{
				if (enabled)
					_audio.Play();
				else
					_audio.Stop();
			}
		}

		public void EnableSFX(bool enabled)
		{
			SFXEnabled = enabled;
		}

		public void PlayConstruct(Building b)
		{
			PlayClipAtPoint(b.constructionSound, b);
		}

		public void PlayDemolish(Building b)
		{
			PlayClipAtPoint(b.demolishSound, b);
		}

		public void PlaySpeedup(Building b)
		{
			PlayClipAtPoint(b.speedUpSound, b);
		}

		public void PlayUpgrade(UpgradableBuilding b)
		{
			PlayClipAtPoint(b.upgradeSound, b);
		}

		public void PlayAchievementCompleted(AchievementDefinition def)
		{
			PlayClip(def.AchievementCompletedSound);
		}

		public void PlayClip(AudioClip clip)
		{
			if (SFXEnabled)
				_audio.PlayOneShot(clip);
		}

        Coroutine _fadeLoop;
		public void FadeIn(AudioSource source, float fadeInSpeed)
		{
			// Fade in is skipped while effects are off, but fade out is not.
			if (!SFXEnabled)
				return;

			// Only one fade runs at a time; the next one starts from whatever volume the stopped
			// fade reached.
			StopFadeLoop();
			_fadeLoop = StartCoroutine(FadeLoop(source, 1, fadeInSpeed));
		}

		public void FadeOut(AudioSource source, float fadeOutSpeed)
		{
			StopFadeLoop();
			_fadeLoop = StartCoroutine(FadeLoop(source, 0, fadeOutSpeed));
		}

		public void StopFadeLoop()
		{
            if (_fadeLoop != null)
			    StopCoroutine(_fadeLoop);
		}

		protected void PlayClipAtPoint(AudioClip clip, MonoBehaviour thing)
		{
			PlayClipAtPoint(clip, thing.transform.position);
		}

		protected void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			PlayClipAtPoint(clip, position, 1f);
		}

		protected void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			// A null clip plays nothing.
			if (SFXEnabled && clip != null)
				AudioSource.PlayClipAtPoint(clip, position, volume);
		}

		IEnumerator FadeLoop(AudioSource source, float to, float speed)
		{
			float progress = 0;

			if (to > 0) source.Play();

			while (Mathf.Abs(source.volume - to) > 0)
			{
				// Progress grows by speed per second as the lerp factor; at 1 the volume equals
				// the target and the loop ends, e.g. speed 2 at 0.1 s frames takes five frames.
				progress += speed * Time.deltaTime;

				source.volume = Mathf.Lerp(source.volume, to, progress);
				yield return null;
			}

			if (to == 0) source.Stop();
		}
	}
}
