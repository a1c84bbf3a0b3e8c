/*
 * Fades an object and its active children between two alpha values by writing the eased alpha into
 * every sprite, packable and text colour found beneath it. The component lists are gathered on the
 * first SetAlpha after each Run and reused for the rest of that run, so children added mid-fade
 * are not touched. When AllowHide is on, renderers are switched off once alpha is near zero, so
 * faded-out screens stop drawing.
 */
using UnityEngine;

public class UIAnimationAlpha : UIAnimation 
{
    public float From = 1;
    public float To = 0;
    public bool AllowHide = true;
	
	private Renderer[]		renderers;
	private SpriteRoot[]	spriteRoots;
	private SimpleSprite[]	simpleSprites;
	private UIPackable[]	uiPackables;
	private SpriteText[]	spriteTexts;
    private bool _precached = false;
	
    public UIAnimationAlpha Setup(float from, float to, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType, bool allowHide) {
        From = from;
        To = to;
        AllowHide = allowHide;
        return Setup(delay, duration, interpolatorType) as UIAnimationAlpha;
    }
    
    public UIAnimationAlpha Setup(float from, float to, float delay, float duration, EZAnimation.EASING_TYPE interpolatorType) { 
        return Setup(from, to, delay, duration, interpolatorType, true);
    }
    
    protected override void Run()
    {
        // Clearing the flag forces a fresh lookup, which happens right away because base.Run calls
        // UpdateAnimation immediately.
        _precached = false;
        base.Run();
    }
    
    void PrecacheComponents()
    {
        if (_precached)
            return;
        
        // Passing false leaves out inactive children, so anything inactive at lookup time keeps
        // its alpha.
        renderers		= GetComponentsInChildren<Renderer>(false);
        spriteRoots		= GetComponentsInChildren<SpriteRoot>(false);
        simpleSprites	= GetComponentsInChildren<SimpleSprite>(false);
        uiPackables		= GetComponentsInChildren<UIPackable>(false);
        spriteTexts		= GetComponentsInChildren<SpriteText>(false);
        _precached = true;
    }
    
	public override void Finish()
	{
		//set aplha to what it should be prior to closing out
		SetAlpha(To);
		
		base.Finish();
	}
	
	protected override void UpdateAnimation()
	{
		// The third argument is the change, not the end value. From 1 and To 0 pass -1, so the
		// curve runs from 1 down to 0.
		SetAlpha(_interpolator(_time, From, To - From, Duration));
	}
	
	private void SetAlpha(float a)
	{
		PrecacheComponents();
		float newAlpha = Mathf.Clamp01(a);
		// Any alpha at or below 0.001 counts as hidden. Renderers are re-enabled as soon as alpha
		// rises above that, so a later fade-in restores what a fade-out hid.
		bool hideOb = newAlpha <= 0.001f;
		
		
		if (AllowHide)
		{
			// for cases where we animate out screens
	        foreach (Renderer rend in renderers) {
	            if (rend == null)
	                continue;
				
				rend.enabled = ! hideOb;		
	        }			
		}		
		
        // Each loop skips entries destroyed since the lookup and replaces only alpha, keeping the
        // existing RGB.
        foreach (SpriteRoot root in spriteRoots) {
            if (root == null)
                continue;
			
			Color c = root.Color;
			c.a = newAlpha;
			root.SetColor(c);
        }		

        foreach (SimpleSprite ss in simpleSprites) {
            if (ss == null)
                continue;
			
			Color c = ss.Color;
			c.a = newAlpha;
			ss.SetColor(c);
        }		

        foreach (UIPackable pack in uiPackables) {
            if (pack == null)
                continue;
			
			Color c = pack.Color;
			c.a = newAlpha;
			pack.Color = c;
        }		
	
        foreach (SpriteText text in spriteTexts) {
            if (text == null)
                continue;
			
			Color c = text.Color;
			c.a = newAlpha;
			text.Color = c;
        }		
	}
}
