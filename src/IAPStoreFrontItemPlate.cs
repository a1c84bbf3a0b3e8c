/*
 * Drives a store plate for an in-app purchase item, switching between a loading indicator and a
 * buy button according to the item's state. UpdateState caches the last seen state and redraws
 * only when it changes or a refresh is forced. Init, Start and OnEnable force it, and Update polls
 * it each frame, forcing one more refresh on the first frame after enabling. Start also adds a
 * sale badge as a child, which is moved aside and back around bounds recalculation.
 */
using System;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using UnityEngine;

public class IAPStoreFrontItemPlate : StoreFrontItem
{
    /// <summary>
    /// Invoked each time the plate leaves the loading state; the empty default lets HideLoading
    /// call it without a null check.
    /// </summary>
    public System.Action OnLoadingFinished = () =>
    {
    };

	protected IAPShopItem _iapShopItem;

    public UIButton         BuyButton;
    public SpriteText       TitleText;
    public SpriteText       PriceText;
    public SpriteText       BonusText;
    public SpriteText       DescriptionText;
	public GameObject		Loading;
	public UISingleSprite	Icon;

	private ShopIAPItemSaleBadge	_saleBadge = null;

	public IAPShopItem ShopItem
    {
        get
        {
            return _iapShopItem;
        }
    }

    /// <summary>
    /// Starts true, so IsLoading reports loading until the item first reaches AvailableForPurchase.
    /// </summary>
    private bool _isLoading = true;

    public bool IsLoading()
    {
        return _isLoading;
    }

	protected virtual void Awake()
	{
        GUIUtils.HookButton( BuyButton, OnBuyButton );
	}

    protected override void Start()
    {
        UpdateState( true );

	    GameObject saleBadgeObject = Util.CreateGameObject( "ShopIAPItemSaleBadge" );
	    saleBadgeObject.transform.parent = transform;

		_saleBadge = saleBadgeObject.GetComponent<ShopIAPItemSaleBadge>();

        base.Start();
    }

	public override void OnBeforeRecalculatingBounds()
    {
        if (_saleBadge)
            _saleBadge.MoveOnProperPosition(false);
    }

    public override void OnAfterRecalculatingBounds()
    {
        if (_saleBadge)
            _saleBadge.MoveOnProperPosition(true);
    }

    public override void Init(ShopConfigItem item)
	{
        _iapShopItem = item as IAPShopItem;

		if (TitleText)
		{
            TitleText.Text = Strings.GetString(item.nameId);
		}

        // Texts are cleared so a reused plate shows nothing of its previous item; description and
        // bonus are refilled by UpdateData once the item is available.
        PriceText.Text = string.Empty;
        DescriptionText.Text = string.Empty;
        BonusText.Text = string.Empty;
        UpdateState( true );
	}

    private void OnBuyButton()
    {
        _iapShopItem.Buy();
        TapjoyFeaturedApplicationManager.SkipNextResumeEvent();
	}

    protected override void LateInit()
    {
		if ( Icon != null )
		{
			Texture2D img = AssetBundles.Load( _iapShopItem.image ) as Texture2D;
			Icon.renderer.enabled = true;
			Icon.SetTexture( img );
		}
    }
    private void ShowLoading()
    {
        _isLoading = true;
        BuyButton.gameObject.SetActiveRecursively( false );
        Loading.SetActiveRecursively(true);
    }

    private void HideLoading()
    {
        _isLoading = false;
        BuyButton.gameObject.SetActiveRecursively( true );
        Loading.SetActiveRecursively(false);

        OnLoadingFinished();
    }
    
    private void UpdateData()
    {
        GUIUtils.SetupPriceText( DescriptionText, _iapShopItem.Amount, _iapShopItem.currency );

		Transform buyButtonTextAnchor = transform.FindChild( "BuyLabel" );

		if ( buyButtonTextAnchor != null )
		{
			Vector3 localPos = buyButtonTextAnchor.localPosition;
			// Moves the label 40% of the way toward the price text's height: label y 0 and price y
			// 10 give 4.
			localPos.y = PriceText.transform.localPosition.y * 0.4f + localPos.y * 0.6f;
			buyButtonTextAnchor.localPosition = localPos;
		}

        BonusText.Text = Strings.GetString( _iapShopItem.bonusTextId );
    }

    /// <summary>
    /// Starts at the enum default, so only a forced call is sure to draw the first state.
    /// </summary>
    private IAPShopConfigItem.State _cachedState = default( IAPShopConfigItem.State );
    private bool _forceUpdate = false;

    private void UpdateState( bool force )
    {
        if ( _iapShopItem == null ) return;
        if ( _cachedState == _iapShopItem.state && !force ) return;

        _cachedState = _iapShopItem.state;

        switch ( _cachedState )
        {
            case IAPShopConfigItem.State.AvailableForPurchase:
                HideLoading();
                UpdateData();
                break;

            case IAPShopConfigItem.State.CheckingAvailability:
            case IAPShopConfigItem.State.UnavailableForPurchase:
            case IAPShopConfigItem.State.Undefined:
            case IAPShopConfigItem.State.WaitingForRetrival:
                ShowLoading();
                break;
        }

    }

    protected override void OnEnable()
    {
        UpdateState( true );
        _forceUpdate = true;
        base.OnEnable();
    }

    private void Update()
    {
        // alert if no connecction
        if ( _iapShopItem != null )
        {
            // The warning appears at most once for the whole app, guarded by
            // App.NoNetworkWarningWasShown, and only while availability is being checked with no
            // network.
            if ( _iapShopItem.state == IAPShopConfigItem.State.CheckingAvailability )
            {
                if ( App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable )
                {
                    if ( !App.NoNetworkWarningWasShown )
                    {
                        Singleton.UI.PopupManager.ShowIAPNoNetworkPopup();
                        App.NoNetworkWarningWasShown = true;
                    }
                }
            }
        }

        // _forceUpdate is set by OnEnable and cleared here, so the forced refresh happens on one
        // frame only.
        UpdateState( _forceUpdate );
        _forceUpdate = false;

    }

}
