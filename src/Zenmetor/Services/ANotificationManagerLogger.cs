/*
 * Singleton logger for the notification manager, named App.Services.ANotificationManager in its
 * constructor.
 */
using static Logging;

namespace Zenmetor.Services
{
    public sealed class ANotificationManagerLogger : LoggerSingleton<ANotificationManagerLogger>
    {
        public ANotificationManagerLogger()
        {
            SetLoggerName("App.Services.ANotificationManager");
        }
    }
}
