/*
 * Turns a log record into a line of the form "level: message (name)", lowercasing level names at
 * level 30 or below and using Root for loggers without a name.
 */
using System;
using static Logging;

public class Formatter : Logging.IFormatter
{
    public Formatter()
    {
    }

    public string Format(ref LogRecord record) {
        string message = SimpleFormatter.FormatMessage(record.Format, record.Args);

        // level
        string levelName = Logging.GetLevelName(record.Level);
        if (record.Level <= 30)
            levelName = levelName.ToLower();

        // name
        string name = String.IsNullOrEmpty(record.Name) ? "Root" : record.Name;

        return String.Format("{0}: ", levelName) + String.Format("{0} ({1})", message, name);
    }
}
