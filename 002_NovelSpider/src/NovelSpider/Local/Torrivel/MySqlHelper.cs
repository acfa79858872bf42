/*
 * Thin MySQL wrappers: each opens its own connection, builds a command with optional parameters
 * and runs it. ExecuteNonQuery and ExecuteScalar close their connection before returning.
 * ExecuteReader leaves the connection open inside the returned reader, so the caller must dispose
 * the reader to release it. ConnectionString is Config.ConnectionString, which is null until
 * Config.LoadConfig runs.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace NovelSpider.Local.Torrivel
{
    /// <summary>
    /// 数据库访问，连接串来自站点设置
    /// </summary>
    public static class MySqlHelper
    {
        public static string ConnectionString
        {
            get { return Config.ConnectionString; }
        }

        /// <summary>
        /// A null parameters array adds nothing. A params call with no arguments passes an empty
        /// array.
        /// </summary>
        private static MySqlCommand CreateCommand(MySqlConnection connection, CommandType type, string sql, MySqlParameter[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            command.CommandType = type;
            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }
            return command;
        }

        /// <summary>
        /// 关闭读取器时连接一起关闭
        /// </summary>
        public static MySqlDataReader ExecuteReader(string connectionString, CommandType type, string sql, params MySqlParameter[] parameters)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            try
            {
                connection.Open();
                // CloseConnection closes the connection when the reader closes. A using block
                // cannot be used here because it would close the connection before the caller
                // reads.
                return CreateCommand(connection, type, sql, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If Open or ExecuteReader throws, no reader exists to close the connection, so it
                // is closed here before rethrowing.
                connection.Close();
                throw;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType type, string sql, params MySqlParameter[] parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                return CreateCommand(connection, type, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 没有结果行时返回 DBNull.Value
        /// </summary>
        public static object ExecuteScalar(string connectionString, CommandType type, string sql, params MySqlParameter[] parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // ExecuteScalar gives null when there are no rows. Mapping that to DBNull.Value
                // lets callers test one value for both no row and a NULL column.
                return CreateCommand(connection, type, sql, parameters).ExecuteScalar() ?? DBNull.Value;
            }
        }
    }
}
