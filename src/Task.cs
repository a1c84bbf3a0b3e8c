/*
 * Tracks one mission task from start to completion. OnStarted marks the task active and gathers
 * the kill counters, action waits and usable items, plus a track of commands when the task is a
 * cut scene. Message handlers record item uses, area entries and a boss death. Update advances any
 * cut scene and calls Complete once IsConditionMet holds. The getters build the HUD text, target
 * and progress from the same gathered state.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Zenmetor.Localization;
using UnityEngine;

/// <summary>
/// A mission task, the component on a "[Task]" node of the mission tree: once its condition is met
/// it reports GameEvents.OnTaskCompleted and sends OnTaskCompleted up to the Mission.
/// </summary>
public class Task : MonoBehaviour
{
	/// <summary>
	/// The type selects which recorded state IsConditionMet and GetTarget read.
	/// </summary>
	public enum Type
	{
		KillAll,
		GetItems,
		RescueSurvivor,
		Escort,
		WaitForAction,
		CutScene
	}

	public Type type;
	[Localize]
	public string text = string.Empty;
	public GameObject target;
	public bool soundWhenCompleted = true;

	bool _active;
	bool _completed;
	KillQuantity[] _kills = new KillQuantity[0];
	WaitForAction[] _waits = new WaitForAction[0];
	List<ActivateItem> _items = new List<ActivateItem>();
	/// <summary>
	/// This is a set of objects, so using the same item twice counts once.
	/// </summary>
	HashSet<GameObject> _usedItems = new HashSet<GameObject>();
	GameObject _boss;
	bool _bossKilled;
	bool _rescued;
	bool _escorted;
	CutSceneTrack _track;
	bool _cutSceneDone;

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnStarted()
	{
		_active = true;
		_completed = false;
		// Passing true includes inactive children, so counters that are still disabled are
		// gathered too.
		_kills = GetComponentsInChildren<KillQuantity>(true);
		_waits = GetComponentsInChildren<WaitForAction>(true);
		_items.Clear();
		foreach (var item in GetComponentsInChildren<ActivateItem>(true))
		{
			// Items that also carry ResupplyAmmo are left out; they neither count toward GetItems
			// nor become the target.
			if (!item.GetComponent<ResupplyAmmo>())
				_items.Add(item);
		}
		if (type == Type.CutScene)
		{
			// Commands come only from active children, as no includeInactive argument is passed.
			_track = gameObject.AddComponent<CutSceneTrack>();
			foreach (var command in GetComponentsInChildren<CutSceneCommand>())
				_track.AddCommand(command);
			if (_track.IsValid)
			{
				if (Singleton.UI.Hud)
					Singleton.UI.Hud.CutSceneMessageOnly(true);
				_track.Begin();
			}
			else
			{
				// With an invalid track the cut scene counts as done, and the next Update
				// completes the task.
				_cutSceneDone = true;
			}
		}
	}

	protected virtual void OnFinished()
	{
		_active = false;
	}

	protected virtual void Update()
	{
		if (!_active || _completed)
			return;

		// The track is advanced before the condition check, so the frame on which Next returns
		// false also completes the task.
		if (_track && !_cutSceneDone && !_track.Next())
		{
			_cutSceneDone = true;
			if (Singleton.UI.Hud)
				Singleton.UI.Hud.CutSceneMessageOnly(false);
		}

		if (IsConditionMet())
			Complete();
	}

	/// <summary>
	/// Checked every frame while the task is current; completion is never reported from inside
	/// OnStarted, where Mission is still switching tasks.
	/// </summary>
	protected virtual bool IsConditionMet()
	{
		// A killed boss completes a task of any type.
		if (_bossKilled)
			return true;
		switch (type)
		{
			case Type.KillAll:
				// The Length guard means a KillAll task with no KillQuantity children completes
				// only through a boss kill.
				return _kills.Length > 0 && System.Array.TrueForAll(_kills, k => k.Done);
			case Type.WaitForAction:
				return _waits.Length > 0 && System.Array.TrueForAll(_waits, w => w.Done);
			case Type.GetItems:
				// For example, with 3 gathered items the task completes once 3 different ones are
				// used.
				return _items.Count > 0 && _usedItems.Count >= _items.Count;
			case Type.RescueSurvivor:
				return _rescued;
			case Type.Escort:
				return _escorted;
			case Type.CutScene:
				return _cutSceneDone;
		}
		return false;
	}

	protected void Complete()
	{
		if (!_active || _completed)
			return;
		_completed = true;
		if (Singleton.GameEvents.OnTaskCompleted != null)
			Singleton.GameEvents.OnTaskCompleted(this);
		// This reaches this object and its ancestors; no receiver is needed.
		SendMessageUpwards("OnTaskCompleted", SendMessageOptions.DontRequireReceiver);
	}

	public virtual void ReportAction(WaitForAction.Type action, string argument)
	{
		// Before OnStarted the array is empty, so reports are dropped.
		foreach (var wait in _waits)
			wait.ReportAction(action, argument);
	}

	protected virtual void OnUse(GameObject item)
	{
		if (_items.Exists(i => i.gameObject == item))
			_usedItems.Add(item);
	}

	protected virtual void OnEnterArea(AreaVisitInfo info)
	{
		// Rescue needs the player in an area named "RescueArea"; escort needs a survivor in the
		// area GetEscortArea returns.
		if (type == Type.RescueSurvivor && info.visitor is Player && info.area.name == "RescueArea")
			_rescued = true;
		else if (type == Type.Escort && info.visitor is Survivor && info.area == GetEscortArea())
			_escorted = true;
	}

	protected virtual void OnSpawnedKillBoss(GameObject boss)
	{
		_boss = boss;
	}

	protected virtual void OnCharacterDead(GameObject character)
	{
		if (_boss && character == _boss)
			_bossKilled = true;
	}

	public virtual string GetText()
	{
		string result = Strings.GetString(text);
		// This appends a counter such as " 2/3". The item counter shows only for more than one
		// item, and the kill counter is hidden while a boss is set.
		if (type == Type.GetItems && _items.Count > 1)
			result += string.Format(" {0}/{1}", _usedItems.Count, _items.Count);
		else if (type == Type.KillAll && !_boss && _kills.Length > 0)
			result += string.Format(" {0}/{1}", Killed(), KillsTotal());
		return result;
	}

	public virtual bool IsTextDynamic()
	{
		return type == Type.GetItems || type == Type.KillAll;
	}

	public virtual GameObject GetTarget()
	{
		// The order is the explicit target, then a living boss, then a choice by type.
		if (target)
			return target;
		if (_boss && !_bossKilled)
			return _boss;
		switch (type)
		{
			case Type.GetItems:
				// The first gathered item that still exists and is unused.
				var item = _items.Find(i => i && !_usedItems.Contains(i.gameObject));
				return item ? item.gameObject : null;
			case Type.RescueSurvivor:
				var survivor = GetComponentInChildren<Survivor>();
				return survivor ? survivor.gameObject : null;
			case Type.Escort:
				return GetEscortArea();
		}
		return null;
	}

	public virtual bool IsTargetDynamic()
	{
		var t = GetTarget();
		// A target carrying a Character is treated as moving.
		return t && t.GetComponent<Character>();
	}

	public virtual bool IsTargetTrackable()
	{
		return GetTarget() != null;
	}

	public virtual HintArrow GetTargetHintArrow()
	{
		var t = GetTarget();
		return t ? t.GetComponentInChildren<HintArrow>() : null;
	}

	public virtual float GetProgress()
	{
		if (_completed)
			return 1f;
		// For example, 1 of 4 items used gives 0.25. The kill ratio is clamped because kills can
		// exceed the precomputed total.
		if (type == Type.GetItems && _items.Count > 0)
			return (float)_usedItems.Count / _items.Count;
		if (type == Type.KillAll && KillsTotal() > 0)
			return Mathf.Clamp01((float)Killed() / KillsTotal());
		return 0f;
	}

	public virtual string DebugInfo()
	{
		return string.Format("{0} {1:0}%", type, GetProgress() * 100f);
	}

	GameObject GetEscortArea()
	{
		foreach (var area in GetComponentsInChildren<OnEnter>())
		{
			// The first active OnEnter child not named as a rescue or triggering area is taken as
			// the escort goal.
			if (area.name != "RescueArea" && area.name != "TriggeringArea")
				return area.gameObject;
		}
		return null;
	}

	int Killed()
	{
		int killed = 0;
		foreach (var k in _kills)
			killed += k.Killed;
		return killed;
	}

	int KillsTotal()
	{
		int total = 0;
		foreach (var k in _kills)
			total += k.PreCalcQuantity();
		return total;
	}
}
