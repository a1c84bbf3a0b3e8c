/*
 * Shows the result of a failed mission: base and bonus rewards, a title naming who was killed, and
 * either a defibrillator offer or general advice. Init wires the whole screen. Whichever way the
 * player leaves, the popup closes and Scene.Mission.OnRevived learns two things: whether a revive
 * was used, and whether the player had no defibrillators when the popup opened. The OnUse
 * subscription made in Init is removed in OnDestroy.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class MissionFailPopup : UIWindow
{
    public UIButton CloseButton;
    public UIButton OkButton;
    public SpriteText RewardCash;
    public SpriteText RewardXP;
    public SpriteText RewardHard;
    public SpriteText AdviceText;
    public SpriteText TitleText;
    public ShopItemWidget ReviveWidget;
    public UIExpandSprite Back;

    private ConsumableShopItem _consumableItem;

    private int _initialCountOfConsumableItems;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        CloseButton.GetComponent<UIAlign>().UpdateAlignment();
    }

    #endregion

    public void Init(GameEvents.MissionFailure failure, BasicMissionReward reward)
    {
        RewardXP.Text = Color.white + Strings.GetString("XP") + " " + GUIUtils.ColorGreyUI + reward.experienceBase + " " + BonusString(reward.experienceBonus);
        RewardCash.Text = Color.white + GUIUtils.GetSymbolForCurrency("soft") + " " + GUIUtils.ColorGreyUI + reward.softCurrencyBase + " " + BonusString(reward.softCurrencyBonus);
        // The hard-currency row appears only for a positive amount; otherwise its game object is
        // turned off.
        if (reward.hardCurrency > 0)
            RewardHard.Text = GUIUtils.ColorYellowHard + GUIUtils.GetSymbolForCurrency("hard") + " " + BonusStringParensless(reward.hardCurrency);
        else
            RewardHard.gameObject.active = false;
        // This game-data switch chooses between the defibrillator layout and the advice-only
        // layout for the whole popup.
        bool showDefib = Singleton.GameData.DefibrillatorOnFailEnabled;
        if (showDefib)
            AdviceText.Text = Strings.GetString("USE DEFIBRILATOR TO REVIVE\n AND CONTINUE ON MISSION");
        else
            AdviceText.Text = Strings.GetString("Equip better weapons to deal with tougher zombies, use medkits and power ups to aid you in battle, throw beacon grenades to distract enemies!");
        TitleText.Text = failure == GameEvents.MissionFailure.PlayerKilled ? Strings.GetString("Evelyn was killed") : Strings.GetString("Survivor was killed");
        _consumableItem = Singleton.ShopData.GetConsumableShopItemByItem("Defibrillator");
        // The count is taken before the player can use a defibrillator here, so OnRevived can
        // later tell whether the player started with none.
        _initialCountOfConsumableItems = Singleton.PlayerData.GetConsumableCount(_consumableItem.item);
        ReviveWidget.SetItem(_consumableItem);
        (ReviveWidget.StoreFrontItem as ConsumableStoreFrontItemPlate).ShowUseButton = true;
        _consumableItem.OnUse += OnRevive;
        ReviveWidget.gameObject.SetActiveRecursively(showDefib);
        OkButton.gameObject.SetActiveRecursively(!showDefib);
        CloseButton.gameObject.SetActiveRecursively(showDefib);
        // Only the button visible in the chosen layout gets this handler, and the handler reports
        // that no revive happened.
        GUIUtils.HookButton(showDefib ? CloseButton : OkButton, delegate
        {
            Close();
            if (Scene.Mission)
            {
                Scene.Mission.OnRevived(false, (_initialCountOfConsumableItems == 0));
            }
        });
        // The advice layout shrinks the background from 140 to 110 high and moves it up by 15,
        // which is half the removed height.
        float m = showDefib ? 0f : 30f;
        Back.SetSize(140f, showDefib ? 140f : 140f - m);
        Back.transform.Translate(0, m * 0.5f, 0);
    }

    /// <summary>
    /// Runs when the defibrillator is used through the widget. It reports a revive to the mission
    /// and plays the defibrillator sound.
    /// </summary>
    private void OnRevive()
    {
        Close();
        if (Scene.Mission)
        {
            Scene.Mission.OnRevived(true, (_initialCountOfConsumableItems == 0));
            SoundManager.PlayExclusive("Evelyn/defib_use_1", false);
        }
    }

    private string BonusString(int bonus)
    {
        return GUIUtils.ColorGreenUI + (String.Format("(+{0})", bonus));
    }

    private string BonusStringParensless(int bonus)
    {
        return GUIUtils.ColorGreenUI + (String.Format("+{0}", bonus));
    }

    protected override void OnDestroy()
    {
        if (_consumableItem != null)
        {
            _consumableItem.OnUse -= OnRevive;
        }
        base.OnDestroy();
    }
}
