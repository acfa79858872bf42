/*
 * Resets the shared test environment and offers small SQL and file helpers. Fresh moves the
 * current directory to the test output folder, deletes the site folder left by earlier tests,
 * reloads Configs, creates a LocalProvider, and then drops and rebuilds the novel database from
 * schema.sql. Tests call it first and seed rows afterwards. Exec and Scalar run text SQL through
 * MySqlHelper on the configured connection string with positional parameters.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;
using NovelSpider.Config;
using NovelSpider.Local.Torrivel;
using MySqlHelper = NovelSpider.Local.Torrivel.MySqlHelper;

namespace NovelSpider.Tests
{
    /// <summary>
    /// Test helper: a fresh schema, the sample settings and an empty site folder for each test.
    /// </summary>
    public static class Site
    {
        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        public static LocalProvider Fresh()
        {
            Directory.SetCurrentDirectory(BaseDir);
            if (Directory.Exists(Path.Combine(BaseDir, "site")))
            {
                Directory.Delete(Path.Combine(BaseDir, "site"), true);
            }
            Configs.LoadConfigs();
            LocalProvider provider = new LocalProvider();
            // The builder connects to the server without a database, since novel is dropped below.
            // It also forces SqlServerMode off whatever the configured string says.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(MySqlHelper.ConnectionString) { Database = "", SqlServerMode = false };
            using (MySqlConnection connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                string schema = System.IO.File.ReadAllText(Path.Combine(BaseDir, "schema.sql"));
                // The prefix makes every statement of schema.sql run inside the freshly created
                // novel database.
                new MySqlScript(connection, "DROP DATABASE IF EXISTS novel; CREATE DATABASE novel; USE novel;\n" + schema).Execute();
            }
            return provider;
        }

        public static int Exec(string sql, params object[] values)
        {
            return MySqlHelper.ExecuteNonQuery(MySqlHelper.ConnectionString, System.Data.CommandType.Text, sql, Parameters(values));
        }

        public static object Scalar(string sql, params object[] values)
        {
            return MySqlHelper.ExecuteScalar(MySqlHelper.ConnectionString, System.Data.CommandType.Text, sql, Parameters(values));
        }

        private static MySqlParameter[] Parameters(object[] values)
        {
            MySqlParameter[] parameters = new MySqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Parameters are named by position, so values[0] binds @p0, and a statement may
                // use the same name twice.
                parameters[i] = new MySqlParameter("@p" + i, values[i]);
            }
            return parameters;
        }

        public static string File(string relative)
        {
            string path = Path.Combine(BaseDir, relative);
            // A missing file gives null, so tests can assert that it is absent.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }
    }
}
