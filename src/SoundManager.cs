/*
 * Keeps one persistent audio object with a looping source for background music and a growing pool
 * of one-shot sources for sound effects. Clips load through RezManager from the Z-Sound folder.
 * Effect clips are cached by name in m_AudioMap, while music is loaded afresh on each PlayMusic.
 * Volume and mute settings live in PlayerPrefs behind static properties. Start creates the music
 * source and the map before it sets Instance, so callers must check Instance for null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
    	
	public const string SOUND_PATH = "Z-Sound/";

    public static SoundManager Instance;
	
	private AudioSource BGMusicAudio;
    private List<AudioSource> SoundAudios = new List<AudioSource>();
    protected Dictionary<string, AudioClip> m_AudioMap;

    private static float globalVolumeScale = 1f;
    private static int musicMute = 0;
    private static int soundMute = 0;
	private static float _musicVolume = 1f;
	private static float _soundVolume = 1f;

	/// <summary>
	/// Each settings getter rereads PlayerPrefs and refreshes its cached static; each setter writes
	/// PlayerPrefs only when the value differs from that cache.
	/// </summary>
	private static int MusicMute
	{
		get{ musicMute = PlayerPrefs.GetInt ("musicMute", 0);return musicMute;}
		set{ 
			if (musicMute != value)
			{
				musicMute = value;
				PlayerPrefs.SetInt("musicMute", value);
			}
		}
	}
	
	private static int SoundMute
	{
		get{ soundMute = PlayerPrefs.GetInt ("soundMute", 0);return soundMute;}
		set{ 
			if (soundMute != value)
			{
				soundMute = value;
				PlayerPrefs.SetInt("soundMute", value);
			}
		}
	}
    
    private static float GlobalVolumeScale
    {
        get { globalVolumeScale = PlayerPrefs.GetFloat("globalVolumeScale", 1f); return globalVolumeScale; }
        set
        {
            if (globalVolumeScale != value)
            {
                globalVolumeScale = value;
                PlayerPrefs.SetFloat("globalVolumeScale", value);
            }
        }
    }

	private static float MusicVolume
	{
		get{ _musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f); return _musicVolume; }
		set
		{
			if (_musicVolume != value)
			{
				_musicVolume = value;
				PlayerPrefs.SetFloat("MusicVolume", value);
			}
		}
	}
	
	private static float SoundVolume
	{
		get{ _soundVolume = PlayerPrefs.GetFloat("SoundVolume", 1f); return _soundVolume; }
		set
		{
			if (_soundVolume != value)
			{
				_soundVolume = value;
				PlayerPrefs.SetFloat("SoundVolume", value);
			}
		}
	}

	void Awake()
	{
		// Passing the component keeps its whole game object alive across scene loads.
		DontDestroyOnLoad(this);
	}
	
	void Start()
	{
        // Reuses an AudioSource already on the object as the music source, else adds one.
        if (this.gameObject.GetComponent<AudioSource>() != null)
        {
            BGMusicAudio = this.gameObject.GetComponent<AudioSource>();
        }
        else
        {
            BGMusicAudio = this.gameObject.AddComponent<AudioSource>();
        }

		BGMusicAudio.loop = true;
		BGMusicAudio.priority = 128;
        
        m_AudioMap = new Dictionary<string, AudioClip>();
        
        Instance = this;
	}
    
    /// <summary>
    /// Returns null for a name already cached rather than the cached clip, so callers check
    /// m_AudioMap first as PlaySound does; a clip that fails to load is still cached as null.
    /// </summary>
    public AudioClip LoadSound(string fileString)
    {
        if (m_AudioMap.ContainsKey(fileString))
        {
            return null;
        }
        AudioClip clip = Common.RezManager.instance.LoadResource(SOUND_PATH + fileString, typeof(AudioClip)) as AudioClip;
        m_AudioMap.Add(fileString, clip);
        return clip;
    }

    /// <summary>
    /// Preloads several clips, skipping cached names; like LoadSound it stores whatever RezManager
    /// returns, including null.
    /// </summary>
    public void LoadSounds(string[] fileString)
    {
        for (int i = 0; i < fileString.Length; ++i)
        {
            if (m_AudioMap.ContainsKey(fileString[i]))
            {
                continue;
            }
            AudioClip clip = Common.RezManager.instance.LoadResource(SOUND_PATH + fileString[i], typeof(AudioClip)) as AudioClip;
            m_AudioMap.Add(fileString[i], clip);
        }
    }

    /// <summary>
    /// Only drops the cache entries, so a later PlaySound loads the clip again.
    /// </summary>
    public void RemoveSounds(string[] fileString)
    {
        for (int i = 0; i < fileString.Length; ++i)
        {
            if (!m_AudioMap.ContainsKey(fileString[i]))
            {
                continue;
            }
            m_AudioMap.Remove(fileString[i]);
        }
    }
    
	#region General functions
	//背景音乐播放
	public void PlayMusic(string musicName)
	{
        PlayMusic(musicName, MusicVolume, 1f);
	}

    //背景音乐播放，传入参数
    public void PlayMusic(string musicName, float volume, float pitch)
    {
        // Music bypasses m_AudioMap and loads its clip on every call; the given volume is
        // multiplied by the cached global scale.
        AudioClip clip = Common.RezManager.instance.LoadResource(SOUND_PATH + musicName, typeof(AudioClip)) as AudioClip;
        if (clip != null)
        {
            BGMusicAudio.clip = clip;
            //设置音量
            BGMusicAudio.volume = volume * globalVolumeScale;
            BGMusicAudio.pitch = pitch;
            //播放
            BGMusicAudio.Play();
        }
        // Applies the saved mute flag even when the clip failed to load.
        BGMusicAudio.mute = (MusicMute == 1) ? true : false;
    }

	//暂停背景音乐
	public void PauseMusic()
	{
		BGMusicAudio.Pause();
	}

	//停止背景音乐
	public void StopMusic()
	{
		BGMusicAudio.Stop();
	}

	//调节背景音乐
	public void SetMusicVolume(float _volume)
	{
		// Applies the raw value without the global scale and saves it for the next PlayMusic.
		BGMusicAudio.volume = _volume;
		MusicVolume = _volume;
	}

	//背景音乐开关
	public void MuteMusic(bool mute)
	{
		MusicMute = (mute) ? 1 : 0;
		BGMusicAudio.mute = mute;
	}

    //播放音效
    public void PlaySound(string soundName)
    {
        PlaySound(soundName, SoundVolume, 1);
    }

    //播放音效
    public void PlaySound(string soundName, float volume, float pitch)
    {
        AudioSource soundSource = null;
        
        // Takes the last idle source in the pool: with sources 0 and 2 idle it picks 2. When all
        // are playing, a new non-looping source is added, so the pool grows to the peak number of
        // overlapping sounds.
        foreach (AudioSource audio in SoundAudios)
        {
            if (!audio.isPlaying)
            {
                soundSource = audio;
            }
        }

        if (null == soundSource)
        {
            soundSource = this.gameObject.AddComponent<AudioSource>();
            soundSource.loop = false;
            soundSource.priority = 128;
            SoundAudios.Add(soundSource);
        }

        soundSource.volume = volume * globalVolumeScale;
        soundSource.pitch = pitch;
        // Mute is read from the saved preference on every call, so MuteSound's setting carries
        // over to sources reused or added later.
        soundSource.mute = (SoundMute == 1) ? true : false;

        AudioClip clip = null;
        // An uncached name loads through LoadSound; a cached null entry skips playback without
        // retrying the load.
        if (!m_AudioMap.ContainsKey(soundName))
        {
            clip = LoadSound(soundName);
        }
        else
        {
            clip = m_AudioMap[soundName];
        }
        if (clip != null)
        {
            soundSource.clip = clip;
            //播放
            soundSource.Play();
        }
    }

	//音效音量设置
	public void SetSoundVolume(float _value)
	{
		// Only stores the value; sources already playing keep their volume until the next
		// PlaySound.
		SoundVolume = _value;
	}

	//音效播放开关
	public void MuteSound(bool mute)
	{
		SoundMute = (mute) ? 1 : 0;
		foreach (AudioSource audio in SoundAudios)
		{
			audio.mute = mute;
		}
	}

	//销毁所有音效组件
	public void ClearClip()
	{
		// Removes every AudioSource on the object except the music source and empties the pool, so
		// the next PlaySound adds a fresh source.
		AudioSource[] sources;
		sources = this.gameObject.GetComponents<AudioSource>();
		if (sources.Length > 0)
		{
			for (int i = 0; i < sources.Length; i++)
			{
				if (sources[i] != BGMusicAudio)
				{
					Destroy(sources[i]);
				}
			}
		}
		SoundAudios.Clear();
	}
    #endregion
}
