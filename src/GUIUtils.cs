/*
 * Shared helpers for the sprite-based UI: a virtual screen 200 units tall whose width follows the
 * aspect ratio, lookup of the UI camera, button hooks that fire only on a release that follows a
 * press of the same button, add-or-destroy toggles for blocking and blinking, bulk control of
 * UIAnimation components under a GameObject, and price strings with currency symbols. All state is
 * static: the cached camera, the global InputEnabled switch and the last pressed button, which
 * ClearCaches resets.
 */
using System;
using UnityEngine;

public static class GUIUtils
{
	public const float EZ_CAMERA_SIZE = 100f; //hardset known value

	/**
	 * The position for all GUIObjects. -5 is rather high.
	 */
	public static Vector3 PositionOverAll = new Vector3(0, 0, -5);
	public delegate void ButtonActionDelegate();
	public static Camera _uiCamera = null;	
	public static bool InputEnabled = true;

	public static Color ColorGreenUI = new Color(68f/255,213f/255,68f/255);
	public static Color ColorGreyUI = new Color(132f/255,132f/255,132f/255);
	
	public static Color ColorYellowHard = new Color(220f/255, 186f/255, 17f/255);
	
	public static Color ColorBlueTitle = new Color(162f/255, 177f/255, 255f/255);
	public static Color ColorYellowTitle = ColorYellowHard;

	public static string HardCurrencySymbol = "^";
	public static string SoftCurrencySymbol = "@";

	/// <summary>
	/// Width over height in real pixels; multiplying by 1.0f avoids integer division.
	/// </summary>
	public static float Aspect() 
	{ 
		return Screen.width * 1.0f / Screen.height;
	}

	/// <summary>
	/// Fixed virtual height that ScreenWidth and Pixels2GUIUnits scale from.
	/// </summary>
	public static float ScreenHeight() {
		return 200f;
	}

	public static float ScreenWidth() 
	{
		return ScreenHeight() * Aspect();
	}

	/// <summary>
	/// Maps pixels on a 1280-tall reference to GUI units; e.g. 640 pixels gives 640 * 200 / 1280 =
	/// 100.
	/// </summary>
	public static float Pixels2GUIUnits(float pixels) 
	{
		return pixels * ScreenHeight()/1280;
	}

	/// <summary>
	/// Caches the first camera registered with UIManager; with none registered it returns null
	/// without caching, so a later call tries again.
	/// </summary>
	public static Camera UICamera() 
	{
		if (_uiCamera == null) 
		{
			EZCameraSettings[] uiCams = UIManager.instance.uiCameras;
			if (uiCams.Length == 0)
				return null;
			_uiCamera = uiCams[0].camera;
		}
		return _uiCamera;
	}
	
	/// <summary>
	/// Passes false for addDelegate, so it replaces the button's input delegate instead of adding
	/// to it.
	/// </summary>
	public static void OverHookButton(UIButton button, ButtonActionDelegate actionDelegate)
	{
		HookButton(button, actionDelegate, POINTER_INFO.INPUT_EVENT.RELEASE, false);
	}

	public static void HookButton(UIButton button, ButtonActionDelegate actionDelegate)
	{
		HookButton(button, actionDelegate, POINTER_INFO.INPUT_EVENT.RELEASE, true);
	}

	public static void HookButton(UIButton button, ButtonActionDelegate actionDelegate, bool playSound)
	{
		HookButton(button, actionDelegate, POINTER_INFO.INPUT_EVENT.RELEASE, true, playSound);
	}

	public static void HookButton(UIButton button, ButtonActionDelegate actionDelegate, POINTER_INFO.INPUT_EVENT inputEvent, bool addDelegate)
	{
		HookButton(button, actionDelegate, inputEvent, addDelegate, true);
	}
	/// <summary>
	/// Button that last got a PRESS; shared by every hooked button, so a release only runs the
	/// action of the button the press began on.
	/// </summary>
	private static UIButton _lastPressedButton;

    public static void ClearCaches()
    {
	    _lastPressedButton = null;
    }

