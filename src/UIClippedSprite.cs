/*
 * Draws a quad that shows only the UVFrom to UVTo part of the sprite's DefaultUVs rect. While
 * playing, Awake shrinks Width and Height by the same fractions, so the visible part keeps its
 * texel scale. Vertices run top-left, bottom-left, bottom-right, top-right.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class UIClippedSprite : UIPackable
{
	public Vector2 UVFrom = Vector2.zero;
	public Vector2 UVTo = Vector2.one;

	protected override void Awake()
	{
		// Edit-mode Awake calls leave the serialized size alone. For example, Width 200 with
		// UVFrom.x 0.25 and UVTo.x 0.75 becomes 100.
		if( Application.isPlaying )
		{
			Width = Width * (UVTo.x - UVFrom.x);
			Height = Height * (UVTo.y - UVFrom.y);
		}
		
        base.Awake();
    }

	protected override void CalculateVertices(Vector3[] vertices)
	{
		vertices[0].x = 0;
		vertices[0].y = Height;

		vertices[1].x = 0;
		vertices[1].y = 0;
		
		vertices[2].x = Width;
		vertices[2].y = 0;
		
		vertices[3].x = Width;
		vertices[3].y = Height;
	}
	
	protected override void CalculateTriangles(int[] triangles)
	{
		triangles[0] = 0;
		triangles[1] = 3;
		triangles[2] = 1;
		
		triangles[3] = 3;
		triangles[4] = 2;
		triangles[5] = 1;
	}
	
	protected override void CalculateUVs(Vector3[] vertices, Vector2[] uvs)
	{
		// A zero-area quad would divide by zero below, so the uvs are left as they are.
		if( Width * Height == 0 )
			return;
			
		Rect uvRect = DefaultUVs;
		
		float w = uvRect.width * (UVTo.x - UVFrom.x);
		float h = uvRect.height * (UVTo.y - UVFrom.y);
		
		float xmin = uvRect.x + uvRect.width * UVFrom.x;
		float ymin = uvRect.y + uvRect.height * UVFrom.y;
		
		for (int i=0; i<_numVertices; i++)
		{
	        // Maps x from 0..Width onto xmin..xmin+w, and y the same way.
	        uvs[i].x = vertices[i].x / Width * w + xmin;
	        uvs[i].y = vertices[i].y / Height * h + ymin;
	    }
	}
}
