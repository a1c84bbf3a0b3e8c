/*
 * Builds the settings panel in Awake as one labelled row per setting in a grid. Sliders write to
 * Singleton.Settings as they move. Every row also adds a step to OnSave, which Accept runs before
 * saving, so toggles take effect only on Accept. Cancel and Help close the panel and open the
 * pause or help window.
 */
using UnityEngine;
using Zenmetor.Localization;
using System;

public class SettingsWindow : UIWindow
{
	/// <summary>
	/// Starts as an empty delegate so Accept can invoke it without a null check, even when no rows
	/// exist.
	/// </summary>
	Action OnSave = delegate {};
	public UIButton AcceptButton;
	public UIButton CancelButton;
	public UIButton HelpButton;
	public UIGridLayout ElementsLayout;
	const float textPosX = -72.5f;
	
	int _settingsCount = 0;
	
	protected override void Awake()
	{
		base.Awake();
		
		AddSlider(Strings.GetString("Sound"), Singleton.Settings.SoundVolume, val=>{
			Singleton.Settings.SoundVolume = val;
		});
		
		AddSlider(Strings.GetString("Music"), Singleton.Settings.MusicVolume, val=>{
			Singleton.Settings.MusicVolume = val;
		});
		
		// The slider shows half the stored sensitivity and the setter doubles it back, so a stored
		// 1.4 shows as 0.7.
		AddSlider(Strings.GetString("Sensitivity"), Singleton.Settings.Sensitivity / 2, val=>{
			Singleton.Settings.Sensitivity = val * 2f;
		});
		
		AddToggle(Strings.GetString("Notifications"), Singleton.Settings.Notifications, val=>{
			Singleton.Settings.Notifications = val;
		});
		
		AddToggle(Strings.GetString("Alternative fire"), Singleton.Settings.MiniZombieControls, val=>{
			Singleton.Settings.MiniZombieControls = val;
		});
		
		AddToggle(Strings.GetString("Left side swipe to turn"), Singleton.Settings.UselessSwipe, val=>{
			Singleton.Settings.UselessSwipe = val;
		});

		AddToggle(Strings.GetString("Invert Y axis"), Singleton.Settings.InvertYAxis, val=>{
			Singleton.Settings.InvertYAxis = val;
		});

		GUIUtils.HookButton(CancelButton, ()=>{
			Close();
			Singleton.UI.ShowPauseWindow();
		});
		GUIUtils.HookButton(HelpButton, ()=>{
			Close();
			Singleton.UI.ShowHelpWindow();
		});
		GUIUtils.HookButton(AcceptButton, ()=>{
			OnSave();
			Singleton.Settings.Save();
			Close();
			Singleton.UI.ShowPauseWindow();
		});
	}
	
	void AddSlider(string title, float value, Action<float> valueSetter)
	{
		GameObject container = new GameObject("setting" + _settingsCount);
		UISimpleSlider slider = Util.CreateGameObject("SettingSlider").GetComponent<UISimpleSlider>();
		slider.transform.parent = container.transform;
		slider.transform.localPosition = new Vector3(40f, 0f, 0f);
		slider.Value = value;
		slider.AddValueChangedDelegate((uiObject) => {valueSetter((uiObject as UISimpleSlider).Value);});
		
		SpriteText text = Util.CreateGameObject("SettingText").GetComponent<SpriteText>();
		text.transform.parent = container.transform;
		text.transform.localPosition = new Vector3(textPosX, 0f, 0f);
		text.Text = title;
		
		// The post-increment numbers rows 0, 1, 2 in call order, and the same number appears in
		// the container name.
		ElementsLayout.AddItem(container, 0, _settingsCount++);
		// Reads slider.Value when Accept runs, not the value passed in.
		OnSave += ()=>valueSetter(slider.Value);
	}

	void AddToggle(string title, bool toggle, Action<bool> valueSetter)
	{
		GameObject container = new GameObject("setting" + _settingsCount);
		UIOnOffButtons buttons = Util.CreateGameObject("OnOffButtons").GetComponent<UIOnOffButtons>();
		buttons.transform.parent = container.transform;
		buttons.transform.localPosition = new Vector3(47.5f, 0f, 0f);
		buttons.Toggle = toggle;
		
		SpriteText text = Util.CreateGameObject("SettingText").GetComponent<SpriteText>();
		text.transform.parent = container.transform;
		text.transform.localPosition = new Vector3(textPosX, 0f, 0f);
		text.Text = title;
		
		ElementsLayout.AddItem(container, 0, _settingsCount++);
		// Toggle state is read only when Accept runs OnSave.
		OnSave += ()=>valueSetter(buttons.Toggle);
	}
}
