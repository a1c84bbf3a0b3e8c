/*
 * Shows one goal on the map panel: its icon, title, progress text and stars, which the goal popup
 * animates.
 */
using UnityEngine;

[System.Serializable]
public class GoalIcon
{
	public Goal.Type Type;

	public Texture Image;
}

public class GoalGUI : MonoBehaviour
{
	public GoalIcon[] Icons = null;

	public GameObject Icon = null;

	public SpriteText Title = null;
	
	public SpriteText Progress = null;
	
	public GameObject[] Stars = null;
	
	private Goal.Type _goalType = Goal.Type.NONE;
	
	/// <summary>
	/// Setting the type swaps the icon texture to the first Icons entry with a matching type; if
	/// there is no match, only the stored type changes.
	/// </summary>
	public Goal.Type GoalType
	{
		set
		{
			_goalType = value;
			foreach (GoalIcon icon in Icons)
			{
				if (value == icon.Type)
				{
					Icon.renderer.material.mainTexture = icon.Image;
					break;
				}
			}
		}
		get
		{
			return _goalType;
		}
	}

	private void Awake()
	{
	}
}
