/*
 * Asks the player to rate the game, with a description that depends on the store build. Yes logs a
 * positive rating, grants hard currency on Google builds, marks the game as rated and saves, then
 * opens the game's store URL. No only logs a negative rating. Both buttons close the popup.
 */
using System.Text;
using static AJavaTools;
using Zenmetor.Localization;

public class RateMePopup : UIWindow
{
    public SpriteText Text;
    public UIButton YesButton;
    public UIButton NoButton;
    /// <summary>
    /// Hard-currency amount granted by the Yes button.
    /// </summary>
    int amount = 5;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        if (Properties.IsBuildAmazon())
        {
            Text.Text = Strings.GetString("RATE_ME_DESCRIPTION_AMAZON");
        }
        else
        {
            Text.Text = Strings.GetString("RATE_ME_DESCRIPTION_GOOGLE");
        }
        YesButton.spriteText.Text = Strings.GetString("RATE THE\nGAME");
        GUIUtils.HookButton(YesButton, delegate
        {

            GameAnalytics.LogGameRated(true);
            // only give away cash if built as google -- not if it's amazon
            if (Properties.IsBuildGoogle())
            {
                Singleton.PlayerData.ChangeHardCurrency(amount, "CREDIT_IN_GAME_AWARD", "Incentivized Rate Me");
            }

            Singleton.PlayerData.HandleGameRated();
            // Saving before OpenURL stores the award and the rated flag before the store page
            // opens.
            Singleton.PlayerData.ForceSave();

            UnityEngine.Application.OpenURL(Internet.GetGameURL());
            Close();
        });
        GUIUtils.HookButton(NoButton, delegate
        {

            GameAnalytics.LogGameRated(false);
            Close();
        });
    }
    #endregion
}
