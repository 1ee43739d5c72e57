/*
 * Opens the connection named pos in the application configuration and runs parameterized SQL on a
 * connection the caller supplies.
 */
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        /// <summary>
        /// The caller owns the opened connection and must close it.
        /// </summary>
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["pos"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(MySqlConnection conn, string sql, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, conn);
            command.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            // Fill opens a closed connection for this call and closes it again; an open connection
            // is left open.
            new MySqlDataAdapter(command).Fill(table);
            return table;
        }

        public int Execute(MySqlConnection conn, string sql, params MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, conn);
            command.Parameters.AddRange(parameters);
            // Needs an open connection. Returns the number of rows reported affected, which
            // callers compare with 0.
            return command.ExecuteNonQuery();
        }
    }
}
