// Stand-in for the host program's output log: keeps the messages and tells listeners.
using System;
using System.Collections.Generic;

namespace ABB.Robotics.RobotStudio
{
    public enum LogMessageSeverity
    {
        Information,
        Warning,
        Error
    }

    public class LogMessage
    {
        public LogMessage(string text)
            : this(text, LogMessageSeverity.Information)
        {
        }

        public LogMessage(string text, LogMessageSeverity severity)
            : this("", "", text, severity)
        {
        }

        public LogMessage(string caption, string category, string text, LogMessageSeverity severity)
        {
            Caption = caption;
            Text = text;
            Severity = severity;
        }

        public string Caption { get; }
        public string Text { get; }
        public LogMessageSeverity Severity { get; }

        public override string ToString()
        {
            string s = string.IsNullOrEmpty(Caption) ? Text : Caption + ": " + Text;
            return Severity == LogMessageSeverity.Information ? s : Severity + ": " + s;
        }
    }

    public static class Logger
    {
        public static List<LogMessage> Messages { get; } = new List<LogMessage>();

        public static event EventHandler<LogMessage> MessageAdded;

        public static void AddMessage(string message)
        {
            AddMessage(new LogMessage(message));
        }

        public static void AddMessage(LogMessage message)
        {
            Messages.Add(message);
            MessageAdded?.Invoke(null, message);
        }

        /// <summary>
        /// The activateOutputWindow flag is ignored in this stub, which has no output window. The
        /// message is only stored and reported, as with the one-argument overload, unlike
        /// RobotStudio, which can bring its Output window forward when the flag is true.
        /// </summary>
        public static void AddMessage(LogMessage message, bool activateOutputWindow)
        {
            AddMessage(message);
        }
    }
}
