/*
 * Drives adaptive in-game music: a looping ambience bed plus a music layer that cycles through
 * silence, calm and suspense on timers. The music rises to looping combat tracks when enemies
 * spawn, when special enemies are present or when the player takes damage. Two AudioSources
 * alternate, so a one-shot breaker sting keeps playing while the next track starts on the other
 * source. A cooldown timer holds each level before Update changes it, and a static instance routes
 * the static entry points to the live component.
 */
using UnityEngine;
using System.Collections;

public class MusicManager: MonoBehaviour {
    
    // tracks
    public AudioClip AmbienceIndoor;
    public AudioClip AmbienceOutdoor;
    public AudioClip Breaker;
    /// <summary>
    /// Base volumes; the music and breaker volumes are multiplied by the music-setting factor each
    /// time a clip starts.
    /// </summary>
    public float AmbienceVolume = 0.75f;
    public float MusicVolume = 0.25f;
    public float BreakerVolume = 0.25f;
    /// <summary>
    /// Clip pools for each level; one clip is picked at random, and an empty pool plays nothing and
    /// returns 0.
    /// </summary>
    public AudioClip[] Calmness;
    public AudioClip[] Suspense;
    public AudioClip[] Impedence;
    public AudioClip[] Violence;

    public int HordeTreshold = 4;

    /// <summary>
    /// The ascending order matters, because checks such as _intensity &lt; Intensity.Violence
    /// compare these values.
    /// </summary>
    enum Intensity {
        Silence = 0,

        Calmness,
        
        Suspense,
        
        Impedence,
        
        Violence,
    }

    /// <summary>
    /// Chosen in Awake from the current mission's location; when no mission index is set it stays
    /// null and no ambience source is created.
    /// </summary>
    AudioClip       Ambience;

    GameObject      _audioListenerObject;
    GameObject      _ambienceTrackObject;
    GameObject      _audioTrackObject01;
    GameObject      _audioTrackObject02;

    AudioSource     _ambience;
    AudioSource     _audioSource01;
    AudioSource     _audioSource02;

    /// <summary>
    /// Attacking-enemy count recorded on frames that do not run the calm-down check; a nonzero
    /// value delays the drop to silence by one 3 s wait.
    /// </summary>
    int             _syncValue;
    Intensity       _intensity;
    
    CountdownTimer  _cooldown = new CountdownTimer();

    float           _musicVolumeFactor = 1.0f;

    static MusicManager    _instance;

    void StopMusic () {

        if (_audioSource01) {
            _audioSource01.Stop();
        }

        if (_audioSource02) {
            _audioSource02.Stop();
        }
    }

    /// <summary>
    /// New clips always start on _audioSource02. If that source already holds a clip, it stops
    /// looping and is swapped into slot 01, where it plays out. For a breaker followed by Violence,
    /// the breaker lands on 02, the next call moves it to 01, and the looping Violence track starts
    /// on 02. The clip length is returned for the cooldown.
    /// </summary>
    float PlayMusic (AudioClip audioClip, bool loop) {

        if (!audioClip) {
            return 0.0f;
        }

        if (_audioSource02.clip != null) {
            _audioSource02.loop = false;
            AudioSource tmp = _audioSource01;
            _audioSource01 = _audioSource02;
            _audioSource02 = tmp;
        }

        _audioSource02.clip = audioClip;
        _audioSource02.loop = loop;
        _audioSource02.volume = (audioClip == Breaker ? BreakerVolume : MusicVolume) * _musicVolumeFactor;

        _audioSource02.Play();
        return audioClip.length;
    }

    float PlayMusic (AudioClip[] audioClips, bool loop) {

        // The integer form of Random.Range excludes its upper bound, so every index from 0 to
        // Length − 1 can be picked.
        if (audioClips.Length > 1) {
            return PlayMusic(audioClips[Random.Range(0, audioClips.Length)], loop);
        }

        if (audioClips.Length > 0) {
            return PlayMusic(audioClips[0], loop);
        }

        return 0.0f;
    }

