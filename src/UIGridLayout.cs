/*
 * Places child transforms on a grid centred on this object and sized Width by Height. AddItem
 * reparents the item, records its cell, grows the row and column counts to cover the largest
 * index, then relays out every cell. Items added earlier therefore move when the grid grows.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGridLayout : MonoBehaviour
{
	#region Public Properties

	public float Width;
	public float Height;
	
	#endregion
	
	#region Public methods

	public void AddItem(GameObject item, int col, int row)
	{
		AddItem(item.transform, col, row);
	}
	
	public void AddItem(Transform item, int col, int row)
	{
		item.parent = transform;
		
		Cell c = new Cell();
		c.obj = item;
		c.row = row;
		c.col = col;
		
		// Counts only grow; nothing here removes cells or shrinks the grid.
		_rowCount = Mathf.Max(_rowCount, row + 1);
		_colCount = Mathf.Max(_colCount, col + 1);
		
		_cells.AddLast(c);
		
		UpdateLayout();
	}
	
	#endregion
	
	//======================================
	
	#region Update

	public void UpdateLayout()
	{
		foreach (var c in _cells)
		{
			float colSize = Width / _colCount;
			float rowSize = Height / _rowCount;
			
			// Cell centres are offset by half the size: Width 300 with 3 columns puts col 0 at
			// -100 and col 2 at 100.
			float x = colSize * (c.col + .5f) - Width * .5f;
			float y = rowSize * (c.row + .5f) - Height * .5f;
			
			// y is negated so row 0 sits at the top.
			c.obj.localPosition = new Vector3(x, -y, 0);	
		}
	}
	
	#endregion
	
	//======================================
	
	#region Private fields
	
	class Cell
	{
		public int row;
		public int col;
		public Transform obj;
	}
	
	int _colCount;
	int _rowCount;
	LinkedList<Cell> _cells = new LinkedList<Cell>();
	
	#endregion
}
