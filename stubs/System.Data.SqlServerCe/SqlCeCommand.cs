// Stand-in for SQL Server Compact (see SqlCeConnection.cs): commands and readers over SQLite.
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand _inner;
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        internal SqlCeCommand(SqlCeConnection connection, SqliteCommand inner)
        {
            _connection = connection;
            _inner = inner;
        }

        public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }

        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }

        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            // Setting Connection here only changes the connection this wrapper reports, because
            // the wrapped SQLite command keeps running on the connection it was created with; a
            // real SqlCeCommand runs on the connection assigned to it.
            set { _connection = (SqlCeConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = (SqlCeTransaction)value;
                _inner.Transaction = _transaction == null ? null : _transaction.Inner;
            }
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return _inner.ExecuteScalar();
        }

        public override void Prepare()
        {
            _inner.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(_inner.ExecuteReader(behavior));
        }
    }

    /// <summary>
    /// The reader LINQ to SQL expects from a SQL CE command; values are converted to the type asked
    /// for, since SQLite keeps reals as doubles.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            _inner = inner;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }

        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override int Depth { get { return _inner.Depth; } }

        public override int FieldCount { get { return _inner.FieldCount; } }

        public override bool HasRows { get { return _inner.HasRows; } }

        public override bool IsClosed { get { return _inner.IsClosed; } }

        public override int RecordsAffected { get { return _inner.RecordsAffected; } }

        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }

        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }

        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }

        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }

        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }

        public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }

        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }

        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }

        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }

        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }

        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }

        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }

        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }

        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }

        public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }

        public override int GetValues(object[] values) { return _inner.GetValues(values); }

        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }

        public override bool NextResult() { return _inner.NextResult(); }

        public override bool Read() { return _inner.Read(); }

        public override IEnumerator GetEnumerator() { return _inner.GetEnumerator(); }

        public override void Close() { _inner.Close(); }
    }
}
