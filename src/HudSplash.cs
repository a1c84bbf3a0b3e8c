/*
 * Shows a one-shot splash in one of four screen corners, mirrored by negative scale, then fades it
 * and releases it to the prefab cache. The static CurrentSplashCount counts splashes from Init
 * until their fade ends.
 */
using UnityEngine;

public class HudSplash : MonoBehaviour 
{
	public static int CurrentSplashCount = 0;
	
	private UIAlign _align;
	private PackedSprite _sprite;
	private bool _isRunning;
	
	void Awake()
	{
		_align = GetComponent<UIAlign>();
		_sprite = GetComponent<PackedSprite>();
	}
	
    public void Init(int orientation)
	{
		// Repeat calls while a splash is running are ignored, so the count rises only once per
		// splash.
		if (_isRunning) return; 
		CurrentSplashCount++;
		_isRunning = true;
		
		transform.localPosition = new Vector3(0,0,10);
		
		// Orientation 0 to 3 picks the corner; any other value leaves alignment and scale
		// unchanged. The anchor stays upper-left in every case, and the negative scale flips the
		// sprite around it.
		switch (orientation)
		{
			case 0: // positive val
				_align.m_horizontal = UIAlign.Horizontal.Left;
		    	_align.m_vertical = UIAlign.Vertical.Top;
				_sprite.Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_LEFT;
				transform.localScale = new Vector3(1,1,1);
				break;
			case 1: // pos neg
				_align.m_horizontal = UIAlign.Horizontal.Right;
		    	_align.m_vertical = UIAlign.Vertical.Top;
				_sprite.Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_LEFT;
				transform.localScale = new Vector3(-1,1,1);
				break;
			case 2: // neg neg
				_align.m_horizontal = UIAlign.Horizontal.Right;
		    	_align.m_vertical = UIAlign.Vertical.Bottom;
				_sprite.Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_LEFT;
				transform.localScale = new Vector3(-1,-1,1);
				break;
			case 3: // neg pos
				_align.m_horizontal = UIAlign.Horizontal.Left;
		    	_align.m_vertical = UIAlign.Vertical.Bottom;
				_sprite.Anchor = SpriteRoot.ANCHOR_METHOD.UPPER_LEFT;
				transform.localScale = new Vector3(1,-1,1);
				break;
		}	
		
		_align.UpdateAlignment(); 
		UIAnimationAlpha a = gameObject.AddComponent<UIAnimationAlpha>().Setup(1,0,3f,2f,EZAnimation.EASING_TYPE.BackOut);
		// When the fade finishes, the object returns to the cache and the count drops.
		a.OnFinishDelegate = delegate {
							_isRunning = false;
							Singleton.Cache.PerPrefabCache.Destroy(gameObject);
							CurrentSplashCount--;
						};
		a.RunAnimation();
	}
}
