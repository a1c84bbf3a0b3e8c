/*
 * Logger singleton named "Package.StoreFront" for the store front code.
 */
using UnityEngine;

public class StoreFrontLogger: LoggerSingleton<StoreFrontLogger>
{
    public StoreFrontLogger()
    {
        SetLoggerName("Package.StoreFront");
    }
}
