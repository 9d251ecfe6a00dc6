/*
 * Stores Profile rows in a SQLite table through one shared connection, using parameterized SQL for
 * each read, insert, update and delete. ReadProfile maps rows to Profile objects by column name,
 * and AddParameters binds every column except the id, so both helpers must stay in step with the
 * Schema column list. Insert and Update call Profile.Validate first. Most methods wrap
 * SqliteException in an AppException carrying the SQLite error code, and Delete tells a
 * foreign-key failure apart from other errors.
 */
using PelraRen.WPF.Commons;
using Microsoft.Data.Sqlite;
using Microsoft.VisualBasic;
using System.Text;
using Microsoft.Extensions.Logging;
using PelraRen.WPF.DataAccess.DbModel;
using PelraRen.WPF.DataAccess.DbInterfaces;

namespace PelraRen.WPF.DataAccess.DbRepositories
{
    public class ProfileRepository : IProfileRepository
    {
        /// <summary>
        /// The connection is obtained once from DbContext in the constructor. This class never
        /// opens, closes or disposes it, so it must be usable for every call.
        /// </summary>
        private readonly SqliteConnection _conn;

        /// <summary>
        /// Email is NOT NULL UNIQUE, so inserting or updating to an email already on another row
        /// fails with a constraint error that surfaces as AppException with ErrorCode.Database.Unknown.
        /// </summary>
        public static string Schema => @"CREATE TABLE IF NOT EXISTS Profile (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    accountID_cloud INTEGER,
    email TEXT NOT NULL UNIQUE,
    name TEXT NOT NULL,
    gender INTEGER,
    birthday TEXT,
    height REAL,
    weight REAL,
    unit_type BOOLEAN,
    date_format INTEGER,
    time_format BOOLEAN,
    region BOOLEAN,
    best_Value INTEGER,
    best_Value_Type BOOLEAN
);";

        public ProfileRepository(DbContext db)
        {
            _conn = db.GetConnection();
        }

        /// <summary>
        /// Unlike the other methods, this does not wrap SqliteException. With no ORDER BY, the row
        /// order is not set by the query.
        /// </summary>
        public IEnumerable<Profile> GetAll()
        {
            var list = new List<Profile>();
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM Profile";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                list.Add(ReadProfile(reader));
            return list;
        }

        public Profile? GetById(int id)
        {
            try
            {
                using var cmd = _conn.CreateCommand();
                cmd.CommandText = "SELECT * FROM Profile WHERE Id = @id";
                cmd.Parameters.AddWithValue("@id", id);
                using var reader = cmd.ExecuteReader();
                // Id is the primary key, so at most one row can match, and no match returns null.
                return reader.Read() ? ReadProfile(reader) : null;
            }
            catch (SqliteException ex)
            {
                throw new AppException(ErrorCode.Database.Unknown, $"Database error {ex.SqliteErrorCode}", ex);
            }
        }

        public Profile? GetByEmail(string email)
        {
            try
            {
                using var cmd = _conn.CreateCommand();
                cmd.CommandText = "SELECT * FROM Profile WHERE email = @email";
                cmd.Parameters.AddWithValue("@email", email);
                using var reader = cmd.ExecuteReader();
                // The email column is UNIQUE, so at most one row matches. SQLite's default TEXT
                // comparison is case-sensitive, so an address differing only in letter case finds
                // nothing.
                return reader.Read() ? ReadProfile(reader) : null;
            }
            catch (SqliteException ex)
            {
                throw new AppException(ErrorCode.Database.Unknown, $"Database error {ex.SqliteErrorCode}", ex);
            }
        }

        public int Insert(Profile profile)
        {
            try
            {
                // Validation runs before any SQL, and its AppException passes straight through
                // because only SqliteException is caught.
                profile.Validate();
                using var cmd = _conn.CreateCommand();
                // The trailing SELECT runs in the same command on the same connection, so
                // last_insert_rowid gives the row id of this insert.
                cmd.CommandText = @"INSERT INTO Profile (
    accountID_cloud,
    email,
    name,
    gender,
    birthday,
    height,
    weight,
    unit_type,
    date_format,
    time_format,
    region,
    best_Value,
    best_Value_Type
)
VALUES (
    @accountID_cloud,
    @email,
    @name,
    @gender,
    @birthday,
    @height,
    @weight,
    @unit_type,
    @date_format,
    @time_format,
    @region,
    @best_Value,
    @best_Value_Type
);
SELECT last_insert_rowid();";

                AddParameters(cmd, profile);

                // ExecuteScalar yields the SELECT's value. The new id is only returned, and
                // profile.Id is left as it was.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SqliteException ex)
            {
                throw new AppException(ErrorCode.Database.Unknown, $"Database error {ex.SqliteErrorCode}", ex);
            }
        }

