using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sound events. A sound event is named by its sound id; its clip is the asset
/// of that name. A sound from a world source plays on an audio source at the source's position
/// and can be stopped by source; a sound without one is a UI sound. Sounds asked for through
/// SVEngineNotifications.Sound and Sound3D are played too. Sound effects are muted by the player's
/// setting (PlayerPrefs "mutesfx", "mutemusic" for music); a muted sound is not started.
/// Finished sounds are cleared away each frame.
/// </summary>
public class SVSoundManager : MonoBehaviourSingleton<SVSoundManager>
{
	private const string kMuteMusicPref = "mutemusic";
	private const string kMuteFxPref = "mutesfx";

	private class PlayingSound
	{
		public string SoundId;
		public GameObject Source;
		public AudioSource Audio;
		public Coroutine Loop;
	}

	private readonly List<PlayingSound> _playing = new List<PlayingSound>();
	private bool _musicMuted;
	private bool _fxMuted;

	public static SVSoundManager Instance
	{
		get { return Singleton; }
	}

	private void Awake()
	{
		ReadMuteSettings();
		SVEngineNotifications.Sound += OnSound;
		SVEngineNotifications.Sound3D += OnSound3D;
	}

	private void OnDestroy()
	{
		SVEngineNotifications.Sound -= OnSound;
		SVEngineNotifications.Sound3D -= OnSound3D;
	}

	private void Update()
	{
		for (int i = _playing.Count - 1; i >= 0; i--)
		{
			PlayingSound sound = _playing[i];
			if (sound.Loop == null && (sound.Audio == null || !sound.Audio.isPlaying))
			{
				Release(sound);
				_playing.RemoveAt(i);
			}
		}
	}

	#region Mute

	public bool GetGroupMute(ProtoSoundGroup group)
	{
		return group == ProtoSoundGroup.music ? _musicMuted : _fxMuted;
	}

	/// <summary>Applies the player's mute settings; muting stops what already plays.</summary>
	public void UpdateSoundsEnabled()
	{
		ReadMuteSettings();
		if (_fxMuted)
		{
			StopWhere(sound => true, 0f);
		}
	}

	private void ReadMuteSettings()
	{
		_musicMuted = PlayerPrefs.GetInt(kMuteMusicPref, 0) != 0;
		_fxMuted = PlayerPrefs.GetInt(kMuteFxPref, 0) != 0;
	}

	#endregion

	#region Playing

	/// <summary>
	/// Plays a sound event, at source's position when a source is given, fading in over
	/// fadeInSeconds.
	/// </summary>
	public void PlaySoundEvent(string soundId, GameObject source = null, float fadeInSeconds = 0f)
	{
		Play(soundId, source, fadeInSeconds, 1f);
	}

	/// <summary>
	/// Plays one of soundIds again and again at the source, loopDelay seconds apart (or a random
	/// delay between minRandomDelay and maxRandomDelay), loopCount times or, with -1, until the
	/// source's sounds are stopped or the source is gone. With randomOrder the sound is picked at
	/// random each time, else they go in turn. fadeIn fades the first fadeInLoops plays in;
	/// limitInstances keeps at most maxInstances of these sounds playing at the source. Each play
	/// is at volume. Pitch has no effect on the played sound.
	/// </summary>
	public void PlayLoopDelaySoundEvent(string[] soundIds, bool loop, bool randomOrder, int loopCount, float loopDelay, bool randomDelay, float minRandomDelay, float maxRandomDelay, bool fadeIn, int fadeInLoops, bool fadeOut, float fadeOutSeconds, bool limitInstances, int maxInstances, float volume, bool pitchShift, bool randomPitch, float minPitch, float maxPitch, GameObject source)
	{
		if (soundIds == null || soundIds.Length == 0 || _fxMuted)
		{
			return;
		}
		PlayingSound loopEntry = new PlayingSound();
		loopEntry.SoundId = soundIds[0];
		loopEntry.Source = source;
		loopEntry.Audio = null;
		_playing.Add(loopEntry);
		loopEntry.Loop = StartCoroutine(LoopSounds(loopEntry, soundIds, loop, randomOrder, loopCount, loopDelay, randomDelay, minRandomDelay, maxRandomDelay, fadeIn, fadeInLoops, limitInstances, maxInstances, volume));
	}

