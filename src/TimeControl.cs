/*
 * Keeps global time state in statics and applies it to Unity's Time in LateUpdate, so scale
 * changes made during a frame take effect once, at its end. Pauses from different sources are
 * tracked as bits in a mask, and the game stays paused while any bit is set. Update advances the
 * real and game clocks and drives bullet time through three phases: ease in, hold at a reduced
 * scale, then ease out back to 1. ThisIsMassEffect and ThisIsSparta decide from combat state
 * whether to start bullet time, and Restart resets everything to defaults.
 */
using UnityEngine;


public class TimeControl : MonoBehaviour
{
    public enum PauseTypes
    {
        Dialog      = 1,
        Loading     = 2,
        CutScene    = 3,
        Misc        = 4
    }

    private const float bulletTimeDelay = 20f;
    private const float minRangeForIdleEnemyForSlowMotion = 10f;

    private const float EffectTime = 1.25f;
    private const float EffectFadeOutTime = 0.5f;
    private const float EffectFadeInTime = 0.25f;
    private const float BulletTimeDefaultTimeScale = 0.1f;
    private const float DefaultTimeScale = 1.0f;

    private static float _timeScale = DefaultTimeScale;
    private static bool _updateScale = false;
    /// <summary>
    /// One bit per PauseTypes value; the &amp; 31 keeps the shift within an int's 32 bits.
    /// </summary>
    private static int _pauseMask = 0;

    /// <summary>
    /// A negative value means not yet read. The getter then caches Time.fixedDeltaTime, so later
    /// scaling multiplies this unscaled base step.
    /// </summary>
    private static float _physicsFixedTimestep = -1.0f;

    private static float _realTime;
    private static float _gameTime;

    private static float _bulletTimeLeft = 0;
    private float _bulletTimeTimeScale = BulletTimeDefaultTimeScale;
    private float _bulletTimeHold = EffectTime;


    /// <summary>
    /// Example: pausing for Dialog sets bit value 2 and pausing for Loading sets 4. Releasing
    /// Dialog leaves the mask at 4, so the game stays paused until Loading is also released.
    /// </summary>
    public static void Pause(bool pause, PauseTypes type)
    {
        if (pause)
            _pauseMask |= (1 << ((int)type & 31));
        else
            _pauseMask &= ~(1 << ((int)type & 31));

        Pause(_pauseMask > 0);
    }

    static private void Pause(bool pauseOrNot)
    {
        // Unpausing sets the scale back to 1, not to any scale set earlier. The 0.001 used for
        // pausing is below the 0.01 threshold that IsPaused tests.
        _timeScale = pauseOrNot ? 0.001f : DefaultTimeScale;
        _updateScale = true;
    }

    static public bool IsPaused()
    {
        return _timeScale < 0.01f;
    }

    static public void TimeScale(float scale)
    {
        _timeScale = scale;
        _updateScale = true;
    }

    static public float Scale
    {
        get { return _timeScale; }
    }

    static public float PhysicsFixedTimestep
    {
        get
        {
            if (_physicsFixedTimestep >= 0.0f)
            {
                return _physicsFixedTimestep;
            }
            else
            {
                float timestep = Time.fixedDeltaTime;
                _physicsFixedTimestep = timestep;
                return timestep;
            }
        }
        set
        {
            _physicsFixedTimestep = value;
            _updateScale = true;
        }
    }

    static public float RealTime
    {
        get { return _realTime; }
    }

	static public float GameTime
	{
		get { return _gameTime; }
	}

	static public float UnityTime
	{
		get { return Time.time; }
	}


    /// <summary>
    /// The physics step is scaled together with time, so physics steps just as often per real
    /// second: a base of 0.02 at scale 0.1 gives 0.002.
    /// </summary>
    void LateUpdate()
    {
        if (_updateScale)
        {
            Time.timeScale = _timeScale;
            Time.fixedDeltaTime = PhysicsFixedTimestep * _timeScale;

            _updateScale = false;
        }
    }

	public bool IsBulletTime()
	{
		return _bulletTimeLeft > 0;
	}

