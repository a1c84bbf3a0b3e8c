// Stand-in for the GUI add-on's UIButton (add-on not available here): a sprite control that passes pointer events
// (OnInput) to its input delegates and, on its whenToInvoke event, calls methodToInvoke on scriptWithMethodToInvoke
// and its value-changed delegates. Ignores input while disabled.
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
	EZValueChangedDelegate m_changeDelegate;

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

	public object Data { get; set; }
	public bool DetargetOnDisable { get; set; }
	public IUIContainer Container { get; set; }

	public IUIObject GetControl(ref POINTER_INFO ptr)
	{
		return this;
	}

	public bool RequestContainership(IUIContainer cont)
	{
		Container = cont;
		return true;
	}

	public bool GotFocus()
	{
		return false;
	}

	public void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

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
		if (m_changeDelegate != null)
			m_changeDelegate(this);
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

	public void RemoveInputDelegate(EZInputDelegate del)
	{
		m_inputDelegate -= del;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate -= del;
	}
}
