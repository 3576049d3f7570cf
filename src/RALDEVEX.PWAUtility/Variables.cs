using System;
using System.Configuration;

namespace RALDEVEX.PWAUtility
{
    /// <summary>
    /// The appSettings that the data-access calls read, each with the type that its callers need.
    /// </summary>
    public static class Variables
    {
        public static int BusinessDaysToWait
        {
            get { return Convert.ToInt32(Setting("BusinessDaysToWait")); }
        }

        public static int RejectActualBusinessDaysToWait
        {
            get { return Convert.ToInt32(Setting("RejectActualBusinessDaysToWait")); }
        }

        public static int ThreadWaitInMS
        {
            get { return Convert.ToInt32(Setting("ThreadWaitInMS")); }
        }

        /// <summary>
        /// Hours added to now to find the InProgress set-baseline rows that are reset (a negative value looks back).
        /// </summary>
        public static double InProgressQueueWaitTime
        {
            get { return Convert.ToDouble(Setting("InProgressQueueWaitTime"), System.Globalization.CultureInfo.InvariantCulture); }
        }

        public static string RecCountToProcess
        {
            get { return Setting("RecCountToProcess"); }
        }

        public static string Message_ProjectPoolCreated
        {
            get { return Setting("Message_ProjectPoolCreated"); }
        }

        public static string ToAddress
        {
            get { return Setting("ToAddress"); }
        }

        public static string PwaUrl
        {
            get { return Setting("PwaUrl"); }
        }

        internal static string Setting(string sName)
        {
            return ConfigurationManager.AppSettings[sName];
        }
    }
}
