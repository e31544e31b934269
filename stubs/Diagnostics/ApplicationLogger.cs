// Stand-in for the host program's exception logger: writes exceptions to the output log.
using System;

namespace ABB.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception ex)
        {
            Logger.AddMessage(new LogMessage(ex.Message, LogMessageSeverity.Error));
        }

        public static void LogException(Exception ex, bool showInOutputWindow)
        {
            LogException(ex);
        }

        public static void LogExceptionOnce(Exception ex, bool showInOutputWindow)
        {
            foreach (LogMessage m in Logger.Messages)
            {
                if (m.Text == ex.Message && m.Severity == LogMessageSeverity.Error)
                    return;
            }
            LogException(ex);
        }
    }
}
