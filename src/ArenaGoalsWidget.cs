/*
 * Builds a scroll list of arena goal panels from the player's active goals and last completed
 * goals, then runs a coroutine that takes out each completed or obsolete panel in turn and closes
 * the gap, and finally adds the goals returned by ArenaWaves.RefreshGoals with a fade and scale
 * in. While that coroutine runs, list scrolling is off and the per-frame scale and alpha effect is
 * paused. At other times Update scales and fades each active panel by its vertical position. Awake
 * must find the list before Init or FillItems is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ArenaGoalsWidget : MonoBehaviour {
	/// <summary>
	/// Prefab instantiated once per goal; it must carry an ArenaGoalPanel component.
	/// </summary>
	public GameObject ArenaGoalPanelPrefab = null;

	private UIScrollList _list = null;
	/// <summary>
	/// Panels in list order; PlayNextAnimation walks this by index, so AddGoalItem and
	/// RemoveGoalItem keep it in step with the scroll list.
	/// </summary>
	private List<ArenaGoalPanel> _items = new List<ArenaGoalPanel>();
	private List<string> _newGoals = new List<string>();
	
	/// <summary>
	/// With ScaleFrom and ScaleTo both 1 the scale effect always yields 1; only the alpha effect
	/// changes panels as written.
	/// </summary>
	private float ScaleFrom = 1, ScaleTo = 1;
	private float ScaleFactor = 3.5f;
	/// <summary>
	/// AlphaTo is left at its default of 0, so a panel fades toward fully transparent as it nears
	/// the edge of the view.
	/// </summary>
	private float AlphaFrom = 1, AlphaTo;
	private float AlphaFactor = 5;

	private bool _animated = false;
	
	private void Awake()
	{
		_list = GetComponentInChildren<UIScrollList>();
	}

	public void Init()
	{
		FillItems();
	}

	/// <summary>
	/// Clears both the panel list and the scroll list before rebuilding, so calling this again does
	/// not duplicate rows.
	/// </summary>
	public void FillItems()
	{
		_items.Clear();
		_list.ClearList(true);
		_list.positionItemsImmediately = true;
		
		// Active goals come first, then last completed goals, so completed rows sit below active
		// ones in the list.
		foreach(KeyValuePair<string, PlayerData.ArenaGoalInfo> txt in Singleton.PlayerData.ArenaGoals.Concat(Singleton.PlayerData.LastCompletedArenaGoals))
		{
			string key = txt.Key;
			PlayerData.ArenaGoalInfo nfo = Singleton.PlayerData.ArenaGoals.Concat(Singleton.PlayerData.LastCompletedArenaGoals).ToDictionary(p => p.Key, p => p.Value)[key];
			
			bool isCompleted = false;
			bool isObsolete = false;
			if(ArenaWaves.IsObsolete(key))
			{
				isObsolete = true;
			}
			
			// A goal counts as completed when it is among the last completed goals; obsolete
			// status is checked separately, so a row can be both.
			if(Singleton.PlayerData.LastCompletedArenaGoals.ContainsKey(key))
			{
				isCompleted = true;
			}
			
			AddGoalItem(key, nfo, isCompleted, isObsolete);
		}
		
		_list.ScrollPosition = 0.4f;
		
		// Taken after the list is filled, so these goals are not among the rows yet and are added
		// later by the animation coroutine.
		_newGoals = ArenaWaves.RefreshGoals().Keys.ToList<string>();
		
		// Passing true also covers inactive panels, so every row starts with its scale and alpha
		// set.
		UpdateItemsScaleEffect(true);
		
		StartCoroutine(PlayNextAnimation());
	}

	/// <summary>
	/// Each pass of the first loop picks the first completed or obsolete panel past
	/// lastCompletedGoalIndex, animates it, moves each later panel up one slot, waits, removes it,
	/// and repeats until no such panel is left. Example: panels A, B(completed), C: B is chosen at
	/// index 1, C shifts to B's position with a delay of 2.1 s, B is removed, and the index drops
	/// to 0 so the next search starts at C's new index.
	/// </summary>
	System.Collections.IEnumerator PlayNextAnimation()
	{
		_animated = true;
		_list.controlIsEnabled = false;
		int lastCompletedGoalIndex = -1;
		
		// Play complete goals animatioms
		while(true)
		{
			Vector3 shiftPos = Vector3.zero;
			ArenaGoalPanel completedGoal = null;
			
			float delay = 0.1f;
			float totalDuration = 0;
			
			int index = 0;
			
			foreach(ArenaGoalPanel panel in _items)
			{
				GameObject element = panel.transform.parent.gameObject;
				Vector3 localPos = element.transform.localPosition;
				if(panel.IsCompleted || panel.IsObsolete)
				{
					// Only one panel is taken out per pass; other completed or obsolete panels
					// keep their completed text hidden until their own pass.
					if(completedGoal == null && index > lastCompletedGoalIndex)
					{
						if(panel.IsObsolete)
						{
							panel.CompletedText.Color = GUIUtils.NewColorWithAlpha(panel.CompletedText.Color, 0);
						}
						else
						{
							UIAnimationAlpha alpha = panel.CompletedText.gameObject.AddComponent<UIAnimationAlpha>();
							alpha.Setup(0, 1, delay, 0.25f, EZAnimation.EASING_TYPE.Linear);
							
							UIAnimationScale animation = panel.CompletedText.gameObject.AddComponent<UIAnimationScale>();
							animation.Setup(4.5f, 1f, delay, 0.5f, EZAnimation.EASING_TYPE.BackIn);
							
							UIAnimationRotate rotation = panel.CompletedText.gameObject.AddComponent<UIAnimationRotate>();
							rotation.Setup(0, 14, new Vector3(0, 0, 1), delay, 0.5f, EZAnimation.EASING_TYPE.ExponentialIn);
						}
						
						UIAnimationDeltaMove moveAnimation = element.AddComponent<UIAnimationDeltaMove>();
						// The chosen panel slides 200 units left, starting 1.5 s after its stamp
						// animation begins.
						moveAnimation.Setup(-200, 0, 0, 1.5f + delay, 0.5f, EZAnimation.EASING_TYPE.BackIn);
						
						shiftPos = localPos;
						completedGoal = panel;
						lastCompletedGoalIndex = index;
						// Later panels start moving only after the outgoing panel has had time to
						// leave.
						delay += 2f;
						
					}
					else
					{
						panel.CompletedText.Color = GUIUtils.NewColorWithAlpha(panel.CompletedText.Color, 0);
					}
				}
				
				// Skips the chosen panel itself, since its index now equals
				// lastCompletedGoalIndex; each later panel moves to the position of the panel just
				// before it.
				if(completedGoal != null && index > lastCompletedGoalIndex)
				{
					Vector3 delta = shiftPos - localPos;
					shiftPos = localPos;
					
					UIAnimationDeltaMove shiftAnimation = element.AddComponent<UIAnimationDeltaMove>();
					shiftAnimation.Setup(delta.x, delta.y, delta.z, delay, 0.5f, EZAnimation.EASING_TYPE.ExponentialOut);
					// Staggers the shifting panels 0.3 s apart.
					delay += 0.3f;
				}
				
				// The return value of RunAllAnimations is used as a duration; the longest one sets
				// how long this pass waits.
				totalDuration = Mathf.Max(totalDuration, GUIUtils.RunAllAnimations(element));
				++index;
			}
			
			if(completedGoal == null)
				break;
			
			float time = TimeControl.RealTime + totalDuration;
			while(time > TimeControl.RealTime)
				yield return new WaitForEndOfFrame();
			
			RemoveGoalItem(completedGoal);
			// Removing the panel moves every later one down an index, so stepping back by one
			// makes the next search start at the panel that took its place.
			--lastCompletedGoalIndex;
		}
		
		// Play new goals animation
		foreach(string goal in _newGoals)
		{
			float totalDuration = 0;
			PlayerData.ArenaGoalInfo info = Singleton.PlayerData.ArenaGoals.Concat(Singleton.PlayerData.LastCompletedArenaGoals).ToDictionary(p => p.Key, p => p.Value)[goal];
			ArenaGoalPanel panel = AddGoalItem(goal, info, false, false);
			
			UIAnimationAlpha alpha = panel.gameObject.AddComponent<UIAnimationAlpha>();
			alpha.Setup(0, 1, 0, 0.5f, EZAnimation.EASING_TYPE.Linear);
			
			UIAnimationScale animation = panel.gameObject.AddComponent<UIAnimationScale>();
			animation.Setup(4, 1, 0, 1f, EZAnimation.EASING_TYPE.ExponentialOut);
			
			totalDuration = Mathf.Max(totalDuration, GUIUtils.RunAllAnimations(panel.gameObject));
			
			float time = TimeControl.RealTime + totalDuration;
			while(time > TimeControl.RealTime)
				yield return new WaitForEndOfFrame();
		}
		
		_list.controlIsEnabled = true;
		_animated = false;
	}
	
	private ArenaGoalPanel AddGoalItem(string goal, PlayerData.ArenaGoalInfo info, bool isCompleted, bool isObsolete)
	{
		GameObject plate = Instantiate(ArenaGoalPanelPrefab) as GameObject;
		ArenaGoalPanel panel = plate.GetComponent<ArenaGoalPanel>();
		panel.Init(goal, info, isCompleted, isObsolete);
		
		AddItem(panel.gameObject);
		
		_items.Add(panel);
		return panel;
	}
	
	/// <summary>
	/// The list holds the container made by AddItem, not the panel, so the match is made against
	/// the panel's parent transform.
	/// </summary>
	private void RemoveGoalItem(ArenaGoalPanel panel)
	{
		for(int i = 0; i < _list.Count; ++i)
		{
			IUIListObject o = _list.GetItem(i);
			if(o.transform == panel.transform.parent)
			{
				_list.RemoveItem(i, true);
				break;
			}
		}
		
		_items.Remove(panel);
	}
	
	/// <summary>
	/// Wraps the panel in a fresh container; outer edges are found after parenting so the
	/// container's size includes the panel, and the container is inserted at the end.
	/// </summary>
	private void AddItem(GameObject plate)
	{
		GameObject container = new GameObject("element");
		UIListItemContainer itemContainer = container.AddComponent<UIListItemContainer>();
		
		plate.transform.parent = itemContainer.transform;
		plate.transform.localPosition = Vector3.zero;
		itemContainer.FindOuterEdges();
		
		_list.InsertItem(itemContainer.gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject, _list.Count);
		
		itemContainer.ScanChildren();
	}
	
	void Update()
	{
		// Paused during the coroutine so the effect does not override the scales set by the goal
		// animations.
		if(!_animated)
			UpdateItemsScaleEffect(false);
	}
	
	private void UpdateItemsScaleEffect(bool all)
	{
		foreach(ArenaGoalPanel panel in _items)
		{
			if(!panel.gameObject.active && !all)
				continue;
			
			Transform t = panel.transform;

			// Scale item
			float s = Mathf.Lerp(ScaleFrom, ScaleTo, Mathf.Pow(Mathf.Abs(t.localPosition.y / (_list.viewableArea.y * 0.5f)), ScaleFactor));
			t.localScale = new Vector3(s, s, s);				

			// Alpha item
			float a = Mathf.Lerp(AlphaFrom, AlphaTo, Mathf.Pow(Mathf.Abs(t.localPosition.y / (_list.viewableArea.y * 0.5f)), AlphaFactor));
			panel.SetAlpha(a);
		}
	}
}
