/*
 * Scrolls the map by dragging its UIButton, with limits that push it back into range, a small
 * spring-driven drift and a short auto-centering on mission locations. OnInput stores drag deltas
 * in _dx, which Update applies and clears each frame before enforcing limits. FixedUpdate runs a
 * damped spring on _jx and _jdx with random kicks, and its velocity also feeds _dx, so the map
 * wanders slightly. During the first AutoCenteringTime seconds UpdateAutoCentering sets _dx to
 * move the average position of locations holding missions towards the UI camera.
 */
using UnityEngine;

public class MapScroller : MonoBehaviour
{
    public float Sensitivity = 1.0f;

    private const float AutoCenteringTime = 1.5f;
    private const float AutoCenteringNonlinearity = 0.75f;

    /// <summary>
    /// Start position; every offset and limit is measured from it.
    /// </summary>
    private Vector3 _x0 = Vector3.zero;
    /// <summary>
    /// Half extents of the first orthographic camera found in Start.
    /// </summary>
    private Vector2 _viewport = Vector2.zero;
    private Vector3 _dx = Vector3.zero;
    /// <summary>
    /// Pointer id of the active drag, -1 when none; only then does Update ease the map back inside
    /// its limits.
    /// </summary>
    private int _id = -1;
    private Vector3 _jxLimit = new Vector3(8.0f, 6.0f, 0.0f);
    private Vector3 _jx = Vector3.zero;
    private Vector3 _jdx = Vector3.zero;
    private float _mapWidth;
    private float _mapHeight;
    private float _autoCenteringTimeLeft = AutoCenteringTime;
    private Vector3 _autoCenteringTarget = Vector3.zero;
    private bool _autoCenteringInitialized = false;

