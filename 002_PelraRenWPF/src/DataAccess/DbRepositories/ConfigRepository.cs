/*
 * Stores string key/value settings in the Config table over the connection shared from DbContext.
 * Set inserts a row or, when the key already exists, replaces its value in one upsert, so each key
 * has one row. Get, Exists, Delete and GetAll read or remove rows by key with parameterised
 * commands. The table comes from Schema, which DbContext runs before any repository is built.
 */
using PelraRen.WPF.DataAccess.DbInterfaces;
using Microsoft.Data.Sqlite;

namespace PelraRen.WPF.DataAccess.DbRepositories
{
    public class ConfigRepository : IConfigRepository
    {
        private readonly SqliteConnection _conn;

        /// <summary>
        /// The UNIQUE constraint on key is what the ON CONFLICT(key) clause in Set relies on.
        /// </summary>
        public static string Schema => @"
CREATE TABLE IF NOT EXISTS Config (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    key TEXT UNIQUE NOT NULL,
    value TEXT
);";

        public ConfigRepository(DbContext dbContext)
        {
            _conn = dbContext.GetConnection();
        }

        /// <summary>
        /// Returns null both when the key is absent, since ExecuteScalar gives null when there is
        /// no row, and when the stored value is NULL; Exists tells the two cases apart.
        /// </summary>
        public string? Get(string key)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT value FROM Config WHERE key = @key";
            cmd.Parameters.AddWithValue("@key", key);

            // A stored NULL comes back as DBNull, which is not a string, so it reads as null.
            return cmd.ExecuteScalar() as string;
        }

        public void Set(string key, string value)
        {
            using var cmd = _conn.CreateCommand();
            // On a duplicate key the existing row is updated in place and keeps its Id, and the
            // insert does not fail; excluded.value is the value the insert tried to add.
            cmd.CommandText = @"INSERT INTO Config (key, value)
VALUES (@key, @value)
ON CONFLICT(key) DO UPDATE SET value = excluded.value;";
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);
            cmd.ExecuteNonQuery();
        }

        public bool Exists(string key)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT 1 FROM Config WHERE key = @key LIMIT 1";
            cmd.Parameters.AddWithValue("@key", key);

            // SELECT 1 gives 1 for a match and null for no row, so a key whose value is NULL still
            // counts as existing.
            return cmd.ExecuteScalar() != null;
        }

        public bool Delete(string key)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "DELETE FROM Config WHERE key = @key";
            cmd.Parameters.AddWithValue("@key", key);

            // True only if a row was removed; deleting an absent key returns false and raises no
            // error.
            return cmd.ExecuteNonQuery() > 0;
        }

        public IDictionary<string, string> GetAll()
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT key, value FROM Config";

            using var reader = cmd.ExecuteReader();
            var dict = new Dictionary<string, string>();

            while (reader.Read())
            {
                var key = reader.GetString(0);
                // NULL values are kept as null entries and are not skipped, so every stored key
                // appears; keys are unique, so no entry is overwritten.
                var value = reader.IsDBNull(1) ? null : reader.GetString(1);

                dict[key] = value;
            }

            return dict;
        }
    }
}
