// Stand-in for the maker's logging library: base of handlers; Format gives one line with its line end.
public static partial class Logging
{
	public abstract class HandlerBase : IHandler
	{
		IFormatter _formatter = new SimpleFormatter();

		public void SetFormatter(IFormatter formatter)
		{
			_formatter = formatter ?? new SimpleFormatter();
		}

		public virtual void Emit(ref LogRecord record)
		{
		}

		protected string Format(ref LogRecord record)
		{
			return _formatter.Format(ref record) + "\n";
		}
	}
}
