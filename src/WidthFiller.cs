/*
 * Sets the sprite on this object to the full screen width at Start, optionally setting its texture
 * to repeat so it tiles instead of stretching.
 */
using UnityEngine;
 
/// <summary>
/// Fills width with sprite 
/// </summary>
public class WidthFiller : MonoBehaviour
{  
    public bool Tile;
    public float TileWidth;
    public float TilingY = 1;
    
    void Start()
    {
        FillWidth();        
    }
    
    void FillWidth()
    {
        if (Tile && TileWidth > 0)
        {
            Renderer renderer = GetComponent<Renderer>();
            
            if (renderer && renderer.material && renderer.material.mainTexture)
            {
                renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
                // The horizontal repeat count is the screen width over TileWidth, for example 960
                // / 64 = 15 tiles, and TilingY sets the vertical repeat.
                renderer.material.mainTextureScale = new Vector2(
                                                             GUIUtils.ScreenWidth() / TileWidth,
                                                             TilingY);
            }
        }

        SpriteRoot root = gameObject.GetComponent<SpriteRoot>();
        // Only the width changes; the height is kept, and this line needs a SpriteRoot on the
        // object.
        root.SetSize(GUIUtils.ScreenWidth(), root.height);
    }
}
