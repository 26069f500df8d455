// Stand-in for SQL Server Compact (System.Data.SqlServerCe, which can't be had here): a .wdf file
// is an SQLite database, reached through Mono.Data.Sqlite. LINQ to SQL runs in its SQL CE mode
// because the connection's type is named System.Data.SqlServerCe.SqlCeConnection.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private string _connectionString;
        private SqliteConnection _inner;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                _inner = new SqliteConnection("Data Source=" + new SqlCeConnectionStringBuilder(value).DataSource);
            }
        }

        public override string Database { get { return string.Empty; } }

        public override string DataSource { get { return _inner.DataSource; } }

        public override string ServerVersion { get { return _inner.ServerVersion; } }

        public override ConnectionState State { get { return _inner.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            _inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            _inner.Open();
        }

        public override void Close()
        {
            _inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, _inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(this, _inner.CreateCommand());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The transaction reports the SqlCeConnection that began it, as LINQ to SQL checks.
    /// </summary>
    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }

        protected override DbConnection DbConnection { get { return _connection; } }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }
    }

    /// <summary>
    /// Creates the database file that a connection string names.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string _dataSource;

        public SqlCeEngine(string connectionString)
        {
            _dataSource = new SqlCeConnectionStringBuilder(connectionString).DataSource;
        }

        public void CreateDatabase()
        {
            SqliteConnection.CreateFile(_dataSource);
        }

        public void Dispose()
        {
        }
    }
}
