/*
 * Holds a cumulative goal panel's title, reward label and star templates, and tracks the star
 * clones that CommonGUI adds as empty or full.
 */
using UnityEngine;
using System.Collections.Generic;

public class CumulativeGoalGUI : MonoBehaviour
{
	public SpriteText Title;
	public SpriteText RewardMoney;
	
	public GameObject EmptyStar;
	public GameObject FullStar;
	
    private List<GameObject> _emptyStars = new List<GameObject>();
    private List<GameObject> _fullStars = new List<GameObject>();

	private void Awake()
	{
	}
	
	public void AddStar(GameObject obj, bool isFull)
	{
		if(isFull)
		{
			_fullStars.Add(obj);
		}
		else
		{
			_emptyStars.Add(obj);
		}
	}
	
	public GameObject GetNextEmptyStar()
	{
		// Returns the earliest added empty star, or null when none remain.
		if(_emptyStars.Count > 0)
		{
			return _emptyStars[0];
		}
		
		return null;
	}
	
	public void FillTheStar(GameObject obj)
	{
		// Moves the star to the full list even if it was not empty, then overlays a visible child
		// copy of the full-star template 0.25 units toward negative z. The copy's UIAlign is
		// removed so it stays where it was placed.
		bool wasEmptyStar = _emptyStars.Remove(obj);
		_fullStars.Add(obj);
		
		GameObject fullStarCopy = Instantiate(FullStar) as GameObject;
		fullStarCopy.active = true;
		fullStarCopy.transform.position = obj.transform.position;
		fullStarCopy.transform.parent = obj.transform;
        fullStarCopy.transform.position -= Vector3.forward * 0.25f;
		Destroy(fullStarCopy.GetComponent<UIAlign>());
    }
}
