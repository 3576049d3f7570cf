// Stand-in for System.Data.SqlClient (SqlConnection, SqlCommand, SqlParameter), which talks only to SQL Server.
// It hands on to System.Data.SQLite, on the SQLite staging database that the connection string names, with only
// the members that DBUtilities.SetPublishQueueRecordByADO calls. A StoredProcedure command runs the procedure
// that the SQLite schema holds as a view of its parameters: an INSERT into the view starts its INSTEAD OF trigger.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace System.Data.SqlClient
{
    internal class SqlConnection : IDisposable
    {
        internal readonly SQLiteConnection SQLiteConnection;

        public SqlConnection(string sConnectionString)
        {
            SQLiteConnection = new SQLiteConnection(sConnectionString);
        }

        public void Open()
        {
            SQLiteConnection.Open();
        }

        public void Dispose()
        {
            SQLiteConnection.Dispose();
        }
    }

    internal class SqlParameter
    {
        public SqlParameter(string sParameterName, SqlDbType dbType)
        {
            ParameterName = sParameterName;
        }

        public string ParameterName { get; }
        public ParameterDirection Direction { get; set; }
        public object Value { get; set; }
    }

    internal class SqlCommand
    {
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public SqlConnection Connection { get; set; }
        public List<SqlParameter> Parameters { get; } = new List<SqlParameter>();

        public int ExecuteNonQuery()
        {
            using (SQLiteCommand sqliteCommand = Connection.SQLiteConnection.CreateCommand())
            {
                sqliteCommand.CommandText = CommandText;
                if (CommandType == CommandType.StoredProcedure)
                {
                    // SQLite has no schemas: pwa.spName is the view spName.
                    string sProcedure = CommandText.Substring(CommandText.LastIndexOf('.') + 1);
                    IEnumerable<string> lColumns = Parameters.Select(p => p.ParameterName.TrimStart('@'));
                    sqliteCommand.CommandText = "INSERT INTO [" + sProcedure + "] ([" + string.Join("], [", lColumns) + "]) VALUES (@"
                        + string.Join(", @", lColumns) + ")";
                }
                foreach (SqlParameter sqlParameter in Parameters)
                {
                    sqliteCommand.Parameters.AddWithValue(sqlParameter.ParameterName, sqlParameter.Value ?? DBNull.Value);
                }
                return sqliteCommand.ExecuteNonQuery();
            }
        }
    }
}
