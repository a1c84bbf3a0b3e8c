namespace Zenmetor.Services
{
    public class LoggingConsoleHandler : Logging.HandlerBase
    {
        public LoggingConsoleHandler()
        {
        }

        /// <summary>
        /// Prints a formatted LogRecord to console
        /// </summary>
        public override void Emit(ref Logging.LogRecord record)
        {
            // Writes without a newline, so Format must add any line ends.
            var msg = Format(ref record);
            System.Console.Write(msg);
        }
    }
}
