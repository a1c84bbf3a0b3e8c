/*
 * Plays the goal-completion sequence on the map GUI as a queue of small steps, one active per
 * frame. Run collects the completed goals when the popup is shown and seeds the queue, or marks
 * the popup to close if nothing is complete. Update ticks only the head step. When that step
 * reports done, its follow-up step, if any, replaces it at the front, so follow-ups run before
 * anything queued after it. When the queue is empty, Update queues a stamp, one star flight per
 * reward point and a panel refresh for the next completed goal, and closes once none remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoalAnimationPopup : UIWindow
{	
	/// <summary>
	/// Base step: Update returns true once the step is finished, and GetNextAction may return a
	/// step to run immediately afterwards, or null.
	/// </summary>
	private class Action
	{
		public Action()
		{
		}
		
		public virtual bool Update()
		{
			return true;
		}
		
		public virtual Action GetNextAction()
		{
			return null;
		}
	}
	
	private class WaitForTimeAndScrollGoals : Action
	{
		public const float WaitForTime = 1.0f;
		
		private CommonGUI _commonGUI = null;
		
		private float _time = WaitForTime;
		
		public WaitForTimeAndScrollGoals(CommonGUI commonGUI)
		{
			_commonGUI = commonGUI;
		}
		
		public WaitForTimeAndScrollGoals(CommonGUI commonGUI, float waitForTime)
		{
			_commonGUI = commonGUI;
			_time = waitForTime;
		}
		
		public override bool Update()
		{
			// Only a timer started at the default 1.0 is exactly 1.0 on its first frame, so only
			// that variant rolls the goals up; the variant made with 0.0 skips this.
			if (_time == 1.0f)
			{
				MapWindow mapWindow = Util.FindComponentInParents<MapWindow>(_commonGUI.gameObject);
				_commonGUI.SendMessage("RollupAllGoals", SendMessageOptions.DontRequireReceiver);
			}
			// True only on the frame the timer steps from zero or above to below zero, so the
			// scroll is sent once.
			if ((_time >= 0.0f) && (_time - Time.deltaTime < 0.0f))
			{
				_commonGUI.SendMessage("ScrollAllGoals", SendMessageOptions.DontRequireReceiver);
			}
			_time -= Time.deltaTime;
			if (_time > 0)
			{
				return false;
			}
			// After the timer runs out the step still waits until the GUI reports that the goals
			// have finished scrolling.
			return _commonGUI.AreGoalsScrolled;
		}
		
		public override Action GetNextAction()
		{
			// A punch card already completed at this point gets its reward animation before any
			// per-goal steps.
			if (PlayerData.Instance.GetCumulativeGoal().IsCompleted)
			{
				return new AnimateCumulativeReward(_commonGUI);
			}
			return null;
		}
	}
	
	private class PutTheStamp : Action
	{
		public const float AnimationTime = 0.33f;
		
		public const float StampScale = 2.5f;
		
		public const float StampRotation = 5;
		
		private GameObject _stamp = null;
		
		private float _time = 0.0f;
		
		public PutTheStamp(GameObject goalPanel)
		{
			_stamp = Util.CreateGameObject("GoalCompleted");
			_stamp.transform.position = goalPanel.transform.position;
			// The stamp is placed at the panel's position, moved 1.25 units along negative z, and
			// then parented so it moves with the panel.
			_stamp.transform.position -= Vector3.forward * 1.25f;
			_stamp.transform.parent = goalPanel.transform;
			_stamp.transform.localScale = Vector3.one * StampScale;
			_stamp.transform.Rotate(Vector3.forward, StampRotation, Space.World);
		}
		
		public override bool Update()
		{
			if (_time == 0.0f)
			{
				SoundManager.Play("UI/shop_item_used", false);
			}
			_time += Time.deltaTime;
			// The scale eases in quadratically from 2.5 down to 1; for example at 0.165 s f is
			// 0.5² = 0.25, giving 2.5 × 0.75 + 0.25 = 2.125. The step ends on the frame f reaches
			// exactly 1, that is once 0.33 s have passed.
			float f = Mathf.Clamp01(_time / AnimationTime);
			f = Mathf.Pow(f, 2.0f);
			_stamp.transform.localScale = Vector3.one * (StampScale * (1.0f - f) + 1.0f * f);
			return (1 == f);
		}
	}
	
	private class AnimateGoalReward : Action
	{
		public const float AnimationTime = 1.0f;
		
		public const float EffectTime = 0.5f;
		
		private CommonGUI _commonGUI = null;
		
		private GoalGUI _goalGUI = null;
		
		private CumulativeGoalGUI _cumulativeGoalGUI = null;
					
		private GameObject _goalStar = null;
		
		private GameObject _cumulativeGoalStar = null;
		
		private float _animationTime = 0.0f;
		
		private float _effectTime = 0.0f;
		
		private Action _outOfTurnAction = null;
		
		public AnimateGoalReward(CommonGUI commonGUI, GameObject goalPanel)
		{
			_commonGUI = commonGUI;
			_goalGUI = goalPanel.GetComponent<GoalGUI>();
		}
		
		public override bool Update()
		{
			// First-frame setup: the highest-index active star on the goal panel flies to the next
			// empty punch-card star. Detaching it and removing its UIAlign stops layout code from
			// pulling it back while it moves.
			if (_cumulativeGoalGUI == null)
			{
				GameObject cumulativeGoalPanel = _commonGUI.GetCumulativeGoalPanel();
				_cumulativeGoalGUI = cumulativeGoalPanel.GetComponent<CumulativeGoalGUI>();
				for (int i = _goalGUI.Stars.Length - 1; 0 <= i; --i)
				{
					if (_goalGUI.Stars[i].active == true)
					{
						_goalStar = _goalGUI.Stars[i];
						break;
					}
				}
				_cumulativeGoalStar = _cumulativeGoalGUI.GetNextEmptyStar();
				_goalStar.transform.parent = null;
				Object.Destroy(_goalStar.GetComponent<UIAlign>());
			}
			if (_animationTime < AnimationTime)
			{
				// Speed grows with the fourth power of progress and with 1/(1 − t), so the star
				// starts slowly and speeds up. At t = 0.5, k = 0.0625 and speed = distance / 0.5 ×
				// 0.0625 = 0.125 × distance per second.
				float k = Mathf.Pow(_animationTime / AnimationTime, 4);
				Vector3 distance = _cumulativeGoalStar.transform.position - _goalStar.transform.position;
				Vector3 speed = distance / (1.0f - _animationTime) * k;
				Vector3 offset = speed * Time.deltaTime;
				// Clamping the step to the remaining distance keeps the star from overshooting its
				// target.
				if (offset.magnitude > distance.magnitude)
				{
					offset = distance;
				}
				_goalStar.transform.position += offset;
				_animationTime += Time.deltaTime;
				// This is true only on the frame that crosses 0.5 s, so the sound plays once.
				if ((_animationTime >= EffectTime) && (_animationTime - Time.deltaTime < EffectTime))
				{
					SoundManager.Play("achievement_unlocked", false);
				}
				if (_animationTime >= AnimationTime)
				{
					// On arrival the flying star is hidden under the target, and the punch-card
					// star is drawn as filled instead.
					_goalStar.transform.parent = _cumulativeGoalStar.transform;
					_goalStar.active = false;
					_cumulativeGoalGUI.FillTheStar(_cumulativeGoalStar);
				}
				return false;
			}
			if (_effectTime < EffectTime)
			{
				// Gaussian pulse on the filled star: at 0 s the scale is 2, and by the end t
				// reaches π, where exp(−π²) ≈ 0.00005, so the scale is back to about 1.
				float t = _effectTime * 2 * Mathf.PI / EffectTime;
				float p = Mathf.Exp(-Mathf.Pow(t, 2));
				_cumulativeGoalStar.transform.localScale = Vector3.one * (1.0f + p);
				_effectTime += Time.deltaTime;
				// Player data is updated once, at the end of the pulse: one reward point is
				// consumed, the goal is removed when its reward reaches 0, and the punch card
				// advances by 1.
				if (_effectTime >= EffectTime)
				{
					PlayerData.Instance.NotifyGoalRewardReceived(_goalGUI.GoalType, 1);
					if (PlayerData.Instance.GetGoal(_goalGUI.GoalType).Reward == 0)
					{
						GameAnalytics.LogGoalCompleted(PlayerData.Instance.Level, PlayerData.Instance.GetGoal(_goalGUI.GoalType).Ticket);
						PlayerData.Instance.RemoveGoal(_goalGUI.GoalType);
					}
					PlayerData.Instance.ProgressCumulativeGoal(1);
					if (PlayerData.Instance.GetCumulativeGoal().IsCompleted)
					{
						// If this star completes the punch card, the card reward runs next, before
						// the remaining star flights for this goal.
						_outOfTurnAction = new AnimateCumulativeReward(_commonGUI);
					}
				}
				return false;
			}
			return true;
		}
		
		public override Action GetNextAction()
		{
			return _outOfTurnAction;
		}
	}
	
	private class AnimateCumulativeReward : Action
	{
		public const float AnimationTime = 0.33f;
		
		public const float StampScale = 2.5f;
		
		public const float StampRotation = 5;
		
		public const float EffectTime = 0.66f;
		
		private CommonGUI _commonGUI = null;
						
		private CumulativeGoalGUI _cumulativeGoalGUI = null;
		
		private GameObject _stamp = null;
		
		private float _animationTime = 0.0f;
		
		private float _effectTime = 0.0f;
		
		private bool _rewarded = false;
		
		public AnimateCumulativeReward(CommonGUI commonGUI)
		{
			_commonGUI = commonGUI;
			_cumulativeGoalGUI = _commonGUI.GetCumulativeGoalPanel().GetComponent<CumulativeGoalGUI>();
			_stamp = Util.CreateGameObject("PunchcardCompleted");
			_stamp.transform.position = _cumulativeGoalGUI.gameObject.transform.position;
			_stamp.transform.position -= Vector3.forward * 1.25f;
			_stamp.transform.parent = _cumulativeGoalGUI.gameObject.transform;
			_stamp.transform.localScale = Vector3.one * StampScale;
			_stamp.transform.Rotate(Vector3.forward, StampRotation, Space.World);
		}
		
		public override bool Update()
		{
			// The stamp phase uses the same quadratic ease as PutTheStamp, 2.5 down to 1 over 0.33
			// s.
			if (_animationTime < AnimationTime)
			{
				if (_animationTime == 0.0f)
				{
					SoundManager.Play("UI/shop_item_used", false);
				}
				_animationTime += Time.deltaTime;
				float p = Mathf.Clamp01(_animationTime / AnimationTime);
				p = Mathf.Pow(p, 2.0f);
				_stamp.transform.localScale = Vector3.one * (StampScale * (1.0f - p) + 1.0f * p);
				return false;
			}
			// The flag guards a one-time payout: the card's reward is credited in hard currency,
			// the card is cleared, and the shown balance is refreshed.
			if (!_rewarded)
			{
				SoundManager.Play("UI/collection_cant_be traded", false);
				_rewarded = true;
				CumulativeGoal cumulativeGoal = PlayerData.Instance.GetCumulativeGoal();
				// The ticket used for logging is CumulativeTicket − 1, as read after the card has
				// been completed.
				int ticket = PlayerData.Instance.CumulativeTicket - 1;
				string reason = string.Format("Punch card award {0}", ticket);
				PlayerData.Instance.ChangeHardCurrency(cumulativeGoal.Reward, "CREDIT_IN_GAME_AWARD", reason);
				PlayerData.Instance.CleanupCumulativeGoal();
				_commonGUI.HardCurrencyText.Text = PlayerData.Instance.HardCurrency.ToString();
				GameAnalytics.LogPunchcardCompleted(PlayerData.Instance.Level, PlayerData.Instance.CumulativeTicket - 1);
			}
			if (_effectTime < EffectTime)
			{
				float t = _effectTime * 2 * Mathf.PI / EffectTime;
				float p = 1.0f + Mathf.Exp(-Mathf.Pow(t, 2));
				_cumulativeGoalGUI.RewardMoney.transform.localScale = Vector3.one * p;
				_commonGUI.HardCurrencyText.transform.localScale = Vector3.one * p;
				_effectTime += Time.deltaTime;
				// When the pulse overshoots its length, both texts are reset to scale 1, since the
				// last Gaussian value is slightly above 1.
				if (_effectTime > EffectTime)
				{
					_cumulativeGoalGUI.RewardMoney.transform.localScale = Vector3.one;
					_commonGUI.HardCurrencyText.transform.localScale = Vector3.one;
				}
				return false;
			}
			return true;
		}
		
		public override Action GetNextAction()
		{
			return new AnimateCumulativeGoalGeneration(_commonGUI);
		}
	}
	
	private class AnimateCumulativeGoalGeneration : Action
	{
		private CommonGUI _commonGUI = null;
						
		private CumulativeGoalGUI _cumulativeGoalGUI = null;
		
		public Vector2 RollupSpeedAndDelay = new Vector2(5.0f, 0);
		
		public Vector2 ScrollSpeedAndDelay = new Vector2(10.0f, 0.125f);
		
		public AnimateCumulativeGoalGeneration(CommonGUI commonGUI)
		{
			_commonGUI = commonGUI;
		}
		
		public override bool Update()
		{
			// Once a card GUI is known, later frames only wait for the scroll to finish.
			if (_cumulativeGoalGUI)
			{
				return _commonGUI.AreGoalsScrolled;
			}
			GameObject existingPanel = _commonGUI.GetCumulativeGoalPanel();
			// The existing panel's GUI is captured before the broadcast. If no panel exists
			// afterwards and none existed before, the step returns false and repeats the broadcast
			// on the next frame.
			_cumulativeGoalGUI = existingPanel ? existingPanel.GetComponent<CumulativeGoalGUI>() : null;
			_commonGUI.transform.root.BroadcastMessage("GenerateCumulativeGoal", SendMessageOptions.DontRequireReceiver);
			_commonGUI.SendMessage("RollupCumulativeGoal", RollupSpeedAndDelay, SendMessageOptions.DontRequireReceiver);
			_commonGUI.SendMessage("ScrollCumulativeGoal", ScrollSpeedAndDelay, SendMessageOptions.DontRequireReceiver);
			GameObject cumulativeGoalPanel = _commonGUI.GetCumulativeGoalPanel();
			if (cumulativeGoalPanel)
			{
				_cumulativeGoalGUI = cumulativeGoalPanel.GetComponent<CumulativeGoalGUI>();
			}
			else 
			{
			 	_commonGUI.SendMessage("RollupAllGoals");
			}
			return (_cumulativeGoalGUI != null);
		}
	}
	
	private class AnimateGoalGeneration : Action
	{
		private CommonGUI _commonGUI = null;
		
		private GoalGUI _goalGUI = null;
		
		private bool _done = false;
		
		public AnimateGoalGeneration(CommonGUI commonGUI, GameObject goalPanel)
		{
			_commonGUI = commonGUI;
			_goalGUI = goalPanel.GetComponent<GoalGUI>();
		}
		
		public override bool Update()
		{
			// The panels are refreshed once. The step finishes at once when the player has no
			// goals left, because then there is nothing to scroll.
			if (!_done)
			{
				_done = true;
				_commonGUI.SendMessage("UpdateGoalPanels", SendMessageOptions.DontRequireReceiver);
			}
			if (0 == Singleton.PlayerData.GetNumGoals())
			{
				return true;
			}
			return _commonGUI.AreGoalsScrolled;
		}
	}
	
	private CommonGUI _commonGUI = null;
	
	/// <summary>
	/// _run is set by Run once there is work to animate; _close makes Update close the popup.
	/// </summary>
	private bool _run = false;
	
	private bool _close = false;
	
	/// <summary>
	/// Goals found complete at show time, consumed from the front, one per queue drain.
	/// </summary>
	private List<Goal.Type> _completedGoals = new List<Goal.Type>();
	
	/// <summary>
	/// Queue of steps; only index 0 is updated each frame.
	/// </summary>
	private List<Action> _actions = new List<Action>();
	
	public GoalAnimationPopup()
	{
	}
	
	public void Init(CommonGUI gui)
	{
		// Run is hooked to the show event, so Init must be called before the popup is shown.
		OnShowDelegate += Run;
		_commonGUI = gui;
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	private void Run()
	{
		Singleton.Achievements.CheckAchievements();
		// Inside the store screen the component removes itself and animates nothing.
		if (Util.FindComponentInParents<StoreScreen>(gameObject))
		{
			Destroy(this);
			return;
		}
		Goal.Type[] goalTypes = PlayerData.Instance.GetGoals();
		if (goalTypes != null)
		{
			foreach (Goal.Type goalType in goalTypes)
			{
				if (PlayerData.Instance.GetGoal(goalType).IsCompleted)
				{
					_completedGoals.Add(goalType);
				}
			}
		}
		// Work exists if any goal is complete or a punch card exists and is complete; otherwise
		// the popup closes on its next Update.
		if ((_completedGoals.Count > 0) || (PlayerData.Instance.HasCumulativeGoal() && PlayerData.Instance.GetCumulativeGoal().IsCompleted))
		{
			_actions.Add(new WaitForTimeAndScrollGoals(_commonGUI));
		}
		else 
		{
			_close = true;
			return;
		}
		_run = true;
	}
	
	private void Update()
	{
		if (_close)
		{
			Close();
		}	
		if (!_run)
		{
			return;
		}
		// The sequence pauses while the shop is open and resumes where it left off.
		if (StoreScreen.ShopIsOpen)
		{
			return;
		}
		if (0 < _actions.Count)
		{
			if (_actions[0].Update())
			{
				// The follow-up is fetched before removal and inserted at index 0, so, for
				// example, a card reward produced by a star flight runs before the next queued
				// star flight.
				Action nextAction = _actions[0].GetNextAction();
				_actions.RemoveAt(0);
				if (nextAction != null)
				{
					_actions.Insert(0, nextAction);
				}
			}
			return;
		}
		// Without a card panel, a zero-length scroll step is queued first; the code below still
		// queues the goal steps in this same frame.
		if (!_commonGUI.GetCumulativeGoalPanel())
		{
			_actions.Insert(0, new WaitForTimeAndScrollGoals(_commonGUI, 0.0f));
		}
		if ((0 < _completedGoals.Count) && PlayerData.Instance.HasCumulativeGoal())
		{
			GameObject goalPanel = _commonGUI.GetGoalPanel(_completedGoals[0]);
			Goal goal = PlayerData.Instance.GetGoal(goalPanel.GetComponent<GoalGUI>().GoalType);
			_actions.Add(new PutTheStamp(goalPanel));
			// One flight per reward point; for a goal with reward 3 this queues stamp, three
			// flights and a refresh, five steps in all.
			for (int i = 0; i < goal.Reward; ++i)
			{
				_actions.Add(new AnimateGoalReward(_commonGUI, goalPanel));
			}
			_actions.Add(new AnimateGoalGeneration(_commonGUI, goalPanel));
			_completedGoals.RemoveAt(0);
			return;
		}
		_commonGUI.SendMessage("RollupAllGoals");
		Close();
	}
}
