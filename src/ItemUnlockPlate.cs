/*
 * Fills an unlock plate with an item's localized name and icon, widening the icon to the texture's
 * aspect ratio: 256x128 at height 40 gives width 80.
 */
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using UnityEngine;

public class ItemUnlockPlate : MonoBehaviour
{
	public UISingleSprite	Icon;
	public SpriteText		Name;
	public UIButton			Button;

	void Awake()
	{
	}
	
	public void Init( CommonShopItem item )
	{
		Texture2D img = AssetBundles.Load( item.image ) as Texture2D;
		float k = (float)img.width / (float)img.height;
		
		Icon.width = Icon.height * k;
		Icon.SetTexture( img );
		
		Name.Text = Strings.GetString( item.nameId );
	}
}
