/*
 * Runs the store's group picker as a two-state menu. In the Folding state only a selected-group
 * button is shown. Clicking it calls Unfold, which builds a button per non-empty group beneath it,
 * shows a shadow and listens to all pointer input. Picking a group, clicking the selected button
 * again or pressing outside the buttons calls Fold. Fold shows the given group in the item
 * container, fades the list out, removes the shadow and stops listening. Init must run first,
 * since Fold and Unfold use the shop config and item container it stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreGroupContainer : MonoBehaviour
{
    public enum State
    {
        Folding,
        Unfolding,
    }
    public GameObject ShadowPrefab;
    public GameObject SelectedGroupPrefab;

    /// <summary>
    /// Created on the first Fold with a group and reused afterwards; its name is the id of the
    /// first group shown.
    /// </summary>
    private GameObject _selectedGroupButton;
    public GameObject SelectedGroupButton { get { return _selectedGroupButton; } }

    private ShopConfigGroup _selectedShopConfigGroup;
    public ShopConfigGroup GetSelectedGroup()
    {
        return _selectedShopConfigGroup;
    }

    public State GetState()
    {
        return _state;
    }

    private State _state;
    private List<StoreGroupButton> _groupButtons;
    public List<StoreGroupButton> groupButtons
    {
        get
        {
            return _groupButtons;
        }
    }
    private DVStoreFrontItemContainer _itemContainer;
    private ShopConfig _shopConfig;
    /// <summary>
    /// Tracks whether AllInputDelegate is registered with UIManager.
    /// </summary>
    private bool _allInputListener;

    void Awake()
    {
        _state = State.Folding;
    }
    
    public void Init(ShopConfig shopConfig, DVStoreFrontItemContainer itemContainer)
    {
        _shopConfig = shopConfig;
        _itemContainer = itemContainer;

        Clear();
    }
    
    public void Clear()
    {
        // Only drops the list reference and resets the state; buttons already created stay in the
        // hierarchy.
        _groupButtons = null;
        _state = State.Folding;
    }
    
    public void SelectGroup(ShopConfigGroup shopConfigGroup)
    {
        Fold (shopConfigGroup, null);
    }

    private void AddGroupButton(StoreGroupButton storeGroupButton)
    {
        if (_groupButtons == null)
        {
            _groupButtons = new List<StoreGroupButton>();
        }
        storeGroupButton.transform.parent = this.transform;
        storeGroupButton.transform.localPosition = new Vector3(0, 0, 0);
        storeGroupButton.SetOnClickDelegate(OnGroupClicked);
        _groupButtons.Add(storeGroupButton);
    }
    private void RemoveGroupButtons()
    {
        if(_groupButtons != null){
            int numButton = 0;
            foreach (StoreGroupButton groupButton in _groupButtons)
            {
                groupButton.FadeOut();
                numButton ++;
            }
            // Each button destroys itself after its fade, so the list is dropped at once and
            // Unfold builds a new one.
            _groupButtons = null;
        }
    }
    private void Unshadow()
    {
        // Finds the shadow by the name Shadow gives it.
        Transform ts = transform.FindChild("__storeShadowSprite");
        if(ts != null)
        {
            // Unparenting first keeps a later FindChild from seeing the object, since Destroy
            // takes effect only at the end of the frame.
            ts.parent = null;
            GameObject.Destroy(ts.gameObject);
        }
    }
    
    public void Fold(ShopConfigGroup shopConfigGroup, StoreGroupButton groupButton)
    {
        _state = State.Folding;
        // A null group only closes the list, leaving the shown items and the selected button as
        // they are.
        if (shopConfigGroup != null)
        {
            _selectedShopConfigGroup = shopConfigGroup;
            _itemContainer.ShowGroup(_selectedShopConfigGroup);

            if (_selectedGroupButton == null)
            {
                _selectedGroupButton = UnityEngine.Object.Instantiate(SelectedGroupPrefab) as GameObject;
                _selectedGroupButton.transform.parent = gameObject.transform;
                _selectedGroupButton.transform.localPosition = new Vector3(0, 0, -1.1f);
                _selectedGroupButton.name = _selectedShopConfigGroup.id;
                StoreGroupButton sgb = _selectedGroupButton.GetComponent<StoreGroupButton>();
                sgb.SetOnClickDelegate(OnSelectedGroupButtonClicked);
            }

            // The y delta makes the selected button slide in from the clicked button's place; it
            // is 0 when no button was clicked.
            _selectedGroupButton.GetComponent<StoreGroupButton>().Init(_selectedShopConfigGroup, this, 
                groupButton == null ? 0 : groupButton.transform.position.y - _selectedGroupButton.transform.position.y, false);
        }

        RemoveGroupButtons();
        Unshadow();
        SwitchAllInputListener(false);
    }

    private void SwitchAllInputListener(bool on)
    {
        // Skips repeat calls so the delegate is not added twice or removed when it is not
        // registered.
        if(_allInputListener == on) {
            return;
        }
        if(on) {
            UIManager.instance.AddMouseTouchPtrListener(AllInputDelegate);
        } else {
            UIManager.instance.RemoveMouseTouchPtrListener(AllInputDelegate);
        }
        _allInputListener = on;
    }

    private void Shadow()
    {
        if (ShadowPrefab != null)
        {
            GameObject go = UnityEngine.Object.Instantiate(ShadowPrefab) as GameObject;
            go.name = "__storeShadowSprite";
            SimpleSprite ss =go.GetComponent<SimpleSprite>();
            go.transform.parent = gameObject.transform;
            ss.Start();
        }
    }

    public void Unfold()
    {
        _state = State.Unfolding;
        // Buttons stack downward below the selected one. With a selected height of 40 and group
        // buttons of 30, they sit at y = -40, -70 and -100.
        float initY = -1f * _selectedGroupButton.GetComponent<StoreGroupButton>().height;
        int num = 0;
        foreach (ShopConfigGroup shopConfigGroup in _shopConfig.groups)
        {
            // Empty groups get no button and take no space.
            if(Singleton.ShopData.IsShopGroupEmpty(shopConfigGroup)) continue;
            GameObject loaded = Singleton.Cache.PerResourceCache.Load(shopConfigGroup.prefab);
            GameObject go = UnityEngine.Object.Instantiate(loaded) as GameObject;
            go.name = shopConfigGroup.id;
            StoreGroupButton sgb = go.GetComponent<StoreGroupButton>();
            sgb.Init(shopConfigGroup, this, 0, true);
            AddGroupButton(sgb);
            Vector3 newPos = new Vector3(0,  initY, 0);
            sgb.transform.localPosition = newPos;
            initY -= sgb.height;
            num++;
        }
        foreach(StoreGroupButton sgb in _groupButtons) {
            sgb.BringIn();
        }
        Shadow();
        SwitchAllInputListener(true);
    }
    
    /// <summary>
    /// Clicking the selected button toggles the menu: it opens the list when folded, otherwise it
    /// folds back to its own group, which shows that group again.
    /// </summary>
    private void OnSelectedGroupButtonClicked(StoreGroupButton groupButton)
    {
        switch (_state)
        {
            case State.Folding:
                Unfold();
                break;
            case State.Unfolding:
                Fold(groupButton.ShopConfigGroup, groupButton);
                break;
        }
    }

    public void AllInputDelegate(POINTER_INFO info)
    {
        POINTER_INFO.INPUT_EVENT evt = info.evt;
        // Only presses matter, and a press is ignored while any list button still has an
        // animation.
        if(evt == POINTER_INFO.INPUT_EVENT.PRESS){
            if(_groupButtons != null) {
                foreach(StoreGroupButton storeGroupButton in _groupButtons) {
                    if(storeGroupButton.GetComponent<UIAnimation>()) {
                        return;
                    }
                }
            }
            
            // Presses on a child of any StoreGroupButton, including the selected one, are left to
            // that button's own click handler.
            if(info.targetObj != null && 
                info.targetObj.gameObject && 
                info.targetObj.gameObject.transform.parent && 
                info.targetObj.gameObject.transform.parent.GetComponent<StoreGroupButton>()) {
                // tapped on a group button
                return;
            }

            // Any other press closes the list without changing the selected group.
            Fold(null, null);
        }
    }

    private void OnGroupClicked(StoreGroupButton groupButton)
    {
        Fold(groupButton.ShopConfigGroup, groupButton);        
    }

    /// <summary>
    /// Unregisters so UIManager stops calling into a destroyed container.
    /// </summary>
    void OnDestroy() {
        SwitchAllInputListener(false);
    }
}
