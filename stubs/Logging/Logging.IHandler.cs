// Stand-in for the maker's logging library: a handler delivers records somewhere.
public static partial class Logging
{
	public interface IHandler
	{
		void SetFormatter(IFormatter formatter);
		void Emit(ref LogRecord record);
	}
}
