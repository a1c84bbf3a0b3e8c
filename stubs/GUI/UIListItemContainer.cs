// Stand-in for the GUI add-on's UIListItemContainer (add-on not available here): a list item that groups the sprites
// and texts under it and measures their outer edges in its own space.
using UnityEngine;

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	Vector2 m_topLeft;
	Vector2 m_bottomRight;

	public Vector2 TopLeftEdge
	{
		get { return m_topLeft; }
	}

	public Vector2 BottomRightEdge
	{
		get { return m_bottomRight; }
	}

	// Takes in the sprites and texts now under the item: measures them again.
	public void ScanChildren()
	{
		FindOuterEdges();
	}

	public void FindOuterEdges()
	{
		bool any = false;
		Vector2 min = Vector2.zero, max = Vector2.zero;
		foreach (SpriteRoot s in GetComponentsInChildren<SpriteRoot>(true))
		{
			Vector2 tl = s.TopLeftOffset();
			Include(s.transform, tl, new Vector2(tl.x + s.width, tl.y - s.height), ref any, ref min, ref max);
		}
		foreach (SpriteText t in GetComponentsInChildren<SpriteText>(true))
		{
			Vector2 br = t.BottomRight;
			float h = t.BaseHeight + t.LineSpan * (t.GetDisplayLineCount() - 1);
			Include(t.transform, new Vector2(br.x - t.TotalWidth, br.y + h), br, ref any, ref min, ref max);
		}
		m_topLeft = new Vector2(min.x, max.y);
		m_bottomRight = new Vector2(max.x, min.y);
	}

	void Include(Transform t, Vector2 topLeft, Vector2 bottomRight, ref bool any, ref Vector2 min, ref Vector2 max)
	{
		foreach (Vector2 corner in new Vector2[] { topLeft, bottomRight })
		{
			Vector3 p = transform.InverseTransformPoint(t.TransformPoint(new Vector3(corner.x, corner.y, 0f)));
			if (!any)
			{
				min = max = new Vector2(p.x, p.y);
				any = true;
				continue;
			}
			min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
			max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
		}
	}
}
