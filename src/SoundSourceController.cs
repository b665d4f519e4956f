/*
 * Plays short and looping sound effects from a pool of AudioSources and cross-fades looping
 * ambient tracks between two dedicated sources. Clips come from child objects keyed by child name
 * and are read once a main source exists, in Start or later in Update. InitConfig must run before
 * SetVolume or PlayAmbient, because both use the ambient sources it creates. PlayAmbient starts a
 * cross-fade by loading the second source, and Update then moves the volume across frames and
 * swaps the two.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System;

/// <summary>
/// Sound control for Capital scene
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class SoundSourceController : MonoBehaviour
{
	private const int MAX_AUDIO_SOURCE = 6;
    private AudioSource source; // main source for sounds not in islands scene
    
    /// <summary>
    /// Holds the audible ambient track; after each finished cross-fade it trades places with
    /// nextAmbientSource.
    /// </summary>
    private AudioSource playingAmbientSource;
    private AudioSource nextAmbientSource;
    private float currentVolume;
    // true if cross fade between 2 ambient sound is needed
    private bool crossFade;
	
	// true if cross fade between 2 ambient sound after reach 
    private bool reached;
    // for fade out of old active ambient sound
    private float crossFadeRate = 0.5f;
    private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Maps a sound name to the first source it was played on so StopSound can find it; later plays
    /// of the same name keep that first entry.
    /// </summary>
    private Dictionary<string, AudioSource> playingSoundDictionary = new Dictionary<string, AudioSource>();
	private List<AudioSource> audioSourcesList = new List<AudioSource>(MAX_AUDIO_SOURCE);

	private bool soundEnable = true;

    public void InitConfig(AppConfig config)
    {


		InitAudioSources();

        // Ambient sources are created before SetVolume runs, since it writes
        // playingAmbientSource.volume.
        playingAmbientSource = gameObject.AddComponent<AudioSource>();
        nextAmbientSource = gameObject.AddComponent<AudioSource>();

        SetVolume(config.Settings.SoundValue);
        currentVolume = config.Settings.SoundValue;
        playingAmbientSource.volume = config.Settings.SoundValue;
    }

    void Start()
    {
        source = gameObject.AddComponent<AudioSource>();
        if (source != null)
        {
            ReadClips();
        }
    }
	
	
	
    void Update()
    {
        // If the main source is still null, the first AudioSource found on the object is taken,
        // set to volume 0 and used as the trigger to read the clips.
        if (source == null)
        {
            source = gameObject.GetComponent<AudioSource>();
            if (source != null)
            {
                source.volume = 0;
                ReadClips();
            }
        }

        if (crossFade && playingAmbientSource != null && nextAmbientSource != null)
        {
            if (playingAmbientSource.volume > 0)
            {
                reached = false;
                // Fade speed scales with the current volume: at volume 1 the old track drops by
                // 0.5 per second and empties in about two seconds while the new one rises by the
                // same amount.
                float rate = crossFadeRate * currentVolume;
                playingAmbientSource.volume -= rate * Time.deltaTime;
                nextAmbientSource.volume += rate * Time.deltaTime;
            }
            else
            {
				// switch active and passive sources if crossfade was finished
                if (reached)
                {
                    // When the playing source is already at zero and no fade step has run since
                    // the last swap, a new cross-fade is left pending instead of swapping again.
                    return;
                }
                AudioSource tempSource = playingAmbientSource;
                playingAmbientSource = nextAmbientSource;
                playingAmbientSource.volume = currentVolume;
                nextAmbientSource = tempSource;
                nextAmbientSource.Stop();
                crossFade = false;
                reached = true;
            }
        }
    }

    private void InitAudioSources() {
		for ( int i = 0; i < MAX_AUDIO_SOURCE; i++ ) {
			audioSourcesList.Add(gameObject.AddComponent<AudioSource>());
		}	
	}
	
	private AudioSource SetAudioSource() {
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

    public void PlayAmbient(string islandId, bool play)
    {
        // Ambient clips are looked up under "island_" plus the id, so island 3 needs a child named
        // "island_3".
        string eventName = string.Format("island_{0}", islandId);
        if (play && !playingAmbientSource.isPlaying)
        {
            AudioClip clip;
            if (playingAmbientSource != null && clips.TryGetValue(eventName, out clip) && playingAmbientSource != null && clip != null)
            {
                playingAmbientSource.clip = clip;
                playingAmbientSource.loop = true;
                playingAmbientSource.volume = currentVolume;
                playingAmbientSource.Play();
            }
        }
        else if (play && playingAmbientSource.isPlaying)
        {
            AudioClip clip;
            if (clips.TryGetValue(eventName, out clip))
            {
                // While a track plays, any play request, even for the same island, loads the clip
                // into the second source at zero volume and leaves Update to fade it in.
                crossFade = true;
                nextAmbientSource.volume = 0;
                nextAmbientSource.clip = clip;
                nextAmbientSource.loop = true;
                nextAmbientSource.Play();
            }
        }
        else if (!play)
        {
            if (playingAmbientSource != null)
            {
                playingAmbientSource.loop = false;
                playingAmbientSource.Stop();
                nextAmbientSource.loop = false;
                nextAmbientSource.Stop();
            }
        }
    }

    public void StopAmbient()
    {
        if (playingAmbientSource != null)
        {
            playingAmbientSource.loop = false;
            playingAmbientSource.Stop();
            nextAmbientSource.loop = false;
            nextAmbientSource.Stop();
        }
    }

    public void SetVolume(float volume)
    {
        if (Math.Abs(volume) < 0.001f)
        {
            volume = 0;
        }

		// Only the pool and the playing ambient source follow the new volume; the second ambient
		// source and the main source keep theirs.
		foreach ( AudioSource source in audioSourcesList ) {
			source.volume = volume;
		}		
 
        currentVolume = volume;
        playingAmbientSource.volume = volume;
    }

    public void PlaySound(string sound)
    {
        PlaySound(sound, false);
    }

    public void PlaySound(string sound, bool loop)
    {
        AudioClip clip = null;
        AudioSource source = SetAudioSource();

        // A source is taken before the clip is checked, so an unknown name can still add a source
        // to the pool when all are busy.
        if (source != null && !string.IsNullOrEmpty(sound) && clips.TryGetValue(sound, out clip))
        {
            clip = clips[sound];
            if (!loop)
            {
                if (soundEnable) {
					source.PlayOneShot(clip, source.volume);
				}
                if (!playingSoundDictionary.ContainsKey(sound)) {
                    playingSoundDictionary.Add(sound, source);
                }
            }
            else
            {
                // Looping is allowed only when Utils3D.FindTransformByName finds a transform named
                // after the sound under this object's transform, since every pooled source is a
                // component here.
                Transform youCanLooping = Utils3D.FindTransformByName(source.transform, sound);
                if (youCanLooping != null)
                {
                    source = SetAudioSource();
                    if (source != null && soundEnable) {
                        source.clip = clip;
                        source.loop = true;
						source.Play();						
                        if (!playingSoundDictionary.ContainsKey(sound)) {
                            playingSoundDictionary.Add(sound, source);
                        }
                    }
                }
            }
        }
    }

    public void StopSound(string sound)
    {
        // Names never played, or already stopped, are ignored.
        if (playingSoundDictionary.ContainsKey(sound)) {
            playingSoundDictionary[sound].Stop();
            playingSoundDictionary.Remove(sound);
        }
    }

    public void Destroy()
    {
        // The main, playing ambient and pooled sources are removed immediately and the pool
        // emptied; SetAudioSource adds new sources on demand afterwards.
        DestroyImmediate(source);
        source = null;
        DestroyImmediate(playingAmbientSource);
        playingAmbientSource = null;
		
		foreach (AudioSource source in audioSourcesList) {
			DestroyImmediate(source);
		}	

		audioSourcesList.Clear();
    }
}
