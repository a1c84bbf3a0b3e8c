// Stand-in for the GUI add-on's SpriteRoot (add-on not available here): holds size, colour, anchor and visibility; draws nothing.
using UnityEngine;

/// <summary>
/// Stores sprite settings in plain fields, and SetColor and SetSize only assign them. TopLeftOffset
/// places the top-left corner from the anchor and size: MIDDLE_CENTER at 4 by 2 gives (-2, 1).
/// GetCenterPoint then adds half the size back, which gives (0, 0).
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public abstract class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT
	}

	public float width;
	public float height;
	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public Color color = Color.white;
	public bool hideAtStart;

	bool m_clipped;
	Rect3D m_clippingRect;

	public ANCHOR_METHOD Anchor
	{
		get { return anchor; }
		set { anchor = value; }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public bool Clipped
	{
		get { return m_clipped; }
		set { m_clipped = value; }
	}

	public Rect3D ClippingRect
	{
		get { return m_clippingRect; }
		set { m_clippingRect = value; }
	}

	public virtual void Start()
	{
		if (hideAtStart)
			Hide(true);
	}

	public void SetColor(Color c)
	{
		color = c;
	}

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public void Hide(bool tf)
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
			r.enabled = !tf;
	}

	// Local offset of the sprite's centre from its transform, given the anchor.
	public Vector3 GetCenterPoint()
	{
		Vector2 tl = TopLeftOffset();
		return new Vector3(tl.x + width * 0.5f, tl.y - height * 0.5f, 0f);
	}

	// Local position of the sprite's top-left corner, given the anchor.
	internal Vector2 TopLeftOffset()
	{
		float x = 0f, y = 0f;
		switch (anchor)
		{
			case ANCHOR_METHOD.UPPER_CENTER: case ANCHOR_METHOD.MIDDLE_CENTER: case ANCHOR_METHOD.BOTTOM_CENTER:
				x = -width * 0.5f; break;
			case ANCHOR_METHOD.UPPER_RIGHT: case ANCHOR_METHOD.MIDDLE_RIGHT: case ANCHOR_METHOD.BOTTOM_RIGHT:
				x = -width; break;
		}
		switch (anchor)
		{
			case ANCHOR_METHOD.MIDDLE_LEFT: case ANCHOR_METHOD.MIDDLE_CENTER: case ANCHOR_METHOD.MIDDLE_RIGHT:
				y = height * 0.5f; break;
			case ANCHOR_METHOD.BOTTOM_LEFT: case ANCHOR_METHOD.BOTTOM_CENTER: case ANCHOR_METHOD.BOTTOM_RIGHT:
				y = height; break;
		}
		return new Vector2(x, y);
	}
}
