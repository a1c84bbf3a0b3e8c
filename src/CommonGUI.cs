/*
 * Drives the shared top-bar HUD. It wires buttons to store, pause, achievements, free-gold and
 * login actions, and animates the soft and hard currency counters and the level/XP bar from
 * PlayerData change events. Its larger part is a goal tray toggled by the goal button:
 * ScrollAllGoals slides in one cumulative-goal panel plus up to four goal panels, and a second
 * press rolls them all away. Panels come from two pools that the PreloadGoalUI coroutine refills
 * one object per frame, and every slide is a GoalGUIAnimation driven by speed and delay pairs. A
 * rollup that finds a panel still animating sets _rollupGoals so that Update retries it each
 * frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CommonGUI : MonoBehaviour
{
	/// <summary>
	/// Caps how many goal panels show at once; GoalMargin, GoalRollupSpeedAndDelay and
	/// GoalScrollSpeedAndDelay each hold exactly this many entries, one per slot.
	/// </summary>
	private const int MaxGoalPanels = 4;
    /// <summary>
    /// Goal panels are placed this far along the z axis from this object's position, so -8 moves
    /// them 8 units toward negative z.
    /// </summary>
    private const float GoalPanelOffset = -8.0f;
	
	public UIButton LeftButton;
	public UIButton BackButton;
	public UIButton GetFreeGoldButton;
    public UISingleSprite GetFreeTutorialIcon;
	public UIButton AchievementsButton;
    public UIButton FacebookLoginButton;
	
	public SpriteText SoftCurrencyText;
    public SpriteText HardCurrencyText;
    public GameObject HardCurrencyPanel;
    public UIButton AddButton1;
    public UIButton AddButton2;
	
    public SpriteText LevelText;
    public UIProgressBar XPBar;
    
    public UIButton SettingsButton;
    public UIButton GoalButton;
    
	public GameObject BottomPanel;
	
	private GameObject _cumulativeGoalPanel;
	private GameObject[] _goalPanels;
	
	/// <summary>
	/// Pools of prebuilt panels: PreloadGoalUI tops them up to 2 and 8 entries, and
	/// ScrollCumulativeGoal and ScrollOnlyGoals take from index 0, creating a new object only when
	/// the pool is empty.
	/// </summary>
	private List<GameObject> _cachedcumulativeGoalPanel = new List<GameObject>();
	private List<GameObject> _cachedGoalPanels = new List<GameObject>();
	
    /// <summary>
    /// Set when a rollup was requested while some panel was still animating; Update keeps calling
    /// RollupAllGoals until it succeeds and clears this.
    /// </summary>
    private bool _rollupGoals = false;
    private bool _showFacebookButtons = true;
	
	/// <summary>
	/// Each pair is speed in x and delay in y, as passed to GoalGUIAnimation.Animate. Rollup delays
	/// shrink with slot index, so the bottom goal panel (delay 0) leaves first and the cumulative
	/// panel (0.267) leaves last.
	/// </summary>
	private Vector2 CumulativeGoalRollupSpeedAndDelay = new Vector2(25.0f, 0.26666668f);
	private Vector2[] GoalRollupSpeedAndDelay = new Vector2[] { new Vector2(25.0f, 0.21428572f), new Vector2(25.0f, 0.16666667f), new Vector2(25.0f, 0.125f), new Vector2(25.0f, 0f) };
    private Vector2 CumulativeGoalMargin = new Vector3(-61f, -41f);
    /// <summary>
    /// Margins from the screen's top-left corner; each goal slot sits 25 units below the previous
    /// one, from -76 down to -151.
    /// </summary>
    private Vector2[] GoalMargin = new Vector2[] { new Vector2(-56f, -76f), new Vector2(-56f, -101f), new Vector2(-56f, -126f), new Vector2(-56f, -151f) };
	private Vector2 CumulativeGoalScrollSpeedAndDelay = new Vector2(10.0f, 0.0f);
	/// <summary>
	/// Scroll-in delays run the other way: the cumulative panel starts at 0 and the goal slots
	/// follow at 0.125 up to 0.267, so panels appear top to bottom.
	/// </summary>
	private Vector2[] GoalScrollSpeedAndDelay = new Vector2[] { new Vector2(10.0f, 0.125f), new Vector2(10.0f, 0.16666667f), new Vector2(10.0f, 0.21428572f), new Vector2(10.0f, 0.26666668f) };
    /// <summary>
    /// The remove timing is used for a panel leaving in UpdateGoalPanels, and the update timing for
    /// the panels sliding up to fill its slot.
    /// </summary>
    private Vector2 GoalRemoveSpeedAndDelay = new Vector2(10.0f, 0.0f);
    private Vector2 GoalUpdateSpeedAndDelay = new Vector2(5.0f, 0.125f);

    
    //----------------------------------------------------------------------------
    private static bool _showTutorialGetFreeIcon = true;
	private void Awake()
	{
        // The back button closes the parent UIWindow only when that window has LayerNum above 0;
        // on layer 0 it is hidden instead.
        if (transform.parent)
        {
            UIWindow w = transform.parent.GetComponent<UIWindow>();
            if (w.LayerNum > 0)
            {
                GUIUtils.HookButton(BackButton, new GUIUtils.ButtonActionDelegate(transform.parent.GetComponent<UIWindow>().Close));
            }
            else
            {
                BackButton.gameObject.SetActiveRecursively(false);
            }
        }
        GUIUtils.HookButton(AddButton1, new GUIUtils.ButtonActionDelegate(
            () => { Singleton.UI.Store.SelectCurrencyGroup(); }));
        GUIUtils.HookButton(AddButton2, new GUIUtils.ButtonActionDelegate(
           () => { Singleton.UI.Store.SelectCurrencyGroup(); }));
        GUIUtils.HookButton(GoalButton, new GUIUtils.ButtonActionDelegate(() => { ScrollAllGoals(); }));
        GUIUtils.HookButton(SettingsButton, new GUIUtils.ButtonActionDelegate(Singleton.UI.ShowPauseWindow));
		GUIUtils.HookButton(GetFreeGoldButton, new GUIUtils.ButtonActionDelegate(App.Instance.GetFreeGold));
		GUIUtils.HookButton(AchievementsButton, new GUIUtils.ButtonActionDelegate(Singleton.UI.ShowAchievementsWindow));
		
		// These subscriptions are removed in OnDestroy; without that, PlayerData would keep
		// calling into a destroyed object.
		Singleton.PlayerData.OnHardCurrencyChanged += OnHardCurrencyChanged;
		Singleton.PlayerData.OnSoftCurrencyChanged += OnSoftCurrencyChanged;
        Singleton.PlayerData.OnXPChanged += OnXPChanged;

        // The first fill passes the current values as 'before', so the counters start at their
        // final numbers instead of counting up.
        UpdateSoftCurrency(Singleton.PlayerData.SoftCurrency);
        UpdateHardCurrency(Singleton.PlayerData.HardCurrency);
        UpdatePlayerInfo();
        
        LeftButton.gameObject.SetActiveRecursively(false);
        // Runs after the back button is hooked, so the button starts hidden either way until
        // ShowBottomControls(true) is called.
        ShowBottomControls(false);
		
		GoalButton.Text = Zenmetor.Localization.Strings.GetString("GOALS");

        // Outside the tutorial this clears the shared flag, so Update keeps the icon hidden until
        // something calls ShowGetFreeTutorialIcon(true).
        if (Tutorial.IsRunning() && CommonGUI._showTutorialGetFreeIcon)
        {
            ShowGetFreeTutorialIcon(true);
        }
        else
        {
            ShowGetFreeTutorialIcon(false);
        }
        
        GUIUtils.HookButton(FacebookLoginButton, new GUIUtils.ButtonActionDelegate(delegate()
        {
            // The tap is ignored whenever Util.DoRarelyReal, called with this object,
            // "fb_antispam" and 1.5, returns false.
            if (!Util.DoRarelyReal(this, "fb_antispam", 1.5f)) return;
            FacebookManager.Login();
        }));

        // Starts the endless pool refill, which is stopped by StopAllCoroutines in OnDestroy.
        StartCoroutine(PreloadGoalUI());
	}
	
    private void SetLocalZ(Transform transform, float localZ)
    {
        Vector3 pos = transform.localPosition;
        pos.z = localZ;
        transform.localPosition = pos;
    }

	private void Update()
	{
        // Retries a deferred rollup each frame; RollupAllGoals clears the flag once no panel is
        // animating.
        if (_rollupGoals)
        {
            RollupAllGoals();
        }
        if (CommonGUI._showTutorialGetFreeIcon)
        {
            ShowGetFreeTutorialIcon(true);
        }
        else
        {
            ShowGetFreeTutorialIcon(false);
        }
        // Login visibility is re-evaluated every frame, so a login or a level-up changes it
        // without any event.
        UpdateFacebookButtons();
	}

    /// <summary>
    /// The new value is not used: UpdateSoftCurrency reads the current total from PlayerData and
    /// animates from 'before' up or down to it. OnHardCurrencyChanged works the same way.
    /// </summary>
    public void OnSoftCurrencyChanged(int before, int now)
    {
        UpdateSoftCurrency(before);
    }

    public void OnHardCurrencyChanged(int before, int now)
    {
        UpdateHardCurrency(before);
    }

    public void OnXPChanged(int before, int now)
    {
        UpdatePlayerInfo();
    }

    private void UpdateSoftCurrency(int before)
    {
        // Removes any count animation still on the label so two animations never write to it at
        // once; the new one counts from 'before' to the current total with exponential easing.
        UIAnimationCountText t = SoftCurrencyText.gameObject.GetComponent<UIAnimationCountText>();
        if (t != null) Destroy(t);
        
        t = SoftCurrencyText.gameObject.AddComponent<UIAnimationCountText>();
        t.Setup(before, Singleton.PlayerData.SoftCurrency, 0.0f, 1.0f, EZAnimation.EASING_TYPE.ExponentialOut,
            (number) => { return GUIUtils.FormatSoftCurrencyString(number); }
        );
        t.RunAnimation();
    }

    private void UpdateHardCurrency(int before)
    {
        UIAnimationCountText t = HardCurrencyText.gameObject.GetComponent<UIAnimationCountText>();
        if (t != null) Destroy(t);
        
        t = HardCurrencyText.gameObject.AddComponent<UIAnimationCountText>();
        t.Setup(before, Singleton.PlayerData.HardCurrency, 0.0f, 1.0f, EZAnimation.EASING_TYPE.ExponentialOut,
            (number) => { return GUIUtils.FormatHardCurrencyString(number); }
        );
        t.RunAnimation();
    }

    private void UpdatePlayerInfo()
    {
        LevelText.Text = Zenmetor.Localization.Strings.GetString("Level") + " " + Singleton.PlayerData.Level;
        // Fraction of the current level completed: with CurrLevelXP 100, NextLevelXP 200 and XP
        // 150, the bar is (150-100)/(200-100) = 0.5. The float cast keeps this from being integer
        // division.
        XPBar.Value = (float)(PlayerData.Instance.XP - PlayerData.Instance.CurrLevelXP) / (PlayerData.Instance.NextLevelXP - PlayerData.Instance.CurrLevelXP);
    }
    
    private void UpdateFacebookButtons()
    {
        bool wasLoggedIn = FacebookManager.WasLoggedIn();
        // The login button needs all three: never logged in before, level 3 or higher, and the
        // flag set in ShowBottomControls.
        bool isPlayerMatureEnough = Singleton.PlayerData.Level >= 3;

        FacebookLoginButton.gameObject.SetActiveRecursively(!wasLoggedIn && isPlayerMatureEnough && _showFacebookButtons);
    }
	
	public bool AreGoalsScrolled
	{
		get
		{
			// True only when the cumulative panel exists and neither it nor any goal panel carries
			// a GoalGUIAnimation component, whether that animation is running or not.
			bool hasGoals = false;

			if(_cumulativeGoalPanel)
			{
				hasGoals = true;

				if(_cumulativeGoalPanel.GetComponent<GoalGUIAnimation>())
				{
					hasGoals = false;
				}
				
				if(hasGoals)
				{
					foreach(GameObject goalPanel in _goalPanels)
					{
						if(goalPanel.GetComponent<GoalGUIAnimation>())
						{
							hasGoals = false;
							break;
						}
					}
				}
			}
			
			return hasGoals;
		}
	}
	
	public GameObject GetCumulativeGoalPanel()
	{
        return _cumulativeGoalPanel;
	}

    public GameObject GetGoalPanel(Goal.Type goalType)
    {
        // A live cumulative panel is taken as the sign that the tray is on screen; while it is
        // absent this returns null without reading _goalPanels. It also returns null when no panel
        // has the given type.
        if(_cumulativeGoalPanel)
        {
            foreach(GameObject goalPanel in _goalPanels)
            {
                if(goalPanel.GetComponent<GoalGUI>().GoalType == goalType)
                {
                    return goalPanel;
                }
            }
        }
		
		return null;
    }
	
	private void SetGoalAnimation(GameObject panel, float animationSpeed, float animationDelay)
	{
		// Reuses the panel's GoalGUIAnimation when one is present, so repeated calls restart a
		// single component instead of stacking them.
		GoalGUIAnimation goalAnimation = panel.GetComponent<GoalGUIAnimation>();
		if(!goalAnimation)
		{
			goalAnimation = panel.AddComponent<GoalGUIAnimation>();
		}
		
		goalAnimation.Animate(animationSpeed, animationDelay);
	}

	private void SetGoalAlignment(GameObject panel, Vector2 margin, float animationSpeed, float animationDelay)
	{
        // Adds a new UIAlign on each call, anchoring the panel's top-left corner to the screen at
        // the given margin, then starts its slide.
        UIAlign align = panel.AddComponent<UIAlign>();
        align.m_horizontal = UIAlign.Horizontal.Left;
        align.m_vertical = UIAlign.Vertical.Top;
        align.m_mode = UIAlign.Mode.Screen;
        align.m_margin = margin;
		
		SetGoalAnimation(panel, animationSpeed, animationDelay);
	}
	
	private IEnumerator PreloadGoalUI()
	{
		// One WaitForEndOfFrame instance serves every yield.
		WaitForEndOfFrame waitFrame = new WaitForEndOfFrame();
		
        // Never finishes. It creates at most one panel per frame until the cumulative pool holds 2
        // and the goal pool holds 8, then waits a frame and checks again, so panels taken by the
        // scroll methods are replaced over the following frames.
        while(true)
        {
			while(_cachedcumulativeGoalPanel.Count < 2)
			{
				_cachedcumulativeGoalPanel.Add(Util.CreateGameObject("CumulativeGoalPanel"));
				yield return waitFrame;
			}
			
        	while(_cachedGoalPanels.Count < 8)
        	{
				_cachedGoalPanels.Add(Util.CreateGameObject("GoalPanel"));
				yield return waitFrame;
			}
			
			yield return waitFrame;
        }
	}

    private void RollupCumulativeGoal(Vector2 speedAndDelay)
    {
        // Does nothing while the cumulative panel is still animating. Otherwise it starts the
        // rollup, destroys the object after 2 seconds so the animation can play, and clears the
        // field at once so the panel counts as gone immediately.
        if(_cumulativeGoalPanel)
		{
			bool foundGoalPanel = false;

			GoalGUIAnimation panelAnimation = _cumulativeGoalPanel.GetComponent<GoalGUIAnimation>();
			if(panelAnimation && panelAnimation.IsActive)
			{
				foundGoalPanel = true;	
			}
			
			if(!foundGoalPanel)
			{
				SetGoalAnimation(_cumulativeGoalPanel, speedAndDelay.x, speedAndDelay.y);
            	Destroy(_cumulativeGoalPanel, 2.0f);
				_cumulativeGoalPanel = null;
				SoundManager.PlayExclusive("UI/collection_traded");
			}
		}
    }

	private void RollupOnlyGoals()
	{
		// Does nothing if any goal panel is mid-animation. Otherwise each panel rolls up with its
		// slot's timing, is destroyed after 2 seconds, and the array is emptied.
		if(_cumulativeGoalPanel)
        {			
			bool foundGoalPanel = false;
			
			foreach(GameObject goalPanel in _goalPanels)
			{
				GoalGUIAnimation panelAnimation = goalPanel.GetComponent<GoalGUIAnimation>();
				if(panelAnimation && panelAnimation.IsActive)
				{
					foundGoalPanel = true;
					break;
				}
			}
			
            if(!foundGoalPanel)
			{
				for(int i = 0; i < _goalPanels.Length; i++)
				{
                	SetGoalAnimation(_goalPanels[i], GoalRollupSpeedAndDelay[i].x, GoalRollupSpeedAndDelay[i].y);
                	Destroy(_goalPanels[i], 2.0f);
				}
				Array.Resize(ref _goalPanels, 0);
			}
        }
	}

    private void RollupAllGoals()
    {
        if(_cumulativeGoalPanel)
        {			
			// If the cumulative panel or any goal panel is still animating, the rollup is
			// postponed by setting _rollupGoals, and Update calls this again next frame.
			bool foundPanel = false;

			GoalGUIAnimation anim1 = _cumulativeGoalPanel.GetComponent<GoalGUIAnimation>();
			if(anim1 && anim1.IsActive)
			{
				foundPanel = true;
			}
			
			foreach(GameObject goalPanel in _goalPanels)
			{
				GoalGUIAnimation anim2 = goalPanel.GetComponent<GoalGUIAnimation>();
				if(anim2 && anim2.IsActive)
				{
					foundPanel = true;
					break;
				}
			}
			
            if(foundPanel)
			{
                _rollupGoals = true;
				return;
			}

            _rollupGoals = false;

            SetGoalAnimation(_cumulativeGoalPanel, CumulativeGoalRollupSpeedAndDelay.x, CumulativeGoalRollupSpeedAndDelay.y);
            for(int i = 0; i < _goalPanels.Length; i++)
			{
            	SetGoalAnimation(_goalPanels[i], GoalRollupSpeedAndDelay[i].x, GoalRollupSpeedAndDelay[i].y);
			}

            // Destroy is delayed by 2 seconds so the rollup animations finish on screen. The
            // references are dropped at once so that AreGoalsScrolled, GetGoalPanel and
            // ScrollAllGoals treat the tray as closed.
            Destroy(_cumulativeGoalPanel, 2.0f);
			_cumulativeGoalPanel = null;
            foreach(GameObject goalPanel in _goalPanels)
            {
                Destroy(goalPanel, 2.0f);
            }
            Array.Resize(ref _goalPanels, 0);
			SoundManager.PlayExclusive("UI/collection_traded");
        }
    }

    private void ScrollCumulativeGoal(Vector2 speedAndDelay)
    {
        // Runs only when no cumulative panel is shown and the player has a cumulative goal.
        if(!_cumulativeGoalPanel && PlayerData.Instance.HasCumulativeGoal())
        {
			if(_cachedcumulativeGoalPanel.Count > 0)
			{
				_cumulativeGoalPanel = _cachedcumulativeGoalPanel[0];
				_cachedcumulativeGoalPanel.RemoveAt(0);
			}
			else
			{
				_cumulativeGoalPanel = Util.CreateGameObject("CumulativeGoalPanel");
			}
			
			// The panel is parented to this HUD before it is aligned.
			_cumulativeGoalPanel.transform.parent = transform;
			_cumulativeGoalPanel.transform.position = transform.position + Vector3.forward * GoalPanelOffset;
			
			SetGoalAlignment(_cumulativeGoalPanel, CumulativeGoalMargin, speedAndDelay.x, speedAndDelay.y);
			
			CumulativeGoal goal = PlayerData.Instance.GetCumulativeGoal();
			// CumulativeTicket is used one-based, so ticket 1 reads entry 0 of
			// GameData.CumulativeGoals.
			int cumulativeTicket = PlayerData.Instance.CumulativeTicket - 1;
			CumulativeGoalGUI goalGUI = _cumulativeGoalPanel.GetComponent<CumulativeGoalGUI>();

			goalGUI.Title.Text = Zenmetor.Localization.Strings.GetString(Singleton.GameData.CumulativeGoals[cumulativeTicket].Title);
			goalGUI.RewardMoney.Text = GUIUtils.GetPriceStringForCurrency(goal.Reward, "hard");
			
			// Stars are spread over at most 100 units. With starWidth 20 and Target 3, totalWidth
			// is 60 and space is 20; with Target 8 the width is capped at 100, so space is 12.5,
			// less than a star's width.
			float starWidth = goalGUI.EmptyStar.GetComponent<PackedSprite>().width;
			float totalWidth = starWidth * goal.Target;
			totalWidth = (totalWidth > 100.0f) ? 100.0f : totalWidth;
			float space = totalWidth / goal.Target;
			
			GameObject[] stars = new GameObject[goal.Target];
			
			for(int i = 0; i < goal.Target; i++)
			{
				// Stars fill from the left: with Progress 2, stars 0 and 1 are full and the rest
				// are empty. Each clone takes its template's position and parent and is registered
				// with CumulativeGoalGUI.
				if(i + 1 <= goal.Progress)
				{
					stars[i] = Instantiate(goalGUI.FullStar) as GameObject;
					stars[i].name = "FullStar" + i;
					stars[i].transform.position = goalGUI.FullStar.transform.position;
					stars[i].transform.parent = goalGUI.FullStar.transform.parent;
					goalGUI.AddStar(stars[i], true);
				}
				else
				{
					stars[i] = Instantiate(goalGUI.EmptyStar) as GameObject;
					stars[i].name = "EmptyStar" + i;
					stars[i].transform.position = goalGUI.EmptyStar.transform.position;
					stars[i].transform.parent = goalGUI.EmptyStar.transform.parent;
					goalGUI.AddStar(stars[i], false);
				}
				
				UIAlign cachedAlign = stars[i].GetComponent<UIAlign>();

				if(goal.Target == 1)
				{
					cachedAlign.m_margin = Vector2.zero;
				}
				else
				{
					// Offsets for Target 3 and starWidth 20: -30 + 5 + 0 = -25, then -5, then 15.
					// A single star gets a zero margin.
					cachedAlign.m_margin = new Vector2(-totalWidth / 2 + starWidth / 4 + i * space, 0.0f);
				}
			}
			
			// The templates are hidden after cloning so that only the clones show.
			goalGUI.EmptyStar.active = false;
			goalGUI.FullStar.active = false;
			
			SoundManager.PlayExclusive("UI/collection_traded");
        }
    }

	private void ScrollOnlyGoals()
	{
		Goal.Type[] goals = PlayerData.Instance.GetGoals();
		
        int goalCount = goals.Length;
		// Shows at most MaxGoalPanels goals. The slot index chooses the margin and timing, so slot
		// 0 sits at the top.
		int startCount = (goalCount > MaxGoalPanels) ? MaxGoalPanels : goalCount;
		_goalPanels = new GameObject[startCount];
		
		int index = 0;
		foreach(Goal.Type goalType in goals)
		{
			Goal goal = PlayerData.Instance.GetGoal(goalType);
			
			if(_cachedGoalPanels.Count > 0)
			{
				_goalPanels[index] = _cachedGoalPanels[0];
				_cachedGoalPanels.RemoveAt(0);
			}
			else
			{
				_goalPanels[index] = Util.CreateGameObject("GoalPanel");
			}
	
			_goalPanels[index].transform.parent = transform;
			_goalPanels[index].transform.position = transform.position + Vector3.forward * GoalPanelOffset;
			
			SetGoalAlignment(_goalPanels[index], GoalMargin[index], GoalScrollSpeedAndDelay[index].x, GoalScrollSpeedAndDelay[index].y);
			
			GoalGUI goalGUI = _goalPanels[index].GetComponent<GoalGUI>();
			
			goalGUI.Title.Text = goal.Description;
			goalGUI.Progress.Text = string.Format(Zenmetor.Localization.Strings.GetString("{0} more to go"), goal.Target - goal.Progress);
			goalGUI.GoalType = goalType;
			
			// The title text gets an auto-scale limit of 83 units wide and 1000 high.
			UITextAutoScale autoScale = goalGUI.Title.gameObject.AddComponent<UITextAutoScale>();
			autoScale.MaxWidth = 83;
			autoScale.MaxHeight = 1000;
			
			for(int i=0; i<goalGUI.Stars.Length; i++)
			{
				// Star i shows while i+1 <= goal.Reward, so a reward of 2 shows the first two
				// stars.
				goalGUI.Stars[i].active = (i+1 > goal.Reward ? false : true);
			}
			
			index++;
			
			// Stops once every slot in the array has been filled.
			if(index >= startCount)
			{
				break;
			}
		}
	}

    private void UpdateGoalPanels()
    {
        // Finds the first panel whose goal is gone or completed. Only that one panel is handled
        // per call; -1 means none was found.
        int index = -1;

        for(int i = 0; i < _goalPanels.Length; i++)
        {
			Goal.Type goalType = _goalPanels[i].GetComponent<GoalGUI>().GoalType;
			if(!PlayerData.Instance.HasGoal(goalType) ||
			   PlayerData.Instance.HasGoal(goalType) &&
			   PlayerData.Instance.GetGoal(goalType).IsCompleted)
			{
				index = i;
				break;
			}
        }

        if(index >= 0)
        {
            // Later panels slide up in a chain, each animating to the margin of the panel before
            // it. With slots at y -76, -101, -126 and -151 and slot 1 removed, slot 2 moves to
            // -101 and slot 3 to -126, and then the array shrinks by one.
            Vector3 lastMargin = _goalPanels[index].GetComponent<UIAlign>().m_margin;
            
			SetGoalAnimation(_goalPanels[index], GoalRemoveSpeedAndDelay.x, GoalRemoveSpeedAndDelay.y);
			Destroy(_goalPanels[index], 2.0f);
            _goalPanels[index] = null;

            for(int i = index + 1; i < _goalPanels.Length; i++)
            {
                GoalGUIAnimation anim = _goalPanels[i].AddComponent<GoalGUIAnimation>();
                anim.Animate(lastMargin, GoalUpdateSpeedAndDelay.x, GoalUpdateSpeedAndDelay.y);
                lastMargin = _goalPanels[i].GetComponent<UIAlign>().m_margin;

                _goalPanels[i - 1] = _goalPanels[i];
            }
            Array.Resize(ref _goalPanels, _goalPanels.Length - 1);

            // Sends GenerateGoals to every component under the root object before the goal list is
            // read again.
            transform.root.BroadcastMessage("GenerateGoals");


            // Adds a panel for the first goal type that has none, at the end of the array with
            // that slot's margin and scroll timing. At most one panel is added per call, and it is
            // always newly created rather than taken from the pool.
            IEnumerable<Goal.Type> goals = PlayerData.Instance.GetGoals();
            if (goals != null)
            {
                foreach (Goal.Type goalType in goals)
                {
                    bool hasType = false;
                    for (int i = 0; i < _goalPanels.Length; i++)
                    {
                        if (_goalPanels[i].GetComponent<GoalGUI>().GoalType == goalType)
                        {
                            hasType = true;
                            break;
                        }
                    }
                    if (!hasType)
                    {
                        Goal goal = PlayerData.Instance.GetGoal(goalType);

                        Array.Resize(ref _goalPanels, _goalPanels.Length + 1);
                        int panelIndex = _goalPanels.Length - 1;

						_goalPanels[panelIndex] = Util.CreateGameObject("GoalPanel");
						
	                    _goalPanels[panelIndex].transform.parent = transform;
						_goalPanels[panelIndex].transform.position = transform.position + Vector3.forward * GoalPanelOffset;
						
	                    SetGoalAlignment(_goalPanels[panelIndex], GoalMargin[panelIndex], GoalScrollSpeedAndDelay[panelIndex].x, GoalScrollSpeedAndDelay[panelIndex].y);

                        GoalGUI goalGUI = _goalPanels[panelIndex].GetComponent<GoalGUI>();

                        goalGUI.Title.Text = goal.Description;
                        goalGUI.Progress.Text = string.Format(Zenmetor.Localization.Strings.GetString("{0} more to go"), goal.Target - goal.Progress);
                        goalGUI.GoalType = goalType;

                        for (int i=0; i<goalGUI.Stars.Length; i++)
				        {
                            goalGUI.Stars[i].active = (i + 1 > goal.Reward ? false : true);
				        }

                        break;
                    }
                }
            }
        }
    }
	
	private void ScrollAllGoals()
	{
		// The goal button toggles the tray: an open tray rolls up, and a closed one opens only
		// when both a cumulative goal and regular goals exist.
		if(_cumulativeGoalPanel)
		{
			RollupAllGoals();
		}
		else
		{
			if(PlayerData.Instance.HasCumulativeGoal() &&
			  PlayerData.Instance.HasGoals())
			{
	            // Clears any pending rollup so that Update does not close the tray being opened.
	            _rollupGoals = false;
				ScrollCumulativeGoal(CumulativeGoalScrollSpeedAndDelay);
				
				ScrollOnlyGoals();

				SoundManager.PlayExclusive("UI/collection_traded");
			}
		}
	}
	
	private void OnDestroy()
	{
        StopAllCoroutines();
        // Unsubscribes only while the singleton still exists.
        if (Singleton.Exists())
        {
            Singleton.PlayerData.OnHardCurrencyChanged -= OnHardCurrencyChanged;
            Singleton.PlayerData.OnSoftCurrencyChanged -= OnSoftCurrencyChanged;
            Singleton.PlayerData.OnXPChanged -= OnXPChanged;
        }
	}

    public void ShowGoals(bool flag)
    {
        GoalButton.gameObject.SetActiveRecursively(flag);
    }
	
	/// <summary>
	/// The bottom panel and the back button share the flag, and the achievements button takes the
	/// opposite. The login button may show only while the bottom controls are hidden and
	/// QualitySetter.FacebookEnabled is true.
	/// </summary>
	public void ShowBottomControls(bool flag)
	{
		BottomPanel.SetActiveRecursively(flag);
		BackButton.gameObject.SetActiveRecursively(flag);
		AchievementsButton.gameObject.SetActiveRecursively(!flag);

        _showFacebookButtons = !flag && QualitySetter.FacebookEnabled;
        UpdateFacebookButtons();
	}

	private void ShowAchievements()
	{
	}

    public void ShowGetFreeTutorialIcon(bool show)
    {
        // Also writes the shared static flag, so Update keeps applying this choice every frame.
        // Showing the icon reloads its texture from the asset bundle on each call.
        MeshRenderer r = GetFreeTutorialIcon.GetComponent<MeshRenderer>();

        if (show)
        {
            r.enabled = true;
            GetFreeTutorialIcon.SetTexture(Zenmetor.AssetBundles.AssetBundles.Load("Assets/UI/Shop/Special/button_get_free_gold_2.png") as Texture2D);
            _showTutorialGetFreeIcon = true;
        }
        else
        {
            r.enabled = false;
            _showTutorialGetFreeIcon = false;
        }
    }

	public static bool IsShowTutorialGetFreeIcon
	{
		get { return _showTutorialGetFreeIcon; }
	}
}
