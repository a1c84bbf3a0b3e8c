/// <summary>
/// Logs statistics through the GUILogger singleton under the name "App.Stats".
/// </summary>
public class StatisticsLogger : LoggerSingleton<GUILogger>
{
	public StatisticsLogger()
	{
		LoggerSingleton<GUILogger>.SetLoggerName("App.Stats");
	}
}
