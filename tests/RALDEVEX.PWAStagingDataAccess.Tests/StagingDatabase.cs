using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALDEVEX.PWAStagingDataAccess.Tests
{
    /// <summary>
    /// Gives each test a fresh staging database file, made from the shipped schema, where the shipped
    /// connection strings look for it (|DataDirectory|PWAStaging.db).
    /// </summary>
    public abstract class StagingDatabase : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        protected readonly string sDataDirectory = Path.Combine(Path.GetTempPath(), "pwastaging-" + Guid.NewGuid().ToString("N"));

        protected StagingDatabase()
        {
            Directory.CreateDirectory(sDataDirectory);
            // AppDomain data is shared by the whole process. This is why the assembly turns off
            // parallel tests.
            AppDomain.CurrentDomain.SetData("DataDirectory", sDataDirectory);
            // Running the schema creates PWAStaging.db, because the connection in Scalar opens it
            // by full path.
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "PWAStaging.sql")));
        }

        protected void Execute(string sSql)
        {
            Scalar(sSql);
        }

        protected object Scalar(string sSql)
        {
            // The full path is used, not |DataDirectory|, so tests that redirect DataDirectory can
            // still read and write here.
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + Path.Combine(sDataDirectory, "PWAStaging.db")))
            using (SQLiteCommand command = new SQLiteCommand(sSql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>A date as System.Data.SQLite stores it, for rows that tests put in with SQL.</summary>
        protected static string Sql(DateTime dtValue)
        {
            // Milliseconds are kept, so rows a few minutes apart sort and compare correctly as
            // text.
            return "'" + dtValue.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
        }

        /// <summary>The text that an action appends to the file that a setting (LogFile, ExceptionFile) names.</summary>
        protected static string AppendedTo(string sFileSetting, Action action)
        {
            string sPath = Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings[sFileSetting]);
            // Only text added by the action is returned. A file that does not exist yet counts as
            // empty.
            int iStart = File.Exists(sPath) ? File.ReadAllText(sPath).Length : 0;
            action();
            return File.ReadAllText(sPath).Substring(iStart);
        }

        public void Dispose()
        {
            // DataDirectory is cleared before the folder is deleted, so a later lookup cannot
            // reach the deleted path.
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            Directory.Delete(sDataDirectory, true);
        }
    }
}
