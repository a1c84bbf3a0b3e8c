/*
 * Builds a flat ring-arc mesh whose sweep grows with Value in the range 0 to 1, for use as a
 * circular progress bar. Awake sets the vertex and index counts for 20 segments before calling
 * base.Awake. Vertices come in inner/outer pairs along the arc, and each pair of neighbouring
 * pairs forms one quad. Setting Value only recomputes vertex positions on the existing mesh, so
 * triangles and UVs keep their first layout.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class UICircularBar : UIPackable
{
    const int SEGMENTS_COUNT = 20;

    public float InnerRadius = 100;
    public float OuterRadius = 120;
    
    private float _value = 1;

    public float Value
    {
        get { return _value; }
        set
        {
            // The comparison uses the raw incoming value, before clamping.
            if (_value != value)
            {
                _value = Mathf.Clamp01(value);
                UpdateMesh();
            }
        }
    }

    protected override void Awake()
    {
        // 21 inner/outer pairs give 42 vertices, and 20 quads of two triangles give 120 indices.
        _numVertices = (SEGMENTS_COUNT + 1) * 2;
        _numTriangles = 3 * 2 * SEGMENTS_COUNT;
        base.Awake();
    }

    protected override void CalculateVertices(Vector3[] vertices)
    {
        float angle = 0;
        // Per-segment angle step. It is negative, so the arc runs clockwise from the top. For
        // example, Value 0.5 gives -π/20 per step and -π after 20 steps, which is a half ring.
        float PI2 = -(float)Mathf.PI * 2 * Value / (float)SEGMENTS_COUNT;
        Vector3 innerV = new Vector3(0, InnerRadius, 0);
        Vector3 outerV = new Vector3(0, OuterRadius, 0);
        
        for (int i=0; i<_numVertices/2; i++)
        {
            vertices[i*2] = RotatePoint(innerV, angle);
            vertices[i*2+1] = RotatePoint(outerV, angle);
            angle += PI2;
        }
    }        
    
    protected override void CalculateTriangles(int[] triangles)
    {
        int idx = 0;
        
        for (int i=0; i<_numTriangles/6; i++)
        {
            // Quad i uses inner i, outer i, inner i+1 and outer i+1.
            int a = i*2;
            triangles[idx++] = a;
            triangles[idx++] = a + 1;
            triangles[idx++] = a + 2;
            triangles[idx++] = a + 2;
            triangles[idx++] = a + 1;
            triangles[idx++] = a + 3;
        }
    }

    protected override void CalculateUVs(Vector3[] vertices, Vector2[] uvs)
    {
        Rect uvRect = DefaultUVs;
        
        float w = uvRect.width;
        float h = uvRect.height;
        // 0.05 times 20 steps makes u run from 0 to 1 along the arc, whatever Value is. Inner
        // vertices take the top edge of the rect and outer vertices the bottom.
        float uvGradDelta = 0.05f;
        float uvGrad = 0;
        
        for (int i=0; i<_numVertices/2; i++)
        {
            uvs[i * 2] = new Vector2(uvGrad * w + uvRect.x, 1 * h + uvRect.y);
            uvs[i * 2 + 1] = new Vector2(uvGrad * w + uvRect.x, 0 + uvRect.y);
            uvGrad += uvGradDelta;
        }
    }

    private void UpdateMesh()
    {
        // Unity's Mesh.vertices returns a copy, so the edited array must be assigned back.
        Vector3[] vertices = _mesh.vertices;
        CalculateVertices(vertices);
        _mesh.vertices = vertices;
    }

    private static Vector3 RotatePoint(Vector3 p, float angle)
    {
        float sin = Mathf.Sin(angle);
        float cos = Mathf.Cos(angle);
        
        // Standard counter-clockwise 2D rotation. z is forced to 0.
        return new Vector3(p.x*cos - p.y*sin, p.y*cos + p.x*sin, 0);
    }
}
