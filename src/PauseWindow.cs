/*
 * Builds the pause menu in Start from one template button, adding entries that depend on whether a
 * game scene is loaded, then sizes the grid and backdrop to fit the button count. Each button
 * closes the window before its action runs. Releasing the pointer off every button, each release
 * within a second of the previous one, opens a secret window instead.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.Localization;
using System;

public class PauseWindow : UIWindow
{
	public UIButton Button;
	public SpriteText Title;
	public UIAlign HoneyAlign;
	public UIGridLayout ButtonsGrid;
	int _buttonsCount = 0;
	public SpriteText MissionInfo;
	float _lastMagic;
	float spacingY = 6;
	HashSet<int> _buttons = new HashSet<int>();
	
	public PauseWindow()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		OnShowDelegate += ()=>{
			Array.ForEach(GetComponentsInChildren<UIAnimation>(true), c=>{ c.RunAnimation();});
		};
	}
	
	protected override void Start ()
	{
		bool isGameScene = Loader.IsGameScene();
		// True when the current location's mission is the special hunt and that hunt has not yet
		// been received; it withholds the Quit button.
		bool isBonusRoundBonusLevel = false;
		if (isGameScene &&  Singleton.PlayerData.HasMission(Singleton.PlayerData.CurrentLocation))
		{
			int index = Singleton.PlayerData.GetMission(Singleton.PlayerData.CurrentLocation);
			isBonusRoundBonusLevel = !Singleton.PlayerData.IsSpecialHuntReceived && index == Singleton.ShopData.SpecialHunt.missionIndex;
		}
	    AddButton(Strings.GetString("Continue"), ()=>{
			if (isGameScene)
			{
				Singleton.UI.Hud.SetMissionInfo(null, false);
			}
		});
		AddButton(Strings.GetString("Settings"), ()=>{
			Singleton.UI.ShowSettingsWindow();
		});
		
		if (!isGameScene){
			AddButton(Strings.GetString("About"), Singleton.UI.ShowAboutWindow);
		}
		
		if (!isGameScene){
			AddButton(Strings.GetString("Credits"), Singleton.UI.ShowCreditsWindow);
		}
		
		int state = 1;

		if (!isGameScene)
			AddButton(Strings.GetString("Privacy/Terms"), () => Application.OpenURL("http://www.studio-site.example/privacy"));

		// Quit appears only in a game scene, when the tutorial state exceeds 1 and the mission is
		// not that special hunt.
		if (isGameScene && Singleton.PlayerData.TutorialState > state && !isBonusRoundBonusLevel)
			AddButton(Strings.GetString("Quit"), Singleton.UI.PopupManager.ShowQuitConfirmationPopup);
		
		Destroy(Title.gameObject);
		// Height is one spacing plus one button and one spacing per entry; with 4 buttons 20 high,
		// (6 + 20) * 4 + 6 = 110.
		float height =  (spacingY + Button.height)  * _buttonsCount + spacingY;
		ButtonsGrid.Height = height;
		ButtonsGrid.UpdateLayout();
		UIExpandSprite back = GetComponentInChildren<UIExpandSprite>();
		back.SetSize(back.DesiredWidth, height + spacingY * 2f);
		HoneyAlign.UpdateAlignment();
			
		if (isGameScene && Scene.Mission.GetCurrentTask() != null) {
	        MissionInfo.Text = Scene.Mission.GetCurrentTask().GetText();
		} else {
	        MissionInfo.Text = string.Empty;
		}

		base.Start();
	}
	
    void Update()
    {	
    }
	
	void AddButton(string text, Action action)
	{
		// The first call uses the template itself and later calls clone it, so the template must
		// still exist, and _buttonsCount decides which case applies.
		UIButton button = Button;
		if (_buttonsCount > 0)
		{
			button = ((GameObject)Instantiate(Button.gameObject)).GetComponent<UIButton>();
			button.spriteText.isClone = true;
		}
		ButtonsGrid.AddItem(button.gameObject, 0, _buttonsCount);
		button.spriteText.Text = text;
		GUIUtils.HookButton(button, () => {
			Close();
			action();
		});
		// Copies the index so each closure keeps its own button number rather than the shared
		// counter.
		int buttonNum = _buttonsCount;
		GUIUtils.HookButton(button, () => Magic(buttonNum), POINTER_INFO.INPUT_EVENT.RELEASE_OFF, true);
		_buttonsCount++;
	}
	
	void Magic(int buttonNum)
	{
		// A gap of more than one second starts a new sequence; with 3 buttons, indices 0, 1 and 2
		// must all be collected.
		if (Time.realtimeSinceStartup - _lastMagic > 1f)
		{
			_buttons.Clear();
		}
		_lastMagic = Time.realtimeSinceStartup;
		_buttons.Add(buttonNum);
		if (_buttons.Count == _buttonsCount)
		{
			Close();
			Singleton.UI.ShowSecretWindow();
		}
	}
}
