/*
 * Fills a level-up plate through one of four Init overloads: a shop item widget, plain text,
 * uppercased text with an image, or a zombie descriptor whose title depends on IsSpecial and whose
 * header and picture are passed on to the text-and-image overload.
 */
using System;
using System.Globalization;
using UnityEngine;

public class UnlockableContent : MonoBehaviour {
	public SpriteText Title;
	public SpriteText Text;

	public UISingleSprite Image;

	public CommonStoreFrontItemPlate WeaponWidget;

	public void Init(CommonShopItem item) {
		WeaponWidget.Init(item);
	}

	public void Init(string text) {
		Text.Text = text;
	}

	public void Init(string text, string imageResource) {
		// Uppercasing follows the current culture, so the result can vary by device locale.
		Text.Text = text.ToUpper(CultureInfo.CurrentCulture);
		Texture2D texture = Resources.Load(imageResource) as Texture2D;
		// The image keeps its height and takes its width from the texture's aspect ratio; for
		// example, a 400×200 texture with a height of 50 gives a width of 100.
		float aspectRatio = (float) texture.width / texture.height;
		Image.width = Image.height *  aspectRatio;
		Image.SetTexture(texture);
	}

	public void Init(int loadingDescriptorId) {
		// Descriptors with IsSpecial get the boss title; all others get the plain zombie title.
		if (Singleton.GameData.LoadingScreenDescriptors[loadingDescriptorId].IsSpecial) {
			Title.Text = Zenmetor.Localization.Strings.GetString("NEW ZOMBIE BOSS");
		}
		else {
			Title.Text = Zenmetor.Localization.Strings.GetString("NEW ZOMBIE");
		}
		Init(Zenmetor.Localization.Strings.GetString(Singleton.GameData.LoadingScreenDescriptors[loadingDescriptorId].WhiteHeader), Singleton.GameData.LoadingScreenDescriptors[loadingDescriptorId].PicturePath);
	}
}