    /// <summary>
    /// Returns the seconds to hold this level: 10 for Silence, otherwise the clip length. Silence,
    /// Calmness and Suspense stop both sources first. Impedence and Violence instead lay a breaker
    /// over whatever is playing, then start a looping track.
    /// </summary>
    float PlayMusic (Intensity intensity) {

        _intensity = intensity;

        switch (intensity) {

            case Intensity.Silence:
                StopMusic();
                return 10.0f;

            case Intensity.Calmness:
                StopMusic();
                return PlayMusic(Calmness, false);

            case Intensity.Suspense:
                StopMusic();
                return PlayMusic(Suspense, false);

            case Intensity.Impedence:
                PlayMusic(Breaker, false);
                return PlayMusic(Impedence, true);

            case Intensity.Violence:
                PlayMusic(Breaker, false);
                return PlayMusic(Violence, true);
        }

        return 0.0f;
    }

    /// <summary>
    /// After the delay, a spawn that includes specials raises the music to Violence and any other
    /// spawn raises it to Impedence; neither lowers the current level, and both then hold for 5 s.
    /// </summary>
    IEnumerator OnSpawnDelayed (int numZombies, int numSpecials, float delay) {

        yield return new WaitForSeconds(delay);

        if (numSpecials > 0) {
            if (_intensity < Intensity.Violence) {
                PlayMusic(Intensity.Violence);
            }
        } else {
            if (_intensity < Intensity.Impedence) {
                PlayMusic(Intensity.Impedence);
            }
        }
        _cooldown.Run(5);
    }

    void OnSpawn (int numZombies, int numSpecials, bool flag) {
        StopCoroutine("OnSpawnDelayed");
        // Each spawn schedules its own reaction 2 s later.
        StartCoroutine(OnSpawnDelayed(numZombies, numSpecials, 2.0f));
    }

    void OnPlayerDamage (bool flag) {

        // Damage escalates only from Impedence to Violence; every other level is left unchanged.
        if (_intensity == Intensity.Impedence) {
            PlayMusic(Intensity.Violence);
        }
    }

    /// <summary>
    /// Only the track on _audioSource02 is rescaled here; the ambience follows on later frames
    /// through the cap in Update's clamp.
    /// </summary>
    void UpdateVolume() {
        float musicVolumeFactor = Singleton.Settings.MusicVolume;
        _musicVolumeFactor = Mathf.Clamp01(musicVolumeFactor);

        if (_audioSource02 && _audioSource02.clip) {
            _audioSource02.volume = (_audioSource02.clip == Breaker ? BreakerVolume : MusicVolume) * _musicVolumeFactor;
        }
    }

    /// <summary>
    /// Registers the instance and subscribes to settings changes; OnDestroy undoes both.
    /// </summary>
    void Awake () {

        // Setup the manager instance.
        _instance = this;

        UpdateVolume();
        Singleton.Settings.OnSettingsChanged += UpdateVolume;

        // Load sound data
        if (Singleton.PlayerData.CurrentMissionIndex >= 0) {
            // The four outdoor areas use the outdoor ambience; the labs and any other location use
            // the indoor one.
            GameData.MissionData mission = Singleton.GameData.Missions[Singleton.PlayerData.CurrentMissionIndex];
            switch (mission.Location) {
                case GameData.MissionLocation.YellowArea:
                case GameData.MissionLocation.OrangeArea:
                case GameData.MissionLocation.TealArea:
                case GameData.MissionLocation.AmberArea: Ambience = AmbienceOutdoor; break;
                case GameData.MissionLocation.RedLab:
                case GameData.MissionLocation.GreenLab:
                case GameData.MissionLocation.BlueLab: Ambience = AmbienceIndoor; break;
                default: Ambience = AmbienceIndoor; break;
            }
        }

        // prepare ambience audio source component
        if (Ambience) {
            _ambienceTrackObject = new GameObject("Ambience");
            _ambienceTrackObject.transform.position = this.transform.position;
            _ambienceTrackObject.transform.parent = transform;
            _ambience = _ambienceTrackObject.AddComponent<AudioSource>();
        }

        // prepare audio source components
        _audioTrackObject01 = new GameObject("AudioTrack01");
        _audioTrackObject01.transform.position = this.transform.position;
        _audioTrackObject01.transform.parent = transform;
        _audioSource01 = _audioTrackObject01.AddComponent<AudioSource>();

        _audioTrackObject02 = new GameObject("AudioTrack02");
        _audioTrackObject02.transform.position = this.transform.position;
        _audioTrackObject02.transform.parent = transform;
        _audioSource02 = _audioTrackObject02.AddComponent<AudioSource>();

        // start playing
        _cooldown.Run(10);
    }

