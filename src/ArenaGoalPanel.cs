/*
 * Fills one arena-goal row from the goal's game-data entry and the player's progress on it, and
 * fades the row as a unit. Init records the goal id and its completed and obsolete flags, builds
 * the title, progress, score and reward texts, and tints the row by whether the goal type is
 * daily. SetAlpha then changes the opacity of the widgets it touches.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class ArenaGoalPanel : MonoBehaviour
{
    public UIExpandSprite Back;
    public SpriteText TitleText;
    public SpriteText ProgressText;
    public SpriteText ScoreText;
    public SpriteText DailyText;
    public PackedSprite DailyBack;
    public SpriteText CompletedText;
    public SpriteText RewardText;
    public PackedSprite RewardPic;

    public bool IsCompleted { get; private set; }
    public bool IsObsolete { get; private set; }
    public string Goal { get; private set; }

    #region MonoBehavior methods

    void Awake()
    {
    }

    #endregion

    public void Init(string goal, PlayerData.ArenaGoalInfo info, bool isCompleted, bool isObsolete)
    {
        IsCompleted = isCompleted;
        IsObsolete = isObsolete;
        Goal = goal;

        GameData.ArenaGoalsData data = Singleton.GameData.arenaGoals[goal];

        // The localized goal name is a format string whose {0} receives the target count for this
        // goal type.
        TitleText.Text = System.String.Format(Strings.GetString(data.Name), PlayerData.ArenaGoalInfo.LimitForType(info.type, data));
        // Progress is shown only for goals whose Save field is "+". For example, a limit of 10
        // with counter 3 reads "7 to go".
        ProgressText.Text = data.Save != "+" ? string.Empty : String.Format(Strings.GetString("{0} to go"), PlayerData.ArenaGoalInfo.LimitForType(info.type, data) - info.counter);
        var bonus = PlayerData.ArenaGoalInfo.RewardModForType(info.type, data);
        ScoreText.Text = String.Format(Strings.GetString("Score: +{0}"), bonus * data.Score);

        if (isCompleted)
            CompletedText.Text = Strings.GetString("GOAL COMPLETED");
        else
            CompletedText.Text = string.Empty;

        if (info.type == "d")
        {
            DailyText.Text = Strings.GetString("DAILY");
            Back.Color = Util.ColorFromHex("#ffff00");
        }
        else
        {
            // Non-daily rows keep the DAILY label's text, but its parent is shifted 10000 units
            // along its local z axis.
            DailyText.transform.parent.Translate(0, 0, 10000);
            
            Back.Color = Util.ColorFromHex("#5d95cb");
        }

        // The reward uses the first nonzero of Soft, Hard and Xp, multiplied by the goal-type
        // multiplier and rounded up. A multiplier of 1.5 on Soft 25 gives 37.5, which is shown as
        // 38.
        int reward = data.Soft != 0 ? data.Soft : (data.Hard != 0 ? data.Hard : data.Xp);
        string reward_text = string.Format("{0}", Mathf.CeilToInt(bonus * reward));
        if (data.Hard != 0)
        {
            RewardPic.Hide(true);
            reward_text += "^";
        }
        if (data.Xp != 0)
        {
            RewardPic.Hide(true);
            reward_text += Strings.GetString("XP");
        }
        RewardText.Text = reward_text;
    }

    public void SetAlpha(float alpha)
    {
        // These four widgets get white with the new alpha, which replaces any tint they had. The
        // widgets further down keep their color and change only alpha.
        Color c = new Color(1, 1, 1, alpha);

        TitleText.Color = c;
        ScoreText.Color = c;
        RewardText.Color = c;
        RewardPic.Color = c;
        if (DailyBack != null)
        {
            DailyBack.Color = c;
        }
        if (DailyText != null)
        {
            DailyText.Color = GUIUtils.NewColorWithAlpha(DailyText.Color, alpha);
        }
        CompletedText.Color = GUIUtils.NewColorWithAlpha(CompletedText.Color, alpha);
        Back.Color = GUIUtils.NewColorWithAlpha(Back.Color, alpha);
        Color clr = ProgressText.Color;
        clr.a = alpha;
        ProgressText.Color = clr;
    }
}
