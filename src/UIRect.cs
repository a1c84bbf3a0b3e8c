/// <summary>
/// A plain mutable rectangle holding position and size as public floats. The default constructor
/// zeros all four, and Set, SetPosition and SetSize overwrite them in groups.
/// </summary>
public class UIRect
{
	public UIRect()
	{
		Set(0, 0, 0, 0);
	}
	
	public UIRect(float x, float y, float width, float height)
	{
		Set(x, y, width, height);
	}
	
	public void Set(float x, float y, float width, float height)
	{
		m_x = x;
		m_y = y;
		m_width = width;
		m_height = height;
	}

	public void SetPosition(float x, float y)
	{
		m_x = x;
		m_y = y;
	}
	
	public void SetSize(float width, float height)
	{
		m_width = width;
		m_height = height;
	}

	public float m_x;
	public float m_y;
	public float m_width;
	public float m_height;
}
