// Stand-in for the maker's logging library: turns a record into text.
public static partial class Logging
{
	public interface IFormatter
	{
		string Format(ref LogRecord record);
	}
}
