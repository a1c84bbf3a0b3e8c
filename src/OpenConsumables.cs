/*
 * Guides the player in the store to the consumables group. While the group container is unfolding,
 * it blinks the selected group button. After that it blinks the consumables button and blocks all
 * other group buttons. Selecting the consumables group finishes the step and hands over to
 * BuyGrenade. The back and add-currency buttons are blocked from Awake on.
 */
using Zenmetor.Localization;
using UnityEngine;

public class OpenConsumables : TutorialScript
{
	UISpriteBlinker _selectBlinker;
	UISpriteBlinker _consumableBlinker;
	StoreGroupContainer _groupContainer;

	private void Awake()
	{
		_groupContainer = Singleton.UI.Store.GetComponentInChildren<StoreGroupContainer>();
		_selectBlinker = _groupContainer.SelectedGroupButton.GetComponentInChildren<UIButton>().gameObject.AddComponent<UISpriteBlinker>();
		_selectBlinker.BlinkColor = UIBlinkColor1;
		Singleton.UI.Store.BlockBackButton(true);
		Singleton.UI.Store.BlockAddCurrencyButtons(true);
	}

	private void Update()
	{
		if (_groupContainer.GetState() == StoreGroupContainer.State.Unfolding)
		{
			_selectBlinker.Play(true);
			Singleton.Tutorial.Arrow.SetTarget(_selectBlinker.GetComponent<UIButton>(), 0.0f, 0.0f);
		}
		else
		{
			// The null test makes the blinker and blocker setup run only once; later frames reuse
			// the same blinker.
			if(_consumableBlinker == null)
			{
				foreach(var button in _groupContainer.groupButtons)
				{
					if(button.name == "consumables")
					{
						_consumableBlinker = button.GetComponentInChildren<UIButton>().gameObject.AddComponent<UISpriteBlinker>();
						_consumableBlinker.BlinkColor = UIBlinkColor1;
						_consumableBlinker.SetOriginalColor(UnityEngine.Color.white);
					}
					else
					{
						button.GetComponentInChildren<UIButton>().gameObject.AddComponent<UIButtonBlocker>();
					}
				}
			}
			_consumableBlinker.Play(true);
			_selectBlinker.Play(false);
			Singleton.Tutorial.Arrow.SetTarget(_consumableBlinker.GetComponent<UIButton>(), 45.0f, 5.0f);
		}

		// "consumables" is the same text as Tutorial.ShopGroupName. The check runs after the cues
		// are updated each frame.
		if (_groupContainer.GetSelectedGroup().id == "consumables")
			Finish();
	}

	override protected void Finish()
	{
		_selectBlinker.Finish();
		if (_consumableBlinker)
			Destroy(_consumableBlinker);
		GoToNextScript<BuyGrenade>();
	}
}
