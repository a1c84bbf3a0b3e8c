// Stand-in for the maker's logging library: one log call.
public static partial class Logging
{
	public struct LogRecord
	{
		public string Name;
		public int Level;
		public string Format;
		public object[] Args;
		public UnityEngine.Object Context;
	}
}
