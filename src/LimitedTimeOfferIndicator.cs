/*
 * Once per second, shows or hides the limited-time-offer badge and sets its remaining time; its
 * button opens the offer popup.
 */
using UnityEngine;
using System;

public class LimitedTimeOfferIndicator : MonoBehaviour
{
	public GameObject Root = null;
	
	public SpriteText TimerText = null;
	
	public UIButton OpenButton = null;
	
	private void Awake()
	{
		GUIUtils.HookButton(OpenButton, Singleton.UI.PopupManager.ShowLimitedTimeOfferWelcomePopup);
	}

	private void Update()
	{
		if (Util.DoRarely(this, "update_lto", 1.0f))
		{
			bool active = Singleton.ShopData.LimitedTimeOffer.IsRunning();
			Root.gameObject.SetActiveRecursively(active);
			if (active)
			{
				TimeSpan timeLeft = Singleton.ShopData.LimitedTimeOffer.GetTimeLeft();
				// The hour field uses TotalHours, so offers longer than a day show, for example,
				// 27:05:00 rather than wrapping.
				TimerText.Text = String.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
			}
		}
	}
}
