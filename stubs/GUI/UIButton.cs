// Stand-in for the GUI add-on's UIButton (add-on not available here): a sprite control that passes pointer events
// (OnInput) to its input delegates and, on its whenToInvoke event, calls methodToInvoke on scriptWithMethodToInvoke.
// Ignores input while disabled.
using System;
using System.Reflection;
using UnityEngine;

public class UIButton : SpriteRoot, IUIObject
{
	public SpriteText spriteText;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = string.Empty;
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;

	[SerializeField]
	bool m_controlIsEnabled = true;
	EZInputDelegate m_inputDelegate;

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public string Text
	{
		get { return spriteText != null ? spriteText.Text : string.Empty; }
		set
		{
			if (spriteText == null)
				spriteText = GetComponentInChildren<SpriteText>();
			if (spriteText == null)
			{
				GameObject go = new GameObject("Text");
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				spriteText = go.AddComponent<SpriteText>();
			}
			spriteText.Text = value;
		}
	}

	/// <summary>
	/// Unlike the add-on's UIButton, this stub changes no control state or appearance on input. It
	/// only forwards the event to the delegates and calls the named method.
	/// </summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (!enabled || !m_controlIsEnabled)
			return;
		if (m_inputDelegate != null)
			m_inputDelegate(ref ptr);
		if (ptr.evt != whenToInvoke)
			return;
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
			InvokeByName(scriptWithMethodToInvoke, methodToInvoke);
	}

	static void InvokeByName(MonoBehaviour target, string name)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null)
			{
				m.Invoke(target, null);
				return;
			}
		}
		Debug.LogError("UIButton: " + target.GetType().Name + " has no method " + name);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		m_inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		m_inputDelegate += del;
	}
}
