// Stand-in for the maker's MonoBehaviour base with a named logger (LogTo picks the logger, log and Log write to it).
public class MonoBehaviourAndLog : UnityEngine.MonoBehaviour
{
	Logging.ILogger _log;

	protected Logging.ILogger log
	{
		get
		{
			if (_log == null)
				_log = Logging.GetLogger(GetType().Name);
			return _log;
		}
	}

	protected void LogTo(string name)
	{
		_log = Logging.GetLogger(name);
	}

	protected void Log(string message)
	{
		log.Info(this, "{0}", message);
	}
}
