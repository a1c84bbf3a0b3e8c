/*
 * Points the player at the map's free gold button and shows a tip. Pressing the button finishes
 * with _pressed true. Otherwise Update finishes with _pressed false once the shop, mission, pause
 * or achievements window is open on a frame after _seen was set. Level-up and rate-me popups clear
 * _seen. Finish hides the arrow and tip, turns off the free gold icon by broadcast, moves the
 * tutorial to its next state and destroys the component.
 */
using UnityEngine;

public class TryTapjoy : TutorialScript
{
	void Start()
	{
		UIButton button = Singleton.UI.MapWindow.GetComponentInChildren<CommonGUI>().GetFreeGoldButton;

		Singleton.UI.MapWindow.ShowTip(Zenmetor.Localization.Strings.GetString("Get free gold to buy weapons and consumables."));
		
		Singleton.Tutorial.Arrow.SetTarget(button, 225f, 15f);
		
		GUIUtils.HookButton(button, () =>
		{
			_pressed = true;

			Finish();

		});
	}
	
	//======================================
	
	void Update()
	{
		LevelUpPopup levelUpPopup = Singleton.UI.OpenedWindows.Find(w => {return w is LevelUpPopup;}) as LevelUpPopup;
		
			
		if (levelUpPopup)
		{
			// While a level-up or rate-me popup is open the step cannot end, and after it closes
			// one more frame must pass before a window ends it.
			_seen = false;
			return;
		}
		
		RateMePopup rateMePopup = Singleton.UI.OpenedWindows.Find(w => {return w is RateMePopup;}) as RateMePopup;
		
		if (rateMePopup)
		{
			_seen = false;
			return;
		}
		
		if (StoreScreen.ShopIsOpen && _seen)
        {
			_pressed = false;
            Finish();
			return;
        }
		
		MissionInfoPopup mPopup = Singleton.UI.OpenedWindows.Find(w => {return w is MissionInfoPopup;}) as MissionInfoPopup;
		
		if (mPopup && _seen)
		{
			_pressed = false;
			Finish();
			return;
		}
		
		PauseWindow pPopup = Singleton.UI.OpenedWindows.Find(w => {return w is PauseWindow;}) as PauseWindow;
		
		if (pPopup && _seen)
		{
			_pressed = false;
			Finish();
			return;
		}
		
		AchievementsWindow aPopup = Singleton.UI.OpenedWindows.Find(w => {return w is AchievementsWindow;}) as AchievementsWindow;
		
		if (aPopup && _seen)
		{
			_pressed = false;
			Finish();
			return;
		}
		
		// Reached only when no listed window ended the step. If the shop is already open here, it
		// finishes on the next frame.
		_seen = true;
	}
	
	//======================================
	
	protected override void Finish()
	{
		//Finish may be called more than once
		if (this == null)
			return;
		
		Singleton.Tutorial.Arrow.Hide();
        Singleton.UI.MapWindow.HideTip();
		Singleton.UI.MapWindow.BroadcastMessage("ShowGetFreeTutorialIcon", false);
		// Runs once, because the early return above blocks calls on a destroyed component.
		Singleton.Tutorial.NextState();
		Destroy(this);
	}
	
	//======================================
	
	bool _seen;
	bool _pressed = true;
}
