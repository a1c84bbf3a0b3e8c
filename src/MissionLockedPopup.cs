/*
 * Mission info popup for a locked mission, showing how many storyline missions remain before it
 * opens.
 */
using System.Text;
using Zenmetor.Localization;

public class MissionLockedPopup : UsualMissionInfoPopup
{
    public UIPressableButton OkButton;
    public SpriteText DescriptionText;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
        // This is set before Init runs, so the inherited Init queues no voice-over.
        _voiceOverEnabled = false;
        GUIUtils.HookButton(OkButton, delegate { Close(); });
    }

    #endregion

    public override void Init(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        int missionsRemaining = Singleton.GameData.Acts[Singleton.PlayerData.Act].Required - Singleton.PlayerData.StorylineProgress;        
        // Only counts above 1 use the plural text. Required 5 with progress 3 gives 2.
        DescriptionText.Text = missionsRemaining > 1 ? Strings.GetStringFormat("Complete {0} missions to unlock.", missionsRemaining) : Strings.GetString("Complete 1 mission to unlock.");                    

        base.Init(mapNarrative, mapLocation);
    }

}
