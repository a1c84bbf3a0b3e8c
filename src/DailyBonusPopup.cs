/*
 * The daily bonus popup. Init wraps the day index into the bonus table and builds a scrolling
 * strip of plates for every day except the last. It shows the last day's plate on its own as a
 * highlighted prize, writes the description, and then grants today's bonus. The static helpers
 * turn a bonus entry into an icon, a text, or an actual grant. Each helper swaps in
 * AlternativeItem when the player already owns the main item as a weapon. While the list exists,
 * Update scales and fades each plate by its distance from the list's center.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;

public class DailyBonusPopup : UIWindow
{
    #region controls
    /// <summary>
    /// Subtracted from the screen height when the backdrop is sized in Start.
    /// </summary>
    const float topOffset = 18.5f;

    public UIScrollList  List;
    public UIExpandSprite     Back;
    public UIButton      OkButton;

    public SpriteText TitleText;
    public SpriteText       Description;

    public GameObject       LastDayPlacer;

    public UISingleSprite   Background;
    public PackedSprite ArrowLeft;
    public PackedSprite ArrowRight;

    public SpriteText       TodayBonusText;

    private List<DailyBonusItemPlate> _items = new List<DailyBonusItemPlate>();

    #endregion

    protected override void Awake()
    {
        _position = new Vector2(0, -9.25f);
        base.Awake();

        // The list's visible width is 75% of the screen. The fade in UpdateItemsFadeEffect treats
        // half of this width as the distance at which a plate vanishes.
        List.viewableArea.x = GUIUtils.ScreenWidth() * 0.75f;

        TexturesReplacer.ReplaceTexturesAccordingToQuality();
    }

    public void Init(int day)
    {
        int days = Singleton.GameData.DailyBonus.Length;
        // Example: with 7 entries, day 9 wraps to 2.
        day %= days;

        TodayBonusText.Text = GUIUtils.ColorYellowTitle + Strings.GetString("TODAY YOUR BONUS IS: ") + 
            Color.white + GetBonusText(Singleton.GameData.DailyBonus[day]);

        GameObject baseObject = Resources.Load("DailyBonusItemPlate") as GameObject;
        // Stops before the last entry; that day gets its own plate at LastDayPlacer below.
        for (int i = 0; i < Singleton.GameData.DailyBonus.Length - 1; ++i)
        {
            var item = (Instantiate(baseObject) as GameObject).GetComponent<DailyBonusItemPlate>();
            item.Init(i, day);
            _items.Add(item);
            AddListItem(item.transform);
        }

        // The list is updated once right away, so the scroll to today's item is applied before
        // ScrollPosition is read for the shift. With 7 days the shift is 0.3/7, about 0.043.
        List.ScrollToItem(day, 0);
        List.LateUpdate();
        // Shifting the scroll
        List.ScrollListTo(List.ScrollPosition - 0.3f/days);

        // On the final day the strip is removed, the prize plate is centered, and the arrows are
        // hidden. From then on UpdateItemsFadeEffect returns early because List is gone.
        if (day == days - 1)
        {
            LastDayPlacer.transform.GetComponent<UIAlign>().m_margin.x = 0;
            LastDayPlacer.transform.GetComponent<UIAlign>().m_horizontal = UIAlign.Horizontal.Center;
            Destroy(List.gameObject);
            ArrowLeft.gameObject.active = false;
            ArrowRight.gameObject.active = false;
        }

        DailyBonusItemPlate item2 = (Instantiate(baseObject) as GameObject).GetComponent<DailyBonusItemPlate>();
        // These flags must be set before Init, which reads them. The prize plate keeps full icon
        // alpha and shows a yellow frame when it is not today.
        item2.AlphaOnIcon = false;
        item2.SpecialYellowGlowing = true;
        item2.Init(days-1, day);
        item2.transform.parent = LastDayPlacer.transform;
        item2.transform.localPosition = Vector3.zero;
        GUIUtils.SetupUIHighlightShader(item2.Icon.renderer.material, 0.23f, 2.0f, 1.5f, Color.white);

        Description.Text = Util.SafeFormat(Strings.GetString("Complete one contract mission each day to earn a bonus!\n Play {0} days in-a-row to win a {1}"), days, GetBonusText(Singleton.GameData.DailyBonus[days - 1]));

        // Every call to Init grants the bonus again, so Init should run only once per day's award.
        GiveDailyBonus(day, Singleton.GameData.DailyBonus[day]);

        TitleText.gameObject.AddComponent<UIAnimationScale>().Setup(1.6f, 1, 0.2f, 0.7f, EZAnimation.EASING_TYPE.BackIn);
        TitleText.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.5f, 1, 0.2f, 0.7f, EZAnimation.EASING_TYPE.BackIn);
        TitleText.gameObject.AddComponent<UIAnimationMove>().Setup(0, -10, 0.2f, 0.7f, EZAnimation.EASING_TYPE.BackIn);
    }

    protected override void Start()
    {
        base.Start();

        Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight() - topOffset);

        // The background is clipped to a rectangle centered on the origin, 5 units narrower than
        // the screen and as tall as it.
        Background.Clipped = true;
        Rect rect = new Rect();
        rect.width = GUIUtils.ScreenWidth() - 5;
        rect.height = GUIUtils.ScreenHeight();
        rect.center = Vector3.zero;
        Background.ClippingRect = new Rect3D(rect);

        GUIUtils.HookButton(OkButton, Close);

        // Passing true also fades inactive plates, so every plate starts with the right scale and
        // alpha.
        UpdateItemsFadeEffect(true);
    }

          
    /// <summary>
    /// Wraps a plate in a new list container and appends it after the existing items.
    /// </summary>
    void AddListItem(Transform item)
    {
        GameObject obj = new GameObject("element");
        UIListItemContainer listItem = obj.AddComponent<UIListItemContainer>();
        item.parent = listItem.transform;
        item.localPosition = Vector3.zero;

        listItem.FindOuterEdges();
        Vector2 size = listItem.BottomRightEdge;
        List.InsertItem(obj.gameObject.GetComponent(typeof(IUIListObject)) as IUIListObject, List.Count);
    }

    private void Update()
    {
        UpdateItemsFadeEffect(false);
    }

    private void UpdateItemsFadeEffect(bool all)
    {
        if (!List)
        {
            return;
        }

        float center = List.transform.position.x;
        foreach (var item in _items)
        {
            if (!item.gameObject.active && !all)
            {
                continue;
            }
            Transform tr = item.transform;
            // Here d is the distance from the center divided by half the visible width. At d=0.5,
            // d^5 is about 0.031, giving scale about 0.98 and alpha about 0.97. At d=1 and beyond,
            // scale is 0.5 and alpha is 0, because Lerp clamps its factor.
            float scale = Mathf.Lerp(1, 0.5f, Mathf.Pow(Mathf.Abs((tr.position.x - center) / (List.viewableArea.x * 0.5f)), 5));
            tr.localScale = new Vector3(scale, scale, scale);
            float alpha = Mathf.Lerp(1, 0, Mathf.Pow(Mathf.Abs((tr.position.x - center) / (List.viewableArea.x * 0.5f)), 5));
            item.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// Sets the icon to 45x45 with no rotation by default. A weapon becomes 80x40 and, when
    /// allowRotation is true, is tilted -60 degrees and moved.
    /// </summary>
    public static void SetupBonusTexture(UISingleSprite icon, GameData.DailyBonusData data, bool allowRotation)
    {
        Texture2D texture = null;
        icon.width = 45;
        icon.height = 45;
        icon.transform.localRotation = Quaternion.identity;
        if (data.Item.Length > 0)
        {
            CommonShopItem item = Singleton.ShopData.GetCommonShopItemByItem(data.Item);

            if (Singleton.PlayerData.HasWeapon(item.item) && data.AlternativeItem.Length > 0)
            {
                item = Singleton.ShopData.GetCommonShopItemByItem(data.AlternativeItem);
            }

            if (item is WeaponShopItem)
            {
                if (allowRotation)
                {
                    icon.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -60));
                    icon.transform.localPosition = new Vector3(-6, 15, -2);
                }
                icon.width = 80;
                icon.height = 40;
            }
            else if (item is ConsumableShopItem)
            {

            }

            if (item != null)
            {
                texture = Zenmetor.AssetBundles.AssetBundles.Load(item.image) as Texture2D;
            }
        }
        // A currency texture replaces any item texture, and soft currency is checked before hard.
        if (data.SoftCurrency > 0)
        {
            texture = Zenmetor.AssetBundles.AssetBundles.Load("Assets/UI/Shop/IAPs/bucks_01.png") as Texture2D;
        }
        else if (data.HardCurrency > 0)
        {
            texture = Zenmetor.AssetBundles.AssetBundles.Load("Assets/UI/Shop/IAPs/gold_01.png") as Texture2D;
        }
        icon.SetTexture(texture);
    }

    public static string GetBonusText(GameData.DailyBonusData data)
    {
        bool isMoney;
        return GetBonusText(data, out isMoney);
    }

    /// <summary>
    /// Returns the item's localized name first, then soft currency, then hard currency, or null
    /// when the entry has none. isMoney is true only for the currency cases.
    /// </summary>
    public static string GetBonusText(GameData.DailyBonusData data, out bool isMoney)
    {
        isMoney = false;
        if (data.Item.Length > 0)
        {
            CommonShopItem item = Singleton.ShopData.GetCommonShopItemByItem(data.Item);

            if (Singleton.PlayerData.HasWeapon(item.item) && data.AlternativeItem.Length > 0)
            {
                item = Singleton.ShopData.GetCommonShopItemByItem(data.AlternativeItem);
            }

            if (item != null)
            {
                return Strings.GetString(item.nameId);
            }
        }
        if (data.SoftCurrency > 0)
        {
            isMoney = true;
            return GUIUtils.GetPriceStringForCurrency(data.SoftCurrency, "soft");
        }
        else if (data.HardCurrency > 0)
        {
            isMoney = true;
            return GUIUtils.GetPriceStringForCurrency(data.HardCurrency, "hard");
        }
        return null;
    }

    /// <summary>
    /// Grants the entry's item and also its currency, soft or hard but not both, with soft
    /// preferred. Only weapon and consumable items are granted, a consumable adds 1, and each grant
    /// is logged with daysPlayed.
    /// </summary>
    public static void GiveDailyBonus(int daysPlayed, GameData.DailyBonusData data)
    {
        if (data.Item.Length > 0)
        {
            CommonShopItem item = Singleton.ShopData.GetCommonShopItemByItem(data.Item);

            if (Singleton.PlayerData.HasWeapon(item.item) && data.AlternativeItem.Length > 0)
            {
                item = Singleton.ShopData.GetCommonShopItemByItem(data.AlternativeItem);
            }
           
            if (item != null)
            {
                if (item is WeaponShopItem)
                {
                    Singleton.PlayerData.AddWeapon(((item as WeaponShopItem).item));
                    GameAnalytics.LogDailyBonus(daysPlayed, (item as WeaponShopItem).item);
                }
                else if (item is ConsumableShopItem)
                {
                    Singleton.PlayerData.AddConsumable((item as ConsumableShopItem).item, 1);
                    GameAnalytics.LogDailyBonus(daysPlayed, (item as ConsumableShopItem).item);
                }
            }
        }
        if (data.SoftCurrency > 0)
        {
            Singleton.PlayerData.ChangeSoftCurrency(data.SoftCurrency, null, "Daily bonus");
            GameAnalytics.LogDailyBonus(daysPlayed, data.SoftCurrency.ToString() + " Soft");
        }
        else if (data.HardCurrency > 0)
        {
            Singleton.PlayerData.ChangeHardCurrency(data.HardCurrency, "CREDIT_IN_GAME_AWARD", "Daily bonus");
            GameAnalytics.LogDailyBonus(daysPlayed, data.HardCurrency.ToString() + " Hard");
            GameAnalytics.LogHCReceived(data.HardCurrency, GameAnalytics.HCSourceType.Game);
        }
    }
}
