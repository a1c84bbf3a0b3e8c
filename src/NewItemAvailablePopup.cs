/*
 * Announces a newly available shop item with its name, an optional sale line and a checkout
 * button. Any purchase at all, of this item or another, closes the popup. This works through the
 * OnItemPurchase subscription made in Start, which OnDestroy removes while the singleton still
 * exists.
 */
using System;
using System.Text;
using Zenmetor.Localization;

public class NewItemAvailablePopup : UIWindow
{

    public UIButton CloseButton;
    public UIButton CheckoutButton;
    public SpriteText TitleText;
    public SpriteText BonusText;
    public ShopItemWidget ItemWidget;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        Destroy(CloseButton);
        Singleton.GameEvents.OnItemPurchase += OnItemPurchase;
    }

    #endregion

    private void OnItemPurchase(string item)
    {
        Close();
    }

    public void Init(CommonShopItem item)
    {
        TitleText.Text = String.Format(Strings.GetString("{0}\n available!"), Strings.GetString(item.nameId));
        // SaleDiscount is checked for null before comparing. The sale line stays empty unless the
        // discount is above zero.
        BonusText.Text = item.SaleDiscount != null && item.SaleDiscount > 0 ? String.Format(Strings.GetString("BUY NOW AND SAVE {0}% OFF ALL ITEMS!"), item.SaleDiscount) : string.Empty;

        ItemWidget.SetItem(item);

        // Weapons go straight to the weapon comparison view. Other items open the store and select
        // the group holding the item, when such a group is found.
        GUIUtils.HookButton(CheckoutButton, delegate
                                                {
                                                    Close();
                                                    if(item is WeaponShopItem)
                                                        Singleton.UI.Store.CompareWeapon(item as WeaponShopItem);
                                                    else
                                                    {
                                                        Singleton.UI.Store.Show();
                                                        ShopConfigGroup group = Singleton.ShopData.FindGroupWithItem(item);
                                                        UnityEngine.Debug.Log(group != null ? group.nameId : null);
                                                        if (group != null)
                                                            Singleton.UI.Store.SelectGroup(group.id);
                                                    }
                                                });
        
    }

    protected override void OnDestroy()
    {
        if (Singleton.Exists())
        {
            Singleton.GameEvents.OnItemPurchase -= OnItemPurchase;
        }

        base.OnDestroy();
    }    
}
