// Stand-in for SQL Server Compact (see SqlCeConnection.cs): its connection string keys.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return ContainsKey("Data Source") ? (string)this["Data Source"] : null; }
            set { this["Data Source"] = value; }
        }

        /// <summary>
        /// In megabytes; kept in the connection string only, SQLite has no such cap.
        /// </summary>
        public int MaxDatabaseSize
        {
            get { return Convert.ToInt32(this["Max Database Size"]); }
            set { this["Max Database Size"] = value; }
        }

        public int TempFileMaxSize
        {
            get { return Convert.ToInt32(this["Temp File Max Size"]); }
            set { this["Temp File Max Size"] = value; }
        }
    }
}
