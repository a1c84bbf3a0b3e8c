/*
 * Displays a text label with an optional icon and plays every UIAnimation on the object; it stays
 * hidden from Awake until Run.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class HudTextPopup : MonoBehaviour 
{
	private SpriteText _label;
	public UISingleSprite Icon;
	
	void Awake()
	{
		_label = GetComponent<SpriteText>();
		this.gameObject.active = false;
	}
	
	public void Run(string text)
	{
		Run(text, null);
	}
	
	public void Run(string text, Texture2D icon)
	{
		// A popup already showing has its animations finished before it restarts.
		if (gameObject.active) Stop();
		
		_label.Text = text;

		if (Icon != null)
		{
			Icon.SetTexture(icon);
			Icon.gameObject.active = icon != null;
			// The icon sits at the label's right edge and is hidden when no texture is given.
			Icon.transform.localPosition = Vector3.right * _label.BottomRight.x;
		}

		Run();
	}
	
	private void Run()
	{
		this.gameObject.active = true;
		UIAnimation[] animations = this.GetComponents<UIAnimation>();
		foreach(UIAnimation animation in animations)
			animation.RunAnimation();
	}
	
	private void Stop()
	{
		UIAnimation[] animations = this.GetComponents<UIAnimation>();
		foreach(UIAnimation animation in animations)
			animation.Finish();
	}
}
