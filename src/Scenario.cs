using UnityEngine;

/**
 * A scenario is a coroutine (or a set of them) that generates/spawns/destroys stuff.
 * 
 * For example:
 *  - Spawn some enemies when the player enters an area,
 *  - Display some bubbles when the player is waiting,
 *  - Play a scripted scene to be sure the player saw something,
 *  - etc.
 */
public abstract class Scenario : MonoBehaviourAndLog
{
    /**
     * Restart it at the end?
     */
    public bool Looped = false;

    protected bool completed = true;

    public bool Completed { get { return completed; } }

    protected abstract void Generate(); // custom generation function

    protected virtual void Awake()
    {
        LogTo("Spawn.Scenario");

        // The component stays disabled until Generate is called, so Update does nothing while
        // idle.
        enabled = false;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void Complete()
    {
        // A looped scenario restarts here and never reports completion or disables itself.
        if (Looped)
        {
            Generate();
            return;
        }
        // Guards against sending OnScenarioCompleted twice.
        if (completed)
            return;

        log.Info(gameObject, "scenario completed");
        completed = true;
        
        enabled = false;
        // Parents may handle this message; none is required.
        SendMessageUpwards("OnScenarioCompleted", gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
