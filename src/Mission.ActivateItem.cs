/*
 * Drives an interactive mission object that shows a floating use button and label, and reports a
 * use to its parents by sending "OnUse" upwards. The player becomes eligible by entering a child
 * area named TriggeringArea. An optional Trigger on the parent must also be Charged. In NPC mode a
 * bot that enters the area is told about the item, ActivateByNpc lets one character claim it, and
 * Use releases the claim and logs a delivery. Start must run before Update or Use, because it
 * finds the button, label and bar children that they use.
 */
using System;
using System.Linq;
using Zenmetor.Localization;
using UnityEngine;

public class ActivateItem : MonoBehaviourAndLog
{
	public const float activateByNpcRange = 0.3f;

	/// <summary>
	/// Shared by every instance and incremented once per NPC delivery; nothing here resets it.
	/// </summary>
	public static int terminalNumber = 0;

	[Localize]
	public string textForUse = "Use";

	public bool defaultSound = true;

	public bool disappearsAfterUse;

	public bool activateByNpc;

	public float usageDuration;

	bool _entered;

	UISingleSprite _button;

	UIProgressBar _bar;

	SpriteText _text;

	SpriteText _text2;

	SpriteFader _fader;

	HintArrow _hintArrow;

	[NonSerialized]
	public Character beingActivatedBy;

	Trigger trigger;

	TimerFromTrigger timerFromTrigger;

	void Awake()
	{
		LogTo("Mission.ActivateItem");
		// With no parent, trigger stays null and CanBeActivated skips the charge check.
		trigger = ((!Util.GetParent(gameObject)) ? null : Util.GetParent(gameObject).GetComponent<Trigger>());
		timerFromTrigger = GetComponent<TimerFromTrigger>();
	}

	void Start()
	{
		if (activateByNpc)
		{
			Util.QuickFindChild(this, "TriggeringArea").GetComponent<SphereCollider>().radius *= 1f;
		}
		_button = Util.QuickFindChild(this, "ButtonCenter/Button").GetComponent<UISingleSprite>();
		_button.hideAtStart = false;
		_button.Hide(false);
		// The button starts inactive so that Update's fader can fade it in once the player is
		// close.
		_button.gameObject.active = false;
		// Objects with a ResupplyAmmo component load a different button texture.
		string name = ((!GetComponent<ResupplyAmmo>()) ? "ActivateItem" : "ResupplyAmmo");
		_button.SetTexture(Resources.Load(name) as Texture2D);
		_fader = _button.gameObject.AddComponent<SpriteFader>();
		GameObject gameObject = Util.QuickFindChild(this, "ButtonCenter/Bar");
		if (gameObject != null)
		{
			_bar = gameObject.GetComponent<UIProgressBar>();
			_bar.Color = Color.blue;
			_bar.hideAtStart = false;
			_bar.Hide(false);
			_bar.gameObject.SetActiveRecursively(false);
		}
		string text = Strings.GetString(textForUse);
		if (GetComponent<ResupplyAmmo>())
		{
			// Each space becomes a line break, so "Take ammo" turns into two lines.
			text = text.Replace(" ", "\n");
		}
		_text = Util.QuickFindChild(this, "ButtonCenter/Text").GetComponent<SpriteText>();
		_text.Text = "[#FFFF00]" + text;
		// The label moves up 0.1 per line break; "Take\nammo" has one break, so it rises 0.1.
		_text.transform.position += Vector3.up * 0.1f * text.Where((char c) => c == '\n').Count();
		_text2 = Util.QuickFindChild(this, "ButtonCenter/Text2").GetComponent<SpriteText>();
		if (activateByNpc)
		{
			GameObject gameObject2 = Util.QuickFindChild(this, "ButtonCenter/HintArrow");
			if (!gameObject2)
			{
				// If no arrow child exists, one is created for the first descendant whose name
				// starts with "Item_".
				gameObject2 = HintArrow.Create(Util.FindCustomChild(this, (GameObject n) => n.name.StartsWith("Item_")));
			}
			_hintArrow = gameObject2.GetComponent<HintArrow>();
		}
	}

	public void Disappear()
	{
		Util.DoForHierarchy(gameObject, true, delegate(GameObject node)
		{
			// "Item_" nodes stay visible unless disappearsAfterUse is set; other visited nodes are
			// deactivated.
			if (node.name.StartsWith("Item_") && !disappearsAfterUse)
			{
				return false;
			}
			node.active = false;
			return true;
		});
	}

	void OnEnterArea(AreaVisitInfo info)
	{
		OnEnterOrLeaveArea(info, true);
		// Entering also counts as staying, so a bot is notified on the frame it arrives.
		OnEnterOrStayInArea(info);
	}

	void OnStayInArea(AreaVisitInfo info)
	{
		OnEnterOrStayInArea(info);
	}

