/*
 * Endless horizontal carousel. Items are parented to a generated mover transform, and dragging
 * moves only the mover's x. UpdateItemsPositions wraps each item around the mover modulo the total
 * length and fades it by its distance from the centre. When no drag is active, Update eases the
 * mover to the nearest ItemWidth multiple, or to a target set by ScrollTo. On release, a drag that
 * moved past MinDragToAutoScroll without changing the current item steps one item in the drag
 * direction, while a tap or a tiny move calls OnTapDelegate. Scrolling works only with two or more
 * items.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UILoopedScrollList : MonoBehaviour, IEZDragDrop, IUIObject
{
	public float ItemWidth;
	public float MinDragToAutoScroll;
	public float MaxDragToConsiderDragAsTap;
    public float FadeOutCoeff = 0.05f;
	
	/// <summary>
	/// Starts as an empty delegate, so it can be invoked without a null check.
	/// </summary>
	public Action OnTapDelegate = delegate {};
	
	public List<GameObject> Items { get { return _items; } }
	
	private List<GameObject> _items = new List<GameObject>();
	private Transform _mover;
	private bool _isDragging;
	private bool _isAutoScrolling;
	private float _autoScrollX;
	private int _indexBeforeScroll;
	private float _posXBeforeScroll;
	private bool _moveEnabled = false;

	private Vector3 _lastPos;
	public virtual void OnInput( POINTER_INFO ptr )
	{

		switch( ptr.evt )
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
            {
				_lastPos = ptr.ray.origin;
				_isDragging = true;
				_isAutoScrolling = false;
				// The starting index and x are kept for the release checks.
				_indexBeforeScroll = GetCurrentItemIndex();
				_posXBeforeScroll = _mover.position.x;
				break;
			}
			
			case POINTER_INFO.INPUT_EVENT.DRAG:
            {
				if(_moveEnabled)
				{
					_mover.Translate(ptr.ray.origin.x-_lastPos.x, 
					                 0f,
					                 0f);
					_lastPos = _lastPos = ptr.ray.origin;
					UpdateItemsPositions();
				}
				break;
			}
			
			case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			{
				_isDragging = false;
				_isAutoScrolling = false;
				// For example, with ItemWidth 10 and MinDragToAutoScroll 2, a +3 drag from 0 keeps
				// the same index, so the list scrolls one item right.
				if(_indexBeforeScroll == GetCurrentItemIndex() &&
					Mathf.Abs(_mover.position.x - _posXBeforeScroll) > MinDragToAutoScroll &&
					_moveEnabled)
				{
					ScrollTo(_mover.position.x > _posXBeforeScroll ? 1 : -1);
				}
				else if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || Mathf.Abs(_mover.position.x - _posXBeforeScroll) < MaxDragToConsiderDragAsTap)
				{
					OnTapDelegate();
				}
				break;
			}
		}
	}
	
	private void Awake()
	{
		_mover = new GameObject("Mover").transform;
		_mover.parent = transform;
		_mover.localPosition = Vector3.zero;
		
		// Adds a hit box ItemWidth square only when none exists.
		if(gameObject.GetComponent<BoxCollider>() == null)
		{
			BoxCollider box = gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(ItemWidth, ItemWidth, 0.1f);
		}
	}
	
	private void Update()
	{
		if(!_isDragging)
		{
			float x = _mover.localPosition.x;
			
			// Nearest snap point. For example, with ItemWidth 10 an x of 13 snaps to 10.
			float diff = Mathf.Round(x/ItemWidth) * ItemWidth;
			if(_isAutoScrolling)
			{
				diff = _autoScrollX;
				// Auto-scroll ends within 0.001 of its target, and normal snapping then holds the
				// position.
				if(Mathf.Abs(x-_autoScrollX) < 0.001f)
					_isAutoScrolling = false;
			}
			
			if(Mathf.Abs(x - diff) > 0.001)
			{
				// Each frame covers deltaTime times 10 of the remaining distance, which is about a
				// sixth at 60 fps.
				_mover.localPosition = new Vector3(Mathf.Lerp(x, diff, Time.deltaTime * 10f), 
				                                   0f,
				                                   0f);
				UpdateItemsPositions ();
			}
		}
	}
	
	public void ScrollTo(int relativeIndex)
	{
		if(_isDragging) return;
		if(!_moveEnabled) return;
		
		float x = _mover.localPosition.x;
		// For example, x 13, ItemWidth 10 and +1 give round(2.3) = 2, so the target is 20.
		_autoScrollX = Mathf.Round(x/ItemWidth + relativeIndex) * ItemWidth;
		_isAutoScrolling = true;
	}
	
	public void AddSceneItem(GameObject item)
	{
		_items.Add(item);
		item.transform.parent = _mover;
		UpdateItemsPositions();
		
		_moveEnabled = _items.Count > 1;
	}
	
	public GameObject GetCurrentItem()
	{
		if (_items.Count == 0) 
		{
			return null;
		}

		return _items[GetCurrentItemIndex ()];
	}

	private int GetCurrentItemIndex()
	{
		if (_items.Count == 0) 
		{
			return -1;
		}

		float fullLength = ItemWidth * _items.Count;
		// The +ItemWidth matches the offset added in UpdateItemsPositions. With 3 items of width
		// 10 and x 0, round(1) gives -1, which wraps to 2, and item 2 does sit at 0.
		float x = _mover.localPosition.x + ItemWidth;
		
		int centralIndex = -Mathf.RoundToInt (x / ItemWidth) % _items.Count;
		// C# % keeps the dividend's sign, so adding Count brings the result into 0..Count-1.
		centralIndex = (centralIndex + _items.Count) % _items.Count;

		return centralIndex;
	}

	private void UpdateItemsPositions ()
	{
		float fullLength = ItemWidth * _items.Count;
		for (int i = 0; i < _items.Count; i++) {
			float localX = ItemWidth * i;			
			if (_items.Count == 1) {
				localX = 0;
			} else {
				// Places each item within (-fullLength+ItemWidth, ItemWidth] of the mover. With 3
				// items of width 10 and mover 0, items 0, 1 and 2 land at 10, -10 and 0.
				localX = localX - Mathf.Ceil ((_mover.localPosition.x + localX) / fullLength) * fullLength + ItemWidth;
			}
			_items [i].transform.localPosition = new Vector3 (localX, 0, 0);

			// Alpha falls linearly with distance from the centre. With 0.05 it reaches 0 at 20
			// units.
			float color = Mathf.Clamp01 (1 - Mathf.Abs ((_mover.localPosition.x + localX) * FadeOutCoeff));
			
			Transform itemTransform = _items[i].transform;
			for(int c = 0; c < itemTransform.GetChildCount(); c++)
			{
				// Near-transparent children are hidden rather than recoloured.
				bool hideChild = color <= 0.001f;
				
				// sprites
				SimpleSprite sprite = itemTransform.GetChild(c).GetComponent<SimpleSprite>();
				if(sprite)
				{
					sprite.Hide(hideChild);
                    if (!hideChild)
                    {
                        sprite.SetColor(new Color(1, 1, 1, color));
                    }
				}
                // ui links
                UIPackable packable = itemTransform.GetChild(c).GetComponent<UIPackable>();
                if (packable)
                {
                    packable.renderer.enabled = !hideChild;

                    if (!hideChild)
                    {
                        Color col = packable.Color;
                        col.a = color;
                        packable.Color = col;
                    }
                }
			}
		}
	}
	
	public void SetCurrentItem(int index)
	{
		if(_items.Count == 0) return;
		// Indices are reversed to match GetCurrentItemIndex. With 3 items, index 0 becomes 2,
		// which gives x 20, and that resolves back to item 0.
		index = _items.Count-Mathf.Clamp(index, 0, _items.Count)-1;
		index = index % _items.Count;
		var x = index * ItemWidth;
		_mover.localPosition = new Vector3(x, 0f, 0f);
		UpdateItemsPositions();
	}
	
	public void Clear() {
		foreach(var item in _items) {
			// Destroys the item objects. The mover's position is not reset.
			UnityEngine.Object.Destroy(item);
		}
		_items.Clear();
		
		_moveEnabled = false;
	}
	
	#region IUIObject implementation
	public object Data { get; set; }
	public virtual bool controlIsEnabled { get; set; }
	public virtual bool DetargetOnDisable { get; set; }
	
	/// <summary>
	/// The list always handles its own input. The delegate, container and drag-drop members below
	/// store nothing and have no effect.
	/// </summary>
	public IUIObject GetControl (ref POINTER_INFO ptr)
	{
		return this;
	}
	
	public virtual IUIContainer Container { get; set; }
	
	public bool RequestContainership (IUIContainer cont)
	{
		return false;
	}
	
	public virtual bool GotFocus ()
	{
		return false;
	}
	
	public virtual void SetInputDelegate (EZInputDelegate del)
	{
	}
	
	public virtual void AddInputDelegate (EZInputDelegate del)
	{
	}
	
	public virtual void RemoveInputDelegate (EZInputDelegate del)
	{
	}
	
	public virtual void SetValueChangedDelegate (EZValueChangedDelegate del)
	{
	}
	
	public virtual void AddValueChangedDelegate (EZValueChangedDelegate del)
	{
	}
	
	public virtual void RemoveValueChangedDelegate (EZValueChangedDelegate del)
	{
	}
	
	#endregion
	
	#region IEZDragDrop implementation
	public LayerMask DropMask { get; set; }
	public bool IsDraggable { get; set; }
	public float DragOffset { get; set; }
	public EZAnimation.EASING_TYPE CancelDragEasing { get; set; }
	public float CancelDragDuration { get; set; }
	public bool IsDragging { get; set; }
	public GameObject DropTarget { get; set; }
	public bool DropHandled { get; set; }
	
	public void DragUpdatePosition(POINTER_INFO ptr)
	{
	}
	
	public void CancelDrag()
	{
	}
	
	public void OnEZDragDrop_Internal (EZDragDropParams parms)
	{
	}
	
	public void AddDragDropDelegate (EZDragDropDelegate del)
	{
	}
	
	public void RemoveDragDropDelegate (EZDragDropDelegate del)
	{
	}
	
	public void SetDragDropDelegate (EZDragDropDelegate del)
	{
	}
	
	public void SetDragDropInternalDelegate (EZDragDropHelper.DragDrop_InternalDelegate del)
	{
	}
	
	public void AddDragDropInternalDelegate (EZDragDropHelper.DragDrop_InternalDelegate del)
	{
	}
	
	public void RemoveDragDropInternalDelegate (EZDragDropHelper.DragDrop_InternalDelegate del)
	{
	}
	
	public EZDragDropHelper.DragDrop_InternalDelegate GetDragDropInternalDelegate ()
	{
		return null;
	}
	#endregion
	
}
