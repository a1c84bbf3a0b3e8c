/*
 * Offers the player a revive in arena mode after being overwhelmed, paid with a Defibrillator
 * consumable. Init labels the revive button and subscribes to the item's OnUse and
 * OnActualPurchase events. Pressing revive uses an owned item, or starts a purchase if none are
 * owned. OnPurchase then calls Use itself, and OnRevive closes the popup and reports the revive.
 * Quitting closes this popup and opens the finish popup with the same reward. OnDestroy removes
 * both subscriptions.
 */
using UnityEngine;

public class ArenaRevivePopup : UIWindow {

    public UIButton CloseButton;
    public UIButton ReviveButton;
    public SpriteText ScoreText;
    public SpriteText AdviceText;
    public UIExpandSprite Back;
	public UISingleSprite ImageRight;
    ConsumableShopItem _consumableItem;
    int _initialCountOfConsumableItems;

    protected override void Awake()
    {
        base.Awake();
        CloseButton.Text = Zenmetor.Localization.Strings.GetString("QUIT");
    }
	
    public void Init(ArenaMissionReward reward)
    {
        _consumableItem = Singleton.ShopData.GetConsumableShopItemByItem("Defibrillator");
        // Taken before any purchase or use, so OnRevive can report whether the player started with
        // none.
        _initialCountOfConsumableItems = _consumableItem.GetCountInPlayersInventory();

        int itemCount = _consumableItem.GetCountInPlayersInventory();
        // With 2 owned the button reads "REVIVE (2)". With 0 owned it shows the item's price in
        // its currency instead.
        var price = itemCount > 0 ? "(" + itemCount + ")" : GUIUtils.GetPriceStringForCurrency(_consumableItem.Price, _consumableItem.currency);
        ReviveButton.Text = Zenmetor.Localization.Strings.GetString("REVIVE") + " " + price;

        AdviceText.Text = Zenmetor.Localization.Strings.GetString("You've been overwhelmed by zombies.\nRevive to earn more rewards!");
		// The score shown is the player's best arena score from saved statistics, not the score of
		// this run.
		int score = Singleton.PlayerData.PlayerStatistics.GetSurvivalArenaBestScore();
        ScoreText.Text = score.ToString();

        // The item comes from shared shop data rather than from this popup, so these handlers must
        // be removed in OnDestroy.
        _consumableItem.OnUse += OnRevive;
        _consumableItem.OnActualPurchase += OnPurchase;

        GUIUtils.HookButton(ReviveButton, () => {
            if (_consumableItem.GetCountInPlayersInventory() > 0)
            {
                _consumableItem.Use();
            }
            else
            {
                _consumableItem.Purchase();
            }
        });

        GUIUtils.HookButton(CloseButton, () => {
            Close();
            Singleton.UI.PopupManager.ShowArenaModeFinishPopup(reward);
        });

		if (Singleton.Quality.ShowLoadingScreenBackgrounds)
		{
			ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
		}
    }

    void OnRevive()
    {
        Close();

        if (Scene.Mission)
        {
            Scene.Mission.OnRevived(true, _initialCountOfConsumableItems == 0);
        }

        // Counted for every revive, whether the player used an item they owned or one just bought.
        Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased++;
    }

    void OnPurchase()
    {
        _consumableItem.Use();
        Close();
    }

    protected override void OnDestroy()
    {
        // Null when Init never ran, so there is nothing to unsubscribe.
        if (_consumableItem != null)
        {
            _consumableItem.OnUse -= OnRevive;
            _consumableItem.OnActualPurchase -= OnPurchase;
        }
        base.OnDestroy();
    }
}
