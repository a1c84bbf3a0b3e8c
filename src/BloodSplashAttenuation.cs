/*
 * Fades a projected blood splash over time and, while it lives, moves obstacle objects inside the
 * splash sphere onto the default layer, restoring their layers once the last splash holding them
 * is destroyed. Awake finds the Projector and records its starting far clip plane, and
 * SetSplashSphere is called afterwards to gather the overlapped objects. Update then shrinks the
 * far clip plane until AttenuationTime has passed and destroys the GameObject, which leads Unity
 * to call OnDestroy. A static per-object counter shared by all splashes decides when an original
 * layer may be restored, and a static count tracks live splash components.
 */
using System.Collections.Generic;
using UnityEngine;


public class BloodSplashAttenuation : MonoBehaviour
{
	public float AttenuationTime = 10.0f;
    private Vector3 _splashCenter = Vector3.zero;

    private Projector _projector;
    private float _lifeTime = 0;
    private float _initialFarClipPlane;
    private float _splashRadius;

    /// <summary>
    /// Shared by all splashes: for each object, how many live splashes currently hold it on the
    /// default layer.
    /// </summary>
    private static Dictionary<GameObject, int> _globallyAffectedObjects = null;
    /// <summary>
    /// The layer each object had before the first splash changed it; it is read back and removed
    /// when that object's counter drops to zero.
    /// </summary>
    private static Dictionary<GameObject, int> _originalLayers = new Dictionary<GameObject, int>();
    /// <summary>
    /// Objects this splash added a count for, with one entry per counted collider; it stays null if
    /// SetSplashSphere found nothing.
    /// </summary>
    private List<GameObject> _locallyAffectedObjects;

    static int _numActiveSplashes = 0;


    /// <summary>
    /// Assigns the layer to the object and then, recursively and depth first, to every descendant.
    /// </summary>
    void SetLayerForHierarchy(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;

        int numChildren = gameObject.transform.GetChildCount();
        for (int i = 0; i < numChildren; ++i)
        {
            SetLayerForHierarchy(gameObject.transform.GetChild(i).gameObject, layer);
        }
    }

	void Awake()
	{
        if (_globallyAffectedObjects == null)
        {
            _globallyAffectedObjects = new Dictionary<GameObject, int>();
        }

        // Incremented here and decremented in OnDestroy.
        ++_numActiveSplashes;
		_projector = this.gameObject.GetComponent<Projector>();

		if (_projector)
		{
			_initialFarClipPlane = _projector.farClipPlane;
		}
		else
        {
			// Without a Projector there is nothing to fade, so only this component is removed and
			// the GameObject stays.
			Object.Destroy(this);
        }
	}

    void OnDestroy()
    {
        --_numActiveSplashes;

        if (_locallyAffectedObjects != null)
        {
            foreach (GameObject gameObject in _locallyAffectedObjects)
            {
                if (gameObject)
                {
                    // Each list entry was counted once in SetSplashSphere, so one decrement per
                    // entry balances it: an object hit through two colliders has count 2 and two
                    // entries.
                    int numAffections = _globallyAffectedObjects[gameObject];
                    --numAffections;

                    // Only the last splash holding the object restores the recorded layer, and it
                    // writes that layer across the object's whole hierarchy.
                    if (numAffections == 0)
                    {
                        _globallyAffectedObjects.Remove(gameObject);
                        int originalLayer = _originalLayers[gameObject];
                        _originalLayers.Remove(gameObject);
                        SetLayerForHierarchy(gameObject, originalLayer);
                    }
					else
					{
						_globallyAffectedObjects.Remove(gameObject);
						_globallyAffectedObjects.Add(gameObject, numAffections);
					}
                }
            }
        }
    }

    void Update() {
        _lifeTime += Time.deltaTime;
        // The clamp makes the final frame land exactly on AttenuationTime, which the equality test
        // below relies on.
        _lifeTime = _lifeTime > AttenuationTime ? AttenuationTime : _lifeTime;

        // Linear fade: with AttenuationTime 10 and 2.5 seconds elapsed, factor is 0.75 and the far
        // clip plane is three quarters of its start value; at 10 seconds it reaches 0.
        float factor = 1.0f - _lifeTime / AttenuationTime;
        _projector.farClipPlane = _initialFarClipPlane * factor;

        if (_lifeTime == AttenuationTime)
		{
            Object.Destroy(this.gameObject);
		}
	}

    public void SetSplashSphere(Vector3 center, float radius)
    {
        _splashCenter = center;
        _splashRadius = radius;

        // Returns colliders in obstacle layers within the sphere; an object with several colliders
        // appears once per collider.
        Collider[] affectedObjectColliders = Physics.OverlapSphere(center, radius, Const.LayerMaskObstacles);

        foreach (Collider affectedCollider in affectedObjectColliders)
        {
            GameObject affectedGameObject = affectedCollider.gameObject;

            Context context = affectedGameObject.GetComponent<Context>();
            // When a Context component is present, its Reference object is counted and relayered
            // in place of the collider's own object.
            if (context)
            {
                affectedGameObject = context.Reference;
            }

            if (_locallyAffectedObjects == null)
            {
                _locallyAffectedObjects = new List<GameObject>();
            }
            _locallyAffectedObjects.Add(affectedGameObject);

            if (_globallyAffectedObjects.ContainsKey(affectedGameObject))
            {
                int numAffections = _globallyAffectedObjects[affectedGameObject];
                _globallyAffectedObjects.Remove(affectedGameObject);
                _globallyAffectedObjects.Add(affectedGameObject, numAffections + 1);
            }
            else
            {
                _globallyAffectedObjects.Add(affectedGameObject, 1);
                // The layer is recorded only on first sighting, so later splashes never overwrite
                // the layer the object had before any splash.
                _originalLayers[affectedGameObject] = affectedGameObject.layer;

                // Objects reached through a Context get their whole hierarchy switched, while
                // others change only their own layer.
                if (context)
                {
                    SetLayerForHierarchy(affectedGameObject, Const.LayerDefault);
                }
                else
                {
                    affectedGameObject.layer = Const.LayerDefault;
                }
            }
        }
    }

    public Vector3 GetSplashSphereCenter()
    {
        return _splashCenter;
    }

    public float GetSplashSphereRadius()
    {
        return _splashRadius;
    }

    public static int GetNumActiveSplashes()
    {
        return _numActiveSplashes;
    }
}
