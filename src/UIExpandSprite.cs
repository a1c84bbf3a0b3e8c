/// <summary>
/// A backdrop sprite stretched to the size asked of it.
/// </summary>
public class UIExpandSprite : UIPackable
{
	public float DesiredWidth;
	public float DesiredHeight;

	protected override void Awake()
	{
		if (DesiredWidth > 0f && DesiredHeight > 0f)
		{
			Width = DesiredWidth;
			Height = DesiredHeight;
		}
		base.Awake();
	}

	public void SetSize(float width, float height)
	{
		DesiredWidth = width;
		DesiredHeight = height;
		Width = width;
		Height = height;
		Rebuild();
	}
}