    /// <summary>
    /// TAP counts as RELEASE. The action runs only when the event matches inputEvent, this button
    /// was pressed last, Loading is ready and InputEnabled is set; e.g. if button A was pressed
    /// last, a RELEASE reaching B's delegate does nothing.
    /// </summary>
    public static void HookButton(UIButton button, ButtonActionDelegate actionDelegate, POINTER_INFO.INPUT_EVENT inputEvent, bool addDelegate, bool playSound)
	{
		EZInputDelegate inputDelegate = delegate(ref POINTER_INFO ptr) {
			POINTER_INFO.INPUT_EVENT repEvt = ptr.evt;
			if(repEvt == POINTER_INFO.INPUT_EVENT.TAP) {
				repEvt = POINTER_INFO.INPUT_EVENT.RELEASE;
			} else if(repEvt == POINTER_INFO.INPUT_EVENT.PRESS) {
				_lastPressedButton = button;
			}
			if (repEvt == inputEvent && _lastPressedButton == button && Loading.IsReady && InputEnabled) {
				if (playSound) {
					SoundManager.Play("UI/generic_button_tap", false);	
				}				
				actionDelegate();
			}		
		};
		// Adding chains onto delegates already on the button; setting replaces them.
		if (addDelegate) {
	      	button.AddInputDelegate(inputDelegate);
		} else {
	      	button.SetInputDelegate(inputDelegate);
		}
	}
	/// <summary>
	/// Removes every occurrence of Screen from the full type name, namespace included; e.g.
	/// MainMenuScreen gives MainMenu.
	/// </summary>
	public static string GetScreenName(Type screenType)
	{
		return screenType.ToString().Replace("Screen",string.Empty);
	}
	public static string GetScreenName<TScreen>()
	{
		return GetScreenName(typeof(TScreen));
	}
	/// <summary>
	/// Parents before zeroing localPosition, so the instance lands on the parent's origin.
	/// </summary>
	public static GameObject SpawnChildPrefab(Transform parent, GameObject prototype) {
		GameObject obj = GameObject.Instantiate(prototype) as GameObject; 
		obj.transform.parent = parent;
		obj.transform.localPosition = Vector3.zero;
		return obj;
	}

	/// <summary>
	/// Component-wise maximum width and height over every SpriteRoot below go, inactive ones
	/// included; z stays 0, and with no SpriteRoot the result is zero.
	/// </summary>
	public static Vector3 FindSizeOfGameObjectUsingSpriteRoot(GameObject go)
	{
		Vector3 res = Vector3.zero;

		SpriteRoot[] roots = go.transform.GetComponentsInChildren<SpriteRoot>(true);
		foreach (var spriteRoot in roots) {
			res = Vector3.Max(new Vector3 (spriteRoot.width, spriteRoot.height, 0), res);
		}

		return res;
	}

	/// <summary>
	/// Adds a UIButtonBlocker once and reuses it; unblocking destroys the component rather than
	/// calling SetBlock(false).
	/// </summary>
	public static void BlockButton(UIButton button, bool block) {
		UIButtonBlocker blocker = button.gameObject.GetComponent<UIButtonBlocker>();
		if(block) {
			if(blocker == null) {
				blocker = button.gameObject.AddComponent<UIButtonBlocker>();
			}
			blocker.SetBlock(true);
 		} else {
			GameObject.Destroy(blocker);
		}
	}

	/// <summary>
	/// Same add-or-reuse pattern; an existing blinker just gets the new color.
	/// </summary>
	public static void BlinkSprite(SpriteRoot sprite, bool blink, Color color) {
		UISpriteBlinker blocker = sprite.gameObject.GetComponent<UISpriteBlinker>();
		if(blink) {
			if(blocker == null) {
				blocker = sprite.gameObject.AddComponent<UISpriteBlinker>();
			}
			blocker.BlinkColor = color;
		} else {
			GameObject.Destroy(blocker);
		}
	}
	
	public static void FinishAllAnimations(GameObject go)
	{
		Array.ForEach
		(
			go.GetComponentsInChildren<UIAnimation>(true),
			c => c.Finish()
		);
	}

