using System;

namespace RALDEVEX.PWAUtility
{
    /// <summary>
    /// Appends failures, time-stamped, to the exception file that the setting ExceptionFile names.
    /// </summary>
    public static class ErrorLog
    {
        public static void LogToExceptionFile(string sMessage)
        {
            Logger.AppendLine("ExceptionFile", sMessage);
        }

        public static void LogToExceptionFile(Exception ex)
        {
            // Exception.ToString holds the type, message, inner exceptions and stack trace.
            Logger.AppendLine("ExceptionFile", ex.ToString());
        }
    }
}
