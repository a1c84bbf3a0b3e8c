/*
 * Points the player at the shop button and waits for the store to open. Start adds a blinker to
 * the button, aims the shared arrow and tip at it, and blocks every map location button. Update
 * polls StoreScreen.ShopIsOpen, and Finish clears these cues and hands over to OpenConsumables.
 */
using Zenmetor.Localization;
using System;
using UnityEngine;

public class EnterTheStore : TutorialScript
{
	UISpriteBlinker _shopBlinker;

	private void Start()
	{
		_shopBlinker = Util.Find("ShopButton").AddComponent<UISpriteBlinker>();
		_shopBlinker.BlinkColor = UIBlinkColor1;
		// The arrow distance clears the button edge: 5 plus half the button width, so a width of
		// 80 gives 45.
		Singleton.Tutorial.Arrow.SetTarget(_shopBlinker.GetComponent<UIButton>(), 135.0f, 5.0f + _shopBlinker.GetComponent<UIButton>().width * 0.5f);
		Singleton.Tutorial.Tip.SetTip(Strings.GetString("Go to the Store and buy a medkit"), new Vector3(GUIUtils.ScreenWidth() * -0.082f, -88.5f, _shopBlinker.transform.position.z));
		Array.ForEach(Util.Find("MapWindow").GetComponentsInChildren<MapLocation>(), o => {
			if (o.Button)
				o.Button.gameObject.AddComponent<UIButtonBlocker>();
		});
	}

	private void Update()
	{
		if (StoreScreen.ShopIsOpen)
			Finish();
	}

	override protected void Finish()
	{
		Singleton.Tutorial.Arrow.Hide();
		Singleton.Tutorial.Tip.Hide();
		_shopBlinker.Finish();
		GoToNextScript<OpenConsumables>();
	}
}
