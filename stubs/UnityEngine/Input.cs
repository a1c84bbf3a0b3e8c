// Stand-in for the Unity engine's Input (engine not available here): no device, so nothing is pressed unless a
// test presses a key with PressKey.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Input
	{
		private static bool s_MultiTouchEnabled = true;
		private static readonly Dictionary<KeyCode, int> s_Pressed = new Dictionary<KeyCode, int>();

		public static bool multiTouchEnabled
		{
			get { return s_MultiTouchEnabled; }
			set { s_MultiTouchEnabled = value; }
		}

		// Test hook (not in Unity): the key goes down for the next frame only, like a tap of the device's key.
		public static void PressKey(KeyCode key)
		{
			s_Pressed[key] = Time.frameCount;
		}

		internal static void Reset()
		{
			s_Pressed.Clear();
		}

		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }

		public static bool GetKeyDown(KeyCode key)
		{
			int frame;
			return s_Pressed.TryGetValue(key, out frame) && frame == Time.frameCount;
		}
	}
}
