/*
 * Shared base for store plates that show a CommonShopItem. Init stores the item, adds a sale badge
 * when needed, tints the background and border, and sets the title and prices. LateInit loads the
 * icon, and the Buy button calls the item's Purchase. Prices are refreshed again on Start and on
 * every OnEnable, so a reused plate picks up price or sale changes. The sale badge is repositioned
 * around bounds recalculation through the two bounds callbacks.
 */
using System;
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.AssetBundles;

public class CommonStoreFrontItemPlate : StoreFrontItem
{
	CommonShopItem _commonShopItem;
	public UIButton BuyButton;
	
	public SpriteText TitleText;
	public SpriteText PriceText;
	public UISingleSprite Icon;
	public UIExpandSprite Border;
	public PackedSprite HoneyBack;
	
	public SpriteText SaleOldPriceText;
	public PackedSprite SaleLine;
	
	private ShopItemSaleBadge _saleBadge;
	
	public CommonShopItem ShopItem
	{
		get
		{
			return _commonShopItem;
		}
	}
	
	protected virtual bool AllowSaleBadge()
	{
		return true;
	}
	
	protected virtual void Awake()
	{
		if (BuyButton)
		{
			GUIUtils.HookButton(BuyButton, OnBuyButton, false);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		
		UpdatePrices();
	}
	
	public override void OnBeforeRecalculatingBounds()
	{
		if (_saleBadge)
		{
			_saleBadge.MoveOnProperPosition(false);
		}
	}
	
	public override void OnAfterRecalculatingBounds()
	{
		if (_saleBadge)
		{
			_saleBadge.MoveOnProperPosition(true);
		}
	}
	
	public override void Init(ShopConfigItem item)
	{
		_commonShopItem = item as CommonShopItem;

		// The badge is created at most once per plate, even if Init runs again with another item.
		if (_saleBadge == null && _commonShopItem.IsSale && AllowSaleBadge())
		{
			GameObject saleBadge = Util.CreateGameObject("ShopItemSaleBadge");
			saleBadge.transform.parent = transform;

			_saleBadge = saleBadge.GetComponent<ShopItemSaleBadge>();
		}

		// An empty Color_ falls back to the default blue hex colour.
		Color petColor = Util.ColorFromHex(_commonShopItem.Color_ != string.Empty ? _commonShopItem.Color_ : "#5d95cb");
		
		if (HoneyBack != null)
		{
			HoneyBack.Color = petColor;
		}
		if (Border != null)
		{
			Border.Color = petColor;
		}
		
		TitleText.Text = Zenmetor.Localization.Strings.GetString(item.nameId);

		UpdatePrices();
	}
	
	private void OnBuyButton()
	{
		_commonShopItem.Purchase();
	}
	
	protected override void LateInit()
	{
		if (Icon)
		{
			UnityEngine.Object imgObj = AssetBundles.Load(_commonShopItem.image);
			Texture2D img = imgObj as Texture2D;
	
			// Keeps the texture's aspect ratio. A 128x64 image gives a ratio of 2, so the icon
			// becomes twice as wide as its fixed height.
			float width = (float) img.width / img.height;
			Icon.width = Icon.height * width;
	
			Icon.SetTexture(img);
		}
	}
	
	public virtual void UpdatePrices()
	{
		// Start and OnEnable can run before Init has supplied an item.
		if (_commonShopItem == null)
		{
			return;
		}
		
		if (PriceText != null)
		{
			GUIUtils.SetupPriceText(PriceText, _commonShopItem.Price, _commonShopItem.currency);
		}	

		if (SaleLine && SaleOldPriceText)
		{
			// While on sale, the old BasePrice is shown with the line drawn over it. Otherwise
			// both the line and the old price are hidden.
			bool isSale = _commonShopItem.IsOnSale();

			SaleLine.gameObject.active = isSale;
			SaleOldPriceText.gameObject.active = isSale;

			if (isSale)
			{
				GUIUtils.SetupPriceText(SaleOldPriceText, _commonShopItem.BasePrice, _commonShopItem.currency);
				SaleLine.SetSize(30, 1);
			}
		}	
	}

	protected override void OnEnable ()
	{
		UpdatePrices();
		base.OnEnable ();
	}
}
