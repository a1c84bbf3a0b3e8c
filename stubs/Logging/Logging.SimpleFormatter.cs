// Stand-in for the maker's logging library: MessageFormat gets {0} message, {1} level name, {2} logger name.
public static partial class Logging
{
	public class SimpleFormatter : IFormatter
	{
		public string MessageFormat = "{1}: {0} ({2})";

		public static string FormatMessage(string format, object[] args)
		{
			if (format == null)
				return string.Empty;
			if (args == null || args.Length == 0)
				return format;
			return string.Format(format, args);
		}

		public string Format(ref LogRecord record)
		{
			return string.Format(MessageFormat, FormatMessage(record.Format, record.Args), GetLevelName(record.Level), record.Name);
		}
	}
}
