/*
 * Shows the arena-mode results screen. Init fills the reward labels from an ArenaMissionReward,
 * hooks the close and Facebook buttons, and fills the goals and leaderboard widgets. Start
 * stretches the backdrop to the full screen and realigns the close button. Closing tells the
 * running mission that no revive happened, and passes whether the player owned no Defibrillator
 * when Init ran.
 */
using Zenmetor.Localization;
using UnityEngine;

public class ArenaModeFinishPopup : UIWindow
{
    public UIButton CloseButton;
    public UIButton FacebookButton;
    public UIExpandSprite Back;

    public SpriteText LeadName;
    public SpriteText LeadScore;
    public SpriteText RewardXp;
    public SpriteText RewardSoft;
    public SpriteText RewardHard;

    ConsumableShopItem _consumableItem;

    public ArenaGoalsWidget ArenaGoalsWidget;
    public LeaderboardsWidget LeaderboardsWidget;

    public UISingleSprite ImageLeft;
    public UISingleSprite ImageRight;
    int _initialCountOfConsumableItems;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        Back.SetSize(GUIUtils.ScreenWidth(), GUIUtils.ScreenHeight());

        CloseButton.GetComponent<UIAlign>().UpdateAlignment();
    }

    public void Init(ArenaMissionReward reward)
    {
        if (Singleton.Quality.ShowLoadingScreenBackgrounds)
        {
            // Background textures load only when the quality setting allows them; otherwise the
            // images keep whatever texture they already have.
            ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
            ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_r") as Texture2D);
        }

        // Prepending Color.white to an empty string puts a color into the label text, as the other
        // reward labels do. A zero amount hides the whole label object instead of showing 0.
        if (reward.experience != 0)
            RewardXp.Text = string.Empty + Color.white + reward.experience;
        else
            RewardXp.gameObject.SetActiveRecursively(false);

        // Soft currency is always shown, even when the reward is zero.
        RewardSoft.Text = string.Empty + Color.white + reward.softCurrency;
        if (reward.hardCurrency != 0)
            RewardHard.Text = string.Empty + Color.white + reward.hardCurrency;
        else
            RewardHard.gameObject.SetActiveRecursively(false);

        _consumableItem = Singleton.ShopData.GetConsumableShopItemByItem("Defibrillator");
        // The count is taken once, here, so the close handler reports the inventory as it was when
        // the popup opened, not when it closes.
        _initialCountOfConsumableItems = Singleton.PlayerData.GetConsumableCount(_consumableItem.item);      
        GUIUtils.HookButton(CloseButton, () => { 
            if (Scene.Mission)
            { 
                Scene.Mission.OnRevived(false, _initialCountOfConsumableItems == 0);
            }
            Close(); 
        });

        MissionStatistics statistics = Singleton.PlayerData.LastMissionStatistics;
        if (QualitySetter.FacebookEnabled)
        {
            GUIUtils.HookButton(FacebookButton, () =>
            {
                // A tap that DoRarelyReal rejects under the fb_antispam key does nothing.
                if (!Util.DoRarelyReal(this, "fb_antispam", 1.5f)) return;

                var posted = FacebookManager.PostSMResultMessageToWall(statistics.ArenaScoreTotal(), Strings.GetString("Arena Mode"));
                // The button is removed after a successful post, or when the app reports a
                // Facebook login. Otherwise it stays so the player can try again.
                if (posted || App.FBlogin)
                    Destroy(FacebookButton.gameObject);
            });
        }
        else
        {
            Destroy(FacebookButton.gameObject);
        }

        ArenaGoalsWidget.Init();
        // The leaderboard shown is always the Survival2 type.
        LeaderboardsWidget.Populate(Leaderboards.LeaderboardType.Survival2);
    }
}
