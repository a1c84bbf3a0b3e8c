// Stand-in for the maker's logging library: the logger interface.
public static partial class Logging
{
	public interface ILogger
	{
		bool Propagate { get; set; }
		void SetLevel(int level);
		void AddHandler(IHandler handler);
		void RemoveHandler(IHandler handler);
		IHandler GetHandler(int index);
		int GetHandlerCount();

		void Debug(UnityEngine.Object context, string format, params object[] args);
		void Info(string format, params object[] args);
		void Info(UnityEngine.Object context, string format, params object[] args);
		void Warn(UnityEngine.Object context, string format, params object[] args);
		void Error(string format, params object[] args);
		void Error(UnityEngine.Object context, string format, params object[] args);
	}
}
