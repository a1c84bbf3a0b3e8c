/*
 * Singleton logger whose constructor gives it the name App.Services.GWallet.
 */
using static Logging;

namespace Zenmetor.Services
{
    public sealed class GWalletLogger : LoggerSingleton<GWalletLogger>
    {
        public GWalletLogger()
        {
            SetLoggerName("App.Services.GWallet");
        }
    }
}
