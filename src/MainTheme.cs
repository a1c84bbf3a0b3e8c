/*
 * Plays a looping main theme and one-shot voiceovers, each through a PlaybackController that owns
 * a child GameObject with its own AudioSource. The component's Update steps each controller's fade
 * toward a target volume and lowers the theme while a voiceover is audible. It destroys a
 * controller once that controller has stopped and faded to silence. Play calls create controllers
 * on demand, and Stop calls only switch a controller to fading out.
 */
using UnityEngine;

public class MainTheme : MonoBehaviour {

    /// <summary>
    /// Fade times are seconds for a full swing between volume 0 and 1; the volume moves in steps
    /// every FadeStepTime seconds.
    /// </summary>
    const float MusicFadeInTime = 1.5f;
    const float MusicFadeOutTime = 2.5f;

    /// <summary>
    /// With a zero fade time the step works out to infinity in float math, and the clamps in Update
    /// turn that into an immediate jump to the target volume or to zero.
    /// </summary>
    const float VoiceFadeInTime = 0.0f;
    const float VoiceFadeOutTime = 0.0f;

    /// <summary>
    /// Theme volume factor while a voiceover is at full volume; between full and silent the two
    /// factors are blended linearly.
    /// </summary>
    const float MutedMusicVolume = 0.25f;
    const float FadeStepTime = 0.1f;

    // main theme playback controller
    class PlaybackController {

        GameObject          _owner;
        AudioSource         _audioSource;

        /// <summary>
        /// Requested direction: true fades in, false fades out; this is also what IsPlaying
        /// reports.
        /// </summary>
        bool                _play;

        /// <summary>
        /// _timer paces the fade steps; _stopTimer is set only for non-looping clips and switches
        /// to fade-out early enough for the fade to end with the clip.
        /// </summary>
        RTCountdownTimer    _timer;
        RTCountdownTimer    _stopTimer;

        float               _fadeInTime;
        float               _fadeOutTime;
        bool                _isMusic;
        /// <summary>
        /// Playback position saved on pause and restored on resume.
        /// </summary>
        float               _appPauseTime = 0.0f;

        float               _volumeFactor = 1f;

        public PlaybackController(GameObject owner, string soundName, bool loop, bool isMusic, float fadeInTime, float fadeOutTime) {

            _owner = owner;
            _fadeInTime = fadeInTime;
            _fadeOutTime = fadeOutTime;
            _isMusic = isMusic;

            // The clip is loaded from Resources by its path and renamed to that path; the volume
            // starts at 0, so Play fades it in from silence.
            GameObject audioTrack = new GameObject();
            audioTrack.name = "PlaybackObject_" + soundName;
            audioTrack.transform.parent = owner.transform;

            // prepare audio source component
            _audioSource = audioTrack.AddComponent<AudioSource>();
            AudioClip clip = Resources.Load(soundName, typeof(AudioClip)) as AudioClip;
            clip.name = soundName;
            _audioSource.clip = clip;
            _audioSource.loop = loop;
            _audioSource.volume = 0.0f;
        }

        public void GameObjectDestructor() {
            MonoBehaviour.Destroy(_audioSource.gameObject);
        }

        public float VolumeFactor {
            get { return _volumeFactor; }
            set { _volumeFactor = value; }
        }

        public bool IsPlaying {
            get { return _play; }
        }

        public float Volume {
            get { return _audioSource.volume;  }
        }

        /// <summary>
        /// For a non-looping clip the stop timer runs for the clip length minus the fade-out time,
        /// so a 6 s voiceover with a 0 s fade-out switches to fading out after 6 s.
        /// </summary>
        public void Play() {
            _play = true;
            _timer = new RTCountdownTimer(FadeStepTime);
            _audioSource.Play();
            if (!_audioSource.loop) {
                _stopTimer = new RTCountdownTimer(_audioSource.clip.length - _fadeOutTime);
            }
        }

        /// <summary>
        /// Stop does not halt the source; it only flips the fade direction, and Update stops and
        /// rewinds the source once the volume reaches zero.
        /// </summary>
        public void Stop() {
            _play = false;
            _timer = new RTCountdownTimer(FadeStepTime);
            _stopTimer = null;
        }

