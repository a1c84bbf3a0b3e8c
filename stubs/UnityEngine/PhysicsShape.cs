// Part of the stand-in for the Unity engine's physics (engine not available here): a collider's shape in world space,
// a capsule (a sphere when its two ends meet) or an oriented box, with the distance, ray, sweep and overlap tests
// that Physics answers its queries with.

namespace UnityEngine
{
	internal struct Shape
	{
		const float Touch = 1e-3f;

		bool m_IsBox;
		// Capsule: the core segment a-b and the radius around it.
		Vector3 m_A;
		Vector3 m_B;
		float m_Radius;
		// Box: centre, rotation and half size.
		Vector3 m_Center;
		Quaternion m_Rotation;
		Quaternion m_Inverse;
		Vector3 m_Half;

		public static Shape Capsule(Vector3 a, Vector3 b, float radius)
		{
			Shape s = new Shape();
			s.m_A = a;
			s.m_B = b;
			s.m_Radius = radius;
			return s;
		}

		public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			Shape s = new Shape();
			s.m_IsBox = true;
			s.m_Center = center;
			s.m_Rotation = rotation;
			s.m_Inverse = Quaternion.Inverse(rotation);
			s.m_Half = half;
			return s;
		}

		public Vector3 Center { get { return m_IsBox ? m_Center : (m_A + m_B) * 0.5f; } }

		// The point of the shape's core (its segment, or the solid box) nearest to p.
		Vector3 CoreClosest(Vector3 p)
		{
			if (!m_IsBox)
				return ClosestOnSegment(p, m_A, m_B);
			Vector3 local = m_Inverse * (p - m_Center);
			local = new Vector3(Mathf.Clamp(local.x, -m_Half.x, m_Half.x), Mathf.Clamp(local.y, -m_Half.y, m_Half.y), Mathf.Clamp(local.z, -m_Half.z, m_Half.z));
			return m_Center + m_Rotation * local;
		}

		// The surface point nearest to p (p outside the shape) and the outward normal there.
		public Vector3 SurfacePoint(Vector3 p, out Vector3 normal)
		{
			Vector3 c = CoreClosest(p);
			normal = (p - c).normalized;
			return c + normal * m_Radius;
		}

