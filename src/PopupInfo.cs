/*
 * Holds the data PopupControl needs for one popup. ButtonLabels, ButtonActions and ButtonClose are
 * parallel lists matched by index, and AddButton keeps them the same length. Closing is allowed
 * unless CanClose is cleared.
 */
using System;
using System.Collections.Generic;
using Zenmetor.Localization;
using UnityEngine;

public class PopupInfo
{
    public int PopupID;
    public string Title;
    public string Message;
    public int IconOneID;
    public int IconTwoID;
	public bool CloseButtonEnabled;
	public bool CanClose;

	public Action OnTryClose;

    public List<string> ButtonLabels = new List<string>();
    public List<Action> ButtonActions = new List<Action>();
    public List<bool> ButtonClose = new List<bool>();

	public PopupInfo()
	{
		CanClose = true;
	}

    public void SetTexts(string title, string message)
    {
        Title = title;
        Message = message;
    }
	
	/// <summary>
	/// Buttons added this way close the popup after their action; the action may be null.
	/// </summary>
	public void AddButton(string label, Action action = null)
	{
		AddButton(label, action, true);
	}
	
	public void AddButton(string label, Action action, bool close)
	{
		ButtonLabels.Add(label);
		ButtonActions.Add(action);
		ButtonClose.Add(close);
	}
}
