/// <summary>
/// Singleton logger whose constructor names it "Other.Tutorial".
/// </summary>
public sealed class TutorialLogger : LoggerSingleton<TutorialLogger>
{
    public TutorialLogger()
    {
        SetLoggerName("Other.Tutorial");
    }
}
