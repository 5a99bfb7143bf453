// Stand-in for Mono.Data.Sqlite, the ADO.NET SQLite provider of Unity's Mono: the same names over the
// served Microsoft.Data.Sqlite package, which does every call, so real SQLite files are read and written.
// Mono's connection strings ("URI=file:x", "Data Source=x;Version=3") are turned into Microsoft's; like
// Mono, a connection holds no pool, and a command runs inside the connection's open transaction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
	public class SqliteConnection : DbConnection
	{
		internal readonly Ms.SqliteConnection inner = new Ms.SqliteConnection();
		internal SqliteTransaction transaction;
		private string connectionString;

		public SqliteConnection()
		{
		}

		public SqliteConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				inner.ConnectionString = ToMicrosoft(value);
			}
		}

		private static string ToMicrosoft(string monoConnectionString)
		{
			var builder = new Ms.SqliteConnectionStringBuilder { Pooling = false };
			if (string.IsNullOrEmpty(monoConnectionString))
				return builder.ToString();
			// Only the file name (from uri, data source or datasource) and a true read only value
			// are carried into Microsoft's connection string, and every other key is dropped.
			// Mono's Open also reads keys such as Journal Mode, Synchronous, Cache Size and
			// Default Timeout and acts on them.
			foreach (var part in monoConnectionString.Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq < 0)
					continue;
				string key = part.Substring(0, eq).Trim().ToLowerInvariant();
				string value = part.Substring(eq + 1).Trim();
				bool readOnly;
				if (key == "uri")
					builder.DataSource = value.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? value.Substring(5) : value;
				else if (key == "data source" || key == "datasource")
					builder.DataSource = value;
				else if (key == "read only" && bool.TryParse(value, out readOnly) && readOnly)
					builder.Mode = Ms.SqliteOpenMode.ReadOnly;
			}
			return builder.ToString();
		}

		public override string Database { get { return inner.Database; } }
		public override string DataSource { get { return inner.DataSource; } }
		public override string ServerVersion { get { return inner.ServerVersion; } }
		public override ConnectionState State { get { return inner.State; } }

		public override void ChangeDatabase(string databaseName)
		{
			inner.ChangeDatabase(databaseName);
		}

		public override void Open()
		{
			SqliteException.Run(() => { inner.Open(); return 0; });
		}

		public override void Close()
		{
			transaction = null;
			inner.Close();
		}

		public new SqliteTransaction BeginTransaction()
		{
			return (SqliteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			transaction = new SqliteTransaction(this, SqliteException.Run(() => inner.BeginTransaction(isolationLevel)));
			return transaction;
		}

		public new SqliteCommand CreateCommand()
		{
			return new SqliteCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				transaction = null;
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public class SqliteCommand : DbCommand
	{
		private readonly Ms.SqliteCommand inner = new Ms.SqliteCommand();
		private readonly SqliteParameterCollection parameters = new SqliteParameterCollection();
		private SqliteConnection connection;

		public SqliteCommand()
		{
		}

		public SqliteCommand(string commandText) : this(commandText, null)
		{
		}

		public SqliteCommand(string commandText, SqliteConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = value; } }
		public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
		public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqliteConnection Connection { get { return connection; } set { connection = value; } }
		protected override DbConnection DbConnection { get { return connection; } set { connection = (SqliteConnection)value; } }

		public new SqliteParameterCollection Parameters { get { return parameters; } }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

		// Mono runs a command inside its connection's transaction whatever is set here.
		protected override DbTransaction DbTransaction { get; set; }

		public override void Cancel()
		{
			inner.Cancel();
		}

		public override void Prepare()
		{
			Bind();
			SqliteException.Run(() => { inner.Prepare(); return 0; });
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqliteParameter();
		}

		private void Bind()
		{
			inner.Connection = connection == null ? null : connection.inner;
			inner.Transaction = connection == null || connection.transaction == null ? null : connection.transaction.inner;
			// Each parameter is passed on as its name and value alone, with a null value becoming
			// DBNull (SQL NULL). DbType, Size and Direction are not passed, so
			// Microsoft.Data.Sqlite picks the storage type from the value's CLR type, whereas
			// Mono's binding also consults the parameter's DbType.
			inner.Parameters.Clear();
			foreach (SqliteParameter p in parameters)
				inner.Parameters.Add(new Ms.SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value));
		}

		public override int ExecuteNonQuery()
		{
			Bind();
			return SqliteException.Run(() => inner.ExecuteNonQuery());
		}

		public override object ExecuteScalar()
		{
			Bind();
			return SqliteException.Run(() => inner.ExecuteScalar());
		}

		public new SqliteDataReader ExecuteReader()
		{
			return (SqliteDataReader)ExecuteDbDataReader(CommandBehavior.Default);
		}

		public new SqliteDataReader ExecuteReader(CommandBehavior behavior)
		{
			return (SqliteDataReader)ExecuteDbDataReader(behavior);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			Bind();
			return new SqliteDataReader(SqliteException.Run(() => inner.ExecuteReader(behavior)));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public class SqliteDataReader : DbDataReader
	{
		private readonly Ms.SqliteDataReader inner;

		internal SqliteDataReader(Ms.SqliteDataReader inner)
		{
			this.inner = inner;
		}

		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }
		public override object this[int ordinal] { get { return inner[ordinal]; } }
		public override object this[string name] { get { return inner[name]; } }

		public override bool Read()
		{
			return SqliteException.Run(() => inner.Read());
		}

		public override bool NextResult()
		{
			return SqliteException.Run(() => inner.NextResult());
		}

		public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
		public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override string GetString(int ordinal) { return inner.GetString(ordinal); }
		public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
		public override int GetValues(object[] values) { return inner.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

		public override void Close()
		{
			inner.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public class SqliteParameter : DbParameter
	{
		public SqliteParameter()
		{
		}

		public SqliteParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public SqliteParameter(string parameterName, DbType dbType)
		{
			ParameterName = parameterName;
			DbType = dbType;
		}

		public override DbType DbType { get; set; }
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		public override void ResetDbType()
		{
			DbType = DbType.String;
		}
	}

	public class SqliteParameterCollection : DbParameterCollection
	{
		private readonly List<SqliteParameter> items = new List<SqliteParameter>();

		public override int Count { get { return items.Count; } }
		public override object SyncRoot { get { return items; } }

		public SqliteParameter Add(SqliteParameter parameter)
		{
			items.Add(parameter);
			return parameter;
		}

		public SqliteParameter AddWithValue(string parameterName, object value)
		{
			return Add(new SqliteParameter(parameterName, value));
		}

		public override int Add(object value)
		{
			items.Add((SqliteParameter)value);
			return items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (var value in values)
				Add(value);
		}

		public override void Clear() { items.Clear(); }
		public override bool Contains(object value) { return items.Contains(value as SqliteParameter); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
		public override int IndexOf(object value) { return items.IndexOf(value as SqliteParameter); }
		public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { items.Insert(index, (SqliteParameter)value); }
		public override void Remove(object value) { items.Remove(value as SqliteParameter); }
		public override void RemoveAt(int index) { items.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
		protected override DbParameter GetParameter(int index) { return items[index]; }
		protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { items[index] = (SqliteParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqliteParameter)value; }
	}

	public class SqliteTransaction : DbTransaction
	{
		internal readonly Ms.SqliteTransaction inner;
		private readonly SqliteConnection connection;

		internal SqliteTransaction(SqliteConnection connection, Ms.SqliteTransaction inner)
		{
			this.connection = connection;
			this.inner = inner;
		}

		public override IsolationLevel IsolationLevel { get { return inner.IsolationLevel; } }
		protected override DbConnection DbConnection { get { return connection; } }

		public override void Commit()
		{
			SqliteException.Run(() => { inner.Commit(); return 0; });
			Finish();
		}

		public override void Rollback()
		{
			inner.Rollback();
			Finish();
		}

		private void Finish()
		{
			if (connection.transaction == this)
				connection.transaction = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
				Finish();
			}
			base.Dispose(disposing);
		}
	}

	[Serializable]
	public class SqliteException : DbException
	{
		private readonly int errorCode;

		public SqliteException(string message) : base(message)
		{
		}

		public SqliteException(string message, int errorCode, Exception innerException) : base(message, innerException)
		{
			this.errorCode = errorCode;
		}

		public override int ErrorCode { get { return errorCode; } }

		// Runs a call of Microsoft.Data.Sqlite, giving its errors under this name, as Mono throws them.
		internal static T Run<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (Ms.SqliteException e)
			{
				throw new SqliteException(e.Message, e.SqliteErrorCode, e);
			}
		}
	}
}