	public static void PrintAllAnimations(GameObject go)
	{		
		Array.ForEach
		(
			go.GetComponentsInChildren<UIAnimation>(true),
			c => Debug.Log(go.name + " - " + c, go)
		);
	}

	public static void PauseAllAnimations(GameObject go)
	{
		Array.ForEach
		(
			go.GetComponentsInChildren<UIAnimation>(true),
			c => c.enabled = false
		);
	}

	public static void ResumeAllAnimations(GameObject go)
	{
		Array.ForEach
		(
			go.GetComponentsInChildren<UIAnimation>(true),
			c => c.enabled = true
		);
	}

	/// <summary>
	/// Starts every UIAnimation below go and returns when the last ends; e.g. Delay/Duration pairs
	/// 0.2/0.5 and 0/0.6 give 0.7.
	/// </summary>
	public static float RunAllAnimations(GameObject go)
	{
		float totalDuration = 0;
		Array.ForEach
		(
			go.GetComponentsInChildren<UIAnimation>(true),
			c => 
			{
				totalDuration = Mathf.Max(totalDuration, c.Delay + c.Duration);
				c.RunAnimation();
			}
		);
		return totalDuration;
	}

    public static void ResizeTip(TutorialTip tip)
    {
    }

	public static void SetTip(TutorialTip tip, string message, float z) 
	{
		// Places the tip left of center by 8.2% of the virtual width at a fixed height; e.g.
		// aspect 1.5 gives width 300 and x -24.6.
		tip.SetTip(message, new Vector3(ScreenWidth()*(-0.082f), -88.5f, z));
	}

	//Prevents ReEnabling button before it's CloseAnimation is totally finished
	public static void DelayButtonFunctionality(UIButton button, float delay) {
		// The first callback disables the button and the last re-enables it, with delay passed to
		// Charge.
		button.gameObject.AddComponent<RTMiniScript>().Charge(delay, null, 
			script => button.controlIsEnabled = false, null,
			script => button.controlIsEnabled = true);
	}
	
	/// <summary>
	/// These names must match the properties the highlight shader declares.
	/// </summary>
	public static void SetupUIHighlightShader(Material material, float multiplier, float duration,
			float blinkDuration, Color color) {							
		material.SetFloat("_Multiplier", multiplier);
		material.SetFloat("_Duration", duration);
		material.SetFloat("_BlinkDuration", blinkDuration);
		material.SetColor("_Color", color);		
	}
	
	public static Color NewColorWithAlpha(Color c, float alpha) {
		return new Color(c.r, c.g, c.b, alpha);
	}
	
	public static void SetupPriceText(SpriteText text, int price, string currency) {
		text.Text = GetPriceStringForCurrency(price, currency);
	}
	
	/// <summary>
	/// Any currency other than soft, null included, is treated as hard; the symbol and color
	/// lookups below follow the same rule.
	/// </summary>
	public static string GetPriceStringForCurrency(int price, string currency) {
		if(currency == "soft") {
			return FormatSoftCurrencyString(price);
		} else {
			return FormatHardCurrencyString(price);
		}		
	}
	
	public static String GetSymbolForCurrency(String currency) {
		if(currency == "soft") {
			return SoftCurrencySymbol;
		} else {
			return HardCurrencySymbol;
		}
	}
	
	public static Color GetColorForCurrency(String currency) {
		if(currency == "soft") {
			return Color.white;
		} else {
			return ColorYellowHard;
		}
	}
	
	public static string FormatHardCurrencyString(int count) {
		return FormatCurrencyString(count, HardCurrencySymbol, ColorYellowHard);
	}
	
	public static string FormatSoftCurrencyString(int count) {
		return FormatCurrencyString(count, SoftCurrencySymbol);		
	}
	
	public static string FormatCurrencyString(int count, string symbol, Color? color = null) {
		// Symbol, then the color's ToString text when given, then the count with group separators;
		// e.g. 12345 becomes 12,345 in a comma culture, and 0 prints as 0.
		return string.Format("{0}{1}{2:#,###0}", symbol, color != null ? color.ToString() : string.Empty, count);
	}
}
