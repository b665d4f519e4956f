/*
 * Plays looping lobby music from clips on child objects through a pool of AudioSources added to
 * this object. Init must run first: it collects the clips by child name, adds the pooled sources
 * and applies the saved music volume, after which PlayMainTheme, StopMainTheme and SetVolume act
 * on that pool. currentVolume is kept so that sources added later start at the current level.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System;

/// <summary>
/// Used for controlling music in lobby.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class LobbyMusicSourceController : MonoBehaviour
{
    private const int MAX_AUDIO_SOURCE = 6;
    private AudioSource source;
    private float currentVolume;
    private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	private List<AudioSource> audioSourcesList = new List<AudioSource>(MAX_AUDIO_SOURCE);

    public void Init(AppConfig config)
    {
        source = this.gameObject.GetComponent<AudioSource>();
        if (source == null)
        {
            source = this.gameObject.AddComponent<AudioSource>();
        }
        if (source != null)
        {
            ReadClips();
        }
        InitAudioSources();
        SetVolume(config.Settings.MusicValue);
        currentVolume = config.Settings.MusicValue;
    }

	/// <summary>
	/// Only direct children are scanned; children lacking an AudioSource or a clip are skipped, and
	/// of two children with the same name the first one's clip is kept.
	/// </summary>
	private void ReadClips()
	{
		int count = transform.childCount;
		for (int i = 0; i < count; i++)
		{
			Transform t = transform.GetChild(i);
			AudioSource audioSource = t.GetComponent<AudioSource>();
			if (audioSource != null)
			{
				AudioClip clip = audioSource.clip;
				if (clip != null)
				{
					if (!clips.ContainsKey(t.name))
					{
						clips[t.name] = clip;
					}
				}
			}
		}
	}

	/// <summary>
	/// Создает все аудиоисточники на старте.
	/// </summary>
	private void InitAudioSources() {
		for ( int i = 0; i < MAX_AUDIO_SOURCE; i++ ) {
			audioSourcesList.Add(gameObject.AddComponent<AudioSource>());
		}
	}

	/// <summary>
	/// Устанавливает аудиоискточник. Сначала из списка аудиоисточников выбирает тот, которые не играет аудиофайл. 
    /// Если таких нет, то создает новый аудиоисточник. Устанавливает громкость.
	/// </summary>
	/// <returns> аудиоисточник или null</returns>
	private AudioSource SetAudioSource() {
        // A free source is reused with whatever volume SetVolume last gave it; only a newly added
        // one gets its volume here.
        foreach (AudioSource source in audioSourcesList) {
			if (!source.isPlaying) {
				return source;
			}
		}

        AudioSource source1 = gameObject.AddComponent<AudioSource>();
        source1.volume = currentVolume;
        audioSourcesList.Add(source1);
		return source1;
	}

    public void PlayMainTheme()
    {
        AudioSource musSource = SetAudioSource();
        if (musSource != null)
        {
            // Integer Random.Range excludes its upper bound, so the key is "gameplay_1" or
            // "gameplay_2"; a child with that name must have been read by Init or the dictionary
            // indexer throws.
            int track = UnityEngine.Random.Range(1, 3);
            AudioClip clip;
			
				clip = clips["gameplay_" + track];
			
            musSource.clip = clip;
            musSource.loop = true;
            musSource.volume = currentVolume;
            musSource.Play();
        }
    }

    public void StopMainTheme()
    {
		foreach (AudioSource source in audioSourcesList) {
			source.Stop();
		}
    }

	public void SetVolume(float volume) {
		// Values within 0.001 of zero snap to exactly 0, so 0.0005 or -0.0005 becomes 0 while
		// larger values pass unchanged.
		if (Math.Abs(volume) < 0.001f) {
			volume = 0;
		}

		foreach ( AudioSource source in audioSourcesList ) {
			source.volume = volume;
		}	
		
		currentVolume = volume;
	}

	private void Update() {
	}

    public void Destroy()
    {
        DestroyImmediate(source);
        source = null;
		// After the pool is cleared, a later PlayMainTheme still gets a source because
		// SetAudioSource adds a fresh one when none is free.
		foreach (AudioSource source in audioSourcesList) {
			DestroyImmediate(source);
		}	
		audioSourcesList.Clear();
    }
}