	void OnLeaveArea(AreaVisitInfo info)
	{
		OnEnterOrLeaveArea(info, false);
	}

	void OnEnterOrLeaveArea(AreaVisitInfo info, bool enteredOrNot)
	{
		// Only the player entering or leaving TriggeringArea changes _entered.
		if (info.area.name == "TriggeringArea" && info.visitor is Player)
		{
			_entered = enteredOrNot;
		}
	}

	void OnEnterOrStayInArea(AreaVisitInfo info)
	{
		if (info.area.name == "TriggeringArea" && info.visitor is Bot && activateByNpc)
		{
			(info.visitor as Bot).OnEnteredActivateItem(this);
		}
	}

	bool CanBeActivated()
	{
		// NPC items skip the area check, but an uncharged parent trigger still blocks them.
		return (_entered || activateByNpc) && (!trigger || trigger.Charged);
	}

	void Update()
	{
		if (!activateByNpc)
		{
			if (Vector3.Distance(base.transform.position, Scene.Player.transform.position) <= 20f)
			{
				// The fader checks stop the fade from restarting on every frame inside the 20-unit
				// range.
				if (!_fader.gameObject.active && !_fader.IsFadingIn())
				{
					_fader.FadeIn(1f);
				}
				Util.RotateToCamera(_button.transform);
			}
			else if (_fader.gameObject.active && !_fader.IsFadingOut())
			{
				_fader.FadeOut(1f);
			}
			if (CanBeActivated())
			{
				if (!_text.renderer.enabled)
				{
					_text.Hide(false);
				}
				Util.RotateToCamera(_text.transform);
			}
			else if (_text.renderer.enabled)
			{
				_text.Hide(true);
			}
			// The second label shows the trigger's timer text only while the item cannot be
			// activated.
			if (!CanBeActivated() && timerFromTrigger)
			{
				if (!_text2.renderer.enabled)
				{
					_text2.Hide(false);
				}
				_text2.Text = timerFromTrigger.GetText();
				Util.RotateToCamera(_text2.transform);
			}
			else if (_text2.renderer.enabled)
			{
				_text2.Hide(true);
			}
		}
		else if (beingActivatedBy != null)
		{
			Util.RotateToCamera(_text.transform);
		}
	}

	void OnUiTap()
	{
		if (!activateByNpc)
		{
			Use();
		}
	}

	public void Use()
	{
		if (CanBeActivated())
		{
			if (!activateByNpc)
			{
				BeginUse();
				if (defaultSound)
				{
					SoundManager.Play("button_pressed", base.transform.position, 2.5f, 25f, false);
				}
			}
			else
			{
				beingActivatedBy = null;
				// The pre-increment makes the first delivery report 1.
				GameAnalytics.LogSurvivorDelivered(Singleton.PlayerData.Level, ++terminalNumber);
			}
			SendMessageUpwards("OnUse", base.gameObject);
		}
		else
		{
			log.Warn(base.gameObject, "un-activatable");
		}
	}

	public void BeginUse()
	{
		// The progress bar runs only when a character has claimed the item, usageDuration is
		// positive and a Bar child exists.
		if (beingActivatedBy != null && usageDuration > 0f && _bar != null)
		{
			_text.Text = Strings.GetString("Using, hold on...");
			_text.transform.position = beingActivatedBy.transform.position + Vector3.up * beingActivatedBy.Height() * 1.3f;
			// The three callbacks place and zero the bar, then fill it from the timer's progress,
			// then hide it.
			base.gameObject.AddComponent<MiniScript>().Charge(usageDuration, null, delegate(MiniScript script)
			{
				_bar.transform.position = beingActivatedBy.transform.position + Vector3.up * beingActivatedBy.Height() * 1.2f;
				_bar.gameObject.SetActiveRecursively(true);
				_text.gameObject.renderer.enabled = true;
				_bar.Value = 0f;
			}, delegate(MiniScript script)
			{
				_bar.Value = script.Timer.Progress();
				Util.RotateToCamera(_bar.transform);
			}, delegate(MiniScript script)
			{
				_bar.gameObject.SetActiveRecursively(false);
				_text.gameObject.renderer.enabled = true;
			});
		}
		if (_hintArrow)
		{
			_hintArrow.Show(false);
		}
		// Every child animation that has an "activate_item" clip plays it, and a loop clip, if
		// present, is queued after it.
		GetComponentsInChildren<Animation>().Where((Animation an) => an["activate_item"] != null).ToList()
			.ForEach(delegate(Animation an)
			{
				an.Play("activate_item");
				if (an["activate_item_loop"])
				{
					an.PlayQueued("activate_item_loop");
				}
			});
	}

	public bool ActivateByNpc(Character activator)
	{
		// The first claimant wins, and later calls fail until Use clears beingActivatedBy.
		if (beingActivatedBy != null)
		{
			return false;
		}
		beingActivatedBy = activator;
		return true;
	}
}
