/*
 * One tile in the daily bonus strip. Init looks up the bonus for a day, sets its icon and name
 * through DailyBonusPopup's static helpers, and styles the tile by comparing that day with the
 * current day. The current day gets a bouncing icon and a green frame, earlier days get a crest
 * that pops in, and every day but the current one is dimmed through a base alpha. DailyBonusPopup
 * calls SetAlpha again as the list scrolls, to fade the tile on top of that base alpha.
 */
using UnityEngine;
using Zenmetor.Localization;

public class DailyBonusItemPlate : MonoBehaviour
{
    public UISingleSprite Icon;
    public SpriteText DayText;
    public SpriteText NameText;
    public SpriteText TodayText;

    public PackedSprite Back;
    public PackedSprite Crest;
    public PackedSprite TodayFrame;

    Color _dayTextColor;

    /// <summary>
    /// Read only inside Init, so it must be set before Init is called.
    /// </summary>
    bool _specialYellowGlowing;
    /// <summary>
    /// When false, the icon ignores the base alpha and takes only the fade value.
    /// </summary>
    bool _alphaOnIcon = true;

    public bool AlphaOnIcon
    {
        get
        {
            return _alphaOnIcon;
        }
        set
        {
            _alphaOnIcon = value;
        }
    }

    public bool SpecialYellowGlowing
    {
        get
        {
            return _specialYellowGlowing;
        }
        set
        {
            _specialYellowGlowing = value;
        }
    }

    public bool IsToday { get; set; }

    float _baseAlpha = 1;

    void Awake()
    {
    }

    public void Init(int day, int currentDay)
    {
        var data = Singleton.GameData.DailyBonus[day];

        DailyBonusPopup.SetupBonusTexture(Icon, data, true);

        // Days are zero-based, so day 0 is shown as "DAY 1".
        DayText.Text = Strings.GetString("DAY ") + (day + 1);

        bool isMoney;
        string name = DailyBonusPopup.GetBonusText(data, out isMoney);

        if (isMoney)
        {
            // Money bonuses use a smaller character size of 12 for the name.
            NameText.SetCharacterSize(12);
        }

        NameText.Text = name;

        _dayTextColor = day == currentDay ? GUIUtils.ColorYellowHard : Color.white;

        IsToday = day == currentDay;
        if (IsToday)
        {
            TodayText.Text = Strings.GetString("TODAY");

            Icon.gameObject.AddComponent<UIAnimationScale>().Setup(1.4f, 1, 0.8f, 1.2f, EZAnimation.EASING_TYPE.BounceInOut);
            TodayFrame.Color = new Color(0.67f, 1.0f, 0.145f, 1);
        }
        else
        {
            TodayText.Text = string.Empty;
            if (_specialYellowGlowing)
            {
                TodayFrame.Color = Color.yellow;
            }
            else
            {
                // A day that is not today and has no special glow loses the frame's renderer,
                // which hides the frame.
                Destroy(TodayFrame.renderer);
            }
        }

        // Only days before the current day show the crest.
        if (day >= currentDay)
        {
            Destroy(Crest.renderer);
        }
        else
        {
            Crest.gameObject.AddComponent<UIAnimationScale>().Setup(0, 1, 0.3f, 1, EZAnimation.EASING_TYPE.BackOut);
        }

        // Both branches set the same 0.7, so only the current day keeps full base alpha.
        if (day < currentDay)
        {
            _baseAlpha = 0.7f;
        }
        else if (day > currentDay)
        {
            _baseAlpha = 0.7f;
        }

        SetAlpha(1);
    }

    public void SetAlpha(float alpha)
    {
        Color originalAlpha = new Color(1, 1, 1, alpha);
        // Example: a past day (base 0.7) faded to 0.5 gives the background and texts alpha 0.35.
        // The crest uses the undimmed 0.5.
        alpha *= _baseAlpha;
        Color customColor = new Color(1, 1, 1, alpha);
        Color yellowTitle = GUIUtils.ColorYellowTitle;
        yellowTitle.a = alpha;
        _dayTextColor.a = alpha;

        Back.Color = customColor;
        DayText.Color = _dayTextColor;
        Icon.Color = _alphaOnIcon ? customColor : originalAlpha;
        // Keeps each label's own RGB and replaces only its alpha.
        NameText.Color = new Color(NameText.Color.r, NameText.Color.g, NameText.Color.b, alpha);
        TodayText.Color = new Color(TodayText.Color.r, TodayText.Color.g, TodayText.Color.b, alpha);
        Crest.Color = originalAlpha;
    }
}
