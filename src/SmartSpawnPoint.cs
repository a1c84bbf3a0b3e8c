/*
 * Spawn point that rates itself against each point of the player's path and spawns with an
 * appearing effect when marked visible. Init must run first: it stores, per path point, whether
 * that point is in range, the navmesh path length to it and whether it lies ahead of or behind the
 * player. UpdateData then copies the entry for the current path index and tests line of sight.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class SmartSpawnPoint : SpawnPoint
{
    /// <summary>
    /// Parsed from the parent's name in Spawn; None is kept when the name matches no value.
    /// </summary>
    public enum Appearing {None=0, Floor, Wall, UnderWall, Ceiling, Fence};
    /// <summary>
    /// Closer than this, the player counts as seeing the point even through obstacles.
    /// </summary>
    public const float MinDistanceToBeInvisibleByPlayer = 10f;
    /// <summary>
    /// Path points farther than this in a straight line are disabled and get no navmesh path,
    /// unless IgnoreMaxDistanceLimitation is set.
    /// </summary>
    public const float MaxDistanceToBeEnabled = 35f;
    public bool IgnoreMaxDistanceLimitation = false;

    [Serializable]
    private class PathPointInfo
    {
        public enum RelativeState {AHEAD, BEHIND, UNDETERMINED};
        public bool enabled;
        public float distance;
        public RelativeState relativeState;
    };
   
    /// <summary>
    /// One entry per path point, indexed like Scene.PlayerProgress.GetPath(); it stays null until
    /// Init runs with a non-empty path.
    /// </summary>
    private PathPointInfo[] _pathPointsInfo;
    /// <summary>
    /// Zero means a normal spawn point; a positive value makes IsVisibleSpawn true and sets the
    /// timer length.
    /// </summary>
    private float visibleSpawnDelay;
    private CountdownTimer _visibleSpawnDelayTimer = new CountdownTimer();

    public bool Marked; // debug

    public bool PlayerCanSee { get; private set; }
    public bool IsAheadPlayerPath { get; private set; }
    public bool IsUndeterminedRelativeState { get; private set; }
    public bool Enabled { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        PlayerCanSee = false;
        IsAheadPlayerPath = false;
        IsUndeterminedRelativeState = false;

        if (gameObject.name.StartsWith("SpawnVisible"))
            visibleSpawnDelay = 4f;
    }

    public void Init()
    {
        CalcPathsLength();
    }

    public float GetApproximateDistanceFromPlayer()
    {
        return _pathPointsInfo[Scene.PlayerProgress.CurrentPathIndex].distance;
    }

    public bool IsVisibleSpawn()
    {
        return visibleSpawnDelay > 0f;
    }

    public bool IsVisibleSpawnWorking()
    {
        return !_visibleSpawnDelayTimer.IsRunning();
    }

    public void UpdateData(Player player)
    {
        if (_pathPointsInfo == null)
            return;

        var spawnPointPos = transform.position + Vector3.up * 1f;
        // Distance and line of sight are measured between a point 1 unit above the spawn point and
        // one at three quarters of the player's height.
        var playerPos = player.transform.position + Vector3.up * (player.Height()*0.75f);
        var distance = (spawnPointPos - playerPos).magnitude;

        var pointInfo = _pathPointsInfo[Scene.PlayerProgress.CurrentPathIndex];

        Enabled = pointInfo.enabled;
        // While disabled, PlayerCanSee and the path-state flags keep their last values.
        if (!Enabled)
            return;

        // E.g. at distance 8 the point is seen even behind a wall; at 20 it is seen only with no
        // obstacle between.
        PlayerCanSee = distance < MinDistanceToBeInvisibleByPlayer ||
            !Util.AnyObstacles(playerPos, spawnPointPos);
        
        IsAheadPlayerPath = pointInfo.relativeState == PathPointInfo.RelativeState.AHEAD;
        IsUndeterminedRelativeState = pointInfo.relativeState == PathPointInfo.RelativeState.UNDETERMINED;
    }
    
    /**
     * Will spawn and set correct parameters or do nothing if not appropriate spawn point
     */
    public override GameObject Spawn(Object whatToSpawn)
    {
        if (!IsVisibleSpawn())
            return Spawn(whatToSpawn, 0.5f, true);

        var appearing = Util.GetParent(gameObject).name;
        Util.TryRemovePrefix(ref appearing, "Spawn");

        var appear = Appearing.None;
        try
        {
            // Enum.Parse is case-sensitive here and throws on an unknown name; the catch logs it
            // and leaves None.
            appear = (Appearing)Enum.Parse(typeof(Appearing), appearing);
        }
        catch (Exception)
        {
            log.Error(gameObject, "unknown appearing type: '{0}'", appearing);
        }

        _visibleSpawnDelayTimer.Run(visibleSpawnDelay);

        var rotateRandomly = (appear == Appearing.Ceiling);

        // Radius 0 places the object exactly on the point; only ceiling spawns get a random yaw,
        // others face the point's forward.
        var spawned = Spawn(whatToSpawn, 0f, rotateRandomly);

        var door = Util.FindChildInHierarchy(Util.GetParent(gameObject), "SpawnDoor");
        if (door)
        {
            var spawnDoor = door.GetComponent<SpawnDoor>();
            spawnDoor.OnSpawn();
        }

        if (appear == Appearing.Ceiling)
        {
            door = Util.FindCustomChild(Util.GetParent(gameObject), n => n.name.StartsWith("Door"));
            if (door)
            {
                var body = door.GetComponent<Rigidbody>();
                // Only a door that is still kinematic is released, so a door thrown by an earlier
                // spawn is not thrown again; it falls at 15 units per second, spinning about x and
                // z, and is destroyed after 10 s.
                if (body.isKinematic)
                {
                    body.isKinematic = false;
                    body.sleepVelocity = .2f;
                    body.sleepAngularVelocity = .2f;

                    body.velocity = -Vector3.up * 15f;
                    body.angularVelocity = new Vector3(Util.Range(-10f, 10f), 0f, Util.Range(-10f, 10f));
                    Destroy(door, 10f);
                }
            }
        }

        var zombie = spawned.GetComponent<Zombie>();
        if (zombie)
            zombie.Appear(appear);

        return spawned;
    }

    private void CalcPathsLength()
    {
        // An empty path returns early and leaves _pathPointsInfo null, which UpdateData checks.
        var pos = Scene.PlayerProgress.GetPath().Count;
        if (pos == 0)
            return;
        _pathPointsInfo = new PathPointInfo[pos];

        var path = new NavMeshPath();
        for (var i = 0; i < pos; i++)
        {
            _pathPointsInfo[i] = new PathPointInfo();

            if (!IgnoreMaxDistanceLimitation)
            {
                // do not calc path
                var step = transform.position - Scene.PlayerProgress.GetPath()[i];
                // The squared comparison avoids a square root: beyond 35 units, sqrMagnitude
                // exceeds 1225.
                if (step.sqrMagnitude > MaxDistanceToBeEnabled * MaxDistanceToBeEnabled)
                {
                    _pathPointsInfo[i].distance = float.PositiveInfinity;
                    _pathPointsInfo[i].enabled = false;
                    continue;
                }
            }

            _pathPointsInfo[i].enabled = true;
            // Area mask -1 allows every navmesh area; the one NavMeshPath is reused for each
            // point.
            var result = NavMesh.CalculatePath(transform.position, Scene.PlayerProgress.GetPath()[i], -1, path);
            if (!result)
            {
                log.Error(gameObject, "no path to path point {0}", Scene.PlayerProgress.GetPath()[i]);
                // An unreachable point stays enabled but gets infinite distance.
                _pathPointsInfo[i].distance = float.PositiveInfinity;
            }
            else
            {
                _pathPointsInfo[i].distance = PathHelper.GetPathLength(path);
            }
        }

        // The first path point counts as ahead and the last as behind; with a single point the
        // second assignment wins, so it is behind.
        _pathPointsInfo[0].relativeState = PathPointInfo.RelativeState.AHEAD;
        _pathPointsInfo[pos - 1].relativeState = PathPointInfo.RelativeState.BEHIND;

        for (int i=1; i<pos-1; i++)
        {
            float prev = _pathPointsInfo[i - 1].distance;
            float next = _pathPointsInfo[i + 1].distance;
            bool prevPlus = _pathPointsInfo[i].distance - prev > 0f;
            bool nextPlus = next - _pathPointsInfo[i].distance > 0f;
            // Distances 10, 20, 30 at i-1, i, i+1 give BEHIND, and 30, 20, 10 give AHEAD. Equal
            // neighbours and infinite pairs, whose difference is NaN, fail the > 0 tests and count
            // as falling.
            if (prevPlus && nextPlus)
                _pathPointsInfo[i].relativeState = PathPointInfo.RelativeState.BEHIND;
            else if (!prevPlus && !nextPlus)
                _pathPointsInfo[i].relativeState = PathPointInfo.RelativeState.AHEAD;
            else
                // neither AHEAD nor BEHIND
                _pathPointsInfo[i].relativeState = PathPointInfo.RelativeState.UNDETERMINED;
        }
    }

    protected override void OnDrawGizmos()
    {
        if (!Enabled && Application.isPlaying)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawCube(transform.position + Vector3.up * 0.5f * 0.5f, Vector3.one * 0.5f);
            return;
        }

        // Lower cube: white undetermined, blue ahead, orange behind; the upper cube is green when
        // the player can see the point and red otherwise.
        if (IsUndeterminedRelativeState)
            Gizmos.color = new Color(1f, 1f, 1f);
        else if (IsAheadPlayerPath)
            Gizmos.color = new Color(0.3f, 0.2f, 1.0f);
        else
            Gizmos.color = new Color(1.0f, 0.5f, 0.2f);
        Gizmos.DrawCube(transform.position + Vector3.up * 0.5f * 0.5f, Vector3.one * 0.5f);

        if (Marked)
        {
            Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 5f);
            Gizmos.DrawWireSphere(transform.position + Vector3.up * 5f, 1f);
        }

        if (PlayerCanSee)
            Gizmos.color = Color.green;
        else
            Gizmos.color = Color.red;
        Gizmos.DrawCube(transform.position + Vector3.up * 1.5f * 0.5f, Vector3.one * 0.5f);
    }
}
