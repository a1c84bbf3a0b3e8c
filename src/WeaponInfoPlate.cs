/*
 * Shows a weapon's store plate with up to six stat bars comparing it with another weapon. Init
 * builds the stat list, using the weapon itself as the comparison when none is given. UpdateParams
 * then lays out one row per nonzero stat under ParamsAnchor, creating its bar and label on first
 * use. UpdateState adds a free-offer display on top of the weapon plate, and the sale badge is
 * turned off.
 */
using UnityEngine;
using Zenmetor.Localization;

public class WeaponInfoPlate : WeaponStoreFrontItemPlate
{
    public GameObject ParamsAnchor;
    public SpriteText ParamNameText;

    private class Param
    {
        public TripleProgressBar bar;
        public SpriteText        label;
        public string            name;

        public float myValue;
        public float compareValue;
    }

    private Param[] _weaponParams;

    public float ParamsSpacingY = -10.0f;
    public float ParamsSpacingX = 2.0f;

    protected override bool AllowSaleBadge()
    {
        return false;
    }

    public void Init( WeaponShopItem thisWeapon, WeaponShopItem anotherWeapon )
    {
        base.Init( thisWeapon );

        if ( anotherWeapon == null )
            anotherWeapon = thisWeapon;

        _weaponParams = new Param[]
        {
            new Param() { name = Strings.GetString("DAMAGE:"), myValue = thisWeapon.Dmg, compareValue = anotherWeapon.Dmg },
            new Param() { name = Strings.GetString("ACCURACY:"), myValue = thisWeapon.Acc, compareValue = anotherWeapon.Acc },
            new Param() { name = Strings.GetString("RANGE:"), myValue = thisWeapon.Range, compareValue = anotherWeapon.Range },
            new Param() { name = Strings.GetString("RATE OF FIRE:"), myValue = thisWeapon.Rate, compareValue = anotherWeapon.Rate },
            new Param() { name = Strings.GetString("MAX AMMO:"), myValue = thisWeapon.Cap, compareValue = anotherWeapon.Cap },
            new Param() { name = Strings.GetString("ATTACK SPEED:"), myValue = thisWeapon.Speed, compareValue = anotherWeapon.Speed },
        };
        
        UpdateParams();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void UpdateState()
    {
        base.UpdateState();

        if ( _weaponShopItem == null )
            return;

        bool isOnSale = _weaponShopItem.IsOnSale() && _weaponShopItem.SalePrice == 0;
        
        if ( isOnSale )
        {
            // The label's LocalizationComponent is destroyed before the text is set to FREE, while
            // PriceText shows the base price and SaleLine is turned on.
            Destroy( BuyButton.spriteText.GetComponent<LocalizationComponent>() );
			BuyButton.spriteText.Text = Strings.GetString( "FREE" );
			
			if (PriceText != null)
			{
	            GUIUtils.SetupPriceText(PriceText, _weaponShopItem.BasePrice, _weaponShopItem.currency );
			}
        }

        SaleLine.gameObject.SetActiveRecursively( isOnSale );
    }

    private void UpdateParams()
    {
        int index = 0;

        for ( int i = 0; i < _weaponParams.Length; i++ )
        {
            var param = _weaponParams[i];

            // Zero stats get no row and take no index, so the remaining rows close up.
            if ( param.myValue == 0 ) continue;
            if ( param.bar == null )
            {
                param.bar = Util.CreateGameObject( "TripleProgressBar" ).GetComponent<TripleProgressBar>();
                param.bar.transform.parent = ParamsAnchor.transform;
                // Bar and label sit on either side of the anchor with a gap of ParamsSpacingX.
                // Rows step by ParamsSpacingY, so the default -10 puts rows at y 0, -10 and -20.
                param.bar.transform.localPosition = new Vector3( ParamsSpacingX * 0.5f + param.bar.Width * 0.5f, index * ParamsSpacingY, 0.0f );

                // The first row reuses ParamNameText itself; later rows clone it.
                if ( index > 0 )
                    param.label = ( Instantiate( ParamNameText.gameObject ) as GameObject ).GetComponent<SpriteText>();
                else
                    param.label = ParamNameText;

                param.label.transform.parent = ParamsAnchor.transform;
                param.label.Anchor = SpriteText.Anchor_Pos.Middle_Right;
                param.label.transform.localPosition = new Vector3( -ParamsSpacingX * 0.5f, index * ParamsSpacingY, 0.0f );

                param.label.Text = param.name;
			}


            // Stats are scaled by 0.01, so own damage 80 against 60 gives Value 0.6 and
            // AdditionalValue 0.2; with no other weapon the difference is 0.
            param.bar.Value = param.compareValue * 0.01f;
            param.bar.AdditionalValue = ( param.myValue - param.compareValue ) * 0.01f;

            ++index;
        }

    }

}
