/*
 * Loads the mercenary-hiring background texture before base.Awake when
 * Quality.ShowLoadingScreenBackgrounds is set.
 */
using UnityEngine;
using Zenmetor.Localization;

public class MercenaryHiringPopup : UIWindow {
	public UIButton YesButton;
	public SpriteText YesButtonLabel;

	public UIButton NoButton;

	public UISingleSprite BackgroundImage;

	protected override void Awake() {
		if (Singleton.Quality.ShowLoadingScreenBackgrounds) {
			BackgroundImage.SetTexture(Resources.Load("LoadingScreens/MercenaryHiringBg") as Texture2D);
		}
		base.Awake();
	}
}
