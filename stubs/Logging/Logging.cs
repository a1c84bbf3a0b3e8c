// Stand-in for the maker's logging library: named, hierarchical loggers ("App.Boot" -> "App" -> root).
using System.Collections.Generic;

public static partial class Logging
{
	const int DEBUG = 10;
	const int INFO  = 20;
	const int WARN  = 30;
	const int ERROR = 40;
	const int FATAL = 50;

	static readonly Dictionary<string, NamedLogger> s_loggers = new Dictionary<string, NamedLogger>();

	public static ILogger GetLogger(string name)
	{
		return Get(name ?? string.Empty);
	}

	static NamedLogger Get(string name)
	{
		NamedLogger logger;
		if (s_loggers.TryGetValue(name, out logger))
			return logger;
		if (name.Length == 0)
		{
			logger = new NamedLogger(name, null);
			logger.SetLevel(INFO);
			logger.AddHandler(new DebugLogHandler());
		}
		else
		{
			int dot = name.LastIndexOf('.');
			logger = new NamedLogger(name, Get(dot < 0 ? string.Empty : name.Substring(0, dot)));
		}
		s_loggers[name] = logger;
		return logger;
	}

	public static string GetLevelName(int level)
	{
		switch (level)
		{
			case DEBUG: return "DEBUG";
			case INFO:  return "INFO";
			case WARN:  return "WARN";
			case ERROR: return "ERROR";
			case FATAL: return "FATAL";
		}
		return "LEVEL" + level;
	}

	sealed class NamedLogger : ILogger
	{
		readonly string _name;
		readonly NamedLogger _parent;
		readonly List<IHandler> _handlers = new List<IHandler>();
		int _level;

		public NamedLogger(string name, NamedLogger parent)
		{
			_name = name;
			_parent = parent;
			Propagate = true;
		}

		public bool Propagate { get; set; }

		public void SetLevel(int level) { _level = level; }

		public void AddHandler(IHandler handler)
		{
			if (handler != null && !_handlers.Contains(handler))
				_handlers.Add(handler);
		}

		public void RemoveHandler(IHandler handler) { _handlers.Remove(handler); }
		public IHandler GetHandler(int index) { return _handlers[index]; }
		public int GetHandlerCount() { return _handlers.Count; }

		int EffectiveLevel
		{
			get
			{
				for (NamedLogger l = this; l != null; l = l._parent)
					if (l._level > 0)
						return l._level;
				return 0;
			}
		}

		void Log(int level, UnityEngine.Object context, string format, object[] args)
		{
			if (level < EffectiveLevel)
				return;
			LogRecord record = new LogRecord();
			record.Name = _name;
			record.Level = level;
			record.Format = format;
			record.Args = args;
			record.Context = context;
			for (NamedLogger l = this; l != null; l = l._parent)
			{
				foreach (IHandler h in l._handlers.ToArray())
					h.Emit(ref record);
				if (!l.Propagate)
					break;
			}
		}

		public void Debug(UnityEngine.Object context, string format, params object[] args) { Log(DEBUG, context, format, args); }
		public void Info(string format, params object[] args) { Log(INFO, null, format, args); }
		public void Info(UnityEngine.Object context, string format, params object[] args) { Log(INFO, context, format, args); }
		public void Warn(UnityEngine.Object context, string format, params object[] args) { Log(WARN, context, format, args); }
		public void Error(string format, params object[] args) { Log(ERROR, null, format, args); }
		public void Error(UnityEngine.Object context, string format, params object[] args) { Log(ERROR, context, format, args); }
	}
}
