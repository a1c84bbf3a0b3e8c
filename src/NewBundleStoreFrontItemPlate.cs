/*
 * Lists a bundle's contents on a store plate, writing each contained item's localized name into
 * ItemNames in the order of the map from ToItemsList.
 */
using Zenmetor.Localization;
using System.Collections.Generic;
using UnityEngine;

public class NewBundleStoreFrontItemPlate : CommonStoreFrontItemPlate
{
    private BundleShopItem _bundleShopItem = null;

    public SpriteText[] ItemNames;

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
	}

    protected override void LateInit()
    {
        int index = 0;
        foreach ( KeyValuePair<CommonShopItem, int> pair in _bundleShopItem.ToItemsList() )
        {
            // Counts above one add a yellow suffix, so a count of 3 gives the name plus x3;
            // ItemNames needs one label per distinct item.
            string numString = pair.Value > 1 ? GUIUtils.ColorYellowTitle + "x" + pair.Value : string.Empty;
            ItemNames[ index ].Text = Strings.GetString( pair.Key.nameId ) + numString;
            index++;
        }
    }
}
