using System;
using MySql.Data.MySqlClient;
using MAMP.Utility;

namespace MAMP
{
    /// <summary>
    /// Runs statements on the local MySQL server. The connection is opened when a statement
    /// needs it and kept open between statements until a call asks to close it.
    /// </summary>
    public class MySQLDBConnection
    {
        private MySqlConnection connection;

        public MySQLDBConnection(string host, string database, string user, string password, int port)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = host;
            builder.Port = (uint)port;
            builder.Database = database;
            builder.UserID = user;
            builder.Password = password;
            // The local server has no TLS.
            builder.SslMode = MySqlSslMode.Disabled;

            connection = new MySqlConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Runs a data-changing statement. True when it ran, even when no row changed (the
        /// password may already have the new value). closeConnection: close the connection after
        /// the statement.
        /// </summary>
        public bool Update(string sql, bool closeConnection)
        {
            return RunNonQuery(sql, closeConnection);
        }

        /// <summary>
        /// Runs any statement. True when it ran without error. closeConnection: close the
        /// connection after the statement.
        /// </summary>
        public bool Execute(string sql, bool closeConnection)
        {
            return RunNonQuery(sql, closeConnection);
        }

        /// <summary>
        /// Opens and closes a connection; true when it opened.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("MySQL connection test failed: " + ex.Message);
                return false;
            }
            finally
            {
                connection.Close();
            }
        }

        private bool RunNonQuery(string sql, bool closeConnection)
        {
            try
            {
                if (connection.State != System.Data.ConnectionState.Open)
                {
                    connection.Open();
                }

                using (MySqlCommand command = new MySqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("MySQL statement failed: " + ex.Message);
                return false;
            }
            finally
            {
                if (closeConnection)
                {
                    connection.Close();
                }
            }
        }
    }
}