	private IEnumerator LoopSounds(PlayingSound loopEntry, string[] soundIds, bool loop, bool randomOrder, int loopCount, float loopDelay, bool randomDelay, float minRandomDelay, float maxRandomDelay, bool fadeIn, int fadeInLoops, bool limitInstances, int maxInstances, float volume)
	{
		bool hadSource = loopEntry.Source != null;
		int plays = loop ? loopCount : 1;
		int played = 0;
		while (plays < 0 || played < plays)
		{
			if ((hadSource && loopEntry.Source == null) || _fxMuted)
			{
				break;
			}
			string soundId = randomOrder ? soundIds[Random.Range(0, soundIds.Length)] : soundIds[played % soundIds.Length];
			if (!limitInstances || CountPlaying(soundIds, loopEntry.Source) < maxInstances)
			{
				float fade = (fadeIn && played < fadeInLoops) ? Mathf.Max(loopDelay, 0f) : 0f;
				Play(soundId, loopEntry.Source, fade, volume);
			}
			played++;

			float delay = randomDelay ? Random.Range(minRandomDelay, maxRandomDelay) : loopDelay;
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}
			else
			{
				yield return null;
			}
		}
		loopEntry.Loop = null;
	}

	private void Play(string soundId, GameObject source, float fadeInSeconds, float volume)
	{
		if (string.IsNullOrEmpty(soundId) || _fxMuted)
		{
			return;
		}
		GameObject soundObject = new GameObject("Sound_" + soundId);
		soundObject.transform.parent = transform;
		if (source != null)
		{
			soundObject.transform.position = source.transform.position;
		}
		AudioSource audio = soundObject.AddComponent<AudioSource>();
		audio.clip = SVAssetManager.Load<AudioClip>(soundId);
		audio.volume = fadeInSeconds > 0f ? 0f : volume;
		audio.Play();

		PlayingSound sound = new PlayingSound();
		sound.SoundId = soundId;
		sound.Source = source;
		sound.Audio = audio;
		_playing.Add(sound);

		if (fadeInSeconds > 0f)
		{
			StartCoroutine(Fade(audio, 0f, volume, fadeInSeconds, false));
		}
	}

	private IEnumerator Fade(AudioSource audio, float from, float to, float seconds, bool stopAtEnd)
	{
		float start = Time.time;
		while (audio != null && Time.time - start < seconds)
		{
			audio.volume = Mathf.Lerp(from, to, (Time.time - start) / seconds);
			yield return null;
		}
		if (audio != null)
		{
			audio.volume = to;
			if (stopAtEnd)
			{
				audio.Stop();
			}
		}
	}

	private int CountPlaying(string[] soundIds, GameObject source)
	{
		int count = 0;
		foreach (PlayingSound sound in _playing)
		{
			if (sound.Audio != null && sound.Source == source && sound.Audio.isPlaying && System.Array.IndexOf(soundIds, sound.SoundId) >= 0)
			{
				count++;
			}
		}
		return count;
	}

	#endregion

	#region Stopping

	/// <summary>Stops every sound playing from source, fading out over fadeOutSeconds.</summary>
	public void StopAllSoundsFromWorldSource(GameObject source, float fadeOutSeconds = 0f)
	{
		if (source == null)
		{
			return;
		}
		StopWhere(sound => sound.Source == source, fadeOutSeconds);
	}

	/// <summary>Stops the given sound playing from source, fading out over fadeOutSeconds.</summary>
	public void StopSoundFromWorldSource(string soundId, GameObject source, float fadeOutSeconds = 0f)
	{
		if (source == null)
		{
			return;
		}
		StopWhere(sound => sound.Source == source && sound.SoundId == soundId, fadeOutSeconds);
	}

	private void StopWhere(System.Predicate<PlayingSound> match, float fadeOutSeconds)
	{
		foreach (PlayingSound sound in _playing)
		{
			if (!match(sound))
			{
				continue;
			}
			if (sound.Loop != null)
			{
				StopCoroutine(sound.Loop);
				sound.Loop = null;
			}
			if (sound.Audio != null)
			{
				if (fadeOutSeconds > 0f)
				{
					StartCoroutine(Fade(sound.Audio, sound.Audio.volume, 0f, fadeOutSeconds, true));
				}
				else
				{
					sound.Audio.Stop();
				}
			}
		}
	}

	private static void Release(PlayingSound sound)
	{
		if (sound.Audio != null)
		{
			Destroy(sound.Audio.gameObject);
		}
	}

	#endregion

	private void OnSound(string soundId)
	{
		PlaySoundEvent(soundId);
	}

	private void OnSound3D(string soundId, GameObject source)
	{
		PlaySoundEvent(soundId, source);
	}
}
