/*
 * Steers the player to the Story2 mission on the map, deciding each frame. Update adds a blinker
 * to the first map location whose mission type is Story2. It then aims the arrow at the start
 * button of an open mission popup, at the store's back button while the shop is open, or otherwise
 * at the mission blinker. The popup analytics event is sent once per component. Finish destroys
 * the back blinker and the component.
 */
using UnityEngine;

public class ChoiceMissionIcon : TutorialScript
{
	#region Init

	void Start()
	{
		TutorialScript.CheckHardCurrencySpent();
	}

	#endregion
	
	//======================================
	
	void Update()
	{
		if (!Singleton.Exists())
			return;
		
		// The search repeats every frame until a Story2 location is found.
		if (_missionBlinker == null)
		{
			var locations = Util.Find("MapWindow").GetComponentsInChildren<MapLocation>();
			
			var location = System.Array.Find(locations, o => {return o.MissionData != null && o.MissionData.Type == Mission.Type.Story2;});
			
			if (location != null)
			{
				_missionBlinker = location.Button.AddComponent<UISpriteBlinker>();
				_missionBlinker.BlinkColor = UIBlinkColor1;
			}
		}
		
		// The popup branch comes first, so it wins when the shop is also open.
		var window = Singleton.UI.OpenedWindows.Find(w => {return w is MissionInfoPopup;}) as MissionInfoPopup;

		if (window)
		{
			if (!_popupOpenedEventSent)
			{
				GameAnalytics.LogTutorialStepCompleted(Tutorial.AnalyticEvents.Second_Mission_Popup_Opened);
				_popupOpenedEventSent = true;
			}
			
			Singleton.Tutorial.Tip.Hide();
			Singleton.Tutorial.Arrow.SetTarget(window.StartButton, 135, 8);
		}
		else if (StoreScreen.ShopIsOpen)
		{
			Singleton.Tutorial.Tip.Hide();

			// The back button blinker is created on the first frame the shop is seen open and
			// reused afterwards.
			if (_backBlinker == null)
			{
				_backBlinker = Singleton.UI.Store.gameObject.GetComponentInChildren<CommonGUI>().BackButton.gameObject.AddComponent<UISpriteBlinker>();
				_backBlinker.BlinkColor = UIBlinkColor1;
			}
			Singleton.Tutorial.Arrow.SetTarget(_backBlinker.GetComponent<UIButton>(), 135, 10);
			
		}
		else
		{
			Singleton.Tutorial.Tip.Hide();
			if (_missionBlinker)
			{
				Singleton.Tutorial.Arrow.SetTarget(_missionBlinker.GetComponent<UIButton>(), 45, 7);
			}
		}
	}

	//======================================
	
    protected override void Finish()
    {
        // Only the back blinker is destroyed; the mission blinker stays on its button.
        Destroy(_backBlinker);
        Destroy(this);
    }

	//======================================
	
	private UISpriteBlinker _backBlinker, _missionBlinker;
	private bool _popupOpenedEventSent = false;
}
