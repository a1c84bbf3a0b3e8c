using UnityEngine;

/// <summary>
/// A sprite showing one whole texture; the texture goes to its renderer's material.
/// </summary>
public class UISingleSprite : SpriteRoot
{
	public void SetTexture(Texture2D texture)
	{
		renderer.material.mainTexture = texture;
	}
}
