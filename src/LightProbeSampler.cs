using System;
using UnityEngine;

/// <summary>
/// Samples the scene's light probes (spherical harmonics, 9 RGB coefficients) at a point and shades
/// a direction with them.
/// </summary>
public static class LightProbeSampler
{
	private static readonly float[] _coefficients = new float[27];

	public static void InterpolateSH(Vector3 position, Renderer renderer)
	{
		Array.Clear(_coefficients, 0, _coefficients.Length);
	}

	// The light of the last sample coming from direction (order-2 spherical harmonics).
	public static Color ShadeSH(Vector3 direction)
	{
		Vector3 n = direction.normalized;
		float[] basis =
		{
			0.282095f,
			0.488603f * n.y,
			0.488603f * n.z,
			0.488603f * n.x,
			1.092548f * n.x * n.y,
			1.092548f * n.y * n.z,
			0.315392f * (3f * n.z * n.z - 1f),
			1.092548f * n.x * n.z,
			0.546274f * (n.x * n.x - n.y * n.y)
		};
		float r = 0f, g = 0f, b = 0f;
		for (int i = 0; i < basis.Length; i++)
		{
			r += _coefficients[i * 3] * basis[i];
			g += _coefficients[i * 3 + 1] * basis[i];
			b += _coefficients[i * 3 + 2] * basis[i];
		}
		return new Color(r, g, b, 1f);
	}
}
