/*
 * Tells the player to wait for the infection level to drop, or to use a zombie bomb. Init shows
 * the time left and places a ZombieBomb shop plate with a use button under ItemPlacer. Using the
 * bomb sets infection to zero, logs a used outcome and closes. Any other close is logged as
 * cancelled from OnDestroy. The close button opens the mission info popup first, but only when
 * game data allows playing without a bomb.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public class InfectionLevelPopup : UIWindow
{
    public UIButton CloseButton;
    
    public SpriteText DescriptionText;

    public GameObject ItemPlacer;

    ConsumableShopItem _consumableItem;

    MapNarrative _mapNarrative;
    MapLocation _mapLocation;
    bool _logIfCancelled = true;

    protected override void Awake()
    {
        base.Awake();

        // Hooked in Awake, but it reads the fields that Init fills in, so Init must run before the
        // button can be pressed.
        GUIUtils.HookButton(CloseButton, () =>
        {
            if (Singleton.GameData.InfectionLevel.CanPlayWithoutBomb)
			{
                Singleton.UI.PopupManager.ShowMissionInfoPopup(_mapNarrative, _mapLocation);
			}
            Close();
        });
    }

    protected override void Start()
    {
        base.Start();
        CloseButton.GetComponent<UIAlign>().UpdateAlignment();
    }

    public void Init(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        _mapNarrative = mapNarrative;
        _mapLocation = mapLocation;

        // The wait target is the maximum minus the infection one mission adds. Example: a maximum
        // of 100 and 20 per mission waits until the level reaches 80.
        float minutesLeft = Singleton.PlayerData.MinutesLeftTillInfectionLevel(Singleton.GameData.InfectionLevel.Max - 
            Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission);
        DescriptionText.Text = string.Format(Strings.GetString(@"Wait {0} until the infection will get lower or use zombie bomb to decrease infection immediately!"),
            new DateTime(TimeSpan.FromMinutes(minutesLeft).Ticks).ToString("mm:ss"));

        _consumableItem = Singleton.ShopData.GetConsumableShopItemByItem("ZombieBomb");

        int itemCount = Singleton.PlayerData.GetConsumableCount(_consumableItem.item);

        UnityEngine.Object obj = Resources.Load(_consumableItem.prefab);
        GameObject item = Instantiate(obj) as GameObject;

        var plate = item.GetComponent<ConsumableStoreFrontItemPlate>();
        plate.Init(_consumableItem);

        var size = GUIUtils.FindSizeOfGameObjectUsingSpriteRoot(item);
        // Flips the height's sign and offsets by half the size, so the plate is centered on the
        // placer.
        size.y = -size.y;
        item.transform.parent = ItemPlacer.transform;
        item.transform.localPosition = -size / 2;

        plate.ShowUseButton = true;
        plate.ShowCount = false;

        // Removed in OnDestroy, because the shop item comes from shared shop data.
        _consumableItem.OnUse += OnUseZombieBomb;
    }

    void OnUseZombieBomb()
    {
        Singleton.PlayerData.InfectionLevel = 0;
        GameAnalytics.LogInfectionLevelPopup(Singleton.PlayerData.Level, true, Singleton.PlayerData.HardCurrency);
        // Stops OnDestroy from also logging this close as cancelled.
        _logIfCancelled = false;
        Close();
    }

    protected override void OnDestroy()
    {
        if (_consumableItem != null)
        {
            _consumableItem.OnUse -= OnUseZombieBomb;
        }

        if (_logIfCancelled)
        {
            GameAnalytics.LogInfectionLevelPopup(Singleton.PlayerData.Level, false, Singleton.PlayerData.HardCurrency);
        }

        base.OnDestroy();
    }
}
