/*
 * Singleton logger whose constructor sets the logger name App.Services.AAds.
 */
using static Logging;

namespace Zenmetor.Services
{
    public sealed class AAdsLogger : LoggerSingleton<AAdsLogger>
    {
        public AAdsLogger()
        {
            SetLoggerName("App.Services.AAds");
        }
    }
}
