/*
 * Sets up a logger that writes bare messages to a new memory_log.txt in the temporary cache,
 * replacing any inherited handlers and not passing messages on.
 */
using UnityEngine;

public class MemoryInfoLogger : LoggerSingleton<MemoryInfoLogger>
{
    public MemoryInfoLogger()
    {
        SetLoggerName("MemoryInfoLogger");

        // Walks backwards so each removal leaves the lower indices unchanged.
        for (int i = GetHandlerCount() - 1; i >= 0; i--) 
        {
            RemoveHandler(GetHandler(i));
        }

        string logDir = Application.temporaryCachePath;
        string logFilePath = System.IO.Path.Combine(logDir, "memory_log.txt");

        Logging.IHandler fileHandler = new Logging.FileHandler(logFilePath, System.IO.FileMode.Create);
        Logging.SimpleFormatter formatter = new Logging.SimpleFormatter();
        formatter.MessageFormat = "{0}";
        fileHandler.SetFormatter(formatter);
        Propagate = false;
        
        AddHandler(fileHandler);

        SetLevel(20);
    }
}
