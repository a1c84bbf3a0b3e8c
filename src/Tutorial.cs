/*
 * Drives the tutorial as a fixed list of states whose index is kept in
 * Singleton.PlayerData.TutorialState. Init starts the stored or forced index. Each state
 * subscribes to scene loads or shop and mission events and calls NextState when its goal is met.
 * SetState ends the old state, destroys every attached TutorialScript, then clamps, saves and
 * starts the new index. The arrow and tip objects are created on demand for the step scripts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using static AStats;
using static AAds;

public class Tutorial : MonoBehaviour
{
	public const string ItemNameToBuy1 = "MedkitLargeX3";    // it's not an item name, it's a consumable id
	public const string ItemNameToHeal = "MedkitLarge";
	public const string ShopGroupName = "consumables";



	public const string ItemNameToBuy2 = "Shotgun1";  // it's not an item name, it's a weapon id
	public const string ItemNameToBuy2Better = "Shotgun3";
	public const string ItemNameToBuy2Best = "Shotgun5";

	public const string ItemNameToBuy3 = "SniperRifle1";  // it's not an item name, it's a weapon id
	public const string ItemNameToBuy3Better = "SniperRifle2";
	public const string ItemNameToBuy3Best = "SniperRifle6";


	public enum AnalyticEvents
	{
		First_Mission_Started,
		Pressed_Right_Part_To_Aim,
		Killed_First_Zombies,
		Helicopter_Explosion,
		Healing_Button_Tapped,
		Pressed_Left_Part_To_Move,
		Second_Zombies_Appeared,
		Killed_Second_Zombies,
		Switched_To_The_Bat,
		Switched_Back_To_Firearms_1,
		First_Mission_Completed,
		City_Map_Loaded,
		Second_Mission_Popup_Opened,
		Second_Mission_Started,
		Pressed_Left_Part_To_Move_2nd_Mission,
		Pressed_Right_Part_To_Aim_2nd_Mission,
		Ammo_Crate_Collected,
		Bonus_Crate_Collected,
		Zombies_Horde_Appeared,
		Beacon_Grenade_Thrown,
		Second_Mission_Completed,
		Tutorial_Completed,
		Shotgun_Screen_Loaded,
		Buy_Shotgun_1,
		Buy_Shotgun_2,
		Buy_Shotgun_3,
		Next_Mission_Started
	};


	
	/// <summary>
	/// Base for the states. The defaults do nothing, so AutoStartMission yields null and
	/// ShowCityMapPopup shows nothing unless a state overrides them.
	/// </summary>
	public class TutorialState
	{
		protected Tutorial tutorial  { get { return Singleton.Tutorial; } }
		
		public virtual void OnStart() {}
		public virtual void OnFinish() {}
		
		public virtual GameData.MissionData AutoStartMission() { return null; }
		public virtual void ShowCityMapPopup() {}
	}


	
	class RunMission : TutorialState
	{
		public override void OnStart()
		{
			Singleton.Loader.OnSceneLoaded += OnSceneLoaded;
		}
		
		void OnSceneLoaded()
		{
			// Each game scene load adds HowToAimTutorial and hooks mission completion. The handler
			// tests tutorial because Unity's bool test catches a component destroyed before the
			// mission ends.
			if (Loader.IsGameScene()) {
				tutorial.gameObject.AddComponent<HowToAimTutorial>();
				
				Scene.Mission.OnCompleted += (a) => { 
					if (tutorial)
						tutorial.NextState();
				};
			}
		}
		public override void OnFinish()
		{
			Singleton.Loader.OnSceneLoaded -= OnSceneLoaded;
		}
		
		public override GameData.MissionData AutoStartMission() { 
			return Array.Find(Singleton.GameData.Missions, (GameData.MissionData m) => { return m.Type == Mission.Type.Story1; } );
		}
	}
	
	
	class Shop : TutorialState
	{
		public override void OnStart()
		{
			Singleton.Loader.OnSceneLoaded += OnSceneLoaded;
			
			// The item is looked up by ItemNameToBuy1. The state advances once the player holds at
			// least one of it, or on any scene load.
			_grenade = Singleton.ShopData.GetShopItem(ItemNameToBuy1) as CommonShopItem;
			_grenade.OnStateChange += OnStateChange;
		}
		
		void OnStateChange()
		{
			if (Singleton.PlayerData.GetConsumableCount(_grenade.item) > 0)
				tutorial.NextState();
		}

		void OnSceneLoaded()
		{
			tutorial.NextState();
		}
		
		public override void OnFinish()
		{
			Singleton.Loader.OnSceneLoaded -= OnSceneLoaded;
			_grenade.OnStateChange -= OnStateChange;
		}
		
		CommonShopItem _grenade;
	}


	
	class SecondMission : TutorialState
	{
		public override void OnStart()
		{
			Singleton.Loader.OnSceneLoaded += OnSceneLoaded;
			// OnSceneLoaded is also called at start, so the current scene is handled without
			// waiting for the next load.
			OnSceneLoaded();
		}

		void OnSceneLoaded()
		{
			if (Loader.IsCityMapScene() && Loader.State == Loader.LoaderState.Ready && tutorial.gameObject.GetComponent<ChoiceMissionIcon>() == null) {
				tutorial.gameObject.AddComponent<ChoiceMissionIcon>();

			} else if (Loader.IsGameScene() && Scene.Mission) {
				tutorial.gameObject.AddComponent<HowToMove2Tutorial>();

				Scene.Mission.OnCompleted += (a) => { 
					tutorial.NextState();
				};
				// On failure every step script is destroyed but the state stays, so the next game
				// scene load adds HowToMove2Tutorial again.
				Scene.Mission.OnFailed += (a) => { 
					// remove arrows and blinkers
					foreach (var script in tutorial.GetComponents<TutorialScript>())
						Destroy(script);
				};
			}
		}

		public override void OnFinish()
		{
			Singleton.Loader.OnSceneLoaded -= OnSceneLoaded;
		}
	}
	
	
	
	public class SurvivalModeIntroduction : TutorialState
	{
		public override void OnStart()
		{
			Singleton.Loader.OnSceneLoaded += OnSceneLoaded;
			OnSceneLoaded();
		}

		void OnSceneLoaded()
		{
			// The first ready city map adds RunSurvivalMode and marks the map visit. A later game
			// scene logs Next_Mission_Started; for survival gates it also adds IAmASniperTutorial
			// and marks survival. The next ready city map without RunSurvivalMode then advances.
			if (Loader.IsCityMapScene() && Loader.State == Loader.LoaderState.Ready && tutorial.gameObject.GetComponent<RunSurvivalMode>() == null) {
				if (_playerWasInSurvivalMode)
					tutorial.NextState();
				else {
					tutorial.gameObject.AddComponent<RunSurvivalMode>();
					_playerWasOnCityMap = true;
				}
				
			} else if (Loader.IsGameScene() && Scene.Mission) {
				if (_playerWasOnCityMap)
					GameAnalytics.LogTutorialStepCompleted(AnalyticEvents.Next_Mission_Started);
				if (Scene.Mission.IsSurvivalGates()) {
					tutorial.gameObject.AddComponent<IAmASniperTutorial>();
					_playerWasInSurvivalMode = true;
				}
			}
		}

		public override void OnFinish()
		{
			Singleton.Loader.OnSceneLoaded -= OnSceneLoaded;
		}
		
		public override void ShowCityMapPopup() {
			// The shotgun offer popup is skipped if any shotgun-group weapon is already available
			// for equipment.
			if (HasPlayerAnyWeaponFromGroup("shotgun"))
				return;
			Singleton.UI.PopupManager.ShowTutorialShotgunSellPopup(null);
		}

		bool _playerWasInSurvivalMode;
		bool _playerWasOnCityMap;
	}


	
	class TapjoyDemo : TutorialState
	{
		public override void OnStart()
		{
			Singleton.Loader.OnSceneLoaded += OnSceneLoaded;
			OnSceneLoaded();
		}

		void OnSceneLoaded()
		{
			// Two loads are needed. A ready city map at level 4 or more with LevelUpState 0 adds
			// TryTapjoy, and the load after that advances.
			if (_arrowShown) {
				tutorial.NextState();
				return;
			}
			bool    levelUpConditions = Singleton.PlayerData.Level >= 4 && PlayerData.Instance.LevelUpState == 0;
			if (levelUpConditions && Loader.IsCityMapScene() && Loader.State == Loader.LoaderState.Ready) {
				tutorial.gameObject.AddComponent<TryTapjoy>();
				_arrowShown = true;
				
			}
		}

		public override void OnFinish()
		{
			Singleton.Loader.OnSceneLoaded -= OnSceneLoaded;
		}
		
		bool _arrowShown;
	}


	
	class Completed : TutorialState
	{
		public override void OnStart()
		{
			// A stored index of 5 or more always comes back here through the clamp in SetState.
			UnityEngine.Object.Destroy(tutorial);
		}
	}


	
	TutorialState _currentState;
	List<TutorialState>  _states = new List<TutorialState>(16);
	
	TutorialTip _tip;
	TutorialArrow _arrow;
	



	void Awake()
	{
		_states.Add(new RunMission());
		_states.Add(new Shop());
		_states.Add(new SecondMission());
		_states.Add(new SurvivalModeIntroduction());
		_states.Add(new TapjoyDemo());
		_states.Add(new Completed());
	}


	
	public bool TutorialStateIs<T>() where T : TutorialState
	{
		if (!Util.InSegment(Singleton.PlayerData.TutorialState, 0, _states.Count - 1))
			return false;
		return _states[Singleton.PlayerData.TutorialState] is T;
	}


	
	public void Init() { Init(-1); }
	public void Init(int forceState)
	{
		int state = Singleton.PlayerData.TutorialState;
		// A negative forceState, as passed by Init(), keeps the saved index; Init(2) restarts at
		// SecondMission.
		if (forceState >= 0) state = forceState;
		
		SetState(state);
	}
	
	void SetState(int state)
	{
		// finish script
		if (_currentState != null)
			_currentState.OnFinish();
		// remove all tutorial scripts
		foreach (var script in GetComponents<TutorialScript>())
			Destroy(script);
		
		// Calling NextState past the end stays on Completed, and a negative index starts at
		// RunMission. The clamped value is the one saved.
		state = Mathf.Clamp(state, 0, _states.Count-1);
		TutorialState new_state = _states[state];
		_currentState = new_state;
		
		Singleton.PlayerData.TutorialState = state;
		Singleton.PlayerData.ForceSave();
		
		// start script
		_currentState.OnStart();
	}


	
	
	public void NextState()
	{
		// The switch reads the new index: 1 follows the first mission, 2 follows the shop, and 3
		// follows the second mission.
		SetState(Singleton.PlayerData.TutorialState + 1);
		
		switch (Singleton.PlayerData.TutorialState) {
		case 1:
			GameAnalytics.LogTutorialStepCompleted(AnalyticEvents.First_Mission_Completed);
			break;
		case 2:
			GameAnalytics.LogTutorialStepCompleted(AnalyticEvents.City_Map_Loaded);
			break;
		case 3:
			GameAnalytics.LogTutorialStepCompleted(AnalyticEvents.Second_Mission_Completed);
			break;
		};
		
		// This is true exactly when the new index is 3, so the completion tracking calls fire on
		// each move into that state.
		if (TutorialStateIs<SurvivalModeIntroduction>()) {
			MobileAppTracking.TrackAction("tutorial_complete");
			Tapjoy.ActionComplete(AJavaTools.Properties.GetProperty("TAPJOY_PPA_TUTORIAL_COMPLETE"));
		}
	}
	
	public void Finish()
	{
		SetState(_states.Count - 1);
	}
	
	public TutorialState State { get { return _currentState; } }
	

	public static bool IsRunning() {
		// Unity's bool test makes this false once the component is destroyed, and State stays null
		// until Init runs.
		return Singleton.Tutorial && Singleton.Tutorial.State != null;
	}

	void OnDestroy()
	{
		if (_arrow != null)
			Destroy(_arrow.gameObject);
	}

	public TutorialTip Tip {
		get {
			// Both getters create their object on first use, so steps can call Tip or Arrow
			// without any setup.
			if (_tip == null)
				_tip = Util.CreateGameObject("TutorialTip").GetComponent<TutorialTip>();
			return _tip;
		}
	}
	
	public TutorialArrow Arrow {
		get {
			if (_arrow == null)
				_arrow = Util.CreateGameObject("TutorialArrow").GetComponent<TutorialArrow>();
			return _arrow;
		}
	}
	
	public static bool HasPlayerAnyWeaponFromGroup(string groupName) {
		// Returns on the first item that is a WeaponShopItem available for equipment; other item
		// kinds in the group are ignored.
		foreach (var shopItemRef in Singleton.ShopData.shopConfig.FindGroup(groupName).itemRefs) {
			var item = Singleton.ShopData.GetShopItem(shopItemRef.itemId);
			if (item is WeaponShopItem && (item as WeaponShopItem).IsAvailableForEquipment())
				return true;
		}
		return false;
	}

}
