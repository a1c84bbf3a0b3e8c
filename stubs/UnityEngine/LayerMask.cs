// Stand-in for the Unity engine's LayerMask (engine not available here).

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
		}

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		// The project's user layers are not known here: an unknown name takes the next free user layer (8..31).
		public static int NameToLayer(string layerName)
		{
			lock (s_Names)
			{
				for (int i = 0; i < 32; i++)
					if (s_Names[i] == layerName)
						return i;
				if (string.IsNullOrEmpty(layerName))
					return -1;
				for (int i = 8; i < 32; i++)
				{
					if (s_Names[i] == null)
					{
						s_Names[i] = layerName;
						return i;
					}
				}
				return -1;
			}
		}
	}
}
