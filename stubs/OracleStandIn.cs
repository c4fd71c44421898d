// Stand-in for the Oracle database: the Oracle.ManagedDataAccess.Client members the tool calls, handed on to Npgsql and PostgreSQL.
using Npgsql;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
	/// <summary>
	/// Connects as the Oracle user to the PostgreSQL host and database of a "host/service" Data Source.
	/// </summary>
	class OracleConnection
	{
		readonly NpgsqlConnection connection;

		public OracleConnection(string connectionString)
		{
			DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
			string[] dataSource = oracle["Data Source"].ToString().Split('/');
			connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
			{
				Host = dataSource[0],
				Database = dataSource[1],
				Username = oracle["User ID"].ToString(),
				Password = oracle["Password"].ToString()
			}.ConnectionString);
		}

		public void Open() => connection.Open();

		public void Close() => connection.Close();

		public OracleCommand CreateCommand() => new OracleCommand(connection.CreateCommand());
	}

	/// <summary>
	/// Runs the tool's SQL as it is; Npgsql binds its :name parameters.
	/// </summary>
	class OracleCommand
	{
		readonly NpgsqlCommand command;

		public OracleCommand(NpgsqlCommand command)
		{
			this.command = command;
		}

		public string CommandText { get => command.CommandText; set => command.CommandText = value; }

		public NpgsqlParameterCollection Parameters => command.Parameters;

		public object ExecuteScalar() => command.ExecuteScalar();

		public OracleDataReader ExecuteReader() => new OracleDataReader(command.ExecuteReader());
	}

	class OracleParameter : NpgsqlParameter
	{
		public OracleParameter(string name, object value) : base(name, value) { }
	}

	class OracleDataReader
	{
		readonly DbDataReader reader;

		public OracleDataReader(DbDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read() => reader.Read();

		public object this[string name] => reader[name];
	}
}
