/*
 * A persistent audio object with a single instance. It owns four child AudioSources: looping
 * background sound, music, cat-event audio and voice. It restores their enable and mute switches
 * from PlayerPrefs and writes them back when they change. Update polls every frame: it restarts
 * stopped background sound, and raises OnPlayTime or OnVoiceComplete once when music or a voice
 * started through this class ends. Static methods reach the sources through instance, which finds
 * or creates the manager, so any scene can call them.
 */
using System;
using UnityEngine;
using Core;

[RequireComponent(typeof(AudioListener))]
public class SoundManager : MonoBehaviour
{
	private static SoundManager _instance;
	public  static Action OnEnable;
	public static Action OnPlayTime;
	public static Action OnVoiceComplete;
	public AudioSource soundSource;
	private AudioSource musicSource;
	public AudioSource voiceSource;
	public AudioSource catEventSource;
	private static bool voiceComplete;
	private static bool playBackGroundMusic;
	private static bool musicSourceIsPaused;
	public AudioClip[] backgroundAudioClips;

	public static SoundManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (FindObjectOfType(typeof(SoundManager)) as SoundManager);
				if (_instance == null)
				{
					GameObject obj = new GameObject("_SoundManager");
					DontDestroyOnLoad(obj);

					// AddComponent runs Awake right away, which already claims _instance and
					// builds the child sources before this assignment repeats it.
					_instance = obj.AddComponent<SoundManager>();
				}
			}
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else
		{
			// A second manager, such as one from a later scene, destroys itself and skips source
			// setup, so the first keeps its sources.
			if (_instance.gameObject != this.gameObject)
			{
				Destroy(this.gameObject);
				return;
			}
		}

		GameObject soundSource = new GameObject("soundSource");
		soundSource.transform.parent = this.transform;
		// Sources are always built at runtime, replacing anything assigned to these public fields
		// in the inspector.
		this.soundSource = soundSource.AddComponent<AudioSource>();
		this.soundSource.loop = true;
		this.soundSource.volume = .2f;
		
		GameObject musicSource = new GameObject("musicSource");
		musicSource.transform.parent = this.transform;
		this.musicSource = musicSource.AddComponent<AudioSource>();
		// Music ignores AudioListener.volume, so a change to the global listener volume leaves
		// music at its own level.
		this.musicSource.ignoreListenerVolume = true;
		this.musicSource.playOnAwake = false;

		GameObject catEventSource = new GameObject("catEventSource");
		catEventSource.transform.parent = this.transform;
		this.catEventSource = catEventSource.AddComponent<AudioSource>();

		GameObject voiceSource = new GameObject("voiceSource");
		voiceSource.transform.parent = this.transform;
		this.voiceSource = voiceSource.AddComponent<AudioSource>();

		if (this.gameObject.GetComponent<AudioListener>() == null)
		{
			this.gameObject.AddComponent<AudioListener>();
		}
	}
	
	void Start()
	{
		this.soundSource.enabled = (PlayerPrefs.GetInt("SoundsEnabled", 1) == 1);
		this.musicSource.enabled = (PlayerPrefs.GetInt("MusicEnabled", 1) == 1);

		// Mute keys are stored inverted: 1, the default, means audible; MuteSoundSource(true)
		// writes 0, which reads back here as muted.
		this.soundSource.mute = PlayerPrefs.GetInt("SoundMute", 1) != 1;
		this.musicSource.mute = PlayerPrefs.GetInt("MusicMute", 1) != 1;
	}

	void Update()
	{
		PlayNextBackgroundSound();
		PlayNextBackgroundMusic ();
		DoOnPlayCatEvent();
		DoOnHasVoiceCompleteEvent();
	}

	private void PlayNextBackgroundSound()
	{
		// Sound that is muted or disabled is never started; otherwise, once the source has
		// stopped, the next frame starts it again with the first background clip.
		if (this.soundSource.enabled && !IsSoundSourcePlaying() && !IsSoundSourceMuted())
			PlayBackgroundSound(null);
	}
	
	private void PlayNextBackgroundMusic()
	{
		if (!this.musicSource.enabled)
			return;
		
		// playBackGroundMusic marks music started by PlayBackGroundMusic. Once that music is
		// neither paused nor playing, it has ended, and clearing the flag makes OnPlayTime fire
		// only once per track. With no OnPlayTime subscriber the flag stays set, and the end is
		// reported on the first frame after one subscribes.
		if (playBackGroundMusic && !musicSourceIsPaused && !musicSource.isPlaying && OnPlayTime != null)
		{
			playBackGroundMusic = false;
			musicSourceIsPaused = false;
			
			OnPlayTime();
		}
	}

	private void DoOnHasVoiceCompleteEvent()
	{
		if (!this.voiceSource.enabled)
				return;
		
		// StopVoice clears voiceComplete, so only a voice that plays to its end raises
		// OnVoiceComplete.
		if (voiceComplete && !voiceSource.isPlaying && OnVoiceComplete != null)
		{
			voiceComplete = false;
			
			OnVoiceComplete();
		}
	}

	private void DoOnPlayCatEvent()
	{
		if (!this.catEventSource.enabled)
			return;

		// Tells CatEventAudio to stop when it still reports Playing after catEventSource has gone
		// quiet.
		if (CatEventAudio.Instance().CurrentState == CatEventAudio.PlayState.Playing && !this.catEventSource.isPlaying)
		{
			CatEventAudio.Instance().StopEvent();
		}
	}

	private static void NotifySoundValueChanged()
	{
		if (OnEnable != null)
			OnEnable();
	}

	public static AudioClip GetAudioFromResource(string resourcePath) 
	{
		return (AudioClip)Resources.Load(resourcePath);
	}

	public static void SetBackgroundMusicClip(AudioClip clip)
	{
		instance.musicSource.clip = clip;
	}

	public static void PlayBackgroundSound(AudioClip clip = null)
	{
		// With no clip, the first background clip is used; a manager made with none plays nothing.
		if (clip == null && (instance.backgroundAudioClips == null || instance.backgroundAudioClips.Length == 0))
			return;
		instance.soundSource.clip = clip ?? instance.backgroundAudioClips[0];
		instance.soundSource.Play();
	}
	
	public static void StopBackgroundSound()
	{
		instance.soundSource.Stop();
	}
	
	public static void PlayBackGroundMusic()
	{
		instance.musicSource.Play();
		playBackGroundMusic = true;
		musicSourceIsPaused = false;
	}
	
	public static void PauseBackgroundMusic()
	{
		instance.musicSource.Pause();
		// Recording the pause keeps PlayNextBackgroundMusic from treating paused music as a
		// finished track.
		musicSourceIsPaused = true;
	}
	
	public static void StopBackgroundMusic()
	{
		instance.musicSource.Stop();
		// Clearing the flag means a manual stop raises no OnPlayTime.
		playBackGroundMusic = false;
		musicSourceIsPaused = false;
	}

	public static float GetBackgroundMusicTime()
	{
		return instance.musicSource.time;
	}

	public static void SetBackgroundMusicTime(float musicTime)
	{
		instance.musicSource.time = musicTime;
		
		PlayerPrefs.SetFloat("MusicTime", musicTime);
		NotifySoundValueChanged ();
	}

	public static Boolean IsSoundSourcePlaying()
	{
		return instance.soundSource.isPlaying;
	}
	
	public static Boolean IsMusicSourcePlaying()
	{
		return instance.musicSource.isPlaying;
	}
	
	public static Boolean IsVoiceSourcePlaying()
	{
		return instance.voiceSource.isPlaying;
	}

	public static Boolean IsMusicPaused()
	{
		return musicSourceIsPaused;
	}
	
	public static Boolean IsSoundSourceEnabled()
	{
		return instance.soundSource.enabled;
	}
	
	public static void EnableSounds(Boolean flag)
	{
		instance.soundSource.enabled = flag;
		PlayerPrefs.SetInt("SoundsEnabled", flag == true ? 1 : 0);
		NotifySoundValueChanged ();
	}
	
	public static Boolean IsMusicSourceEnabled()
	{
		return instance.musicSource.enabled;
	}
	
	public static void EnableMusic(Boolean flag)
	{
		instance.musicSource.enabled = flag;
		PlayerPrefs.SetInt("MusicEnabled", flag == true ? 1 : 0);
		NotifySoundValueChanged ();
	}

	public static Boolean IsSoundSourceMuted()
	{
		return instance.soundSource.mute;
	}
	
	public static void MuteSoundSource(Boolean mute)
	{
		instance.soundSource.mute = mute;
		PlayerPrefs.SetInt("SoundMute", mute == true ? 0 : 1);
		NotifySoundValueChanged ();
	}
	
	public static Boolean IsMusicSourceMuted()
	{
		return instance.musicSource.mute;
	}
	
	public static void MuteMusicSource(Boolean mute)
	{
		instance.musicSource.mute = mute;
		PlayerPrefs.SetInt("MusicMute", mute == true ? 0 : 1);
		NotifySoundValueChanged ();
	}

	public static void PlaySoundOneShot(string resourcePath)
	{
		// An unknown path loads null and plays nothing; an asset that is not an AudioClip makes
		// the cast throw.
		PlaySoundOneShot((AudioClip)(Resources.Load(resourcePath)));
	}

	public static void PlaySoundOneShot(AudioClip clip)
	{
		// One-shots play through the music source, so they follow the music switch, its mute and
		// its exemption from listener volume, not the sound settings.
		if(clip == null || !instance.musicSource.enabled) return;
		instance.musicSource.PlayOneShot(clip);
	}

	public static void PlayVoice(AudioClip clip)
	{
		if(clip == null) return;
		
		instance.voiceSource.clip = clip;
		instance.voiceSource.Play();
		
		voiceComplete = true;
	}

	public static void StopVoice()
	{
		instance.voiceSource.Stop();
		
		voiceComplete = false;
	}
}
