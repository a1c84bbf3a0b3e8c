// Stand-in for the maker's logging library: sends records to UnityEngine.Debug (the root logger's handler).
public static partial class Logging
{
	public class DebugLogHandler : HandlerBase
	{
		public override void Emit(ref LogRecord record)
		{
			string line = Format(ref record).TrimEnd('\n');
			if (record.Level >= ERROR)
				UnityEngine.Debug.LogError(line, record.Context);
			else if (record.Level >= WARN)
				UnityEngine.Debug.LogWarning(line, record.Context);
			else
				UnityEngine.Debug.Log(line, record.Context);
		}
	}
}
