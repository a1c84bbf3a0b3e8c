// Stand-in for the GUI add-on's UIScrollList (add-on not available here): keeps its items under a mover object,
// lays them out one after another along its orientation and scrolls the mover by a 0..1 position. No clipping.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	public enum ALIGNMENT
	{
		LEFT_TOP,
		CENTER,
		RIGHT_BOTTOM
	}

	public ORIENTATION orientation = ORIENTATION.HORIZONTAL;
	public ALIGNMENT alignment = ALIGNMENT.CENTER;
	public Vector2 viewableArea;
	public float itemSpacing;
	public float extraEndSpacing;
	public bool activateWhenAdding = true;
	/// <summary>
	/// In this stub, clipContents and clipWhenMoving are never read, so items lying outside
	/// viewableArea stay visible; in the add-on, these settings clip the list's items to the
	/// viewable area.
	/// </summary>
	public bool clipContents = true;
	public bool clipWhenMoving;
	public bool positionItemsImmediately = true;

	readonly List<IUIListObject> m_items = new List<IUIListObject>();
	Transform m_mover;
	float m_scrollPos;
	float m_contentLength;
	bool m_controlIsEnabled = true;

	float m_scrollFrom;
	float m_scrollTo;
	float m_scrollStart;
	float m_scrollDuration;
	bool m_scrolling;

	public static UIScrollList Create(string name, Vector3 pos)
	{
		GameObject go = new GameObject(name);
		go.transform.position = pos;
		return go.AddComponent<UIScrollList>();
	}

	/// <summary>
	/// In this stub, the flag is only stored and read back, because no touch or drag input ever
	/// reaches the list. In the add-on, turning it off makes the list ignore input such as drag
	/// scrolling.
	/// </summary>
	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public float ScrollPosition
	{
		get { return m_scrollPos; }
		set { ScrollListTo(value); }
	}

	Transform Mover
	{
		get
		{
			if (m_mover == null)
			{
				GameObject go = new GameObject("Mover");
				m_mover = go.transform;
				m_mover.parent = transform;
				m_mover.localPosition = Vector3.zero;
			}
			return m_mover;
		}
	}

	public void AddItem(GameObject item)
	{
		AddItem(item.GetComponent(typeof(IUIListObject)) as IUIListObject);
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, m_items.Count);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		position = Mathf.Clamp(position, 0, m_items.Count);
		m_items.Insert(position, item);
		item.transform.parent = Mover;
		if (activateWhenAdding)
			item.gameObject.SetActiveRecursively(true);
		if (positionItemsImmediately)
			PositionItems();
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < m_items.Count ? m_items[index] : null;
	}

	public void RemoveItem(int index, bool destroy)
	{
		if (index < 0 || index >= m_items.Count)
			return;
		IUIListObject item = m_items[index];
		m_items.RemoveAt(index);
		Release(item, destroy);
		if (positionItemsImmediately)
			PositionItems();
	}

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in m_items)
			Release(item, destroy);
		m_items.Clear();
		m_scrollPos = 0f;
		m_scrolling = false;
		PositionItems();
	}

	void Release(IUIListObject item, bool destroy)
	{
		if (destroy)
			Destroy(item.gameObject);
		else
			item.transform.parent = null;
	}

	public void ScrollListTo(float pos)
	{
		m_scrolling = false;
		m_scrollPos = Mathf.Clamp01(pos);
		PositionItems();
	}

	// Brings the item's centre to the middle of the viewable area, over duration seconds (real time).
	public void ScrollToItem(int index, float duration)
	{
		if (index < 0 || index >= m_items.Count)
			return;
		PositionItems();
		float start = 0f;
		for (int i = 0; i < index; i++)
			start += Length(m_items[i]) + itemSpacing;
		float range = m_contentLength - ViewLength;
		float target = range > 0f ? Mathf.Clamp01((start + Length(m_items[index]) * 0.5f - ViewLength * 0.5f) / range) : 0f;
		if (duration <= 0f)
		{
			ScrollListTo(target);
			return;
		}
		m_scrollFrom = m_scrollPos;
		m_scrollTo = target;
		m_scrollStart = Time.realtimeSinceStartup;
		m_scrollDuration = duration;
		m_scrolling = true;
	}

	public void LateUpdate()
	{
		if (m_scrolling)
		{
			float t = Mathf.Clamp01((Time.realtimeSinceStartup - m_scrollStart) / m_scrollDuration);
			m_scrollPos = Mathf.Lerp(m_scrollFrom, m_scrollTo, t);
			m_scrolling = t < 1f;
		}
		PositionItems();
	}

	bool Vertical
	{
		get { return orientation == ORIENTATION.VERTICAL; }
	}

	float ViewLength
	{
		get { return Vertical ? viewableArea.y : viewableArea.x; }
	}

	float Length(IUIListObject item)
	{
		return Vertical ? item.TopLeftEdge.y - item.BottomRightEdge.y : item.BottomRightEdge.x - item.TopLeftEdge.x;
	}

	// Items follow each other from the top (vertical) or the left (horizontal), centred across; content shorter
	// than the view is placed by the alignment. The mover is shifted by the scroll position.
	void PositionItems()
	{
		float content = 0f;
		foreach (IUIListObject item in m_items)
			content += Length(item);
		if (m_items.Count > 1)
			content += itemSpacing * (m_items.Count - 1);
		content += extraEndSpacing;
		m_contentLength = content;

		float view = ViewLength;
		float cursor = 0f;
		if (content < view)
		{
			if (alignment == ALIGNMENT.CENTER)
				cursor = (view - content) * 0.5f;
			else if (alignment == ALIGNMENT.RIGHT_BOTTOM)
				cursor = view - content;
		}

		foreach (IUIListObject item in m_items)
		{
			Vector2 tl = item.TopLeftEdge;
			Vector2 br = item.BottomRightEdge;
			float z = item.transform.localPosition.z;
			if (Vertical)
				item.transform.localPosition = new Vector3(-(tl.x + br.x) * 0.5f, view * 0.5f - cursor - tl.y, z);
			else
				item.transform.localPosition = new Vector3(-view * 0.5f + cursor - tl.x, -(tl.y + br.y) * 0.5f, z);
			cursor += Length(item) + itemSpacing;
		}

		float offset = Mathf.Max(0f, content - view) * m_scrollPos;
		Mover.localPosition = Vertical ? new Vector3(0f, offset, 0f) : new Vector3(-offset, 0f, 0f);
	}
}
