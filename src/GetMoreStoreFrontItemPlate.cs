/*
 * Shows two fixed store entries that open more games and free gold through the app. The item
 * passed to Init is ignored, and both icons are loaded from fixed asset paths in LateInit.
 */
using UnityEngine;
using Zenmetor.GUICore;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using Zenmetor.Localization.messages;

public class GetMoreStoreFrontItemPlate : StoreFrontItem
{
	public UIButton GamesButton;
	public UIButton GoldButton;
	
	public UISingleSprite GamesIcon;
	public UISingleSprite GoldIcon;
	
	protected virtual void Awake()
	{
		GUIUtils.HookButton(GamesButton, App.Instance.GetMoreGames);
		GUIUtils.HookButton(GoldButton, App.Instance.GetFreeGold);
		
		Destroy(GamesButton.renderer);
		Destroy(GoldButton.renderer);
		
		// Without PlayHaven, the games entry is dimmed, blocked and stripped of its label.
		if (!QualitySetter.PlayHavenEnabled)
		{
			GamesIcon.Color = new Color(0.2f, 0.2f, 0.2f, 0.2f);
			GUIUtils.BlockButton(GamesButton, true);
			Destroy(GamesButton.GetComponentInChildren<SpriteText>().gameObject);
		}
	}
	
	public override void Init(ShopConfigItem item)
	{ }
	
	protected override void LateInit()
	{
		GoldIcon.SetTexture(AssetBundles.Load("Assets/UI/Shop/IAPs/gold_01.png") as Texture2D);
		GamesIcon.SetTexture(AssetBundles.Load("Assets/UI/Shop/Special/gamepad.png") as Texture2D);
	}
}
