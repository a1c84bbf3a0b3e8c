// Stand-in for the maker's logger of the GUI layer.
public class GUILogger : LoggerSingleton<GUILogger>
{
	public GUILogger()
	{
		SetLoggerName("GUI");
	}
}
