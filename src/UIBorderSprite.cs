public class UIBorderSprite : UIPackable
{
	public float BorderLeft;
	public float BorderRight;

	public void SetWidth(float width)
	{
		Width = width;
		Rebuild();
	}

	// Sets the width of the middle part; the caps are added around it.
	public void SetInternalWidth(float width)
	{
		SetWidth(width + BorderLeft + BorderRight);
	}
}
