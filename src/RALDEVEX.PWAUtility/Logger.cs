/*
 * Appends time-stamped text lines to files named by appSettings. BeginLog and EndLog write to
 * LogFile, and ErrorLog sends ExceptionFile text through AppendLine.
 */
using System;
using System.IO;

namespace RALDEVEX.PWAUtility
{
    /// <summary>
    /// Writes one time-stamped line per call to the log file that the setting LogFile names.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One lock guards every append in this process, for both files, so lines from concurrent
        /// threads do not interleave.
        /// </summary>
        private static readonly object oFileLock = new object();

        public static void BeginLog(string sMethod, object upc, string sMessage)
        {
            AppendLine("LogFile", "Begin " + sMethod + ", UPC: " + upc + ", " + sMessage);
        }

        public static void EndLog(string sMethod, object upc, string sMessage)
        {
            AppendLine("LogFile", "End " + sMethod + ", UPC: " + upc + ", " + sMessage);
        }

        internal static void AppendLine(string sFileSetting, string sText)
        {
            // A relative setting resolves under the application base directory, and an absolute
            // one is kept as it is.
            string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Variables.Setting(sFileSetting));
            lock (oFileLock)
            {
                // Creates any missing folders first, so the append cannot fail on a new path.
                Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                File.AppendAllText(sPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + sText + Environment.NewLine);
            }
        }
    }
}
