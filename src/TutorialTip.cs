/*
 * A tutorial tip label. SetTip shows it, writes the text and moves it to a world position. Show
 * changes the active state only when the requested visibility differs from the cached flag. With
 * AutoDestroy on, the object destroys itself once Singleton.Tutorial is null.
 */
using UnityEngine;

public class TutorialTip : MonoBehaviour
{
	#region Init

	void Awake()
	{
	}

	#endregion
	
	//======================================
	
	/// <summary>
	/// Sets the tip of the circular arrow.
	/// </summary>
	/// <param name="tip">Tip.</param>
	/// <param name="pos">Position.</param>
	public void SetTip(string tip, Vector3 pos)
	{
		Show(true);
		Text.Text = tip;
		transform.position = pos;
	}
	
	public void Hide()
	{
		Show(false);
	}
	
	public void Show(bool show)
	{
		// The flag starts true, so Show(true) does nothing until a Hide has run, even if the
		// object starts inactive.
		if (_show == show)
			return;
			
		_show = show;
		
		// Activates or deactivates the whole hierarchy, including Text and Back.
		gameObject.SetActiveRecursively(_show);
	}
	
    void Update()
	{
		if(AutoDestroy && Singleton.Tutorial == null)
		{
			Destroy(gameObject);
		}
	}
	
	//======================================
	
	public SpriteText Text;
	public UIExpandSprite Back;
	public bool AutoDestroy = true;
	
	//======================================
	
	bool _show = true;
}