    void Update()
    {
        // Dividing by timeScale recovers the unscaled frame time: 0.002 seconds at scale 0.1 gives
        // 0.02, so bullet time and RealTime run in real seconds.
        float delta = Time.deltaTime / Time.timeScale;

        // Bullet time stands still while paused. Because new scales reach Unity only in
        // LateUpdate, this frame's delta reflects the scale applied at the end of the previous
        // frame.
        if ((_bulletTimeLeft > 0) && (!IsPaused()))
        {
            _bulletTimeLeft -= delta;
            if (_bulletTimeLeft < 0) {
                _bulletTimeLeft = 0;
            }

            if (_bulletTimeLeft > (EffectFadeOutTime + _bulletTimeHold)) {
                // With defaults the hold is 1.25, so the time left starts at 2.0. At 1.875 left,
                // the factor is (1.875 - 1.25 - 0.5) / 0.25 = 0.5, giving scale 0.1 * 0.5 + 1 *
                // 0.5 = 0.55.
                float fadeInFactor = (_bulletTimeLeft - _bulletTimeHold - EffectFadeOutTime) / EffectFadeInTime;
                TimeScale(_bulletTimeTimeScale * (1.0f - fadeInFactor) + DefaultTimeScale * fadeInFactor);
                SoundManager.DynamicVolume = 0f;
            } else if (_bulletTimeLeft < EffectFadeOutTime) {
                // At 0.25 left the factor is 0.5 and the scale is again 0.55; on the frame the
                // time left reaches 0, the scale becomes exactly 1.
                float fadeOutFactor = _bulletTimeLeft / EffectFadeOutTime;
                TimeScale(_bulletTimeTimeScale * fadeOutFactor + DefaultTimeScale * (1.0f - fadeOutFactor));
                SoundManager.DynamicVolume = 1f;
            } else {
                TimeScale(_bulletTimeTimeScale);
                SoundManager.DynamicVolume = 0f;
            }
        }

        _realTime += delta;
        if (!IsPaused())
        {
            _gameTime += delta;
        }
	}

    public void RunBulletTime() {
        RunBulletTime(EffectTime, BulletTimeDefaultTimeScale);
    }

    /// <summary>
    /// The total length adds the 0.25 ease in and the 0.5 ease out to the hold, so BulletCamera's
    /// call with 1.0 and 0.05 lasts 1.75 real seconds.
    /// </summary>
    public void RunBulletTime(float duration, float timeScale) {
        SoundManager.PlayExclusive("PowerUps/slow_mo", false);
        _bulletTimeLeft = duration + EffectFadeOutTime + EffectFadeInTime;
        _bulletTimeTimeScale = timeScale;
        _bulletTimeHold = duration;
    }

    public void StopBulletTime() {
        if (IsBulletTime()) {
            // Jumps to the ease out, so the scale returns to 1 over 0.5 seconds instead of
            // snapping; if less than 0.5 already remained, the time left is raised back to 0.5.
            _bulletTimeLeft = EffectFadeOutTime;
        }
    }

    /// <summary>
    /// Starts default bullet time when any enemy is attacking or a Unit is within 10 units of the
    /// player. It reads Scene statics, so a Scene with a player must exist.
    /// </summary>
    public void ThisIsMassEffect()
    {
        if (IsBulletTime())
            return;

        if (Scene.AttackingEnemies.Count > 0 ||
            Scene.NearbyAny<Unit>(
                Scene.Player.transform.position, minRangeForIdleEnemyForSlowMotion)
        )
        {
            RunBulletTime();
        }
    }

    private void OnLevelWasLoaded(int level) {
        Util.DoRarely(this, "bullet_time_delay", bulletTimeDelay);
    }

    public void ThisIsSparta(float distanceToEvent)
    {
        // Maps distance to a value between 10 and 5: at a distance of 5 or less, f01 is 0 and the
        // value is 10; at 25 or more, f01 is 1 and the value is 5. At 15, f01 is 0.5 raised to
        // 0.75, about 0.59, giving about 7.0.
        float f01 = Mathf.Pow(Mathf.Clamp01((distanceToEvent - 5f) / bulletTimeDelay), 0.75f);
        float chance = minRangeForIdleEnemyForSlowMotion * (1 - f01) + 5f * f01;

        // TimeControl already in bullet time
        if (IsBulletTime())
            return;

        // game is paused
        if (IsPaused())
            return;

        // Player is not in battle
        if (!Singleton.Exists() || Singleton.PlayerData.TutorialState <= 0)
            return;

        // very hard to get bullet time if targets are very distant
        if (Util.Chance(chance) ||
            Scene.AttackingEnemies.Count == 0 &&
            !Scene.NearbyAny<Unit>(
                Scene.Player.transform.position,
                minRangeForIdleEnemyForSlowMotion
            )
        )
        {
            // Reached when Util.Chance succeeds or, since && binds tighter than ||, when no enemy
            // is attacking and no Unit is within 10 units. The bullet_time_delay key, also used on
            // level load with the same 20 interval, then gates the start.
            if (Util.DoRarely(this, "bullet_time_delay", bulletTimeDelay))
            {
                RunBulletTime();
            }
        }
    }

    /// <summary>
    /// Writes Unity's time values directly instead of waiting for LateUpdate. fixedDeltaTime
    /// receives the cached base step before the cache is cleared, so the next read fetches the now
    /// unscaled value.
    /// </summary>
    public static void Restart()
    {
        Time.timeScale = DefaultTimeScale;
        Time.fixedDeltaTime = PhysicsFixedTimestep;
        TimeControl._updateScale = false;
        TimeControl._timeScale = DefaultTimeScale;
        TimeControl._pauseMask = 0;
        TimeControl._physicsFixedTimestep = -1;
        TimeControl._realTime = 0;
        TimeControl._gameTime = 0;
        TimeControl._bulletTimeLeft = 0;
    }
}
