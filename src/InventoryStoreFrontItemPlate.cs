/*
 * Shows an inventory item's store plate in one of three states (buy, equip or equipped), derived
 * from whether the item is equipped or available for equipment. Init moves the OnStateChange
 * subscription to the new item. UpdateState redraws the buttons, price and lock display, and it
 * runs again on Start, on OnEnable and on every item state change. Subclasses override UpdateState
 * and may read _state.
 */
using Zenmetor.Localization;
using UnityEngine;

public class InventoryStoreFrontItemPlate : CommonStoreFrontItemPlate
{
	protected enum State
	{
		BUY,
		EQUIP,
		EQUIPPED
	}

	private InventoryShopItem _inventoryShopItem;
    public UIButton EquipButton;
    public UIButton EquippedButton;
    public UIButton StatsButton;

    protected State _state;
	
	protected override void Awake()
	{
		base.Awake();
		GUIUtils.HookButton( EquipButton, OnEquipButton, false );
		// The equipped button also serves as the lock label, so tapping it in either role plays
		// the locked sound.
		GUIUtils.HookButton( EquippedButton, () => SoundManager.PlayExclusive( "UI/shop_locked_item_tapped" ), false );

        if ( StatsButton )
        {
            GUIUtils.HookButton( StatsButton, OnStatsButton, false );
        }
	}

	protected override void Start()
	{
		base.Start();
        UpdateState();
	}
	
	protected virtual void UpdateState()
	{
        if ( _inventoryShopItem == null ) return;

		if ( _inventoryShopItem.IsEquipped() )
			_state = State.EQUIPPED;
		else
			if ( _inventoryShopItem.IsAvailableForEquipment() )
				_state = State.EQUIP;
			else
				_state = State.BUY;

		

        // A locked, unowned item shows a label instead of buttons: unlockLevel 10 with player
        // level 7 gives "LEVEL 10". A lockedTextId shows that text instead, and in both cases the
        // icon is darkened.
        bool isLocked = _inventoryShopItem.unlockLevel != null && _inventoryShopItem.unlockLevel > Singleton.PlayerData.Level;
        bool isSpecialLocked = _inventoryShopItem.lockedTextId != null;

        bool showLevel = ( isLocked || isSpecialLocked ) && _state == State.BUY;
        
        if ( showLevel )
        {
			BuyButton.gameObject.SetActiveRecursively( false );
            EquipButton.gameObject.SetActiveRecursively( false );
            EquippedButton.gameObject.SetActiveRecursively( true );

            if ( _inventoryShopItem.lockedTextId != null )
            {
                EquippedButton.spriteText.SetCharacterSize( 7 );
                EquippedButton.spriteText.maxWidth = 34;
                EquippedButton.spriteText.Text = Strings.GetString( _inventoryShopItem.lockedTextId );
            }
            else
		        EquippedButton.spriteText.Text = string.Format( Strings.GetString( "LEVEL {0}" ), _inventoryShopItem.unlockLevel );


			EquippedButton.spriteText.Color = new Color(78.0f / 255.0f, 114.0f / 255.0f, 133.0f / 255.0f, 0.8627451f);

			Icon.Color = new Color(0.2f, 0.2f, 0.2f, 1);
		}
        else
        {
			BuyButton.gameObject.SetActiveRecursively( _state == State.BUY );
			EquipButton.gameObject.SetActiveRecursively( _state == State.EQUIP );
			// Restores the label in case this plate earlier showed a lock text.
			EquippedButton.spriteText.Text = Strings.GetString("EQUIPPED");
			EquippedButton.gameObject.SetActiveRecursively(_state == State.EQUIPPED);
        }

        
        
        // Price is visible only in the buy state, and even then it is hidden for special-locked
        // items.
        PriceText.gameObject.SetActiveRecursively( _state == State.BUY && !isSpecialLocked );
		GUIUtils.SetupPriceText(PriceText, _inventoryShopItem.Price, _inventoryShopItem.currency );

        if ( transform.parent )
        {
            var otherItem = transform.parent.GetComponent<UIListItemContainer>();
        }
    }

	public override void Init( ShopConfigItem item )
	{
        base.Init( item );
        // Unsubscribing from the previous item first keeps a reused plate from redrawing when an
        // item it no longer shows changes.
        if ( _inventoryShopItem != null )
            Unsubscribe();

        _inventoryShopItem   = item as InventoryShopItem;

        Subscribe();
        UpdateState();
	}

	private void OnEquipButton()
	{
		_inventoryShopItem.Equip();
	}

    protected override void OnEnable()
    {
        UpdateState();
        base.OnEnable();
    }

    private void Subscribe()
    {
        _inventoryShopItem.OnStateChange += UpdateState;
    }

    private void Unsubscribe()
    {
        _inventoryShopItem.OnStateChange -= UpdateState;
    }

    private void OnDestroy()
    {
        // Skipped when Init never ran, since there is no subscription to remove.
        if ( _inventoryShopItem != null )
            Unsubscribe();
    }

    public void OnStatsButton()
    {
        GameAnalytics.LogStoreStats( _inventoryShopItem.item );
        Singleton.UI.Store.CompareWeapon( _inventoryShopItem as WeaponShopItem );
		SoundManager.PlayExclusive("UI/shop_item_used");
    }
}
