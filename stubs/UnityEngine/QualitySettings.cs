// Stand-in for the Unity engine's QualitySettings (engine not available here): holds the chosen values.

namespace UnityEngine
{
	public sealed class QualitySettings
	{
		private static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		private static int s_Level = 3;

		public static string[] names { get { return (string[])s_Names.Clone(); } }
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static BlendWeights blendWeights { get; set; }

		static QualitySettings()
		{
			anisotropicFiltering = AnisotropicFiltering.Enable;
			blendWeights = BlendWeights.TwoBones;
		}

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			// Unlike Unity, the level's other settings are not applied and applyExpensiveChanges
			// is ignored.
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}
	}
}
