// Stand-in for System.Data.SqlClient, the SQL Server client, which talks to nothing else: SQL
// Server can't run here, so these hand on to Npgsql, with the members that HRORM calls.
using Npgsql;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal readonly NpgsqlConnection Connection;

        public SqlConnection(string connectionString)
        {
            Connection = new NpgsqlConnection(connectionString);
        }

        public void Close()
        {
            Connection.Close();
        }
    }

    public class SqlCommand
    {
        internal readonly NpgsqlCommand Command;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            Command = new NpgsqlCommand(cmdText, connection.Connection);
        }

        public NpgsqlParameterCollection Parameters
        {
            get { return Command.Parameters; }
        }
    }

    public class SqlDataAdapter
    {
        private readonly SqlCommand _command;

        public SqlDataAdapter(SqlCommand selectCommand)
        {
            _command = selectCommand;
        }

        public int Fill(DataTable dataTable)
        {
            return new NpgsqlDataAdapter(_command.Command).Fill(dataTable);
        }
    }
}