        public void Update() {
            // The target is the volume factor times the music or sound setting, or times 1 when no
            // Singleton instance exists; it becomes 0 while TapjoyInterface reports its interface
            // open.
            float targetVolume = _volumeFactor * (_isMusic ? (Singleton.inst ? Singleton.Settings.MusicVolume : 1.0f) : (Singleton.inst ? Singleton.Settings.SoundVolume : 1.0f));
            if (TapjoyInterface.InterfaceIsOpen()) {
                targetVolume = 0.0f;
            }
            if (_timer != null && _timer.IsRunning() == false) {
                if (_play) { // fade in logic
                    // Step size is FadeStepTime divided by the fade time: 0.1 / 1.5 ≈ 0.067 for
                    // the theme, so a full fade-in takes about 15 steps.
                    float value = 1.0f / _fadeInTime * FadeStepTime;
                    // If the volume is already above the target, for example 0.8 against 0.25, the
                    // step becomes -0.55 and the volume drops straight to the target.
                    value = (_audioSource.volume + value) > targetVolume ? targetVolume - _audioSource.volume : value;
                    _audioSource.volume = _audioSource.volume + value;
                    if (_stopTimer != null && _stopTimer.IsRunning() == false) {
                        _play = false;
                        _stopTimer = null;
                    }
                } else { // fade out logic
                    // For the theme the step is 0.1 / 2.5 = 0.04, so fading out from full volume
                    // takes 25 steps; the last step is clamped so the volume ends at exactly zero.
                    float value = 1.0f / _fadeOutTime * FadeStepTime;
                    value = _audioSource.volume - value < 0.0f ? _audioSource.volume : value;
                    _audioSource.volume = _audioSource.volume - value;
                    if (_audioSource.volume == 0.0f) {
                        _audioSource.Stop();
                        _audioSource.time = 0.0f;
                    }
                }
                _timer.Run(FadeStepTime);
            }
        }

        /// <summary>
        /// On resume the source restarts from the saved time only if a fade-in is requested, so a
        /// controller that was fading out stays silent.
        /// </summary>
        public void OnApplicationPause(bool pause) {
            if (pause) {
                _appPauseTime = _audioSource.time;
                _audioSource.Stop();
            }
            else if(_play) {
                _audioSource.time = _appPauseTime;
                _audioSource.Play();
            }
        }
    }

    PlaybackController _mainTheme;
    PlaybackController _voiceOver;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

        // update main theme
        if (_mainTheme != null) {
            _mainTheme.Update();
            // A controller is discarded only when it is both not playing and silent, so a stop's
            // fade-out finishes first; the next PlayMainTheme call then builds a new controller.
            if (_mainTheme.IsPlaying == false && _mainTheme.Volume <= float.Epsilon) {
                Debug.Log("Main theme music is stopped");
                _mainTheme.GameObjectDestructor();
                _mainTheme = null;
            }
        }

        // update voice over
        if (_voiceOver != null) {
            _voiceOver.Update();
            if (_mainTheme != null && _mainTheme.IsPlaying == true) {
                // The factor is 0.25·v + (1 − v) for voiceover volume v: a voiceover at 1 gives
                // 0.25, and one at 0.4 gives 0.1 + 0.6 = 0.7.
                _mainTheme.VolumeFactor = MutedMusicVolume * _voiceOver.Volume + 1.0f * (1.0f - _voiceOver.Volume);
            }
            if (_voiceOver.IsPlaying == false && _voiceOver.Volume <= float.Epsilon) {
                Debug.Log("Voiceover is stopped");
                _voiceOver.GameObjectDestructor();
                _voiceOver = null;
            }
        }
    }

    private void OnApplicationPause(bool pause) {
        if(_mainTheme != null) {
            _mainTheme.OnApplicationPause(pause);
        }
        if (_voiceOver != null) {
            _voiceOver.OnApplicationPause(pause);
        }
    }

    // main theme control
    public bool MainThemeIsPlaying {
        get { return _mainTheme != null && _mainTheme.IsPlaying == true; }
    }
    
    public void PlayMainTheme() {
        if (_mainTheme == null) {
            // A new controller is made on first use or after the old one was discarded; an
            // existing controller that is fading out is switched back to fading in.
            _mainTheme = new PlaybackController(this.gameObject, "22Khz/main_theme", true, true, MusicFadeInTime, MusicFadeOutTime);
            _mainTheme.Play();
        } else if (_mainTheme.IsPlaying == false) {
            _mainTheme.Play();
        }
    }
    
    public void StopMainTheme() {
        if (_mainTheme != null && _mainTheme.IsPlaying == true) {
            _mainTheme.Stop();
        }
    }

    public bool VoiceOverIsPlaying {
        get { return _voiceOver != null && _voiceOver.IsPlaying == true; }
    }

    public void PlayVoiceOver(string resourceName) {
        // Each call replaces _voiceOver with a new non-looping controller; because it is not
        // music, its target follows the sound-volume setting.
        _voiceOver = new PlaybackController(this.gameObject, "22Khz/Voiceover/" + resourceName, false, false, VoiceFadeInTime, VoiceFadeOutTime);
        _voiceOver.Play();
    }

    public void StopVoiceOver() {
        if (_voiceOver != null && _voiceOver.IsPlaying == true) {
            _voiceOver.Stop();
        }
    }
}
