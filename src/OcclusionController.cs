/*
 * Feeds an occlusion shader on this object's renderer with up to three occluders. AddOccluder
 * stores each transform with its radius, and LateUpdate writes its local-space position, with the
 * radius in w, to _Occluder1 to _Occluder3. In adaptive mode, Update first moves the object under
 * the occluders' average position onto the nearest obstacle below. When light probes exist, the
 * ambient color is resampled only after the object moves more than one unit.
 */
using UnityEngine;

public class OcclusionController : MonoBehaviour 
{
	public const int MaxOccluders 						= 3;
	public const float ShadowAltitude					= 0.05f;
	public const float ColorSamplingDistanceTreshold	= 1f;

	private string[] 	_occluderName					= { "_Occluder1", "_Occluder2", "_Occluder3" };
	private string		_ambientColorName 				= "_Ambient";
	private Occluder[]	_occluders;
	private int 		_numOccluders;
	private Material	_material;
	private bool		_adaptiveMode 					= false;
	private Transform	_thisTransform;
	private MeshRenderer _thisMeshRenderer;
	/// <summary>
	/// Starts at the origin, so the first ambient sample waits until the object is more than one
	/// unit away from it.
	/// </summary>
	private Vector3		_lastColorSamplingPos			= Vector3.zero;

	private struct Occluder
	{
		public Transform transform;
		public float 	worldRadius;
		public float 	localRadius;

		public Occluder(Transform t, float wR, float lR)
		{
			transform = t;
			worldRadius= wR;
			localRadius= lR;
		}
		}

	private void Awake()
	{
		_thisTransform = transform;
		_thisMeshRenderer = GetComponent<MeshRenderer>();
		// Reading .material gives this renderer its own material, so the occluder vectors do not
		// affect other objects.
		_material = _thisMeshRenderer.material;
	}
	
	private void Update () 
	{
		if (_adaptiveMode && _numOccluders> 0)
		{
			Vector3 centre = Vector3.zero;
			for (int i = 0; i < _numOccluders; i++)
				centre+= _occluders[i].transform.position;
			// Averages the occluder positions; two occluders at y 2 and y 4 give a centre at y 3.
			centre *= 1f / _numOccluders;
	
			// Casts 10 units down; with no hit, minDistance stays 10 and the object sits 9.95
			// below the centre.
			var hits = Physics.RaycastAll(centre, Vector3.down, 10f, Const.LayerMaskObstacles);
			float minDistance = 10f;
			foreach (var hit in hits)
			{
				if (hit.distance < minDistance)
					minDistance = hit.distance;
			}
	
			_thisTransform.position = centre + Vector3.down *  (minDistance- ShadowAltitude);
		}
	}
	
	private void LateUpdate()
	{
		if (_occluders == null || _material== null)
			return;
		
		for (int i=0; i<_numOccluders; i++)
		{
			var occLocalPos =  (Vector4)_thisTransform.worldToLocalMatrix.MultiplyPoint(_occluders[i].transform.position);
			occLocalPos.w = _occluders[i].localRadius;
			// Keeps z at least the local radius.
			occLocalPos.z = occLocalPos.z < _occluders[i].localRadius? _occluders[i].localRadius : occLocalPos.z;
			_material.SetVector(_occluderName[i], occLocalPos);			
		}
		
		if (LightmapSettings.lightProbes)
		{
			// lets sample light only every 1 meter 
			if ((_lastColorSamplingPos - _thisTransform.position).magnitude > ColorSamplingDistanceTreshold)
			{
				_lastColorSamplingPos = _thisTransform.position;
				LightProbeSampler.InterpolateSH(_thisTransform.position, _thisMeshRenderer);
				_material.SetColor(_ambientColorName, LightProbeSampler.ShadeSH(Vector3.down));
			}
			}
		}

	// Будем ли адаптироваться по высоте или нет
	public void SetAdaptiveMode(bool flag)
	{
		_adaptiveMode = flag;
	}

	public void Cleanup()
	{
		_occluders = null;
		_numOccluders= 0;
	}

	public void AddOccluder(Transform transform, float radius)
	{
		if (_occluders == null)
			_occluders = new Occluder[MaxOccluders];
		
		// A fourth or later occluder is dropped without notice until Cleanup resets the count.
		if (_numOccluders < MaxOccluders)
		{
			// The local radius uses this object's scale at the time of adding and is not
			// recomputed.
			float localRadius = _thisTransform.worldToLocalMatrix.MultiplyVector(new Vector3(radius, 0, 0)).magnitude;
			_occluders[_numOccluders]= new Occluder(transform, radius, localRadius);
			_numOccluders++;
	}
	}
	}