		// Distance from the segment p-q to the shape's surface (negative inside), with the nearest points: s on the
		// segment, c on the shape's core.
		float SegmentDistance(Vector3 p, Vector3 q, out Vector3 s, out Vector3 c)
		{
			if (!m_IsBox)
			{
				SegmentSegment(p, q, m_A, m_B, out s, out c);
				return (s - c).magnitude - m_Radius;
			}
			// The distance to a box is convex along the segment: a ternary search finds its least.
			float lo = 0f;
			float hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f;
				float m2 = hi - (hi - lo) / 3f;
				Vector3 p1 = p + (q - p) * m1;
				Vector3 p2 = p + (q - p) * m2;
				if ((p1 - CoreClosest(p1)).sqrMagnitude <= (p2 - CoreClosest(p2)).sqrMagnitude)
					hi = m2;
				else
					lo = m1;
			}
			s = p + (q - p) * ((lo + hi) * 0.5f);
			c = CoreClosest(s);
			return (s - c).magnitude;
		}

		public bool Overlaps(Shape other)
		{
			Vector3 s, c;
			if (!m_IsBox)
				return other.SegmentDistance(m_A, m_B, out s, out c) <= m_Radius;
			if (!other.m_IsBox)
				return SegmentDistance(other.m_A, other.m_B, out s, out c) <= other.m_Radius;
			return BoxesOverlap(this, other);
		}

		// The first point where a ray from outside the shape enters it; a ray that starts inside finds nothing.
		public bool Ray(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = Mathf.Infinity;
			normal = Vector3.zero;
			if (m_IsBox)
				return RayBox(origin, dir, maxDistance, ref distance, ref normal);
			if ((origin - ClosestOnSegment(origin, m_A, m_B)).magnitude <= m_Radius)
				return false;
			RaySphere(origin, dir, m_A, ref distance, ref normal);
			RaySphere(origin, dir, m_B, ref distance, ref normal);
			Vector3 axis = m_B - m_A;
			float length = axis.magnitude;
			if (length > 1e-6f)
			{
				axis /= length;
				Vector3 m = origin - m_A;
				Vector3 dp = dir - axis * Vector3.Dot(dir, axis);
				Vector3 mp = m - axis * Vector3.Dot(m, axis);
				float qa = Vector3.Dot(dp, dp);
				float qb = 2f * Vector3.Dot(mp, dp);
				float qc = Vector3.Dot(mp, mp) - m_Radius * m_Radius;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f)
				{
					float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
					float h = Vector3.Dot(m + dir * t, axis);
					if (t >= 0f && h >= 0f && h <= length && t < distance)
					{
						distance = t;
						normal = (mp + dp * t).normalized;
					}
				}
			}
			return distance <= maxDistance;
		}

		void RaySphere(Vector3 origin, Vector3 dir, Vector3 center, ref float distance, ref Vector3 normal)
		{
			Vector3 m = origin - center;
			float b = Vector3.Dot(m, dir);
			float disc = b * b - (Vector3.Dot(m, m) - m_Radius * m_Radius);
			if (disc < 0f)
				return;
			float t = -b - Mathf.Sqrt(disc);
			if (t >= 0f && t < distance)
			{
				distance = t;
				normal = (origin + dir * t - center).normalized;
			}
		}

		bool RayBox(Vector3 origin, Vector3 dir, float maxDistance, ref float distance, ref Vector3 normal)
		{
			Vector3 o = m_Inverse * (origin - m_Center);
			Vector3 d = m_Inverse * dir;
			if (Mathf.Abs(o.x) <= m_Half.x && Mathf.Abs(o.y) <= m_Half.y && Mathf.Abs(o.z) <= m_Half.z)
				return false;
			float near = Mathf.NegativeInfinity;
			float far = Mathf.Infinity;
			Vector3 face = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (Mathf.Abs(o[i]) > m_Half[i])
						return false;
					continue;
				}
				float t1 = (-m_Half[i] - o[i]) / d[i];
				float t2 = (m_Half[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > near)
				{
					near = t1;
					face = Vector3.zero;
					face[i] = d[i] > 0f ? -1f : 1f;
				}
				far = Mathf.Min(far, t2);
			}
			if (near > far || near < 0f || near > maxDistance)
				return false;
			distance = near;
			normal = m_Rotation * face;
			return true;
		}

		// Moves the capsule p-q (radius r) along dir until it first touches the shape; one that starts touching it
		// finds nothing. The hit point is on the shape's surface, the normal points back at the moving capsule.
		public bool Sweep(Vector3 p, Vector3 q, float r, Vector3 dir, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
		{
			distance = 0f;
			point = Vector3.zero;
			normal = Vector3.zero;
			Vector3 s, c;
			float gap = SegmentDistance(p, q, out s, out c) - r;
			if (gap <= 0f)
				return false;
			for (int i = 0; i < 100; i++)
			{
				if (gap < Touch)
				{
					normal = s - c;
					normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -dir;
					point = c + normal * m_Radius;
					return true;
				}
				distance += gap;
				if (distance > maxDistance)
					return false;
				gap = SegmentDistance(p + dir * distance, q + dir * distance, out s, out c) - r;
			}
			return false;
		}

		static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f)
				return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
		}

		// Nearest points of the segments p1-q1 and p2-q2.
		static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1;
			Vector3 d2 = q2 - p2;
			Vector3 r = p1 - p2;
			float a = Vector3.Dot(d1, d1);
			float e = Vector3.Dot(d2, d2);
			float f = Vector3.Dot(d2, r);
			float s;
			float t;
			if (a < 1e-12f && e < 1e-12f)
			{
				s = 0f;
				t = 0f;
			}
			else if (a < 1e-12f)
			{
				s = 0f;
				t = Mathf.Clamp01(f / e);
			}
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e < 1e-12f)
				{
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				}
				else
				{
					float b = Vector3.Dot(d1, d2);
					float denom = a * e - b * b;
					s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f)
					{
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					}
					else if (t > 1f)
					{
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		// Separating-axis test of two oriented boxes.
		static bool BoxesOverlap(Shape x, Shape y)
		{
			Vector3[] ax = { x.m_Rotation * Vector3.right, x.m_Rotation * Vector3.up, x.m_Rotation * Vector3.forward };
			Vector3[] ay = { y.m_Rotation * Vector3.right, y.m_Rotation * Vector3.up, y.m_Rotation * Vector3.forward };
			Vector3 d = y.m_Center - x.m_Center;
			for (int i = 0; i < 3; i++)
				if (Separates(ax[i], d, ax, x.m_Half, ay, y.m_Half) || Separates(ay[i], d, ax, x.m_Half, ay, y.m_Half))
					return false;
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
				{
					Vector3 axis = Vector3.Cross(ax[i], ay[j]);
					if (axis.sqrMagnitude > 1e-10f && Separates(axis, d, ax, x.m_Half, ay, y.m_Half))
						return false;
				}
			return true;
		}

		static bool Separates(Vector3 axis, Vector3 d, Vector3[] ax, Vector3 hx, Vector3[] ay, Vector3 hy)
		{
			float rx = 0f;
			float ry = 0f;
			for (int i = 0; i < 3; i++)
			{
				rx += Mathf.Abs(Vector3.Dot(ax[i], axis)) * hx[i];
				ry += Mathf.Abs(Vector3.Dot(ay[i], axis)) * hy[i];
			}
			return Mathf.Abs(Vector3.Dot(d, axis)) > rx + ry;
		}
	}
}
