using UnityEngine;

/// <summary>
/// Keeps its object at a side or corner of the screen (the UI camera's view, ScreenWidth x
/// ScreenHeight GUI units), plus m_margin. Realigns every frame and on UpdateAlignment; depth is left
/// as it is.
/// </summary>
public class UIAlign : MonoBehaviour
{
	public enum Horizontal
	{
		Left,
		Center,
		Right
	}

	public enum Vertical
	{
		Top,
		Center,
		Bottom
	}

	public enum Mode
	{
		Screen
	}

	public Horizontal m_horizontal = Horizontal.Center;
	public Vertical m_vertical = Vertical.Center;
	public Mode m_mode = Mode.Screen;
	public Vector2 m_margin;

	private void Start()
	{
		UpdateAlignment();
	}

	private void LateUpdate()
	{
		UpdateAlignment();
	}

	public void UpdateAlignment()
	{
		Vector3 center = Vector3.zero;
		Camera cam = UIManager.Exists() ? GUIUtils.UICamera() : null;
		if (cam != null)
		{
			center = cam.transform.position;
		}
		float halfWidth = GUIUtils.ScreenWidth() * 0.5f;
		float halfHeight = GUIUtils.ScreenHeight() * 0.5f;

		float x = center.x + m_margin.x;
		if (m_horizontal == Horizontal.Left)
			x -= halfWidth;
		else if (m_horizontal == Horizontal.Right)
			x += halfWidth;

		float y = center.y + m_margin.y;
		if (m_vertical == Vertical.Top)
			y += halfHeight;
		else if (m_vertical == Vertical.Bottom)
			y -= halfHeight;

		transform.position = new Vector3(x, y, transform.position.z);
	}
}
