/*
 * Binds SQL text, command type and parameters in CreateCommand, then runs the command in one of
 * four ways. ExecuteQuery, ExecuteScalar and ExecuteNonQuery each create, use and dispose their
 * own connection before returning. ExecuteReader instead hands its open connection to the reader
 * it returns. Nothing is kept between calls, so each call stands alone.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace ALVENEX
{
    /// <summary>
    /// Database access (MyEnum.DBDB): a new pooled connection per call, on the connection string
    /// "ConnectionString" of Web.config. Errors reach the caller.
    /// </summary>
    public class DBHelper
    {
        public static string ConnectionString
        {
            // Read on every access. If the named entry is absent, the indexer gives null and this
            // line throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString; }
        }

        private static MySqlCommand CreateCommand(MySqlConnection conn, CommandType cmdType, string cmdText, MySqlParameter[] cmdParms)
        {
            MySqlCommand cmd = new MySqlCommand(cmdText, conn);
            cmd.CommandType = cmdType;
            // A null array adds no parameters; ExecuteReader relies on this to pass none.
            if (cmdParms != null)
            {
                foreach (MySqlParameter parm in cmdParms)
                {
                    cmd.Parameters.Add(parm);
                }
            }
            return cmd;
        }

        /// <summary>Always one table, empty when no row comes back.</summary>
        public DataSet ExecuteQuery(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = CreateCommand(conn, cmdType, cmdText, cmdParms))
            {
                // No Open call is needed here: a DataAdapter opens a closed connection for Fill
                // and closes it again afterwards.
                new MySqlDataAdapter(cmd).Fill(ds);
                // Detaches the caller's parameter objects from this command once it has run; the
                // other execute methods do the same.
                cmd.Parameters.Clear();
            }
            // A SELECT with no rows still yields a table with its columns. Tables is empty only
            // when the command produced no result set, and then a column-less table is added so
            // callers can always read Tables[0].
            if (ds.Tables.Count == 0)
            {
                ds.Tables.Add(new DataTable());
            }
            return ds;
        }

        /// <summary>The first column of the first row, null when there is no row.</summary>
        public object ExecuteScalar(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = CreateCommand(conn, cmdType, cmdText, cmdParms))
            {
                conn.Open();
                // Gives DBNull.Value, not null, when the first column of the first row is SQL
                // NULL.
                object obj = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return obj;
            }
        }

        /// <summary>The number of rows affected.</summary>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = CreateCommand(conn, cmdType, cmdText, cmdParms))
            {
                conn.Open();
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>The connection closes when the reader closes.</summary>
        public DbDataReader ExecuteReader(CommandType cmdType, string cmdText)
        {
            MySqlConnection conn = new MySqlConnection(ConnectionString);
            try
            {
                conn.Open();
                // With no using block, the catch must close the connection itself if Open or
                // ExecuteReader fails. On success, the caller owns the reader and must dispose it
                // to release the connection.
                return CreateCommand(conn, cmdType, cmdText, null).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                conn.Close();
                throw;
            }
        }
    }
}
