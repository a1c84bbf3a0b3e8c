/*
 * Full-screen survival fail popup showing the run's stats, rewards, advice and leaderboard, plus
 * an optional toolbox offer to repair the gate and continue. Init prices the toolbox from how many
 * times the gate has been repaired and hooks its OnUse event to OnRevive. It also wires Close to
 * report a non-revive to the mission. FillSurvivalStats is static and is also used by the
 * between-waves popup. Facebook posting is offered only when enabled, and the completed wave is
 * logged to analytics when the popup is destroyed.
 */
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.Localization;

public class SurvivalModeFailPopup : UIWindow
{
	public UIButton CloseButton;
	public UIButton FacebookButton;
	public UIExpandSprite Back;
	
	public SpriteText RewardCash;
	public SpriteText RewardXP;
	
	public SpriteText LeadName;
	public SpriteText LeadScore;
	
	public SpriteText AdviceText;

	public GameStatsWidget GameStat;
	
	ConsumableShopItem _consumableItem;
    public ShopItemWidget ReviveWidget;
	
	public LeaderboardsWidget LeaderboardsWidget;
	
	public UISingleSprite ImageLeft;
	public UISingleSprite ImageRight;

	int _initialCountOfConsumableItems;
	
	protected override void Awake ()
	{
		base.Awake ();
	}
	