    void Start () {

        if (Ambience) {
            _ambience.clip = Ambience;
            _ambience.volume = AmbienceVolume * ((Singleton.Exists()) ? Singleton.Settings.MusicVolume : 1.0f);
            _ambience.loop = true;
            _ambience.Play();
        }
    }

    void OnDestroy() {

        if (Singleton.Exists()) {
            Singleton.Settings.OnSettingsChanged -= UpdateVolume;
        }

        _instance = null;
    }

    /// <summary>
    /// On resume only the ambience, if it is audible, and the track on _audioSource02 play again,
    /// both from the start; a breaker on _audioSource01 is not resumed.
    /// </summary>
    void OnApplicationPause(bool pause) {

        if (pause) {

            if (_ambience) {
                _ambience.Stop();
            }

            if (_audioSource01) {
                _audioSource01.Stop();
            }

            if (_audioSource02) {
                _audioSource02.Stop();
            }
        } else {

            if (_ambience && _ambience.volume > 0) {
                _ambience.Play();
            }

            if (_audioSource02) {
                _audioSource02.Play();
            }
        }
    }

    void Update () {

        // This check runs before the cooldown test, so special enemies in the scene force Violence
        // with a breaker even during a hold, then start a 3 s hold.
        if (Util.DoRarely(this, "MM_SC", 0.5f)) {
            if (_intensity < Intensity.Violence && Scene.Specials.Count > 0) {
                PlayMusic(Breaker, false);
                PlayMusic(Intensity.Violence);
                _cooldown.Run(3);
            }
        }

        if (_ambience) {
            if (_intensity == Intensity.Silence || _intensity == Intensity.Calmness) {
                if (!_ambience.isPlaying) {
                    _ambience.Play();
                }
                // Fades in 0.5 per second up to AmbienceVolume scaled by the music setting.
                _ambience.volume = Mathf.Clamp(_ambience.volume + 0.5f * Time.deltaTime, 0.0f, AmbienceVolume * ((Singleton.Exists()) ? Singleton.Settings.MusicVolume : 1.0f));
            } else if (_ambience.isPlaying) {
                // During the louder levels the ambience fades out at the same 0.5 per second; from
                // 0.75 it reaches zero in 1.5 s and then stops.
                _ambience.volume = Mathf.Clamp(_ambience.volume - 0.5f * Time.deltaTime, 0.0f, AmbienceVolume * ((Singleton.Exists()) ? Singleton.Settings.MusicVolume : 1.0f));
                if (_ambience.volume == 0.0f) {
                    _ambience.Stop();
                }
            }
        }

        // Everything below runs only after the current hold has expired.
        if (_cooldown.IsRunning()) {
            return;
        }

        if (_intensity > Intensity.Suspense) {
            if (Util.DoRarely(this, "MM_AEC", 0.5f) && Scene.AttackingEnemies.Count == 0) {
                // A check that finds no attackers while _syncValue is nonzero only clears it and
                // waits 3 s; otherwise the music goes silent with a breaker and holds for 10 s.
                if (_syncValue != 0 ) {
                    _syncValue = 0;
                    _cooldown.Run(3);
                } else {
                    PlayMusic(Intensity.Silence);
                    PlayMusic(Breaker, false);
                    _cooldown.Run(10);
                }
            } else {
                _syncValue = Scene.AttackingEnemies.Count;
            }
        } else {
            // Ambient cycle Silence → Calmness → Suspense → Silence, each level held for the
            // seconds its PlayMusic call returns.
            switch (_intensity) {

                case Intensity.Silence: {
                    _cooldown.Run(PlayMusic(Intensity.Calmness));
                    break;
                }

                case Intensity.Calmness: {
                    _cooldown.Run(PlayMusic(Intensity.Suspense));
                    break;
                }

                case Intensity.Suspense: {
                    _cooldown.Run(PlayMusic(Intensity.Silence));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when no manager instance exists, for example before Awake or after OnDestroy.
    /// </summary>
    public static void OnSpawn (int numZombies, int numSpecials) {

        if (_instance) {
            _instance.OnSpawn(numZombies, numSpecials, false);
        }
    }

    public static void OnPlayerDamage () {

        if (_instance) {
            _instance.OnPlayerDamage(false);
        }
    }
}
