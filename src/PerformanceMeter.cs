// Measures average FPS over consecutive blocks of BufferSize frames.
using UnityEngine;

public class PerformanceMeter : MonoBehaviour
{
    private const int BufferSize = 10;

    private float[] _frameTime;
    private int _frameIndex;
    private float _prevRealtime;
    private int _prevFPS;

    private GameEvents _gameEvents;

  // Unity callbacks
    private void Awake()
    {
        // GameEvents must sit on the same object, since both events are raised on it.
        _gameEvents = GetComponent<GameEvents>();

        _frameTime = new float[BufferSize];
        _frameIndex = 0;
        _prevRealtime = Time.realtimeSinceStartup;
        _prevFPS = -1;

        // No-op handlers keep both events non-null, so Update can invoke them without checks.
        _gameEvents.OnFPSDecreased += x => { };
        _gameEvents.OnFPSIncreased += x => { };

        for (int i = 0; i < BufferSize; ++i)
            _frameTime[i] = 0.0f;
    }

  // Unity callbacks
    private void Update()
    {
        // Uses real time, so frame durations ignore Time.timeScale.
        _frameTime[_frameIndex] = Time.realtimeSinceStartup - _prevRealtime;
        _prevRealtime = Time.realtimeSinceStartup;

        _frameIndex++;
        if (_frameIndex >= BufferSize)
        {
            float sum = 0;
            for (int i = 0; i < BufferSize; ++i)
                sum += _frameTime[i];
            sum /= BufferSize;

            // The mean frame time is inverted and truncated: ten frames totalling 0.2 s give 0.02
            // s and 50 FPS.
            int fps = (int) (1 / sum);
            // The first block only sets the baseline. Later blocks raise an event only when the
            // whole-number FPS changes.
            if (_prevFPS >= 0)
            {
                if (fps < _prevFPS)
                    _gameEvents.OnFPSDecreased(fps);
                if (fps > _prevFPS)
                    _gameEvents.OnFPSIncreased(fps);
            }

            _prevFPS = fps;
            _frameIndex = 0;
        }
    }
}