    public void OnInput(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.DRAG:
                transform.parent.gameObject.BroadcastMessage("RollupAllGoals");

                _dx = ptr.inputDelta * Sensitivity * 2.0f;
                _id = ptr.id;
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                // Only the release of the pointer that is dragging ends the drag.
                if (_id == ptr.id) { _id = -1; }
                break;
        }
    }

    void Start()
    {
        GetComponent<UIButton>().AddInputDelegate(OnInput);

        _x0 = transform.position;
        _mapWidth = GetComponent<UIButton>().width;
        _mapHeight = GetComponent<UIButton>().height;

        foreach (Camera c in Camera.allCameras)
        {
            if (c.isOrthoGraphic)
            {
                // Half-width is orthographicSize times aspect; half-height is orthographicSize.
                _viewport = new Vector2(c.orthographicSize * c.aspect, c.orthographicSize);
                break;
            }
        }
    }

    /// <summary>
    /// Returns how far the offset lies beyond the allowed range on each axis, zero inside it; the
    /// limits differ per direction. Example: width 20, viewport half-width 5 gives dPX about 4.52,
    /// so offset.x 6 yields 1.48.
    /// </summary>
    Vector3 GetScrollCorrection(Vector3 offset)
    {
        float dPX = (_mapWidth / 2.1f) - _viewport.x;
        float dPY = (_mapHeight / 2.3f) - _viewport.y;
        float dNX = (_mapWidth / 2.2f) - _viewport.x;
        float dNY = (_mapHeight / 2.0f) - _viewport.y;

        return new Vector3(
            (offset.x > dPX ? offset.x - dPX : (offset.x < -dNX ? offset.x + dNX : 0.0f)),
            (offset.y > dPY ? offset.y - dPY : (offset.y < -dNY ? offset.y + dNY : 0.0f)),
            0.0f);
    }

    void FixedUpdate()
    {
        // Damped spring: acceleration is -2 times displacement minus 0.75 times velocity, reusing
        // the nonlinearity constant as damping.
        Vector3 a = (-_jx * 2.0f - _jdx * AutoCenteringNonlinearity);
        _jdx += a * Time.deltaTime;
        _jx += _jdx * Time.deltaTime;
        _dx += _jdx * Time.deltaTime;

        // Kick chance falls with spring speed: 1 up to speed 1, 0 from speed 16. Example: speed
        // 8.5 gives 0.5, and 0.5 to the 0.25 power is about 0.84.
        float b = (_jdx.magnitude - 1.0f) / 15.0f;
        b = Mathf.Clamp01(b);
        b = Mathf.Pow(1.0f - b, 0.25f);

        if (Random.Range(0.0f, 1.0f) < b)
        {
            Vector3 z = new Vector3(Random.Range(-24.0f, 24.0f), Random.Range(-24.0f, 24.0f), 0);
            _jdx += z * Time.deltaTime;
        }
    }

    void Update()
    {
        transform.position += _dx; _dx = Vector3.zero;

        Vector3 offset = (transform.position - _x0);
        Vector3 corrected = GetScrollCorrection(offset);

        // Hard limit outside the soft one: overshoot past these margins is removed at once. X
        // allows a tenth of the width either way; Y allows none upward and a tenth of the height
        // downward. Example: width 20 and corrected.x 3 remove 1 and leave 2 to ease back.
        float xForgiveness = _mapWidth / 10.0f;
        float yForgivenessNear = 0.0f;
        float yForgivenessFar = -_mapHeight / 10.0f;

        Vector3 jitter = new Vector3(
            (corrected.x > xForgiveness) ? corrected.x - xForgiveness : ((corrected.x < -xForgiveness) ? corrected.x + xForgiveness : 0.0f),
            (corrected.y > yForgivenessNear) ? corrected.y - yForgivenessNear : ((corrected.y < yForgivenessFar) ? corrected.y - yForgivenessFar : 0.0f),
            0.0f);

        transform.position -= jitter; corrected -= jitter;

        if (_id == -1)
        {
            // Eases back 3 times deltaTime of the excess per frame, clamped so it never moves past
            // the limit.
            Vector3 x = -corrected * Time.deltaTime * 3.0f;
            if (x.magnitude > corrected.magnitude)
            {
                x = x.normalized * corrected.magnitude;
            }

            transform.position += x;
        }

        UpdateAutoCentering();
    }

    /// <summary>
    /// Counts down AutoCenteringTime; the target is computed once, as soon as any location holds a
    /// mission, and until then each frame returns early. Speed scales by the remaining fraction to
    /// the 0.75 power, so at half time it is about 0.59 and it reaches 0 at the end.
    /// </summary>
    private void UpdateAutoCentering()
    {
        _autoCenteringTimeLeft = Mathf.Max(0.0f, _autoCenteringTimeLeft - Time.deltaTime);

        if (_autoCenteringTimeLeft == 0.0f)
        {
            return;
        }

        if (!_autoCenteringInitialized)
        {
            MapLocation[] locations = GetComponentsInChildren<MapLocation>();

            int numMissions = 0;
            foreach (MapLocation location in locations)
            {
                if (location.HasMission)
                {
                    ++numMissions;
                }
            }

            if (numMissions == 0)
            {
                return;
            }

            _autoCenteringTarget = Vector3.zero;
            foreach (MapLocation location in locations)
            {
                if (location.HasMission)
                {
                    _autoCenteringTarget += location.transform.position;
                }
            }
            _autoCenteringTarget *= 1.0f / numMissions;
            _autoCenteringTarget.z = 0.0f;

            _autoCenteringInitialized = true;
        }

        Vector3 uiCameraPos = GUIUtils.UICamera().transform.position;
        uiCameraPos.z = 0.0f;

        _dx = (uiCameraPos - _autoCenteringTarget) * Time.deltaTime * Mathf.Pow(_autoCenteringTimeLeft / AutoCenteringTime, AutoCenteringNonlinearity);
    }

    /// <summary>
    /// Current displacement from the start position.
    /// </summary>
    public Vector3 GetOffset()
    {
        return transform.position - _x0;
    }
}
