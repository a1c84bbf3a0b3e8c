/*
 * Turns touches on the HUD's sticks and buttons into state that other code can read: a movement
 * vector, a camera rotation delta, aim mode, queued shot taps and automatic fire. It also keeps
 * labels, bars, the scope overlay and the hint arrows in step with the registered player. Awake
 * registers the HUD and subscribes to enemy events, and Start wires the input delegates and caches
 * the UI camera; UpdateSticksSetup does nothing until that camera is cached. RegisterPlayer
 * supplies the player, and until it runs, Update and the global pointer listener return at once.
 * Zoom changes go through SetZoomMode, which lays out the sticks again and swaps the scope via
 * SwitchScope and SetScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenmetor.Localization;
using UnityEngine;

/// <summary>
/// Show hides the HUD by moving this object's local z rather than deactivating it.
/// </summary>
public class HudController : MonoBehaviourAndLog {
	
	//-------------------------------------------------------------------------
	// Constants
	//-------------------------------------------------------------------------
		
	const float AimModeCooldown						= 0.1f;
	/// <summary>
	/// Cooldown set by a real drag before aim mode starts; UpdateSticksSetup also reuses its value
	/// 0.7 as the right stick's width fraction outside zoom.
	/// </summary>
	const float AfterDragAimModeCooldown			= 0.7f;
	/// <summary>
	/// A drag counts as real movement only when the squared pointer delta is above this value.
	/// </summary>
	const float MaxDragSqrDeltaToStartAimModeCooldown = 0.1f;
	/// <summary>
	/// How long a stick must be held before IsAutomaticFiring reports true; ShowCursorInfo also
	/// uses it as the label's display time.
	/// </summary>
	const float AutomaticFireDelay					= 0.2f; 
	/// <summary>
	/// A real drag while the fire timer is still running restarts it with this value, so dragging
	/// postpones automatic fire by 30.7 instead of 0.2.
	/// </summary>
	const float AfterDragAutomaticFireDelay			= 30.7f;
	/// <summary>
	/// Seconds that ammo must stay empty, measured on TimeControl.RealTime, before the weapon
	/// selector opens by itself.
	/// </summary>
	const float NoAmmoWeaponSwitcherDelay			= 2.0f;

	//-------------------------------------------------------------------------
	// prefabs
	//-------------------------------------------------------------------------
		
	private Camera 			_camera;
	/// <summary>
	/// Stick that rotates the camera and starts aiming; it stays invisible and acts only as a touch
	/// area.
	/// </summary>
	public 	StickScript		_leftStick;
	public 	StickScript		_rightStick;
	/// <summary>
	/// Stick used for firing and rotation when Settings.MiniZombieControls is on.
	/// </summary>
	public	StickScript		_fireStick;
	/// <summary>
	/// Shown only when the current weapon has a ScopeModel or zoom is already on.
	/// </summary>
	public  GameObject      _zoomModeButton;
	public  GameObject      _meleeButton;
	/// <summary>
	/// Active only in zoom mode, where its presses queue shot taps.
	/// </summary>
	public 	GameObject		_fireButton;
	public 	GameObject		_centerGroup;
	public 	GameObject		_switchButton;
	public 	GameObject		_settingsButton;
	public 	UILoopedScrollList	_consumablesScrollList;
	public 	GameObject			_damageArrowPrefab;
	public 	GameObject			_missionArrow;
	public 	HudWeapon			_hudWeapon;
	public	HudWeaponSelector	_hudWeaponSelector;
	public 	HudRadar			_hudRadar;
	public 	SpriteText			MainInfoLabel;
	public 	GameObject			NoAmmoLabel;
	public  PackedSprite		MissionInfoCheckboxBack;
	public  PackedSprite		MissionInfoCheckboxMark;
	public  SpriteText			MissionInfoLabel;
	public  SpriteText			AmmoLabel;
	public  SpriteText			BossNameLabel;
	public  GameObject			AmmoBack;
	public  GameObject			ReloadLabel;
	public  SpriteText			PowerupCountLabel;
	public 	SpriteText			TipTextLabelLeft;
	public	SpriteText			TipTextLabelRight;
	public 	GameObject			TipRight;
	public 	GameObject			TipLeft;
	public 	GameObject			TipRightFinger;
	public 	GameObject			TipLeftFinger;
	public	UIButton			ConsumablesNextButton;
	public  UIButton			ConsumablesPrevButton;
	public 	UIProgressBar		_scopeReloadBar;
	public 	UIProgressBar		_healthBar;
	public 	UIProgressBar		comboCounter;
	public  SpriteText			comboText;
	
	/// <summary>
	/// Text popups that the ShowNotifier, ShowNotifierLong, ShowInfo, ShowAlert and ShowBonus
	/// methods pass text to.
	/// </summary>
	public 	HudTextPopup		_notifier;
	public 	HudTextPopup		_notifierLong;
	public	HudTextPopup		_info;
	public	HudTextPopup		_alert;
	public	HudTextPopup		_bonus;
	
	/// <summary>
	/// Stays null until RegisterPlayer; Update and AllInputDelegate return early while it is null.
	/// </summary>
	private Player				_player;

	private bool				_zoomMode;
	/// <summary>
	/// Set when a reload forces zoom off, so zoom comes back when the reload ends; a left stick
	/// press clears it and cancels the return.
	/// </summary>
	private bool				_zoomModeTempPause;
	private bool				_aimMode;
	private bool				_isScopeShowing;

	/// <summary>
	/// Counts down in Update while the right stick is held without the left stick; aim mode starts
	/// when it reaches zero.
	/// </summary>
	float						_aimModeCooldown;
	/// <summary>
	/// Number of queued shot requests: each melee press, or fire press in zoom, adds one, and each
	/// successful ConsumeShootTap removes one.
	/// </summary>
	private int					_shootTap;
	/// <summary>
	/// Real time of the last frame with ammo in the weapon; used to time the
	/// NoAmmoWeaponSwitcherDelay.
	/// </summary>
	private float				_lastTimeAmmoWasNotEmpty;
	/// <summary>
	/// Makes the no-ammo selector open only once for each stretch of empty ammo.
	/// </summary>
	private bool				_noAmmoWeaponSelectorWasShown;

	private bool				_playerHasMeleeWeapon;			// true if meleeWeapon != null
	
	// save time when left stick is pressed
	// and check it when left stick is tapped
	// to enable AutoRotate
	private float				_leftStickPressTime;

	[HideInInspector] public float MinDistanceToFastAim = 7f;
	[HideInInspector] public float MinAbsAngleToFastAim = 40f;
	[HideInInspector] public float MinDistanceToDanger = 20f;

	/// <summary>
	/// The three blocked or hidden flags below are set through properties that also re-run
	/// UpdateSticksSetup.
	/// </summary>
	bool						_moveButtonBlocked;
	bool						_switchButtonBlocked;
	bool						_missionArrowHidden;

	/// <summary>
	/// Holds one scope instance for each distinct scope source, so a scope is instantiated once and
	/// then only switched on and off.
	/// </summary>
	List<ScopeData>				_scopesCache = new List<ScopeData>();
	Color 						ZoomModeButtonEnabledColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	Color 						ZoomModeButtonActivatedColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);

	/// <summary>
	/// Started on a stick press; automatic fire starts only after it runs out.
	/// </summary>
	CountdownTimer				_rightStickAutomaticFireTimer = new CountdownTimer();
	/// <summary>
	/// Left-stick double-tap window, started on the first tap for 0.3 s.
	/// </summary>
	CountdownTimer				_leftStickDoubleTapTimer = new CountdownTimer();
	CountdownTimer				_tutorialRightTapTimer = new CountdownTimer();
	CountdownTimer				_tutorialLeftTapTimer = new CountdownTimer();
	/// <summary>
	/// Finger id of the first tap; the second tap must come from the same finger to count as a
	/// double tap.
	/// </summary>
	int							_doubleTapFingerId = -1;
	CountdownTimer				_cursorInfoShowTimer = new CountdownTimer();
	/// <summary>
	/// Base positions for the bobbing tutorial fingers, taken once their UIAlign component is
	/// removed.
	/// </summary>
	Vector3						_tipRightFingerInitPos = Vector3.zero;
	Vector3						_tipLeftFingerInitPos = Vector3.zero;

	/// <summary>
	/// These caches start at -1 so that the first Update differs from any non-negative count and
	/// writes the labels.
	/// </summary>
	int							_cachedWeaponAmmo = -1;
	int							_cachetTotalAmmo = -1;
	int							_cachedConsumableCount = -1;

	float						_healthBarValue = -1f;

	Vector3						_leftStickPressPoint = Vector2.zero;

	/// <summary>
	/// Start value -1 makes the first splash orientation 0, 1 or 2; each later splash turns by 1 to
	/// 3 steps, mod 4, so the orientation never repeats twice in a row.
	/// </summary>
	int							_lastBloodSplashOrientation = -1;

	/// <summary>
	/// True while no finger holds the matching stick; Update shows the matching tip only when this
	/// flag and its Enabled flag are both true.
	/// </summary>
	bool						_aimTip = true;
	bool						_moveTip = true;

	bool						_aimTipEnabled = false;
	bool						_moveTipEnabled = false;

	/// <summary>
	/// Times of recent tutorial right-stick taps, kept to a one-second window.
	/// </summary>
	List<float>					_autofireWrongUsageTapTimes = new List<float>();

	//-------------------------------------------------------------------------
	// Callbacks and delegates
	//-------------------------------------------------------------------------
	
	void Awake() {
		// Names the log channel that this component writes to.
		LogTo("Hud.HudController");

		// Starts with the HUD shown and the boss label at its normal depth.
		CutSceneMessageOnly(false);
		WindowManager.Instance.DisableCollider();
		// Update reads the HUD back through Singleton.UI.Hud to set the hint arrow depth.
		Singleton.UI.Hud = this;
		FastAimMode = false;
		// These subscriptions are removed in OnDestroy.
		Singleton.GameEvents.OnEnemyDismemberment += OnEnemyDismemberment;
		Singleton.GameEvents.OnEnemyHeadshot += OnEnemyHeadshot;
		Singleton.GameEvents.OnEnemyMutilated += OnEnemyMutilated;
	}

	void Start() {
		// Caches the UI camera that UpdateSticksSetup needs to size the sticks, so the layout
		// below now takes effect.
		_camera = UIManager.instance.uiCameras[0].camera;
		UpdateSticksSetup();
		_zoomModeButton.GetComponent<UIButton>().AddInputDelegate(ZoomModeButtonInputDelegate);
		_rightStick.GetComponent<UIButton>().AddInputDelegate(RightStickButtonInputDelegate);
		_fireStick.GetComponent<UIButton>().AddInputDelegate(FireStickButtonInputDelegate);
		_leftStick.GetComponent<UIButton>().AddInputDelegate(LeftStickButtonInputDelegate);
		_meleeButton.GetComponent<UIButton>().AddInputDelegate(MeleeButtonInputDelegate);
		_fireButton.GetComponent<UIButton>().AddInputDelegate(FireButtonInputDelegate);
		_switchButton.GetComponent<UIButton>().AddInputDelegate(SwitchButtonInputDelegate);
		_settingsButton.GetComponent<UIButton>().AddInputDelegate(SettingsButtonInputDelegate);
		_consumablesScrollList.OnTapDelegate = OnConsumableScrollTap;
		// Scrolls the consumables list one item forward or back.
		GUIUtils.HookButton(ConsumablesNextButton, delegate() { NextConsumable(1); });
		GUIUtils.HookButton(ConsumablesPrevButton, delegate() { NextConsumable(-1); });

		// The fire and melee buttons stay hidden until zoom mode or the melee setup turns them on.
		_fireButton.active = false;
		_meleeButton.active = false;

		_hudWeapon.GetComponent<UIButton>().AddInputDelegate(WeaponSwitcherInputDelegate);
		
		UIManager.instance.AddMouseTouchPtrListener(AllInputDelegate);  // must be LAST one
		
		// Tip texts are looked up through the localization string table.
		TipTextLabelRight.Text = Strings.GetString("HOLD TO AIM\nAND MOVE CAMERA");
		TipTextLabelLeft.Text = Strings.GetString("LEFT\nSTICK\nTO MOVE");
		MissionInfoLabel.text = string.Empty;
		// The properties also deactivate the tip objects at once.
		MoveTipEnabled = false;
		AimTipEnabled = false;

		// When settings change, the sticks and buttons are laid out again.
		Singleton.Settings.OnSettingsChanged += UpdateSticksSetup;
		_hudWeaponSelector.OnWeaponSelected += SelectWeapon;
	}

	private void NextConsumable(int shift) {
		_consumablesScrollList.ScrollTo(shift);
		SoundManager.PlayExclusive("power_up_scrolled", false);
	}

	/// <summary>
	/// Zoom mode never carries over into a newly loaded level.
	/// </summary>
	private void OnLevelWasLoaded(int level) {
		SetZoomMode(false);
	}

	//-------------------------------------------------------------------------
	// Public members
	//-------------------------------------------------------------------------
	
	public void CutSceneMessageOnly(bool isTrue)
	{
		// In message-only mode the whole HUD is hidden, and the boss name label moves to local z
		// 1000; otherwise it returns to local z 1.
		Show(!isTrue);
		
		Vector3 pos1 = BossNameLabel.transform.localPosition;
		BossNameLabel.transform.localPosition = new Vector3(pos1.x, pos1.y, isTrue == true ? 1000 : 1);
	}

	public bool IsShowingCursorInfo() {
		return _cursorInfoShowTimer.IsRunning();
	}

	public bool FastAimMode { get; set; }
	
	public Player CurrentPlayer() {
		return _player;
	}

	/// <summary>
	/// Setting this clears any pending left stick delta, so movement that was held stops, and then
	/// lays out the sticks again.
	/// </summary>
	public bool MoveButtonBlocked {
		get {return _moveButtonBlocked;}
		set {
			_moveButtonBlocked = value;
			_leftStick.ResetDelta();
			UpdateSticksSetup();
		}
	}

	public bool SwitchButtonBlocked {
		get {return _switchButtonBlocked;}
		set {
			_switchButtonBlocked = value;
			UpdateSticksSetup();
		}
	}
	
	public bool MissionArrowHidden {
		get {return _missionArrowHidden;}
		set {
			_missionArrowHidden = value;
			UpdateSticksSetup();
		}
	}

	/// <summary>
	/// The right tip is shown only when this flag is set and no finger is on the right stick.
	/// </summary>
	public bool AimTipEnabled {
		get { return _aimTipEnabled; }
		set {
			_aimTipEnabled = value;
			TipRight.SetActiveRecursively(_aimTip && _aimTipEnabled);
		}
	}

	public bool MoveTipEnabled {
		get { return _moveTipEnabled; }
		set {
			_moveTipEnabled = value;
			TipLeft.SetActiveRecursively(_moveTip && _moveTipEnabled);
		}
	}

	/// <summary>
	/// Shows or hides the HUD by moving its local z between 100 and -1000 instead of deactivating
	/// it, so child objects and their state stay alive.
	/// </summary>
	public void Show(bool show) {
		transform.localPosition = new Vector3(0f, 0f, show ? 100f : -1000f);
	}
	
	/// <summary>
	/// Sizes the sticks from the world position of the screen's bottom-left corner, so the UI
	/// camera is taken to be centred on the origin. With that corner at (-240, -160), width is 480
	/// and height 320: the left stick is 144 wide, or 0 in zoom mode or when movement is blocked,
	/// and the right stick is 336 wide, or 480 in zoom mode.
	/// </summary>
	public void UpdateSticksSetup() {
		if (_camera == null) {
			return;
		}

		var rect = _camera.ScreenToWorldPoint(Vector3.zero);
		var isSurvivalGates = Scene.Mission && Scene.Mission.IsSurvivalGates();
		// Survival-gates missions block movement just as MoveButtonBlocked does.
		var moveButtonBlocked = _moveButtonBlocked || isSurvivalGates;
		var leftStickSize = IsZoomMode() || moveButtonBlocked ? 0f : 0.3f;
		var rightStickSize = IsZoomMode() ? 1.0f : AfterDragAimModeCooldown;
		// Halves the left stick's height in zoom mode.
		var rightTipSizeScaling = (!IsZoomMode()) ? 1.0f : 0.5f;
		var width = -rect.x * 2f;
		var height = Mathf.Abs(rect.y) * 2f;

		_leftStick.GetComponent<UIButton>().SetSize(leftStickSize * width, rightTipSizeScaling * height);
		_rightStick.GetComponent<UIButton>().SetSize(rightStickSize * width, height);
		TipLeft.GetComponent<UIExpandSprite>().SetSize(0.3f * width, height * 0.86f);
		TipRight.GetComponent<UIExpandSprite>().SetSize(0.65f * width, height * 0.86f);
		_leftStick.GetComponent<UIAlign>().UpdateAlignment();
		_rightStick.GetComponent<UIAlign>().UpdateAlignment();
		_fireStick.GetComponent<UIAlign>().UpdateAlignment();
		_rightStick.Visible = false;
		_leftStick.Visible = !IsZoomMode() && !moveButtonBlocked;
		
		// The mission arrow is hidden in zoom mode or when MissionArrowHidden is set.
		_hudRadar.MissionArrow.gameObject.SetActiveRecursively(!_missionArrowHidden && !_zoomMode);
		
		_zoomModeButton.GetComponent<UIButton>().SetColor(IsZoomMode() ? ZoomModeButtonActivatedColor : ZoomModeButtonEnabledColor);

		// Parts that depend on the player are refreshed only after RegisterPlayer.
		if (_player) {
			var weapon = _player.Inventory.Weapon;
			AmmoBack.SetActiveRecursively(weapon && !weapon.IsMelee());
			// The health bar group appears only when the player's minHealthPercent is below 1.
			_healthBar.transform.parent.gameObject.SetActiveRecursively(_player.minHealthPercent < 1f);
			_zoomModeButton.SetActiveRecursively(weapon && (weapon.ScopeModel != null || _zoomMode));
			_meleeButton.active = _playerHasMeleeWeapon && weapon.IsMelee() && !_zoomMode && Singleton.Settings.MeleeButton && !Singleton.Settings.MiniZombieControls;
			// The fire stick shows only with mini controls, outside zoom mode, and when the melee
			// button is not active.
			_fireStick.gameObject.SetActiveRecursively(Singleton.Settings.MiniZombieControls && !_zoomMode && !_meleeButton.active);
			// The switch button stays hidden while the player is dying, appearing or meleeing.
			if (_player.IsDyingOrAppearing() || _player.IsMeleeing()) {
				_switchButton.SetActiveRecursively(false);
			}
			else {
				_switchButton.SetActiveRecursively(!_zoomMode && !_switchButtonBlocked);
			}
		}
	}


	/// <summary>
	/// Hooks the HUD to a player: inventory changes rebuild the consumables, the weapon, selector,
	/// radar and arrows get the player, and state changes drive zoom pausing. The scope is then
	/// reset and the layout redone.
	/// </summary>
	public void RegisterPlayer(Player player) {
		_player = player;
		_player.Inventory.OnInventoryChanged += InventoryChangedDelegate;
		SyncConsumablesList();
		_hudWeapon.SetWeapon(_player.Inventory.Weapon);
		_hudWeaponSelector.RegisterPlayer(_player);
		_hudRadar.RegisterPlayer(_player);
		_playerHasMeleeWeapon = _player.Inventory.MeleeWeapon != null;
		_player.RegisterOnStateChanged(OnPlayerStateChanged);
		HudArrowsController hudArrowsController = GetComponent<HudArrowsController>();
		if (hudArrowsController) {
			hudArrowsController.RegisterPlayer(_player);
		}
		SwitchScope(false);
		UpdateSticksSetup();

		// In the tutorial, a second right-stick delegate watches for taps that suggest autofire is
		// being misused.
		if (Tutorial.IsRunning()) {
			_rightStick.GetComponent<UIButton>().AddInputDelegate(AutofireWrongUsageInputDelegate);
		}
	}

	/// <summary>
	/// Rebuilds the consumables list from the inventory; ammo refills are left out, and consumables
	/// whose CreateHudIcon returns no icon are skipped.
	/// </summary>
	private void SyncConsumablesList() {
		_consumablesScrollList.Clear();
		foreach (var pair in _player.Inventory.Consumables) {
			var c = pair.Value.gameObject.GetComponent<Consumable>();
			if (c is AmmoRefill) {
				continue;
			}
			var icon = c.CreateHudIcon();
			if (icon) {
				icon.GetComponent<HudConsumable>().Consumable = c;
				_consumablesScrollList.AddSceneItem(icon);
			}
		}
		SetConsumableListVisible(true);
		// Selection always goes back to the first item after a rebuild.
		_consumablesScrollList.SetCurrentItem(0);
	}
	
	// Input called
	public Vector2 GetCharacterMovementInput() {
		Vector2 input = _leftStick.GetVector();
		return input;
	}
	
	/// <summary>
	/// Reads and clears the right stick delta on every call. While the fire stick is pressed, its
	/// delta replaces the right stick's, and the right stick's movement for that call is dropped.
	/// </summary>
	public Vector2 GetCameraRotationDeltaAndReset() {
		Vector2 delta =  _rightStick.GetDelta();
		_rightStick.ResetDelta();
		if (_fireStick.IsPressed()) {
			delta = _fireStick.GetDelta();
			_fireStick.ResetDelta();
		}
		if (Singleton.Settings.InvertYAxis) {
			delta.y = -delta.y;
		}
		return delta;
	}
	
	public bool IsAimMode() {
		return _aimMode;
	}

	public bool IsZoomMode() {
		return _zoomMode;
	}

	public bool IsScopeShowing() {
		return _isScopeShowing;
	}

	/// <summary>
	/// A null or empty name hides the label.
	/// </summary>
	public void SetBossName(string value) {
		BossNameLabel.Text = value;
		BossNameLabel.Hide(string.IsNullOrEmpty(value));
	}

	/// <summary>
	/// Fades only if the label has a UIAnimationAlpha component, and does nothing otherwise.
	/// </summary>
	public void FadeBossName(bool fadeOut, float time) {
		UIAnimationAlpha anim = BossNameLabel.GetComponent<UIAnimationAlpha>();
		if(anim != null) {
			if(fadeOut) {
				anim.From = 1;
				anim.To = 0;
			} else {
				anim.From = 0;
				anim.To = 1;
			}
			anim.Duration = time;
			anim.RunAnimation();
		}
	}

	/// <summary>
	/// Order matters: button and list visibility come first, then the stick layout, which reads
	/// _zoomMode, then the mission report, and the scope swap runs last.
	/// </summary>
	private void SetZoomMode(bool zoomMode) {
		_zoomMode = zoomMode;
		_fireButton.active = _zoomMode;
		if (zoomMode) {
			_meleeButton.active = false;
		}
		
		SetConsumableListVisible(!_zoomMode);
		_fireStick.gameObject.SetActiveRecursively(!_zoomMode);
		
		_hudRadar.gameObject.SetActiveRecursively(!_zoomMode);
		UpdateSticksSetup();
		// Report to level designer script
		if (zoomMode && Scene.Mission) {
			// Only entering zoom mode is reported to the mission, not leaving it.
			Scene.Mission.ReportAction(WaitForAction.Type.EnterZoomMode);
		}
		SwitchScope(zoomMode);
	}

	/// <summary>
	/// The list is shown only when it has items, and its arrows only when it has two or more; with
	/// one item the list is shown and both arrows are hidden.
	/// </summary>
	private void SetConsumableListVisible(bool visible) {
		_consumablesScrollList.gameObject.SetActiveRecursively(visible && _consumablesScrollList.Items.Count > 0);
		ConsumablesNextButton.gameObject.SetActiveRecursively(visible && _consumablesScrollList.Items.Count > 1);
		ConsumablesPrevButton.gameObject.SetActiveRecursively(visible && _consumablesScrollList.Items.Count > 1);
	}

	/// <summary>
	/// Turning the scope on with no player passes null to SetScope, which hides every cached scope
	/// and reports none showing.
	/// </summary>
	public void SwitchScope(bool on) {
		if (on) {
			GameObject scopeSource = null;
			if (_player != null) {
				scopeSource = _player.Inventory.Weapon.ScopeModel;
			}
			SetScope(scopeSource);
		}
		else {
			SetScope(null);
			if (_player != null) {
				_player.Hidden = false;
			}
			_isScopeShowing = false;
		}
		
		// fast scope zoom
		if (Scene.Camera) {
			// Applies the zoom field of view at once instead of blending to it.
			Scene.Camera.ChangeFovInstant();
		}
	}

	/// <summary>
	/// Activates only the cached instance whose source matches, so a null source deactivates all of
	/// them. An unknown source is instantiated on the GUI layer at local z -5 and scaled so that
	/// its mesh depth becomes 200 units; for example, a mesh 4 deep gets scale 50.
	/// </summary>
	private void SetScope(GameObject newScopeSource) {
		var found = false;
		foreach (var scope in _scopesCache) {
			scope.instance.active = (scope.source == newScopeSource);
			if (scope.source == newScopeSource) {
				found = true;
			}
		}
		if (!found && newScopeSource != null) {
			var scopeInstance = Instantiate(newScopeSource) as GameObject;
			scopeInstance.layer = Const.LayerGui;
			scopeInstance.transform.parent = transform;
			scopeInstance.transform.localPosition = new Vector3(0, 0, -5);
			var meshSize = scopeInstance.GetComponent<MeshFilter>().mesh.bounds.size.z;
			var scaleMultiplier = 200f / meshSize;
			scopeInstance.transform.localScale = new Vector3(scaleMultiplier, scaleMultiplier, scaleMultiplier);
			var data = new ScopeData();
			data.instance = scopeInstance;
			data.source = newScopeSource;
			_scopesCache.Add(data);
			found = true;
		}
		if (_player) {
			// The player model is hidden while a scope covers the view.
			_player.Hidden = found;
		}
		_isScopeShowing = found;
		_scopeReloadBar.gameObject.SetActiveRecursively(found);
	}

	struct ScopeData {
		public GameObject source;
		public GameObject instance;
	}
	/// <summary>
	/// Called by the weapon selector's OnWeaponSelected event; changing weapon always leaves zoom
	/// mode.
	/// </summary>
	public void SelectWeapon(PlayerData.Slots slot) {

		_player.SetCurrentSlot(slot);
		_hudWeapon.SetWeapon(_player.Inventory.Weapon);

		if (_zoomMode) {
			SetZoomMode(false);
		}
		UpdateSticksSetup();
	}

	/// <summary>
	/// Each queued tap yields exactly one true result; two presses before a read give two true
	/// results and then false.
	/// </summary>
	public bool ConsumeShootTap() {
		if (_shootTap > 0) { 
			_shootTap--;
			return true;
		}
		return false;
	}

	/// <summary>
	/// True once a stick has been held past its fire timer; for example, a press held still fires
	/// after 0.2 s.
	/// </summary>
	public bool IsAutomaticFiring() {
		return (_rightStick.IsPressed() || _fireStick.IsPressed()) && !_rightStickAutomaticFireTimer.IsRunning();
	}
	
	

	//-------------------------------------------------------------------------
	// private
	//-------------------------------------------------------------------------
		
	public void ZoomModeButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.TAP){
			if (!_hudWeaponSelector.IsShowing()) {
				SetZoomMode(!_zoomMode);
			}
		}
	}

	/// <summary>
	/// Melee presses queue a shot in any mode, unlike the fire button.
	/// </summary>
	public void MeleeButtonInputDelegate(ref POINTER_INFO info) {
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			_shootTap++;
		}
	}

	/// <summary>
	/// Counts taps made outside zoom with FastAimMode on and mini controls off, dropping taps more
	/// than one second older than the latest. Taps at 0.0 and 0.8 log one event and clear the list;
	/// taps at 0.0 and 1.5 leave only the second.
	/// </summary>
	public void AutofireWrongUsageInputDelegate(ref POINTER_INFO info) {
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		if(evt == POINTER_INFO.INPUT_EVENT.TAP) {
			if (!_zoomMode && FastAimMode && !Singleton.Settings.MiniZombieControls) {
				var now = Time.realtimeSinceStartup;
				_autofireWrongUsageTapTimes.Add(now);
				while (_autofireWrongUsageTapTimes.Count > 0 && now - _autofireWrongUsageTapTimes[0] > 1f) {
					_autofireWrongUsageTapTimes.RemoveAt(0);
				}
				if (_autofireWrongUsageTapTimes.Count >= 2) {
					GameAnalytics.CacheLogAutofireWrongUsage(Singleton.PlayerData.Level);
					_autofireWrongUsageTapTimes.Clear();
				}
			}
		}
	}

	/// <summary>
	/// A press starts the fire timer and, outside zoom, a 0.1 s aim cooldown. A real drag before
	/// aiming starts stretches the cooldown to 0.7 s, and a still-running fire timer is restarted
	/// with the long drag delay. Taps and releases let the aim tip show again.
	/// </summary>
	public void RightStickButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		switch (evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				_aimTip = true;
				break;
			case POINTER_INFO.INPUT_EVENT.PRESS:
				_rightStickAutomaticFireTimer.Run(AutomaticFireDelay);
				if (!_zoomMode) {
					_aimModeCooldown = AimModeCooldown;
				}
				_aimTip = false;
				break;
			case POINTER_INFO.INPUT_EVENT.DRAG:
				if (info.inputDelta.sqrMagnitude > MaxDragSqrDeltaToStartAimModeCooldown) { 
					if (!_aimMode) {
						_aimModeCooldown = AfterDragAimModeCooldown;
					}
					if (_rightStickAutomaticFireTimer.IsRunning()) {
						_rightStickAutomaticFireTimer.Run(AfterDragAutomaticFireDelay);						
					}
				}
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				_aimTip = true;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// A fire stick press starts only the fire timer; Update derives aim mode straight from the
	/// fire stick.
	/// </summary>
	public void FireStickButtonInputDelegate(ref POINTER_INFO info) {
		POINTER_INFO.INPUT_EVENT evt = info.evt;

		if (evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			_rightStickAutomaticFireTimer.Run(AutomaticFireDelay);
		}
	}
	
	/// <summary>
	/// Taps are ignored in zoom mode. Two taps by the same finger within 0.3 s turn the camera 180
	/// degrees, and a third tap starts a new window. A press records its time and position for
	/// swipe detection on release.
	/// </summary>
	public void LeftStickButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		switch (evt)
		{
		case POINTER_INFO.INPUT_EVENT.TAP:
			if (_zoomMode) {
				break;
			}
			if (_leftStickDoubleTapTimer.IsRunning() && info.id == _doubleTapFingerId) {
				_leftStickDoubleTapTimer.Reset();
				Scene.Camera.AutoRotate180();
			}
			else {
				_doubleTapFingerId = info.id;
				_leftStickDoubleTapTimer.Run(0.3f);
			}
			_moveTip = true;
			break;
		case POINTER_INFO.INPUT_EVENT.PRESS:
			_moveTip = false;
			// A press during the reload pause cancels the return to zoom mode after the reload.
			if (_zoomModeTempPause) {
				_zoomModeTempPause = false;
			}
			_leftStickPressTime = Time.realtimeSinceStartup;
			_leftStickPressPoint = info.ray.origin;
			break;
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			_moveTip = true;
			var delta = info.ray.origin.x - _leftStickPressPoint.x;

			// Only with UselessSwipe on: a release within 0.4 s of the press, more than 20 units
			// away horizontally, turns the camera 90 degrees toward the swipe. A press at x 100
			// and a release at x 130 after 0.2 s give +90.
			if ( Singleton.Settings.UselessSwipe && Time.realtimeSinceStartup - _leftStickPressTime < 0.4f && Mathf.Abs(delta) > 20f) {
				Scene.Camera.AutoRotate(delta > 0f ? 90f : -90f);
			}
			break;
		default:
			break;
		}
		
	}
	
	/// <summary>
	/// The fire button queues shots only in zoom mode.
	/// </summary>
	public void FireButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			if (_zoomMode) {
				_shootTap++;
			}
		}
	}
	
	/// <summary>
	/// Opening the selector also lays out the sticks again.
	/// </summary>
	public void SwitchButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.PRESS){
			_hudWeaponSelector.Show();
			UpdateSticksSetup();
		}

	}
	
	public void SettingsButtonInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.TAP){
			Singleton.UI.ShowPauseWindow();
		}
	}
	
	/// <summary>
	/// Uses the currently selected icon and asks the player to consume it by object name; taps are
	/// ignored while the player is dying.
	/// </summary>
	public void OnConsumableScrollTap() {
		var item = _consumablesScrollList.GetCurrentItem();
		if (!item) {
			return;
		}
		var consumable = item.GetComponent<HudConsumable>().Consumable;
		if (_player && !_player.IsDying()) {
			_player.TryConsume(consumable.name);
		}
	}
	
	/// <summary>
	/// Tapping the weapon display reloads.
	/// </summary>
	public void WeaponSwitcherInputDelegate(ref POINTER_INFO info)
	{
		POINTER_INFO.INPUT_EVENT evt = info.evt;
		
		if(evt == POINTER_INFO.INPUT_EVENT.TAP && _player != null){
			_player.Reload();
		}
	}

	/// <summary>
	/// Receives every pointer event. On a press while the game is not paused, it casts from the
	/// main camera, not the UI camera, against the GUI 3D layer only, and sends OnUiTap up from the
	/// hit collider; a missing receiver is allowed.
	/// </summary>
	public void AllInputDelegate(POINTER_INFO info)
	{
		if (_player == null) {
			return;
		}
		
		if (!TimeControl.IsPaused() && info.evt == POINTER_INFO.INPUT_EVENT.PRESS) {
			if (Scene.MainCamera) {
				Ray ray = Scene.MainCamera.ScreenPointToRay(info.devicePos);
				RaycastHit hit;
				bool hited = Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << Const.LayerGui3d);
				if (hited) {
					hit.collider.SendMessageUpwards("OnUiTap", hit.collider, SendMessageOptions.DontRequireReceiver);
				}
			}
			
		}
	}

	/// <summary>
	/// Inventory changes rebuild the consumables list and refresh the weapon selector.
	/// </summary>
	public void InventoryChangedDelegate() {
		SyncConsumablesList();
		_hudWeaponSelector.RefreshWeapons();
	}

	/// <summary>
	/// The label stays visible while the timer runs, and Update fades its alpha from 1 to 0 over
	/// that time.
	/// </summary>
	public void ShowCursorInfo(string text) {
		MainInfoLabel.Text = text;
		_cursorInfoShowTimer.Run(AutomaticFireDelay);
	}
	
	/// <summary>
	/// Stopping the timer hides the label on the next Update.
	/// </summary>
	public void ClearCursorInfo() {
		_cursorInfoShowTimer.Reset();
	}
	
	public void ShowNotifier(string text) {
		_notifier.Run(text);
	}

	public void ShowNotifierLong(string text) {
		_notifierLong.Run(text);
	}

	public void ShowInfo(string text) {
		_info.Run(text);
	}

	/// <summary>
	/// Trailing newlines are removed before the text is shown.
	/// </summary>
	public void ShowBonus(string text, Texture2D icon) {
		_bonus.Run(text.TrimEnd('\n'), icon);
	}

	public void ShowAlert(string text) {
		_alert.Run(text);
	}

	public void SetMissionInfo(string text) {
		SetMissionInfo(text, true);
	}

	/// <summary>
	/// Returns when the text is the same non-null text already shown; null keeps the current text
	/// but still replays the reset. The first text, shown on an empty label, never animates.
	/// Existing UIAnimation components on the three elements are destroyed first, so new animations
	/// don't compete with old ones.
	/// </summary>
	public void SetMissionInfo(string text, bool animate) {
		if(text != null && MissionInfoLabel.Text == text) {
			return;
		}

		if(MissionInfoLabel.Text == string.Empty) {
			animate = false;
		}


		var elements = new List<MonoBehaviour>{MissionInfoCheckboxBack,MissionInfoCheckboxMark,MissionInfoLabel};
		elements.ForEach(s =>
		{
			s.gameObject.GetComponents<UIAnimation>().ToList().ForEach(a => GameObject.Destroy(a));
		});

		if(animate) {
			// The checkbox mark fades in and then out; the label fades out, swaps its text on
			// finish and then types the new text in.
			MissionInfoCheckboxMark.gameObject.AddComponent<UIAnimationAlpha>().Setup(0,1,0,1,EZAnimation.EASING_TYPE.CubicOut).RunAnimation().OnFinishDelegate = () =>
			{
				MissionInfoCheckboxMark.gameObject.AddComponent<UIAnimationAlpha>().Setup(1,0,0,1,EZAnimation.EASING_TYPE.CubicIn).RunAnimation();
			};
			MissionInfoLabel.gameObject.AddComponent<UIAnimationAlpha>().Setup(1,0,1,1,EZAnimation.EASING_TYPE.CubicIn).RunAnimation().OnFinishDelegate = () =>
			{
				if(text != null) {
					MissionInfoLabel.Text = text;
				}
				MissionInfoLabel.gameObject.AddComponent<UIAnimationAlpha>().Setup(1,1,0,0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation()
					.gameObject.AddComponent<UIAnimationScale>().Setup(1,1,0,0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation()
					.gameObject.AddComponent<UIAnimationRotate>().Setup(0,0,Vector3.right, 0, 0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation()
					.gameObject.AddComponent<UIAnimationTypingText>().Setup(15,0f,0f, EZAnimation.EASING_TYPE.Linear).RunAnimation();
			};
		}
		else {
			if(text != null) {
				MissionInfoLabel.Text = text;
			}
			// Without animation, near-zero-length animations snap the label back to its normal
			// state and hide the checkbox mark.
			MissionInfoLabel.gameObject.AddComponent<UIAnimationAlpha>().Setup(1,1,0,0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation()
				.gameObject.AddComponent<UIAnimationScale>().Setup(1,1,0,0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation()
				.gameObject.AddComponent<UIAnimationRotate>().Setup(0,0,Vector3.right, 0, 0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation();
			MissionInfoCheckboxMark.gameObject.AddComponent<UIAnimationAlpha>().Setup(0,0,0,0.001f, EZAnimation.EASING_TYPE.Linear).RunAnimation();

		}
	}

	/// <summary>
	/// Same effect as ClearCursorInfo.
	/// </summary>
	public void ClearInfo() {
		_cursorInfoShowTimer.Reset();
	}

	/// <summary>
	/// The from-state is handled before the to-state. Entering a reload leaves zoom and remembers
	/// to return, so leaving the reload turns zoom back on unless a left stick press cancelled it.
	/// Dying leaves zoom without the return, and the end of appearing lays out the sticks again to
	/// restore the switch button.
	/// </summary>
	public void OnPlayerStateChanged(Character.State fromState, Character.State toState) {
		if (fromState == Character.State.Reloading) {
			if (_zoomModeTempPause) {
				SetZoomMode(true);
				_zoomModeTempPause = false;
			}
		}
		else if (fromState == Character.State.Appearing) {
			UpdateSticksSetup();
		}
		
		if (toState == Character.State.Reloading) {
			if (IsZoomMode()) {
				SetZoomMode(false);
				_zoomModeTempPause = true;
			}
		}
		else if (toState == Character.State.Dying) {
			if (IsZoomMode()) {
				SetZoomMode(false);
			}
		} 
	}

	/// <summary>
	/// Runs only after a player with an inventory is registered.
	/// </summary>
	void Update()
	{
		if (_player == null) {
			return;
		}
		if (_player.Inventory == null) {
			return;
		}

		var weapon = _player.Inventory.Weapon;

		// The bar is written only when the health ratio changes.
		_healthBarValue = _player.Health / _player.healthTotal;
		if (_healthBar.Value != _healthBarValue) {
			_healthBar.Value = _healthBarValue;
		}

		// With mini controls, aiming follows the fire stick. Otherwise FastAimMode aims as soon as
		// the right stick is held. Without it, the cooldown counts down only while the left stick
		// is free: a 0.1 s cooldown at 60 fps takes about 6 frames. Releasing the right stick ends
		// aim mode.
		if (Singleton.Settings.MiniZombieControls) {
			_aimMode = _fireStick.IsPressed();
		}
		else if (_rightStick.IsPressed()) {
			if (FastAimMode) {
				_aimMode = true;
			}
			else {
				if (!_leftStick.IsPressed()) { 
					if (!_aimMode) {
						if (_aimModeCooldown > 0) {
							_aimModeCooldown -= Time.deltaTime;
						}
						if (_aimModeCooldown <= 0) {
							_aimMode = true;
						}
					}
				}
			}
		}
		else {
			_aimMode = false;
		}

		
		// While a finger is on the stick, the 2 s timer keeps restarting and the tip stays hidden,
		// so the tip returns 2 s after release. The first press on the right stick also turns the
		// aim tip off.
		if (MoveTipEnabled) {
			if (_moveTip) {
				TipLeft.SetActiveRecursively(!_tutorialLeftTapTimer.IsRunning());
			}
			else {
				_tutorialLeftTapTimer.Run(2);
				TipLeft.SetActiveRecursively(false);
			}
		}
		if (AimTipEnabled) {
			if (_aimTip) {
				TipRight.SetActiveRecursively(!_tutorialRightTapTimer.IsRunning());
			}
			else {
				_tutorialRightTapTimer.Run(2);
				TipRight.SetActiveRecursively(false);
				AimTipEnabled = false;
			}
		}

		UpdateAnimation();

		if (_isScopeShowing) {
			// Fills as the next shot comes near; a rate of fire of 2 with 0.25 left to the next
			// shot gives 0.5.
			_scopeReloadBar.Value = 1 - weapon.GetTimeToNextShot()*weapon.GetRateOfFire();
		}

		var isShowingCursorInfo = _cursorInfoShowTimer.IsRunning();
		MainInfoLabel.gameObject.active = isShowingCursorInfo;
		if (isShowingCursorInfo) {
			MainInfoLabel.SetColor(new Color(1f, 0f, 0f, 1f - _cursorInfoShowTimer.Progress()));
		}

		if (weapon) {
			var isWeaponAmmoEmpty = weapon.IsAmmoEmpty();
			NoAmmoLabel.active = isWeaponAmmoEmpty;
			// The ammo label is rebuilt only when the counts change; with a positive maximum it
			// reads like "12 / 60", otherwise it shows only the clip count.
			if (_cachedWeaponAmmo != weapon.GetAmmoInClip() || _cachetTotalAmmo != weapon.GetAmmoInBackpack()) {
				AmmoLabel.Text = string.Empty + weapon.GetAmmoInClip() + ((weapon.GetMaxAmmo() > 0) ? (" / " + weapon.GetAmmoInBackpack()) : string.Empty);
				_cachedWeaponAmmo = weapon.GetAmmoInClip();
				_cachetTotalAmmo = weapon.GetAmmoInBackpack();
			}
			// Running dry in zoom mode leaves zoom.
			if (_zoomMode && isWeaponAmmoEmpty) {
				SetZoomMode(false);
			}
			// With a clip size of 30, the reload label shows at 11 rounds or fewer, since it needs
			// fewer than 12.
			ReloadLabel.active = _cachedWeaponAmmo < weapon.GetAmmoClipSize() * 0.4f;
			
			float timestamp = TimeControl.RealTime;
			if (isWeaponAmmoEmpty) {
				// The selector opens once after 2 s of empty ammo, and not again until ammo
				// returns.
				if (!_hudWeaponSelector.IsShowing() && !_noAmmoWeaponSelectorWasShown && (timestamp - _lastTimeAmmoWasNotEmpty > NoAmmoWeaponSwitcherDelay)) {
					_hudWeaponSelector.Show();
					_noAmmoWeaponSelectorWasShown = true;
				}
			}
			else {
				_lastTimeAmmoWasNotEmpty = timestamp;
				_noAmmoWeaponSelectorWasShown = false;
			}
			
		}
		else {
			AmmoLabel.Text = string.Empty;
		}

		var task = Scene.Mission.GetCurrentTask();
		var arrow = (task != null) ? task.GetTargetHintArrow() : null;

		if (arrow != null && arrow.gameObject.active && _player.IsMissionTargetVisible()) {
			
			Vector3 point = Scene.MainCamera.WorldToViewportPoint(arrow.OriginalPosition);
			// A positive viewport z means the target is in front of the camera; only a target in
			// front and within x 0 to 1 counts as on screen.
			bool goingBack = point.z > 0;
			if (point.x > 0 && point.x < 1 && goingBack) {
				// target on screen, don't show hud arrow
				Singleton.UI.Arrow.Hide();
			}
			else {
				// target outside screen, show clamped arrow
				float width = GUIUtils.ScreenWidth() * 0.5f - 10f;
				// Off-screen targets put the arrow at the left or right screen edge, 10 units in.
				// For a target behind the camera, the projected x is mirrored, so the side is
				// flipped.
				float height = 0f;
				float depth = Singleton.UI.Hud.transform.position.z - 10f;
				bool left = point.x < 0;
				if (!goingBack) 
					left = !left;

				Vector3 pos = new Vector3(left ? -width : width, height, depth);
				Singleton.UI.Arrow.SetTarget(pos, (left ? 90 : 270), 0, 100000f);
			}
		}
		else {
			Singleton.UI.Arrow.Hide();
		}
	
		GameObject currentItem = _consumablesScrollList.GetCurrentItem();
		Consumable consumable = currentItem ? currentItem.GetComponent<HudConsumable>().Consumable : null;
		if (consumable) {
			// The count label is rewritten only when the selected consumable's count changes.
			if (_cachedConsumableCount != consumable.Count) {
				PowerupCountLabel.Text = string.Empty + consumable.Count;
				_cachedConsumableCount = consumable.Count;
			}
		}
		else {
			PowerupCountLabel.Text = string.Empty;
		}
	}

	private void AutoSelectWeapon() {
		SelectWeapon(BestSuitableWeapon());
	}

	private bool CheckSlot(PlayerData.Slots slot, float ammoPercent) {
		var weapon = _player.Inventory.WeaponsBySlot[(int)slot];
		return weapon != null && weapon.GetAmmoLeftPercent() > ammoPercent;
	}

	/// <summary>
	/// First looks for assault, then shotgun, then handgun with over 20 percent ammo left, then the
	/// same order with any ammo left. Sniper is checked only in that second pass, and melee is the
	/// last fallback.
	/// </summary>
	private PlayerData.Slots BestSuitableWeapon() {
		if (CheckSlot(PlayerData.Slots.assault, 20)) {
			return PlayerData.Slots.assault;
		}
		else if (CheckSlot(PlayerData.Slots.shotgun, 20)) {
			return PlayerData.Slots.shotgun;
		}
		else if (CheckSlot(PlayerData.Slots.handgun, 20)) {
			return PlayerData.Slots.handgun;
		}
		else if (CheckSlot(PlayerData.Slots.assault, 0)) {
			return PlayerData.Slots.assault;
		}
		else if (CheckSlot(PlayerData.Slots.shotgun, 0)) { 
			return PlayerData.Slots.shotgun;
		}
		else if (CheckSlot(PlayerData.Slots.handgun, 0)) {
			return PlayerData.Slots.handgun;
		}
		else if (CheckSlot(PlayerData.Slots.sniper, 0)) {
			return PlayerData.Slots.sniper;
		}
		else {
			return PlayerData.Slots.melee;
		}
	}

	private void OnEnemyDismemberment(Character source, Unit unit, Weapon weapon, Consumable consumable, bool isFatal) {
		SprayBlood(unit, source);
	}
	private void OnEnemyHeadshot(Character source, Unit unit, Weapon weapon, Consumable consumable) {
		SprayBlood(unit, source);
	}
	private void OnEnemyMutilated(Character source, Unit unit, Weapon weapon, Consumable consumable) {
		SprayBlood(unit, source);
	}
	/// <summary>
	/// Splashes the HUD only when the player caused the event within 2.5 units of the unit,
	/// compared as squared distances against 6.25.
	/// </summary>
	private void SprayBlood(Unit unit, Character destination) {
		if (destination is Player) {
			if ((destination.transform.position - unit.transform.position).sqrMagnitude < 2.5f * 2.5f) {
				CreateBloodSplash();
			}
		}
	}

	/// <summary>
	/// Skipped when the quality setting turns HUD splashes off, or when two are already on screen.
	/// Each splash uses one of two prefabs at even odds and turns its orientation away from the
	/// last one.
	/// </summary>
	public void CreateBloodSplash() {
		if (!Singleton.Quality.HudBloodSplashes) {
			return; // no HudBloodSplash for low quality
		}
		// limit HudBloodSplash count on hud
		if (HudSplash.CurrentSplashCount >= 2)
			return;

		var name = Util.Chance(50) ? "HudBloodSplash1" : "HudBloodSplash2";
		var splash = Singleton.Cache.PerPrefabCache.Instantiate(Singleton.Cache.PerResourceCache.Load(name), 8);
		splash.transform.parent = transform;
		_lastBloodSplashOrientation = (_lastBloodSplashOrientation + UnityEngine.Random.Range(0,3) + 1) % 4;
		splash.GetComponent<HudSplash>().Init(_lastBloodSplashOrientation);
	}

	/// <summary>
	/// Returns the existing mission arrow's component rather than creating a new one.
	/// </summary>
	public HudArrow CreateMissionArrow() {
		return _missionArrow.GetComponent<HudArrow>();
	}

	/// <summary>
	/// Each call creates a new damage arrow at the centre of the HUD's centre group.
	/// </summary>
	public GameObject CreateDamageArrow() {
		var arrow = Instantiate(_damageArrowPrefab) as GameObject;
		Util.MarkAllChildrenAsClone(arrow);
		arrow.transform.parent = _centerGroup.transform;
		arrow.transform.localPosition = Vector3.zero;
		return arrow;
	}

	/// <summary>
	/// Unsubscribes only from systems that still exist, since singletons may already be gone during
	/// teardown.
	/// </summary>
	void OnDestroy() {
		if (Singleton.Exists()) {
			Singleton.Settings.OnSettingsChanged -= UpdateSticksSetup;
			Singleton.GameEvents.OnEnemyDismemberment -= OnEnemyDismemberment;
			Singleton.GameEvents.OnEnemyHeadshot -= OnEnemyHeadshot;
			Singleton.GameEvents.OnEnemyMutilated -= OnEnemyMutilated;
		}
		if (UIManager.Exists()) {
			UIManager.instance.RemoveMouseTouchPtrListener(AllInputDelegate);
		}
	}

	/// <summary>
	/// On the first frame a tip is on, its UIAlign is removed so it no longer moves the finger, and
	/// that position becomes the base. The finger then moves 10 + 10·sin(5t) units, between 0 and
	/// 20, about every 1.26 s; the right finger moves in the opposite direction.
	/// </summary>
	private void UpdateAnimation() {
		// tutorial finger left
		if (MoveTipEnabled) {
			if (TipLeftFinger.GetComponent<UIAlign>()) {
				Destroy(TipLeftFinger.GetComponent<UIAlign>());
				_tipLeftFingerInitPos = TipLeftFinger.transform.localPosition;
			}
			Vector3 newPos = _tipLeftFingerInitPos + Vector3.right * 10 + Vector3.right * 10 * Mathf.Sin(5.0f * Time.time);
			TipLeftFinger.transform.localPosition = newPos;
		}
		
		// tutorial finger right
		if (AimTipEnabled) {
			if (TipRightFinger.GetComponent<UIAlign>()) {
				Destroy(TipRightFinger.GetComponent<UIAlign>());
				_tipRightFingerInitPos = TipRightFinger.transform.localPosition;
			}
			Vector3 newPos = _tipRightFingerInitPos - Vector3.right * 10 - Vector3.right * 10 * Mathf.Sin(5.0f * Time.time);
			TipRightFinger.transform.localPosition = newPos;
		}
	}
}
