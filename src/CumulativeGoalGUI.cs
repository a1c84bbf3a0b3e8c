using UnityEngine;
using System.Collections.Generic;

public class CumulativeGoalGUI : MonoBehaviour
{
	public SpriteText Title;
	public SpriteText RewardMoney;
	
	public GameObject EmptyStar;
	public GameObject FullStar;
	
    /// <summary>
    /// Separate lists so GetNextEmptyStar always returns the leftmost empty star, in the order the
    /// stars were added.
    /// </summary>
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
		if(_emptyStars.Count > 0)
		{
			return _emptyStars[0];
		}
		
		return null;
	}
	
	public void FillTheStar(GameObject obj)
	{
		// The star moves from empty to full. A full-star copy is laid 0.25 units in front of it,
		// and its UIAlign is removed so it follows its parent instead of realigning to the screen.
		bool wasEmptyStar = _emptyStars.Remove(obj);
		_fullStars.Add(obj);
		
		GameObject obj1 = Instantiate(FullStar) as GameObject;
		obj1.active = true;
		obj1.transform.position = obj.transform.position;
		obj1.transform.parent = obj.transform;
        obj1.transform.position -= Vector3.forward * 0.25f;
		Destroy(obj1.GetComponent<UIAlign>());
    }
}