        public bool Update(Profile profile)
        {
            try
            {
                profile.Validate();
                using var cmd = _conn.CreateCommand();
                cmd.CommandText = @"UPDATE Profile SET
    accountID_cloud = @accountID_cloud,
    email = @email,
    name = @name,
    gender = @gender,
    birthday = @birthday,
    height = @height,
    weight = @weight,
    unit_type = @unit_type,
    date_format = @date_format,
    time_format = @time_format,
    region = @region,
    best_Value = @best_Value,
    best_Value_Type = @best_Value_Type
WHERE id = @id";

                AddParameters(cmd, profile);
                // The id binds only the WHERE clause, because AddParameters leaves it out, so
                // Update can never change a row's id.
                cmd.Parameters.AddWithValue("@id", profile.Id);
                // False means no row has that id, and nothing is inserted in that case.
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (SqliteException ex)
            {
                throw new AppException(ErrorCode.Database.Unknown, $"Database error {ex.SqliteErrorCode}", ex);
            }
        }

        public bool Delete(int id)
        {
            try
            {
                using var cmd = _conn.CreateCommand();
                cmd.CommandText = "DELETE FROM Profile WHERE id = @id";
                cmd.Parameters.AddWithValue("@id", id);
                // This returns false when no row had that id.
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (SqliteException sqlEx)
            {
                // Code 19 is SQLite's constraint error; only the foreign-key message is mapped to
                // Profile.DeleteDependency, other constraint failures fall to Unknown.
                if (sqlEx.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT && sqlEx.Message.Contains("FOREIGN KEY constraint failed"))
                {
                    throw new AppException(ErrorCode.Profile.DeleteDependency, "Cannot delete profile because related records exist in the PFM table.", sqlEx);
                }
                else
                {
                    throw new AppException(ErrorCode.Database.Unknown, $"Database error {sqlEx.SqliteErrorCode}", sqlEx);
                }
            }
        }

        // --- Helpers ---
        private static Profile ReadProfile(SqliteDataReader reader)
        {
            // Columns are looked up by name, so their order in the table does not matter, and the
            // BOOLEAN columns are read as integers. Birthday goes through the string setter, so
            // stored text that DateTime.TryParse rejects throws InvalidDataException, which the
            // SqliteException handlers in GetById and GetByEmail do not catch.
            return new Profile
            {
                Id = reader.GetInt32(reader.GetOrdinal("id")),
                AccountIDCloud = reader.IsDBNull(reader.GetOrdinal("accountID_cloud")) ? null : reader.GetInt32(reader.GetOrdinal("accountID_cloud")),
                Email = reader.IsDBNull(reader.GetOrdinal("email")) ? null : reader.GetString(reader.GetOrdinal("email")),
                Name = reader.IsDBNull(reader.GetOrdinal("name")) ? null : reader.GetString(reader.GetOrdinal("name")),
                Gender = reader.IsDBNull(reader.GetOrdinal("gender")) ? null : reader.GetInt32(reader.GetOrdinal("gender")),
                Birthday = reader.IsDBNull(reader.GetOrdinal("birthday")) ? null : reader.GetString(reader.GetOrdinal("birthday")),
                Height = reader.IsDBNull(reader.GetOrdinal("height")) ? null : reader.GetDouble(reader.GetOrdinal("height")),
                Weight = reader.IsDBNull(reader.GetOrdinal("weight")) ? null : reader.GetDouble(reader.GetOrdinal("weight")),
                UnitType = reader.IsDBNull(reader.GetOrdinal("unit_type")) ? null : reader.GetInt32(reader.GetOrdinal("unit_type")),
                DateFormat = reader.IsDBNull(reader.GetOrdinal("date_format")) ? null : reader.GetInt32(reader.GetOrdinal("date_format")),
                TimeFormat = reader.IsDBNull(reader.GetOrdinal("time_format")) ? null : reader.GetInt32(reader.GetOrdinal("time_format")),
                Region = reader.IsDBNull(reader.GetOrdinal("region")) ? null : reader.GetInt32(reader.GetOrdinal("region")),
                BestValue = reader.IsDBNull(reader.GetOrdinal("best_Value")) ? null : reader.GetInt32(reader.GetOrdinal("best_Value")),
                BestValueType = reader.IsDBNull(reader.GetOrdinal("best_Value_Type")) ? null : reader.GetInt32(reader.GetOrdinal("best_Value_Type"))
            };
        }

        private static void AddParameters(SqliteCommand cmd, Profile p)
        {
            // Each null is bound as DBNull.Value so the column gets SQL NULL. A null email or name
            // would break the NOT NULL columns, but Validate rejects those in Insert and Update
            // first.
            cmd.Parameters.AddWithValue("@accountID_cloud", p.AccountIDCloud.HasValue ? p.AccountIDCloud.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@email", (object?)p.Email ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@name", (object?)p.Name ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@gender", p.Gender.HasValue ? p.Gender.Value : DBNull.Value);
            // Birthday is bound as its yyyy-MM-dd text, the same form ReadProfile parses back.
            cmd.Parameters.AddWithValue("@birthday", (object?)p.Birthday ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@height", p.Height.HasValue ? p.Height.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@weight", p.Weight.HasValue ? p.Weight.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@unit_type", p.UnitType.HasValue ? p.UnitType.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@date_format", p.DateFormat.HasValue ? p.DateFormat.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@time_format", p.TimeFormat.HasValue ? p.TimeFormat.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@region", p.Region.HasValue ? p.Region.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@best_Value", p.BestValue.HasValue ? p.BestValue.Value : DBNull.Value);
            cmd.Parameters.AddWithValue("@best_Value_Type", p.BestValueType.HasValue ? p.BestValueType.Value : DBNull.Value);
        }
    }
}
