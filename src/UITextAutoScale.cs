/*
 * Shrinks the SpriteText on this object once, on its first frame, so its text fits within MaxWidth
 * and MaxHeight; it never enlarges the text.
 */
using UnityEngine;
 
/// <summary>
/// Attach to sprite text. 
/// </summary>
public class UITextAutoScale : MonoBehaviour {
    SpriteText _spriteText;
    
    public float MaxWidth = 1000;
    public float MaxHeight = 1000;

    void Awake()
    {
        _spriteText = GetComponent<SpriteText>();    
    }
    
    void Update()
    {
        float scale = 1;
        // The scale is the smallest of 1 and both ratios. For example, a total width of 1200
        // against a MaxWidth of 1000 gives about 0.83.
        scale = Mathf.Min(scale, MaxWidth / _spriteText.TotalWidth);
        scale = Mathf.Min(scale, MaxHeight / _spriteText.BaseHeight);
      
        
        if(scale < 1)
        {
            _spriteText.SetCharacterSize(_spriteText.characterSize * scale);            
        }

        // Removing itself after one frame means later text changes are not rescaled.
        Destroy(this);
    }
}
