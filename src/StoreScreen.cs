/*
 * Drives the store window. It registers itself as Singleton.UI.Store and reloads shop data. In
 * Start it initializes the front view and selects a group: either the one named in _currentGroup
 * or the first non-empty group, in which case the group list opens itself after 0.3 s.
 * SwitchWeaponCompareMode slides the item container and a WeaponCompare view in or out together,
 * and the item container calls it with false each time it shows a group. The remaining members
 * route back, currency and blocking requests to the shared CommonGUI controls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreScreen : UIWindow
{
    /// <summary>
    /// Static flag set in Awake and cleared in OnDestroy.
    /// </summary>
    public static bool ShopIsOpen = false;
    private const float BackBlockedTime = 0.5f;
    /// <summary>
    /// Lets the first SwitchWeaponCompareMode call run even when its value equals _compareMode.
    /// </summary>
    private bool _justStarted = true;
    public string _currentGroup;

    private float _startTime;

    public DVStoreFrontItemContainer _itemContainer;
    private WeaponCompare _weaponCompare;
    private StoreFrontView _storeFrontView;
    private bool _compareMode;
    private bool _inited;

    private bool _autoOpenGroups;
    
    /// <summary>
    /// Looked up on first use and cached.
    /// </summary>
    private CommonGUI commonGUI
    {
        get
        {
            if (_commonGUI == null)
            {
                _commonGUI = transform.GetComponentInChildren<CommonGUI>();
            }
            return _commonGUI;
        }
    }
    
    private CommonGUI _commonGUI;

    protected override void Awake()
    {
        base.Awake();
        Singleton.UI.Store = this;
        _storeFrontView = GetComponentInChildren<StoreFrontView>();

        Singleton.ShopData.ReloadConfig();

        // On destruction the item container releases its cached item objects, but only while the
        // singleton still exists.
        OnDestroyDelegate += delegate
        {
            if (Singleton.Exists())
                _itemContainer.Clear();
        };
        ShopIsOpen = true;
    }

    protected override void Start()
    {
        InitStore();

        // make the store scrollable
        Util.FindChildInHierarchy(gameObject, "internal_UIScrollList").layer = Const.LayerGui;

        GUIUtils.OverHookButton(commonGUI.BackButton, OnBackButton);
        GUIUtils.OverHookButton(commonGUI.LeftButton, () =>
        {
            SwitchWeaponCompareMode(false);
        });
        // InitStore has already selected a group; this repeats the selection when no weapon
        // compare view exists.
        if (_weaponCompare == null)
            SelectCurrentGroup();
        commonGUI.ShowGoals(false);
        commonGUI.ShowBottomControls(true);

        _startTime = Time.realtimeSinceStartup;

        if (Singleton.PlayerData.XP >= 200 && _currentGroup != "currency" && QualitySetter.PlayHavenEnabled)
        {
            PlayHavenInterface.StartPublisherContentRequestWithPreload("store_launch", false, false);
        }

        base.Start();

        // The groups open on their own only when InitStore chose the default group and compare
        // mode is off.
        if (!_compareMode && _autoOpenGroups)
            StartCoroutine(OpenGroupsAnim());
    }

    protected override void OnDestroy()
    {
        if (Singleton.Exists())
            Singleton.UI.Store = null;

        base.OnDestroy();
        ShopIsOpen = false;
    }

    private void OnBackButton()
    {
        // Back is ignored until the window has started and for 0.5 s after Start, measured in real
        // time so timeScale has no effect.
        if (!_started || Time.realtimeSinceStartup - _startTime < BackBlockedTime)
            return;

        Close();
    }

    public void InitStore()
    {
        _inited = true;

        _storeFrontView.Init(Singleton.ShopData.shopConfig);

        // Without a preset group, the first non-empty group is shown and the group list opens
        // automatically.
        if (_currentGroup == null)
        {
            SelectDefaultGroup();
            _autoOpenGroups = true;
        } else {
            SelectGroup(_currentGroup);
        }
    }

    private void SelectDefaultGroup()
    {
        // If every group is empty, nothing is selected.
        for (int i = 0; i < Singleton.ShopData.shopConfig.groups.Count;i++)
        {
            ShopConfigGroup group = Singleton.ShopData.shopConfig.groups[i];
            if (!Singleton.ShopData.IsShopGroupEmpty(group))
            {
                SelectGroup(group.id);
                break;
            }
        }
    }

    public void SelectGroup(string groupName)
    {
        _currentGroup = groupName;
        SelectCurrentGroup();
    }

    public void Refresh()
    {
        // Selecting again runs ShowGroup again, rebuilding the item list for the same group.
        ShopConfigGroup group = _storeFrontView.groupContainer.GetSelectedGroup();

        if (group != null)
            SelectGroup(group.id);
        else
            SelectCurrentGroup();
    }

    private void SelectCurrentGroup()
    {
        // Does nothing until InitStore has run.
        if (!_inited) return;
        SwitchWeaponCompareMode(false);

        ShopConfig shopConfig = Singleton.ShopData.shopConfig;
        ShopConfigGroup grp = shopConfig.FindGroup(_currentGroup);

        // An unknown or empty group falls back to the first non-empty one. That group is
        // non-empty, so the nested SelectCurrentGroup call selects it directly and recurses no
        // further.
        if (grp != null && !Singleton.ShopData.IsShopGroupEmpty(grp))
        {
            _storeFrontView.groupContainer.SelectGroup(grp);
        }
        else
        {
            SelectDefaultGroup();
        }
    }
    

    public void SwitchWeaponCompareMode(bool on)
    {
        // ignore multiple 'off' calls caused by StoreGroupContainer.State.Unfolding 
        if(!on && !_started) {
        	return;
		}
		// After the first call, a request for the mode already active does nothing.
		if(on == _compareMode && !_justStarted){
			return;
		}
		_justStarted = false;
        _compareMode = on;
        // The slide distance is 1.2 screen widths, e.g. 1152 for a width of 960.
        float slideDist = 1.2f * GUIUtils.ScreenWidth();
		commonGUI.LeftButton.gameObject.SetActiveRecursively(on);
		if(on){
			commonGUI.LeftButton.gameObject.AddComponent<UIAnimationAlpha>().Setup(
				on ? 0f : 1f,
				on ? 1f : 0f,
				0f, 0.7f, EZAnimation.EASING_TYPE.Linear
			).RunAnimation();
		}
		commonGUI.LeftButton.controlIsEnabled = on;
        if (_weaponCompare)
        {
            // Positions are reset before each move so every slide starts from a fixed place,
            // whatever a previous animation left.
            _weaponCompare.transform.localPosition = new Vector3(on ? 0 : slideDist, 0, -2);
            var anim = _weaponCompare.gameObject.AddComponent<UIAnimationMove>().Setup(
                slideDist * (on ? 1 : -1), 0,
                0, 0.7f, EZAnimation.EASING_TYPE.ExponentialOut
            );
			_weaponCompare.gameObject.AddComponent<UIAnimationAlpha>().Setup(
				on ? 0f : 1f,
				on ? 1f : 0f,
				0f, 0.7f, EZAnimation.EASING_TYPE.Linear
			).RunAnimation();
            // When switching off, the compare view is destroyed once its slide ends. Unity's null
            // check on _weaponCompare then passes, so CompareWeapon can open a new one.
            anim.DestroyObjectOnFinish = !on;
            anim.RunAnimation();
        }

        // store animate
        _itemContainer.transform.localPosition = new Vector3(on ? -slideDist : 0, 0,-2);
        
        _itemContainer.gameObject.AddComponent<UIAnimationMove>().Setup(
            slideDist * (on ? 1 : -1), 0,
            0, 0.7f, EZAnimation.EASING_TYPE.ExponentialOut
        ).RunAnimation();
        
		// The item container fades out as compare mode turns on and back in as it turns off.
		if(Singleton.Quality.AdvancedUIAnimations) {
       	 	_itemContainer.gameObject.AddComponent<UIAnimationAlpha>().Setup(
            	on ? 1f : 0f,
            	on ? 0f : 1f,
            	0f, 0.7f, EZAnimation.EASING_TYPE.Linear, false
        	).RunAnimation();		
		}
    }

    public void CompareWeapon(WeaponShopItem _weapon)
    {
        // Only one compare view exists at a time.
        if (_weaponCompare != null)
            return;

        _weaponCompare = Util.CreateGameObject("WeaponCompare").GetComponent<WeaponCompare>();
        _weaponCompare.transform.parent = transform;
        _weaponCompare.transform.localPosition = new Vector3(0f, 0f, -2f);
        _weaponCompare.Init(_weapon);
        SwitchWeaponCompareMode(true);
    }

    public void SelectCurrencyGroup()
    {
        if (QualitySetter.PlayHavenEnabled)
        {
            PlayHavenInterface.StartPublisherContentRequest("bank_launch", false, false);
            GWalletHelper.ShowNotification("BANK");
        }
        SelectGroup("currency");
    }
    
    public void BlockBackButton(bool block)
    {
        UIButton button = commonGUI.BackButton;
        GUIUtils.BlockButton(button, block);
    }
    
    public void BlockGroupButton(bool block){
        // Requires the selected-group button, which exists only after the group container has
        // folded to a group.
        UIButton button = GetComponentInChildren<StoreGroupContainer>().SelectedGroupButton.GetComponentInChildren<UIButton>();
        GUIUtils.BlockButton(button, block);
    }
    
    public void BlockAddCurrencyButtons(bool block)
    {
        GUIUtils.BlockButton(commonGUI.AddButton1, block);
        GUIUtils.BlockButton(commonGUI.AddButton2, block);
    }

    public IEnumerator OpenGroupsAnim()
    {
        // The group list unfolds after a 0.3 s wait.
        yield return new WaitForSeconds(0.3f);        
        _storeFrontView.groupContainer.Unfold();
    }
}
