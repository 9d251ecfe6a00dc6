using Microsoft.Data.Sqlite;

using PelraRen.WPF.DataAccess.DbInterfaces;
using PelraRen.WPF.DataAccess.DbRepositories;
using PelraRen.WPF.Commons;

namespace PelraRen.WPF.DataAccess
{
    public class DbContext : IDisposable
    {
        /// <summary>
        /// Set only after the key check passes, and then handed to every repository built from this
        /// context.
        /// </summary>
        private readonly SqliteConnection _connection;

        public DbContext(string dbPath, string password)
        {
            EnsureDirectoryExists(dbPath);

            // Ensure SQLCipher native support is initialized (required for SQLitePCLRaw + SQLCipher provider)
            SQLitePCL.Batteries_V2.Init();

            var conn = new SqliteConnection($"Data Source={dbPath}");
            conn.Open();

            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Single quotes are doubled so that a quote inside the password stays inside
                    // the SQL string literal.
                    cmd.CommandText = $"PRAGMA key = '{password?.Replace("'", "''")}';";
                    cmd.ExecuteNonQuery();

                    // Applying the key does not read the file, but this query must read it, so a
                    // wrong password fails here and goes to the catch.
                    cmd.CommandText = "SELECT count(*) FROM sqlite_master;";
                    cmd.ExecuteScalar();
                }

                _connection = conn;

                // Schema creation runs only after a successful key check, and a failure in it
                // disposes the connection like a failed key check.
                EnsureSchema();
            }
            catch
            {
                conn.Dispose();
                // Empties the connection pools so that a later attempt does not reuse a pooled
                // handle left from this failed open.
                SqliteConnection.ClearAllPools();
                throw new AppException(ErrorCode.Database.Unknown, "Failed to open database.");
            }
        }

        public SqliteConnection GetConnection() => _connection;

        private void EnsureDirectoryExists(string dbPath)
        {
            var dir = Path.GetDirectoryName(dbPath);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private void EnsureSchema()
        {
            var schemas = new List<string>
            {
                ConfigRepository.Schema,
                ProfileRepository.Schema,
                PfmRepository.Schema
            };

            // Scripts run in list order, and each uses CREATE TABLE IF NOT EXISTS, so running them
            // again on an existing file changes nothing.
            foreach (var sql in schemas)
            {
                using var cmd = _connection.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _connection?.Dispose();
        }
    }
}
