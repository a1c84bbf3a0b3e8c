/*
 * Describes a shop bundle of up to four other shop items, read from XML attributes whose values
 * name an item with an optional count after a colon. ToItemsList turns those strings into an
 * item-to-count map. That map decides whether the bundle is shown, which contained items are
 * already owned, and what gets bought. Purchase first asks for confirmation when some contained
 * inventory items are already owned. The real purchase then runs the base purchase and refreshes
 * an open store, while OnPurchase hands each contained item to its own OnPurchase once per unit of
 * its count.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Zenmetor.Localization;
using UnityEngine;

[XmlType( "bundleItem" )]
public class BundleShopItem : CommonShopItem
{

	[XmlAttribute( "shopItem1" )]
    public string shopItem1;

	[XmlAttribute( "shopItem2" )]
    public string shopItem2;

	[XmlAttribute( "shopItem3" )]
    public string shopItem3;

	[XmlAttribute( "shopItem4" )]
    public string shopItem4;

	[XmlAttribute( "bonusTextId" )]
    public string bonusTextId;
    
    public override bool readyToShow
    {
        // Hides the bundle once every inventory item in it is already owned: two inventory items
        // that are both available for equipment make hasAnything and hasEverything true, so it
        // returns false. A bundle with no inventory items falls back to base.readyToShow.
        get {
            // bundle have item we already have
            // show it only if we lack somthing

            bool hasEverything = true;
            bool hasAnything = false;

            foreach ( KeyValuePair<CommonShopItem, int> pair in ToItemsList() )
            {
                InventoryShopItem invItem = pair.Key as InventoryShopItem;

                if ( invItem == null )
                    continue;

                hasAnything = true;

                if ( !invItem.IsAvailableForEquipment() )
                    hasEverything = false;
            }

            return base.readyToShow && !( hasAnything && hasEverything );
        }
    }

	public override void Override( ShopConfigItem other )
	{
		base.Override( other );
		BundleShopItem item = other as BundleShopItem;

		// Clone passes a fresh bundle here as other, so these same five OverrideValue calls also
		// fill copies.
		OverrideValue( ref item.shopItem1, shopItem1 );
		OverrideValue( ref item.shopItem2, shopItem2 );
		OverrideValue( ref item.shopItem3, shopItem3 );
		OverrideValue( ref item.shopItem4, shopItem4 );
		OverrideValue( ref item.bonusTextId, bonusTextId );
	}

    private void AddItemInDict( Dictionary<CommonShopItem, int> dict, string item )
    {
        if ( item == null )
            return;

        // Text before the first colon picks the shop item and text after it is the count: "x:3"
        // stores 3 and "x" stores 1. A non-numeric count makes int.Parse throw, and an item named
        // in two slots keeps the count of the later slot.
        string[] items = Util.Split( item.Trim(), ":" );
        dict[Singleton.ShopData.GetShopItem( items[0] ) as CommonShopItem] =
            items.Length > 1 ? int.Parse( items[1] ) : 1;
    }

    public Dictionary<CommonShopItem, int> ToItemsList()
    {
        var d = new Dictionary<CommonShopItem, int>();

        AddItemInDict( d, shopItem1 );
        AddItemInDict( d, shopItem2 );
        AddItemInDict( d, shopItem3 );
        AddItemInDict( d, shopItem4 );

        return d;
    }

    public override ShopConfigItem Clone()
    {
        BundleShopItem item = new BundleShopItem();
        Override( item );
        return item;
    }

	public override string GetDescription()
	{
		string desc = base.GetDescription();
		
		return desc;
	}

    public override void OnPurchase( bool isPartOfBundle )
    {
        // Analytics are logged only for a bundle bought on its own, not when it is itself inside
        // another bundle.
        if ( !isPartOfBundle )
            GameAnalytics.LogHCBundle(id, Price, currency, PlayerData.Session.Level);

        foreach ( KeyValuePair<CommonShopItem, int> pair in ToItemsList() )
        {
            // have to buy all deplicates
            for ( int i = 0; i < pair.Value; i++ )
                pair.Key.OnPurchase( true );
        }

        
        base.OnPurchase( isPartOfBundle );
    }

    public List<InventoryShopItem> GetItemsWeAlreadyHave()
    {
        var res = new List<InventoryShopItem>();

        foreach ( KeyValuePair<CommonShopItem, int> pair in ToItemsList() )
        {
            InventoryShopItem item = pair.Key as InventoryShopItem;

            if ( item == null )
                continue;

            if ( !item.IsAvailableForEquipment() )
                continue;

            res.Add( item );
        }

        return res;
    }
	public override void Purchase()
	{
        var dupe = GetItemsWeAlreadyHave();
        
        // Yes runs DoActualPuchase; No has no callback, so nothing is bought.
        if ( dupe.Count > 0 )
        {
            string msg = Strings.GetString( "You already own the following items from this bundle:" );
            foreach ( InventoryShopItem item in dupe )
            {
                msg += "\n" + GUIUtils.ColorYellowTitle + Strings.GetString( item.nameId );
            }
            msg += "\n" + Color.white + Strings.GetString( "Do you still want to purchase the bundle?" );
            
            PopupInfo pi = new PopupInfo();
            pi.Title = GUIUtils.ColorYellowTitle + Strings.GetString( nameId );
            pi.Message = msg;
            pi.AddButton( Strings.GetString( "Yes" ), DoActualPuchase );
            pi.AddButton( Strings.GetString( "No" ), null );

            Singleton.UI.PopupManager.ShowPopup( pi, true, false );
        } 
        else
        {
            DoActualPuchase();
        }
    }

    public void DoActualPuchase()
    {
        // Calls the base Purchase rather than this class's override, so the ownership confirmation
        // is not shown again.
        base.Purchase();

        if ( StoreScreen.ShopIsOpen )
        {
            Singleton.UI.Store.Refresh();
        }
    }

    private void OnDestroy()
    {
    }

    public override bool IsOnSale()
    {
        return base.IsOnSale();
    }
}
