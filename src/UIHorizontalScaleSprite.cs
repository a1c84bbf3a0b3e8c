/*
 * Builds a three-part horizontal sprite from 8 vertices in four bottom/top columns: a left border,
 * a stretchable centre and a right border. Init creates the mesh with UVs fixed from the initial
 * layout. UpdateSize then sets the total width, either as a fixed value or as a percent of the UI
 * camera's view. Each width change copies the base vertices, recomputes their x values and
 * re-applies alignment. Right alignment shifts everything left by the total width, so the pivot
 * sits at the right edge.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("UI/UIHorizontalScaleSprite")]
public class UIHorizontalScaleSprite : MonoBehaviour {
	private const int _numVertices = 8;
	private const int _numTriangles = 6;
	private const int _numLines = 4;
	private const int _numSections = 3;
	
	public  enum SizeMode  {FIXED, PERCENT}
	public  enum AlignType {Left, Right}
	
	public SizeMode Mode;
	public float ScreenWidth;
	
	public float BorderLeft = 5;
	public float BorderRight = 5;
		
	public float Width;
	public float Height;
	
	public Vector2 TextureScale = new Vector2(1, 1);

	/// <summary>
	/// Width of the stretchable middle. SetWidth returns early when it is unchanged.
	/// </summary>
	private float CenterWidth;
	public AlignType Align;
	
	private Vector3[] _vertices = null;
    private Vector3[] _cachedVertices;
	private Mesh _mesh = null;
	/// <summary>
	/// Borders plus centre, refreshed by each CalculateAlign call.
	/// </summary>
	private float _totalWidth;
	
	private void Awake () {
		Init();
	}
	
	public float GetTotalWidth() { return _totalWidth; }
	
	void Init () {
		_mesh = CreateMesh();
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		meshFilter.mesh = _mesh;
		UpdateSize();
	}
	
	void UpdateSize() {
		Camera uiCamera = GUIUtils.UICamera();
		if( uiCamera ) {
			if(Mode == SizeMode.PERCENT) {
				// -2 times the world point of the screen's bottom-left corner equals the view size
				// when the camera is centred on the origin. For example, a corner at (-5,-3) gives
				// 10 by 6, and ScreenWidth 50 then gives 5.
				Vector3 worldSize = -2 * uiCamera.ScreenToWorldPoint(Vector2.zero);
				SetTotalWidth(worldSize.x * ScreenWidth / 100);
			}
			else
				SetTotalWidth(ScreenWidth);
		}
	}
	
   public void SetWidth(float width) {
        if (CenterWidth == width) {
           return;
        }
		
		CenterWidth = width;
		
        // Starts from the base vertices so the y values survive, then CalculateVertices rewrites
        // every x.
        _vertices.CopyTo(_cachedVertices, 0);
        CalculateVertices(_cachedVertices, width);
		CalculateAlign(_cachedVertices);
		
        _mesh.vertices = _cachedVertices;
    }
	
	public void SetTotalWidth(float width) {
		// For example, a total of 100 with borders of 5 and 5 leaves a centre of 90. A negative
		// result clamps to 0, so the borders never shrink.
		width -= BorderLeft + BorderRight;
		
		if(width < 0)
			width = 0;
		
		SetWidth(width);
	}
	
	void CalculateAlign(Vector3[] vertices) {
		_totalWidth = CenterWidth + BorderLeft + BorderRight;
		if(Align == AlignType.Right)
		{
			int count = vertices.Length;
			for(int i = 0; i < count; i++)
				vertices[i].x -= _totalWidth;
		}
	}
	
	void CalculateVertices(Vector3[] vertices, float width) 
	{
		// Only x is written. Columns 0/1 are the left edge, 2/3 the end of the left border, 4/5
		// the end of the centre and 6/7 the right edge.
		vertices[0].x = 0;
		vertices[1].x = 0;

		vertices[2].x = vertices[0].x + BorderLeft;
		vertices[3].x = vertices[1].x + BorderLeft;

		vertices[4].x = vertices[2].x + width;
		vertices[5].x = vertices[3].x + width;
		
		vertices[6].x = vertices[4].x + BorderRight;
		vertices[7].x = vertices[5].x + BorderRight;
	}

	Mesh CreateMesh() 
	{
		CenterWidth = Width; 

		int[] triangles = new int[_numSections * 6];
	    Vector2[] uvs = new Vector2[_numVertices];
		_vertices = new Vector3[_numVertices];
        _cachedVertices = new Vector3[_numVertices];
		
		// Even indices are bottom vertices (y 0) and odd indices are top vertices (y Height).
		for (int i=0; i<_numLines; i++)
		{
			int idx = i * 2;
			_vertices[idx].x = 0;
			_vertices[idx].y = 0;
			_vertices[idx].z = 0;
			
			_vertices[idx + 1].x = 0;
			_vertices[idx + 1].y = Height;
			_vertices[idx + 1].z = 0;
		}
		
		CalculateVertices(_vertices, CenterWidth);
		
		float TotalWidth = CenterWidth + BorderLeft + BorderRight;
		float TotalHeight = Height;
		
		// With zero size the uvs stay at zero instead of dividing by zero.
		if( TotalWidth * TotalHeight != 0 )
		{
			// A scale of 2 makes u span only 0 to 0.5 across the sprite.
			TotalWidth *= TextureScale.x;
			TotalHeight *= TextureScale.y;
			for( int i=0; i<_numVertices; i++ )
			{
				uvs[i].x = _vertices[i].x / TotalWidth;
				uvs[i].y = _vertices[i].y / TotalHeight;
			}
		}
		
		// Alignment runs after the UVs so they are taken from unshifted x values starting at 0.
		CalculateAlign(_vertices);

		//  C  D
		//
		//  A  B
		
		for (int i=0; i<_numSections; i++)
		{
			// Section i is the quad on vertices 2i to 2i+3.
			int tri = i * 3 * 2;
			int vrt = i * 2;
			
			triangles[tri] = vrt;
			triangles[tri + 1] = vrt + 1;
			triangles[tri + 2] = vrt + 2;

			triangles[tri + 3] = vrt + 2;
			triangles[tri + 4] = vrt + 1;
			triangles[tri + 5] = vrt + 3;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = _vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		
		return mesh;
	}
}
