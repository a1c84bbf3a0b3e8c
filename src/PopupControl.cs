/*
 * Sets up a window from a PopupInfo: it fills the title and message, makes one button per label,
 * and hooks each to run its action and then close if asked. The first button reuses the template
 * and the rest are clones. The template is destroyed when there are no labels, and the close
 * button is destroyed when disabled. TryClose closes only when the info allowed it.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

public class PopupControl : UIWindow
{
	public UIGridLayout ButtonLayout;
	public UIButton Button;
	public SpriteText _titleLabel;
	public SpriteText _msgLabel;
	public UIButton CloseButton;
	
	private PopupInfo _popupInfo;
	
	private int _buttonsCount = 0;

	private bool canClose;
	private Action onTryClose = null;

	public void SetInfo(PopupInfo popupInfo)
	{
		_popupInfo = popupInfo;
		
		if(popupInfo.Title != null && _titleLabel != null)
			_titleLabel.Text = popupInfo.Title;
		
		if(popupInfo.Message != null && _msgLabel != null)
			_msgLabel.Text = popupInfo.Message;
		
		for(int i = 0; i < popupInfo.ButtonLabels.Count; i++)
		{
			UIButton button = Button;
			
			if(_buttonsCount > 0)
			{
				button = (GameObject.Instantiate(button.gameObject) as GameObject).GetComponent<UIButton>();
				if(button.spriteText)
					button.spriteText.isClone = true;
			}

			// Copies the loop index so each click handler reads its own entry in the parallel
			// lists.
			int localI = i;
			GUIUtils.HookButton(button, () =>
			{
				if(_popupInfo.ButtonActions[localI] != null)
					_popupInfo.ButtonActions[localI]();
				
				if(_popupInfo.ButtonClose[localI])
					Close();
			});
			
			button.Text = _popupInfo.ButtonLabels[i];
			// The counter sets each button's slot in the layout and decides whether the next
			// button needs a clone.
			ButtonLayout.AddItem(button.gameObject, _buttonsCount++, 0);
		}
		
		canClose = popupInfo.CanClose;
		onTryClose = popupInfo.OnTryClose;

		if(_buttonsCount == 0)
		{
			GameObject.Destroy(Button.gameObject);
		}
		
		if(!popupInfo.CloseButtonEnabled)
		{
			GameObject.Destroy(CloseButton.gameObject);
		}
		else
		{
			GUIUtils.HookButton(CloseButton, Close);
		}
	}

	/// <summary>
	/// Does nothing when closing is disallowed; otherwise the OnTryClose callback runs before
	/// Close.
	/// </summary>
	public void TryClose()
	{
		if (canClose)
		{
			if(onTryClose!=null)
			{
				onTryClose();
			}
			Close();
		}
	}
}
