/*
 * Adds weapon power and a modifier tag to the inventory plate, plus up or down arrows judged
 * against the shop's comparison item for the same slot.
 */
using UnityEngine;
using Zenmetor.Localization;

public class WeaponStoreFrontItemPlate : InventoryStoreFrontItemPlate
{
	protected WeaponShopItem _weaponShopItem;

    public SpriteText PowerText;
    public SpriteText ModifierText;

    public GameObject ArrowUp;
    public GameObject ArrowDown;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Init( ShopConfigItem item )
	{
        // Set before base.Init, because base.Init calls the overridden UpdateState, which returns
        // early while this is null.
        _weaponShopItem = item as WeaponShopItem;

        if ( PowerText != null )
        {
			PowerText.Text = Strings.GetString("POWER:") + " " + GUIUtils.ColorYellowTitle + _weaponShopItem.power;
        }

		string[] modifierNames =
		{
			Strings.GetString("RAPID FIRE"),
			Strings.GetString("BEST RIFLE"),
			Strings.GetString("BEST GUN"),
			Strings.GetString("FULL AUTO"),
			Strings.GetString("STEADY AIM"),
			Strings.GetString("HEADSHOT"),
			Strings.GetString("BIG BOOM"),
			Strings.GetString("HACK N SLASH"),
			Strings.GetString("INSTAKILL")
		};

        if ( ModifierText != null )
        {
			// Leading plus signs are kept and the rest is uppercased and localized: "++headshot"
			// shows ++ followed by the localized HEADSHOT.
			string modifierStr = _weaponShopItem.Modifier.TrimStart( new char[] { '+' } );
			string colorsStr = new string( '+', _weaponShopItem.Modifier.Length - modifierStr.Length );


            ModifierText.transform.parent.gameObject.SetActiveRecursively( _weaponShopItem.Modifier != string.Empty );
			ModifierText.Text = "[#ffea00]" + colorsStr + Strings.GetString( modifierStr.ToUpper() );
        }

        base.Init( item );
	}

    protected override void UpdateState()
	{
        if ( _weaponShopItem == null )
            return;

		var weapon = Singleton.ShopData.GetCompareItemForSlot( _weaponShopItem.Slot ) as WeaponShopItem;
        
        if ( ArrowUp != null && ArrowDown != null )
	{
            ArrowUp.SetActiveRecursively( false );
            ArrowDown.SetActiveRecursively( false );

			if ( weapon != null && weapon != _weaponShopItem )
		{
				// Equal power shows the up arrow; no arrow appears when there is no comparison
				// weapon or it is this same item.
				if ( weapon.power > _weaponShopItem.power )
                    ArrowDown.SetActiveRecursively( true );
                else
                    ArrowUp.SetActiveRecursively( true );
		}
	}

        base.UpdateState();
    }
}
