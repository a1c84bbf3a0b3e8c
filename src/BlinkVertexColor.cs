/*
 * Blinks the alpha of a mesh's vertex colors every frame, with each vertex's phase shifted along
 * TimeShiftDir so the blink sweeps across the mesh.
 */
using UnityEngine;

public class BlinkVertexColor : MonoBehaviour
{
	MeshFilter _filter;
	public float TimeShift;
	
	public float AlphaTo;
	public float Freq = 2f;
	public float VertexPosTimeShiftCoeff = 1f;
	public Vector2 TimeShiftDir = Vector2.one;
	public bool RandomizeTimeShift = true;
	public int BlinkEvery = 4;
	
	public float AlphaFrom = 1;
	void Awake()
	{
		_filter = gameObject.GetComponent<MeshFilter>();
		if (RandomizeTimeShift)
			TimeShift = Random.Range(0f, 1000f);
	}
	
	void Update()
	{
		Color[] colors = _filter.mesh.colors;
		Vector3 center = _filter.mesh.bounds.center;
		for (int i = 0; i < _filter.mesh.colors.Length; i++)
		{
			float vertexTimeShift = Vector2.Dot((Vector2)(_filter.mesh.vertices[i] - center), TimeShiftDir) * VertexPosTimeShiftCoeff;
			Color col = _filter.mesh.colors[i];
			float T = 1/Freq;
			float timeOffset = Time.realtimeSinceStartup + TimeShift + vertexTimeShift;
			// Only periods whose rounded index is a multiple of BlinkEvery blink; e.g. Freq 2
			// gives T 0.5, so timeOffset 2.0 rounds to 4, 4 % 4 is 0, and alpha follows the sine
			// lerp.
			col.a = Mathf.RoundToInt((timeOffset)/T) % BlinkEvery == 0 ? Mathf.Lerp(AlphaFrom, AlphaTo , Mathf.Sin(timeOffset * Mathf.PI * 2f / T)) : AlphaFrom;
			colors[i] = col;
		}
		_filter.mesh.colors = colors;
	}
}