	protected override void Start()
	{
		base.Start();
		Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight());
		CloseButton.GetComponent<UIAlign>().UpdateAlignment();
		
	}
	
	/// <summary>
	/// Adds rows to the widget in order: waves, zombies, special zombies and headshots, each with
	/// its green score bonus. A score row drawn 1.3 times larger comes last.
	/// </summary>
	public static void FillSurvivalStats(GameStatsWidget statWidget)
	{
		MissionStatistics stats = Singleton.PlayerData.LastMissionStatistics;

			int numWavesCompleted = stats.NumWavesCompleted;
			int numKills = stats.TotalNumKills;
			int numSpawns = stats.TotalNumSpawns();
			int numSpecialKills = stats.TotalNumSpecialKills;
			int numHeadshots = stats.TotalNumWeaponHeadshots;
			int numDismemberments = stats.TotalNumWeaponDismemberments;
			int damage = stats.TotalWeaponDamage + stats.TotalConsumablesDamage;
			Gate gate = Util.FindObjectOfType<Gate>();
			int gateHealth = gate == null ? 0 : (int)gate.Health;
			int gateHealthTotal = gate == null ? 0 : (int)gate.healthTotal;
			
			float totalMissionTime = (int)(Singleton.PlayerData.PlayingTime - Singleton.PlayerData.PlayerStatistics.MissionStartTime);
			
			statWidget.SetSpacingY(10f);
			statWidget.AddStat(Strings.GetString("Waves N"), numWavesCompleted);
			statWidget.AddStat(Strings.GetString("Zombies Killed"), numKills, BonusString(stats.SurvivalScoreZombies()));
			statWidget.AddStat(Strings.GetString("Special Zombies Killed"), numSpecialKills, BonusString(stats.SurvivalScoreSpecials()));
			statWidget.AddStat(Strings.GetString("Headshots"), numHeadshots, BonusString(stats.SurvivalScoreHeadshots()));
			
			statWidget.SetSpacingY(11f);
			statWidget.AddStat(Strings.GetString("Score"), string.Empty, string.Empty + GUIUtils.ColorGreenUI + stats.SurvivalScoreTotal());
			// Scales only the texts of the last group added, which is the score row.
			foreach (SpriteText text in statWidget.LastAddedStatGroup.GetComponentsInChildren<SpriteText>())
			{
				text.transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);
			}
	}
	
	public void Init(SurvivalGatesMissionReward reward)
	{
		FillSurvivalStats(GameStat);

		if (Singleton.Quality.ShowLoadingScreenBackgrounds)
		{
			ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
			ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_r") as Texture2D);
		}

		
		
		RewardXP.Text = reward.experience.ToString();
		if (RewardCash != null)
		{
			RewardCash.Text = Color.white + GUIUtils.GetSymbolForCurrency("soft") + " " + GUIUtils.ColorGreyUI + reward.softCurrency;			
		}
		
		// When repair is off, the toolbox widget is hidden and the advice text moves down 15 units
		// to show general tips instead.
		bool repairEnabled = Singleton.GameData.DefibrillatorOnFailEnabled;
		
		if (repairEnabled)
		{
			AdviceText.Text = Strings.GetString("USE TOOLBOX TO REPAIR GATES\n AND CONTINUE ON MISSION");
		}
		else
		{
			AdviceText.transform.Translate(0, -15f, 0);
			AdviceText.Text = Strings.GetString("Equip better weapons to deal with tougher zombies, use medkits and power ups to aid you in battle, throw beacon grenades to distract enemies!");
		}
		
		_consumableItem = Singleton.ShopData.GetConsumableShopItemByItem("Toolbox");
		// Increments the gate's repairedTimes on every Init, then caps the price at 5000. With
		// repairedTimes at 2, it becomes 3 and the price is the lesser of 5000 and
		// FibonacciNumber(4). A Gate must be present in the scene here.
		_consumableItem.basePrice = Mathf.Min(5000, Util.FibonacciNumber(1 + ++Util.FindObjectOfType<Gate>().repairedTimes));    //set the price to cost of currently repaired gate

		// Captured before any use, so the mission can tell whether the player had no toolboxes
		// before this offer.
		_initialCountOfConsumableItems = Singleton.PlayerData.GetConsumableCount(_consumableItem.item);

        ReviveWidget.SetItem(_consumableItem);
		((ConsumableStoreFrontItemPlate)ReviveWidget.StoreFrontItem).ShowUseButton = true;
		_consumableItem.OnUse += OnRevive;
		
		ReviveWidget.gameObject.SetActiveRecursively(repairEnabled);
		// Closing without a revive reports OnRevived(false, ...) to the mission, passing whether
		// the player started with no toolboxes.
		GUIUtils.HookButton(CloseButton, () =>
		{
			if (Scene.Mission)
			{
				Scene.Mission.OnRevived(false, _initialCountOfConsumableItems == 0);
			}
			
			Close();
		} );
		
		MissionStatistics stats = Singleton.PlayerData.LastMissionStatistics;
		if (QualitySetter.FacebookEnabled)
		{
			GUIUtils.HookButton(FacebookButton, () =>
			{
				// Rate-limited through DoRarelyReal with a 1.5 interval under the key fb_antispam.
				if (!Util.DoRarelyReal(this, "fb_antispam", 1.5f))
				{
					return;
				}
				
				bool checkForSession = FacebookManager.PostSMResultMessageToWall(stats.SurvivalScoreTotal(), Strings.GetString("Survival Mode"));
				
				// The button is removed once the post call returns true or the user is logged in.
				if (checkForSession || App.FBlogin)
				{
					Destroy(FacebookButton.gameObject);
				}
			} );
		}
		else
		{
			Destroy(FacebookButton.gameObject);
		}

		LeaderboardsWidget.Populate(Leaderboards.LeaderboardType.Survival1);
	}

	static string BonusString(int bonus)
	{
		return GUIUtils.ColorGreenUI  + string.Format ("(+{0})", bonus);
	}
	
	/// <summary>
	/// Closes first, then reports a revive to the mission and counts the toolkit in the statistics
	/// that OnDestroy logs.
	/// </summary>
	void OnRevive()
	{
		Close();
		if (Scene.Mission)
		{
			Scene.Mission.OnRevived(true, _initialCountOfConsumableItems == 0);
		}
		Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased++;
	}

	protected override void OnDestroy()
	{
		// Logged on destroy, after any revive has incremented NumToolkitsPurchased.
		GameAnalytics.LogSurvivalWaveCompleted(Singleton.PlayerData.Level, Singleton.PlayerData.LastMissionStatistics.NumWavesCompleted, Singleton.PlayerData.LastMissionStatistics.SurvivalScoreTotal(), Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased);
		if (_consumableItem != null)
		{
			// Detaches from the shared shop item so it no longer calls this destroyed popup.
			_consumableItem.OnUse -= OnRevive;
		}
		base.OnDestroy();
	}
}
