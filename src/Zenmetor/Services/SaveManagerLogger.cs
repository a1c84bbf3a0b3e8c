using static Logging;

namespace Zenmetor.Services
{    
    public sealed class SaveManagerLogger : LoggerSingleton<SaveManagerLogger>
    {
        public SaveManagerLogger()
        {
            SetLoggerName("App.Services.SaveManager");
        }
    }
}
