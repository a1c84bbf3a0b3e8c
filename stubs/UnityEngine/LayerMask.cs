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
			// The project's user layers, numbered in the order the game's Const asks for them, so that a prefab's
			// layer number means the same layer in every run.
			string[] user = { "AntiHitable", "Hitable", "SubHitable", "Ragdoll", "Decal", "Gui", "Gui3d", "DynamicObstacle", "EyeCandy", "AppearingRagdoll" };
			for (int i = 0; i < user.Length; i++)
				s_Names[8 + i] = user[i];
		}

		// A name the project does not list takes the next free user layer (8..31).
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
