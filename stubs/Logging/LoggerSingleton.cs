// Stand-in for the maker's per-type logger: T's constructor names the logger; the statics configure it.
public class LoggerSingleton<T> where T : new()
{
	static Logging.ILogger s_logger;

	static Logging.ILogger Logger
	{
		get
		{
			if (s_logger == null)
				s_logger = Logging.GetLogger(typeof(T).Name);
			return s_logger;
		}
	}

	public static void SetLoggerName(string name)
	{
		s_logger = Logging.GetLogger(name);
	}

	public static bool Propagate
	{
		get { return Logger.Propagate; }
		set { Logger.Propagate = value; }
	}

	public static void SetLevel(int level) { Logger.SetLevel(level); }
	public static void AddHandler(Logging.IHandler handler) { Logger.AddHandler(handler); }
	public static void RemoveHandler(Logging.IHandler handler) { Logger.RemoveHandler(handler); }
	public static Logging.IHandler GetHandler(int index) { return Logger.GetHandler(index); }
	public static int GetHandlerCount() { return Logger.GetHandlerCount(); }
}
