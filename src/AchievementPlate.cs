/*
 * Fills a plate either with one achievement's title, description, icon and rounded percent
 * progress, or with a single player statistic read by reflection. SetAlpha then tints the plate so
 * unfinished entries show at half strength. PopupComplete hands plate creation to
 * UI.AddQueuedAction, so completion popups appear one at a time; each one scales in, rises, then
 * fades and destroys itself. Update removes any plate once the store is open while the
 * achievements window is not.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;

public class AchievementPlate : MonoBehaviour 
{
    public UIExpandSprite Back;
    public SpriteText TitleText;
    public SpriteText DescriptionText;
    public SpriteText ProgressText;
    public UISingleSprite Icon;

    private GameData.AchievementData _achievement;
    /// <summary>
    /// Set by each Init and read by SetAlpha; false leaves the title and icon at half the requested
    /// alpha.
    /// </summary>
    private bool _completed;

    void Awake()
    {
    }

    void Update()
    {
        // Runs every frame, so a plate shown outside the achievements window is destroyed as soon
        // as the store opens.
        if (StoreScreen.ShopIsOpen && !AchievementsWindow.IsOpened)
        {
            Destroy(gameObject);            
        }
    }

    public void Init(GameData.AchievementData achievement)
    {
        _achievement = achievement;
        _completed = Singleton.PlayerData.IsAchievementCompleted(_achievement);
        
        TitleText.Text = Strings.GetString(_achievement.Name);
        DescriptionText.Text = Strings.GetString(_completed ? _achievement.EarnedDescription : _achievement.Description);
        Texture2D tex = AssetBundles.Load("Assets/UI/Achievements/" + _achievement.Icon) as Texture2D;
        Icon.SetTexture(tex);
        // Progress is scaled by 100 and rounded; for example, 0.456 becomes 45.6 and then 46,
        // shown as "46%" unless the achievement is completed.
        int progress = Mathf.RoundToInt(Singleton.Achievements.GetAchievementProgress(achievement) * 100);
        
        ProgressText.Text = _completed ? string.Empty : progress + "%";
        
        // Checked last so the placeholder text replaces the localized title and description set
        // above.
        if (!Singleton.Achievements.IsImplemented(achievement))
        {
            TitleText.Text = "NOT IMPLEMENTED YET";
            DescriptionText.Text = "NOT IMPLEMENTED YET";
        }

        SetAlpha(1);
    }

    public void Init(PlayerStatistics statistics, string field, string title)
    {
        int value = 0;
        // Looks up a public instance field with this name first and falls back to a property of
        // the same name; if neither exists, value stays 0. The unboxing casts throw if the member
        // does not hold an int.
        FieldInfo fieldInfo = statistics.GetType().GetField(field);
        if (fieldInfo != null)
        {
            value = (int) fieldInfo.GetValue(statistics);
        }
        else
        {
            PropertyInfo pi = statistics.GetType().GetProperty(field);
            if (pi != null)
            {
                value = (int)pi.GetValue(statistics, null);
            }
        }

        // Clearing the achievement and completion state makes SetAlpha draw the title and icon at
        // half alpha.
        _achievement = null;
        _completed = false;

        TitleText.Text = title;
        ProgressText.Text = value.ToString();

        SetAlpha(1);
    }
    
    public void SetAlpha(float alpha)
    {
        // Only the title and icon use the dimmed value; for example, SetAlpha(1) on an incomplete
        // plate gives 0.5 for them and 1 for the back, description and progress.
        float alpha2 = alpha * (_completed ? 1 : 0.5f);

        Color col = new Color(1, 1, 1, alpha);
        Color col2 = new Color(1, 1, 1, alpha2);
        Color color = GUIUtils.ColorYellowTitle;
        color.a = alpha2;
        
        Back.Color = col;
        TitleText.Color = color;
        // Description and icon go through Unity's object truth test, so a plate without them still
        // works; the back, title and progress must be assigned.
        if (DescriptionText) DescriptionText.Color = col;
        ProgressText.Color = col;
        if (Icon) Icon.Color = col2;
    }

    public static void PopupComplete(GameData.AchievementData achievement)
    {
        System.Action action = () => 
        {
            AchievementPlate plate = Util.CreateGameObject("AchievementPlate").GetComponent<AchievementPlate>();
            plate.Init(achievement);
            plate.transform.localPosition = new Vector3(0, 0, -98);

            // Alignment is computed once and the UIAlign component is removed right after, so from
            // then on only the animations below move the plate.
            UIAlign align = plate.gameObject.AddComponent<UIAlign>();
            align.m_horizontal = UIAlign.Horizontal.Center;
            align.m_vertical = UIAlign.Vertical.Bottom;
            align.m_margin = new Vector2(-22.8f, 16.5f);
            align.UpdateAlignment();
            Destroy(align);

            // Scale In
            plate.gameObject.AddComponent<UIAnimationScale>().Setup(1.5f, 1.0f, 0f, 1.1f, EZAnimation.EASING_TYPE.ExponentialInOut).RunAnimation();

            // Process Move Up
            plate.gameObject.AddComponent<UIAnimationMove>().Setup(0, -50, 0, 1.1f, EZAnimation.EASING_TYPE.ExponentialInOut).RunAnimation();

            // Fade out animation
            UIAnimation anim = plate.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.7f, 1f, 0f, 1.1f, EZAnimation.EASING_TYPE.ExponentialIn);
            // When the first alpha animation finishes, a second alpha animation is added that ends
            // at 0 and destroys the plate's object.
            anim.OnFinishDelegate = () =>
            {
                UIAnimationAlpha a = plate.gameObject.AddComponent<UIAnimationAlpha>();
                a.Setup(1f, 0f, 3f, 1.1f, EZAnimation.EASING_TYPE.ExponentialIn);
                a.DestroyObjectOnFinish = true;
                a.RunAnimation();
            };
            anim.RunAnimation();
        };

        // The 4.6 is the wait before the next queued action may run, so back-to-back completions
        // appear at least 4.6 seconds apart in unscaled time.
        Singleton.UI.AddQueuedAction(action, 4.6f);
    }
}
