/*
 * Hides every child blood decal at start and, on each enemy kill reported through the shared game
 * events, shows the hidden decal nearest the killed unit, so decals fill in around kills until
 * none are left. The kill handler is added in Awake and removed in OnDestroy, each only when the
 * singleton exists.
 */
using UnityEngine;


public class BloodDecals : MonoBehaviour 
{
	private MeshRenderer[] _bloodDecals;
	
	// Use this for initialization
	void Awake () 
	{
		_bloodDecals = GetComponentsInChildren<MeshRenderer>();
		
		for(int i = 0; i < _bloodDecals.Length; i++)
		{
			_bloodDecals[i].gameObject.SetActiveRecursively(false);
		}
		
		if (Singleton.Exists())
		{
			Singleton.GameEvents.OnEnemyKill += OnEnemyKill;
		}
	}
	
	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.GameEvents.OnEnemyKill -= OnEnemyKill;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnEnemyKill (Character character, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (!unit) return;
		
		float dist = float.MaxValue;
		MeshRenderer nearestDecal = null;
		
		for(int i = 0; i < _bloodDecals.Length; i++)
		{
			float d = (_bloodDecals[i].transform.position - unit.transform.position).magnitude;
			
			if(d < dist && !_bloodDecals[i].gameObject.active)
			{
				dist = d;
				nearestDecal = _bloodDecals[i];
			}
			
		}
		
		if (nearestDecal)
		{
			nearestDecal.gameObject.SetActiveRecursively(true);
		}
	}
	
	
}
