/*
 * Popup that shows the Facebook hard-currency reward amount from game data.
 */
using UnityEngine;

public class FacebookRewardPopup : PopupControl
{
    public SpriteText RewardText;

    protected override void Awake()
    {
        base.Awake();

        RewardText.Text = Singleton.GameData.FacebookRewardHC.ToString();
    }
}
