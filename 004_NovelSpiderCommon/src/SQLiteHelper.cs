/*
 * Opens a new SQLite connection for each call and disposes it afterwards. ExecuteNonQuery runs one
 * statement with optional parameters and returns the affected row count. ExecuteDataset fills a
 * new DataSet from a query, and the adapter opens and closes the connection itself.
 */
using System.Data;
using System.Data.SQLite;

namespace NovelSpider.Common
{
	public static class SQLiteHelper
	{
		public static int ExecuteNonQuery(string connectionString, string sql, params SQLiteParameter[] parameters)
		{
			using (SQLiteConnection connection = new SQLiteConnection(connectionString))
			using (SQLiteCommand command = new SQLiteCommand(sql, connection))
			{
				if (parameters != null)
				{
					command.Parameters.AddRange(parameters);
				}
				connection.Open();
				return command.ExecuteNonQuery();
			}
		}

		public static DataSet ExecuteDataset(string connectionString, string sql)
		{
			using (SQLiteConnection connection = new SQLiteConnection(connectionString))
			using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, connection))
			{
				DataSet dataSet = new DataSet();
				adapter.Fill(dataSet);
				return dataSet;
			}
		}
	}
}
