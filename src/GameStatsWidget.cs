/*
 * Builds a column of stat rows. Each call clones the label, value and optional bonus templates
 * into a new group placed _statCount spacing steps below the first row, and the templates
 * themselves are hidden on the first call. Each row then plays staggered animations: the label
 * types in, the value and bonus fade in one step later, and a count-up can run on the value. Each
 * overload passes its arguments to the five-argument AddStat.
 */
using System;
using UnityEngine;

public class GameStatsWidget : MonoBehaviour
{
	public SpriteText StatText;
	public SpriteText StatVal;
	public SpriteText StatBonus;

	/// <summary>
	/// Group created by the most recent AddStat call, so callers can adjust that row after adding
	/// it.
	/// </summary>
	public Transform LastAddedStatGroup {get; private set;}
	
	/// <summary>
	/// Also sets each row's position and animation delays, so rows keep a fixed order.
	/// </summary>
	private int _statCount = 0;
	
	private float _spacingY = 9.0f;
	
	/// <summary>
	/// Only rows added after this call use the new spacing; groups already placed keep their
	/// positions.
	/// </summary>
	public void SetSpacingY(float spacingY)
	{
		_spacingY = spacingY;
	}
	
	public void AddStat(string str, string val)
	{
		AddStat(str, val, string.Empty, false, 0);
	}
	
	/// <summary>
	/// The value text starts empty and the count animation fills it in, counting from 0 up to val.
	/// </summary>
	public void AddStat(string str, int val)
	{
		AddStat(str, string.Empty, string.Empty, true, val);
	}
	
	public void AddStat(string str, int val, string bonus)
	{
		AddStat(str, string.Empty, bonus, true, val);
	}
	
	public void AddStat(string str, string val, string bonus)
	{
		AddStat(str, val, bonus, false, 0);
	}
	
	public void AddStat(string str, string val, string bonus, bool countAnimation, int valInt)
	{
		SpriteText labelText = StatText;
		SpriteText valueText = StatVal;
		SpriteText bonusText = StatBonus;
		
		if(_statCount == 0)
		{
			StatText.gameObject.active = false;
			StatVal.gameObject.active = false;

			if(StatBonus != null)
				StatBonus.gameObject.active = false;
		}
			
		// Example: the third stat (_statCount 2) with spacing 9 sits 18 units below the first row.
		Transform group = new GameObject("Stat" + _statCount).transform;
		group.parent = Util.GetParent(StatText.gameObject).transform.parent;
		group.localPosition =  Util.GetParent(StatText.gameObject).transform.localPosition;
		group.Translate(0, -_statCount * _spacingY, 0);
		
		GameObject go = UnityEngine.Object.Instantiate(StatText.gameObject) as GameObject;
		labelText = go.GetComponent<SpriteText>();
		labelText.isClone = true;
		labelText.transform.parent = group;
		labelText.transform.localPosition = StatText.transform.localPosition;
		
		go = UnityEngine.Object.Instantiate(StatVal.gameObject) as GameObject;
		valueText = go.GetComponent<SpriteText>();
		valueText.isClone = true;
		valueText.transform.parent = group;
		valueText.transform.localPosition = StatVal.transform.localPosition;

		if(StatBonus != null)
		{
			go = UnityEngine.Object.Instantiate(StatBonus.gameObject) as GameObject;
			bonusText = go.GetComponent<SpriteText>();
			bonusText.isClone = true;
			bonusText.transform.parent = group;
			bonusText.transform.localPosition = StatBonus.transform.localPosition;
		}
		// Clones of the hidden templates come up with their row, before their animations are added.
		group.gameObject.SetActiveRecursively(true);
		
		labelText.Text = str;
		valueText.Text = val;
		if(StatBonus != null)
		{
			// An empty bonus hides that row's bonus clone rather than showing blank text.
			if(bonus != string.Empty)
				bonusText.Text = bonus;
			else
				bonusText.gameObject.active = false;
		}
		
		// Example for _statCount 2: the label types from 1.3 s for 0.65 s, and the value fades in
		// from 1.95 s.
		labelText.gameObject.AddComponent<UIAnimationTypingText>().Setup(_statCount * 0.65f, 0.65f, EZAnimation.EASING_TYPE.Linear);
		valueText.gameObject.AddComponent<UIAnimationAlpha>().Setup(0, 1f, (_statCount + 1) * 0.65f, 0.4f, EZAnimation.EASING_TYPE.ExponentialIn);
		if(StatBonus != null)
			bonusText.gameObject.AddComponent<UIAnimationAlpha>().Setup(0, 1f, (_statCount + 1) * 0.65f, 0.4f, EZAnimation.EASING_TYPE.ExponentialIn);
		
		if(countAnimation)
			valueText.gameObject.AddComponent<UIAnimationCountText>().Setup(0, valInt, (_statCount + 1) * 0.65f + 0.2f, 1, EZAnimation.EASING_TYPE.Linear);
		
		LastAddedStatGroup = group;
		++_statCount;
	}
}
