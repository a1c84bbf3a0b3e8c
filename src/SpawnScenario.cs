/*
 * Scenario that runs queued spawn sequences once Generate enables it. Subclasses add sequences
 * with AddSpawnSequence. Each Update advances the elapsed time, skips the frame while the spawner
 * is overpopulated and spawns at most one object per frame across all sequences. Each sequence
 * waits its initial delay, then spreads its count over count / tempo seconds; when every sequence
 * has been dropped the scenario completes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class SpawnScenario : Scenario
{
    private class SpawnSequence
    {
        public int count;
        public Func<Spawner.SpawnInfo> whatToSpawn;
        public Action preSpawn;
        public Action<GameObject> postSpawn;
        public Spawner.PointDesc pointDescription;
        public float initialDelay; // sec
        public float duration; // sec
        public EZAnimation.Interpolator timeInterpolator; // time spline
        private float _lastSpawnTime;// sec
        private float _timeBetweenSpawns; // sec
        public SpawnPoint point;

        public void SetupTime(int count_, float duration_, CustomInterpolators.EASING_TYPE timeInterpolatorType)
        {
            count = count_;
            duration = duration_;
            timeInterpolator = CustomInterpolators.GetInterpolator(timeInterpolatorType);
            _lastSpawnTime = 0f;
            // E.g. 5 spawns over 10 s gives one slot every 2 s.
            _timeBetweenSpawns = duration / count; // uniform distribution
        }

        public bool CheckTime(float spawnTime)
        {
            float t = timeInterpolator(spawnTime, 0f, duration, duration);
            // The test is strictly greater, so with a 2 s slot nothing spawns until the mapped
            // time passes 2 s.
            return t > _lastSpawnTime + _timeBetweenSpawns;
        }

        public void OnSpawned()
        {
            count--;
            // The schedule moves one slot per spawn rather than to the current time, so slots
            // missed while blocked are caught up one per frame.
            _lastSpawnTime += _timeBetweenSpawns;
        }
    }

    private List<SpawnSequence> _seqs = new List<SpawnSequence>();

    private float _timeElapsed;

    protected SpawnScenario()
    {
    }

    protected void AddSpawnSequence(int count, Func<Spawner.SpawnInfo> whatToSpawn, float delay, float interval)
    {
        // Interval becomes tempo: count 4 with interval 3 gives tempo 1/3, a duration of 12 s and
        // a spawn every 3 s, from any invisible point with linear timing.
        AddSpawnSequence(count, whatToSpawn, null, null, Spawner.PointDesc.AnyInvisible(), delay, 1.0f / interval, CustomInterpolators.EASING_TYPE.Linear);
    }

    protected void AddSpawnSequence(int count, Func<Spawner.SpawnInfo> whatToSpawn, Action preSpawn, Action<GameObject> postSpawn,
        Spawner.PointDesc pointDescription, float initialDelay_, float tempo, CustomInterpolators.EASING_TYPE timeInterpolatorType)
    {
        var seq = new SpawnSequence();
        seq.whatToSpawn = whatToSpawn;
        seq.preSpawn = preSpawn;
        seq.postSpawn = postSpawn;
        seq.pointDescription = pointDescription;
        seq.initialDelay = initialDelay_;
        float duration = count / tempo; // seconds
        seq.SetupTime(count, duration, timeInterpolatorType);

        _seqs.Add(seq);
    }

    protected override void Generate()
    {
        completed = false;
        enabled = true;
    }

    protected override void Update()
    {
        if (Completed)
            return;

        _timeElapsed += Time.deltaTime;

        if (Scene.Spawner.IsOverpopulated())
            return;

        // This stays true only when every entry is null, meaning every sequence has finished or
        // been canceled.
        var completedPartially = true;

        for (int i=0; i < _seqs.Count; i++)
        {
            var seq = _seqs[i];
            if (seq == null)
                continue;
            completedPartially = false;

            if (_timeElapsed < seq.initialDelay)
                continue;

            if (seq.count <= 0)
            {
                // A finished sequence is dropped on a later pass, so completion comes at least one
                // frame after its last spawn.
                _seqs[i] = null;
                continue;
            }

            var seqTime = _timeElapsed - seq.initialDelay;
            if (!seq.CheckTime(seqTime))
                continue;
            
            // When Util.DoRarely refuses, no sequence spawns this frame.
            if (!Util.DoRarely(Scene.Spawner, "spawn_throttle", 0.2f))
                break;

            if (!seq.point && seq.pointDescription.GetSpecificPoints().Length > 0)
                seq.point = Util.RandomFrom<SpawnPoint>(seq.pointDescription.GetSpecificPoints());

            if (!seq.point)
                seq.point = Scene.Spawner.FindSpawnPoint(seq.pointDescription);

            if (!seq.point)
            {
                // If no point is found 2 s past the sequence's duration, the remaining count is
                // reported upward and the sequence is dropped; before that, conditions are widened
                // and the search is tried again on a later frame.
                if (seqTime > seq.duration + 2f)
                {
                    SendMessageUpwards("OnCanceledSpawn", seq.count, SendMessageOptions.DontRequireReceiver);
                    _seqs[i] = null;
                }
                else
                {
                    seq.pointDescription.ExpandConditions();
                }
            }
            else
            {
                var noSmoke = GetComponent<Piper>() != null;
                var spawnedObj = Scene.Spawner.Spawn(this, seq.point, seq.whatToSpawn(),
                    seq.preSpawn,
                    seq.postSpawn,
                    true,
                    noSmoke);

                if (spawnedObj)
                {
                    // count only drops on a successful spawn; a failed spawn is retried later at a
                    // newly chosen point.
                    _seqs[i].OnSpawned();
                    log.Info(seq.point.gameObject, "Spawning in '{0}', left {1}, delay {2}, time {3}, duration {4} ",
                        seq.point.name, seq.count, seq.initialDelay, _timeElapsed, seq.duration);
                }

                seq.point = null;

                break; // one new spawn at a time for each scenario instance
            }
        }

        if (completedPartially)
        {
            Complete();
            // Reset after Complete so a looped restart times its delays from zero.
            _timeElapsed = 0f;
        }

        base.Update();
    }
}
