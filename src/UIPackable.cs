using UnityEngine;

/// <summary>
/// A sprite that builds its own mesh from the vertices, UVs and triangles its Calculate methods
/// give (by default a Width x Height quad centred on the object), when it wakes and again on
/// Rebuild. DefaultUVs is the sprite's part of its texture.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public abstract class UIPackable : MonoBehaviour
{
	public float Width = 1f;
	public float Height = 1f;
	public Rect DefaultUVs = new Rect(0f, 0f, 1f, 1f);

	[SerializeField]
	private Color _color = Color.white;

	protected Mesh _mesh;
	protected int _numVertices = 4;
	protected int _numTriangles = 6;

	public Color Color
	{
		get { return _color; }
		set
		{
			_color = value;
			if (_mesh != null)
			{
				_mesh.colors = VertexColors();
			}
		}
	}

	protected virtual void Awake()
	{
		_mesh = new Mesh();
		GetComponent<MeshFilter>().mesh = _mesh;
		Rebuild();
	}

	protected virtual void CalculateVertices(Vector3[] vertices)
	{
		float w = Width * 0.5f;
		float h = Height * 0.5f;
		vertices[0] = new Vector3(-w, h, 0f);
		vertices[1] = new Vector3(-w, -h, 0f);
		vertices[2] = new Vector3(w, -h, 0f);
		vertices[3] = new Vector3(w, h, 0f);
	}

	protected virtual void CalculateUVs(Vector3[] vertices, Vector2[] uvs)
	{
		uvs[0] = new Vector2(DefaultUVs.xMin, DefaultUVs.yMax);
		uvs[1] = new Vector2(DefaultUVs.xMin, DefaultUVs.yMin);
		uvs[2] = new Vector2(DefaultUVs.xMax, DefaultUVs.yMin);
		uvs[3] = new Vector2(DefaultUVs.xMax, DefaultUVs.yMax);
	}

	protected virtual void CalculateTriangles(int[] triangles)
	{
		triangles[0] = 0;
		triangles[1] = 3;
		triangles[2] = 1;
		triangles[3] = 3;
		triangles[4] = 2;
		triangles[5] = 1;
	}

	protected void Rebuild()
	{
		// Before Awake there is no mesh yet; Awake builds it from the current values.
		if (_mesh == null)
			return;
		Vector3[] vertices = new Vector3[_numVertices];
		Vector2[] uvs = new Vector2[_numVertices];
		int[] triangles = new int[_numTriangles];
		CalculateVertices(vertices);
		CalculateUVs(vertices, uvs);
		CalculateTriangles(triangles);
		_mesh.vertices = vertices;
		_mesh.uv = uvs;
		_mesh.colors = VertexColors();
		_mesh.triangles = triangles;
	}

	private Color[] VertexColors()
	{
		Color[] colors = new Color[_numVertices];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = _color;
		}
		return colors;
	}
}
