/*
 * Wraps the Facebook plugin for login, a one-time hard-currency reward for the first login, and
 * wall posts. Each public action except the reward check first tests network reachability and
 * shows an info popup when offline. A wall post made while logged out starts a login, sets
 * App.FBlogin and stores the post text in the static post_ fields instead of posting. The
 * first-login reward is guarded by the persisted PlayerData.FacebookLoggedInOnce flag.
 */
using System.Xml.Serialization;
using Zenmetor.Localization;
using Zenmetor.Plugins.ASocial;
using UnityEngine;

public class FacebookManager
{
    /// <summary>
    /// Stay empty until PostMessageToWall finds no active login and stores the pending post here.
    /// </summary>
    public static string post_name = string.Empty;
    public static string post_description = string.Empty;
    public static string post_caption = string.Empty;

    /// <summary>
    /// The flag is set only by CheckRewardForFirstLogin, not by Login itself.
    /// </summary>
    public static bool WasLoggedIn()
    {
        return Singleton.PlayerData.FacebookLoggedInOnce;
    }

    public static void Login()
    {
        if (!CheckNetworkConnection())
            return;

        // Skipping this when already logged in means analytics records only real login attempts.
        if(!Facebook.IsLoggedIn())
        {
            Facebook.Login(new string[] { "publish_stream" });
            GameAnalytics.LogFacebookLogin();
        }
    }

    public static void Chat()
    {
        if (!CheckNetworkConnection())
            return;

        if (Facebook.IsLoggedIn())
            Application.OpenURL("http://www.facebook.com/ContractKillerZombies?fref=ts");
    }

    public static void CheckRewardForFirstLogin()
    {
        if (!Facebook.IsLoggedIn())
            return;

        // Once the flag is set, later calls return here, so the reward is paid at most once.
        if (Singleton.PlayerData.FacebookLoggedInOnce)
            return;

        int rewardHC = Singleton.GameData.FacebookRewardHC;

        // The flag is set before the currency change and popup.
        Singleton.PlayerData.FacebookLoggedInOnce = true;
        Singleton.PlayerData.ChangeHardCurrency(rewardHC, "CREDIT_IN_GAME_AWARD", "Facebook Login");

        Singleton.UI.PopupManager.ShowFacebookRewardGivenPopup();

        GameAnalytics.LogHCReceived(rewardHC, GameAnalytics.HCSourceType.Game);
    }

    public static bool PostSMResultMessageToWall(int score, string modeName)
    {
        GameAnalytics.LogFacebookSurvivalPressed();

        // The survival and level-up posts return false when offline or when a login had to be
        // started.
        return PostMessageToWall(Strings.GetParticularString("Facebook", "Contract Killer: Zombies 2"),
            Strings.GetParticularStringFormat("Facebook", "Got  {0} score in {1}", new object[] { score, modeName }),
            Strings.GetParticularString("Facebook", "Sneak your way in, shoot your way out!"));
    }

    public static bool PostLevelUpMessageToWall(int level)
    {
        GameAnalytics.LogFacebookLevelUpPressed();

        return PostMessageToWall(Strings.GetParticularString("Facebook", "Contract Killer: Zombies 2"),
                                 Strings.GetParticularStringFormat("Facebook", "Completed a mission and reached Level {0}", new object[] { level }),
                                 Strings.GetParticularString("Facebook", "Sneak your way in, shoot your way out!"));
    }

    private static bool ChallengeFriends(string request, string notification, string dataFirst, string dataSecond)
    {
        // {0} and {1} take dataFirst and dataSecond, e.g. "Beat {0} in {1}" with "500" and
        // "Survival" gives "Beat 500 in Survival".
        request = string.Format(request, dataFirst, dataSecond);
        notification = string.Format(notification, dataFirst, dataSecond);

        Facebook.Request(new string[] { "message", request });

        return Facebook.IsLoggedIn();
    }

    private static bool PostMessageToWall(string name, string caption, string description)
    {
        if (!CheckNetworkConnection())
            return false;

        // CheckLogin has already started a login here.
        if(!CheckLogin())
        {
            App.FBlogin = true;
            post_name = name;
            post_caption = caption;
            post_description = description;
            return false;
        }

        // The dialog takes a flat key, value array.
        Facebook.PostWithDialog(new string[] { "message", "Contract Killer Zombies 2", "link", "http://www.games-studio.example/game/contract-killer-zombies-2", "caption", caption, "description", description,
                                                "name", name,"picture","https://assets.games-studio.example/facebook/CKZ2_1.1_512icon.png" });

        return Facebook.IsLoggedIn();
    }

    private static bool CheckNetworkConnection()
    {
        // Any reachability other than NotReachable counts as connected.
        bool result = App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable;

        if (!result)
            Singleton.UI.PopupManager.ShowInfoPopup(Strings.GetString("Unable to connect to Facebook. Please check your connection and try again."));

        return result; 
    }

    private static bool CheckLogin()
    {
        if (Facebook.IsLoggedIn())
            return true;

        Facebook.Login(new string[] { "publish_stream" });
        return false;
    }
}
