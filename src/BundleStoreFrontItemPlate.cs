/*
 * Fills a store plate for a bundle item. The base class sets up the title, price and sale display,
 * and this class adds a list of the bundle's items, each with its icon, localized name and count.
 * It can also remove the purchase controls and narrow its background to become a display-only
 * plate.
 */
using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.GUICore;
using Zenmetor.AssetBundles;
using Zenmetor.PersistanceServices;
using Zenmetor.Localization.messages;
using System.Collections.Generic;

public class BundleStoreFrontItemPlate : CommonStoreFrontItemPlate
{
	public SpriteText BonusText;
	private BundleShopItem _bundleShopItem;
	
	public UISingleSprite[] Icons;
	public SpriteText[] ItemNames;
	public SpriteText[] ItemCounts;
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	public override void Init(ShopConfigItem item)
	{
		base.Init(item);

		_bundleShopItem = item as BundleShopItem;

		BonusText.Text = Strings.GetString(_bundleShopItem.bonusTextId);
		BonusText.Text = string.Empty;
	}
	
	/// <summary>
	/// Walks the bundle's items in order and writes entry i into Icons[i], ItemCounts[i] and
	/// ItemNames[i], so each array needs at least as many slots as the bundle has entries.
	/// Consumable icons are sized 30x30 and other items 60x30.
	/// </summary>
	protected override void LateInit()
	{
		int i = 0;
		foreach (KeyValuePair<CommonShopItem, int> itemAndCount in _bundleShopItem.ToItemsList())
		{
			Icons[i].SetTexture(AssetBundles.Load(itemAndCount.Key.image) as Texture2D);
			if (itemAndCount.Key is ConsumableShopItem)
			{
				Icons[i].SetSize(30, 30);
			}
			else
			{
				Icons[i].SetSize(60, 30);
			}
			// A count of 3 shows as yellow "x3"; a count of 1 leaves the label empty.
			ItemCounts[i].Text = itemAndCount.Value > 1 ? GUIUtils.ColorYellowTitle + "x" + itemAndCount.Value : string.Empty;
			ItemNames[i].Text = Strings.GetString(itemAndCount.Key.nameId);
			i++;
		}
	}

	public void EnableDemoMode()
	{
		Destroy(BuyButton.gameObject);
		Destroy(PriceText.gameObject);
		Destroy(SaleOldPriceText.gameObject);
		
		UIExpandSprite back = GetComponentInChildren<UIExpandSprite>();
		
		// Keeps the background's current height and only sets its width to 220.
		back.SetSize(220, back.DesiredHeight);
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
	}
}
