/*
 * Extends the common plate for consumable items and switches between Buy and Use controls
 * depending on how many the player owns. It subscribes to the item's state-change and purchase
 * events, re-subscribes when Init is called with a new item, and releases the handlers on destroy.
 * Each setter, enable, Init and state change re-runs UpdateState, which recomputes the visible
 * controls and the owned count.
 */
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.Localization;
using Zenmetor.AssetBundles;

public class ConsumableStoreFrontItemPlate : CommonStoreFrontItemPlate
{
	private ConsumableShopItem _consumableShopItem;
	
	public SpriteText PowerText;
	
	public UIButton UseButton;
	
	public GameObject CountObject;
	public SpriteText CountText;

	bool _showUseButton;
	bool _showCount = true;
	
	public bool ShowUseButton
	{
		get
		{
			return _showUseButton;
		}
		set
		{
			_showUseButton = value;
			UpdateState();
		}
	}
	
	public bool ShowCount
	{
		get
		{
			return _showCount;
		}
		set
		{
			_showCount = value;
			UpdateState();
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		GUIUtils.HookButton(UseButton, OnUseButton);
	}
	
	public override void Init(ShopConfigItem item)
	{
		// Detaches from the previous item first, so a reused plate stops reacting to its old
		// item's events.
		if (_consumableShopItem != null)
		{
			Unsubscribe();
		}
		
		_consumableShopItem = item as ConsumableShopItem;
		Subscribe();
		
		UpdateState();
		base.Init(item);
	}
	
	private void OnUseButton()
	{
		_consumableShopItem.Use();
	}
	
	protected override void LateInit()
	{
		UpdateState();
		
		base.LateInit();
	}
	
	private void Subscribe()
	{
		_consumableShopItem.OnStateChange += UpdateState;
		_consumableShopItem.OnActualPurchase += OnActualPurchase;
	}
	
	private void Unsubscribe()
	{
		_consumableShopItem.OnActualPurchase -= OnActualPurchase;
		_consumableShopItem.OnStateChange -= UpdateState;
	}
	
	void OnDestroy()
	{
		if (_consumableShopItem != null)
		{
			Unsubscribe();
		}
    }
	
	protected override void OnEnable ()
	{
		UpdateState();
		base.OnEnable ();
	}
	
	/// <summary>
	/// When Use mode is on, a completed purchase is used right away.
	/// </summary>
	private void OnActualPurchase()
	{
        if (_showUseButton)
        {
     		_consumableShopItem.Use();
        }
	}
	
	protected virtual void UpdateState()
	{
		if (_consumableShopItem == null)
		{
			return;
		}

		// Use replaces Buy and the price only when Use mode is on and the player owns at least
		// one. With zero owned, the Buy button stays visible.
		bool useButtonVisible = _showUseButton && Singleton.PlayerData.GetConsumableCount(_consumableShopItem.item) > 0;
		UseButton.gameObject.SetActiveRecursively(useButtonVisible);
		BuyButton.gameObject.SetActiveRecursively(!useButtonVisible);
		PriceText.gameObject.SetActiveRecursively(!useButtonVisible);

		PowerText.Text = Strings.GetString("COUNT:") + " " + GUIUtils.ColorGreenUI + Singleton.PlayerData.GetConsumableCount(_consumableShopItem.item);
		
		// Shows the pack size, for example "X5" for five; a single unit leaves the text empty.
		CountText.Text = _consumableShopItem.Count > 1 ? "X" + _consumableShopItem.Count : string.Empty;
		CountObject.gameObject.SetActiveRecursively(_showCount);
	}
}
