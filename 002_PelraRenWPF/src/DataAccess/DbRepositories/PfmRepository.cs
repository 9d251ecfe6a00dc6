/*
 * Reads and writes measurement rows in the PFM table, each linked by accountID to a Profile row,
 * over the connection shared from DbContext. Writes send null model fields as DBNull so optional
 * columns store NULL, and every read goes through ReadPFM, which turns NULL columns back into
 * null. Insert returns the new row's Id from the same command. Update and Delete report whether a
 * row matched. Exists looks for a row with the same account, date and measured values.
 */
using PelraRen.WPF.DataAccess.DbInterfaces;
using PelraRen.WPF.DataAccess.DbModel;
using Microsoft.Data.Sqlite;

namespace PelraRen.WPF.DataAccess.DbRepositories
{
    public class PfmRepository : IPfmRepository
    {
        private readonly SqliteConnection _conn;

        /// <summary>
        /// measureDate is TEXT, so the ORDER BY in GetByAccountId compares it as a string; dates
        /// sort in time order only if they are stored in a fixed-width form such as yyyy-MM-dd.
        /// </summary>
        public static string Schema => @"
CREATE TABLE IF NOT EXISTS PFM (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    accountID INTEGER NOT NULL,
    pefValue INTEGER,
    fev1Value REAL,
    measureDate TEXT,
    note TEXT,
    FOREIGN KEY(accountID) REFERENCES Profile(Id)
);";

        public PfmRepository(DbContext dbContext)
        {
            _conn = dbContext.GetConnection();
        }

        public IEnumerable<Pfm> GetAll()
        {
            using var cmd = _conn.CreateCommand();
            // There is no filter and no ORDER BY, so rows come back in SQLite's scan order.
            cmd.CommandText = "SELECT * FROM PFM";

            using var reader = cmd.ExecuteReader();
            var list = new List<Pfm>();

            while (reader.Read())
            {
                list.Add(ReadPFM(reader));
            }

            return list;
        }

        public IEnumerable<Pfm> GetByAccountId(int accountId)
        {
            var result = new List<Pfm>();

            using var cmd = _conn.CreateCommand();
            // Newest first by string comparison; SQLite ranks NULL lowest, so rows with no
            // measureDate come last in DESC order.
            cmd.CommandText = "SELECT * FROM PFM WHERE accountID = @id ORDER BY measureDate DESC";
            cmd.Parameters.AddWithValue("@id", accountId);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                result.Add(ReadPFM(reader));
            }

            return result;
        }

        public Pfm? GetById(int id)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM PFM WHERE Id = @id";
            cmd.Parameters.AddWithValue("@id", id);

            using var reader = cmd.ExecuteReader();
            // Id is the primary key, so at most one row matches; when no row matches, the method
            // returns null.
            return reader.Read() ? ReadPFM(reader) : null;
        }

        public int Insert(Pfm pfm)
        {
            using var cmd = _conn.CreateCommand();
            // The trailing SELECT runs in the same command on the same connection, so
            // last_insert_rowid gives the Id just assigned, and ExecuteScalar returns it from that
            // only result row.
            cmd.CommandText = @"
INSERT INTO PFM (accountID, pefValue, fev1Value, measureDate, note)
VALUES (@accountID, @pefValue, @fev1Value, @measureDate, @note);
SELECT last_insert_rowid();";

            cmd.Parameters.AddWithValue("@accountID", pfm.AccountID);
            // The cast to object gives both sides of ?? the same type; a null field is sent as
            // DBNull and stored as NULL.
            cmd.Parameters.AddWithValue("@pefValue", pfm.PefValue ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@fev1Value", pfm.Fev1Value ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@measureDate", pfm.MeasureDate ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@note", pfm.Note ?? (object)DBNull.Value);

            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        public bool Update(Pfm pfm)
        {
            using var cmd = _conn.CreateCommand();
            // Every column except Id is overwritten, so a null field in pfm clears the value
            // stored in that column.
            cmd.CommandText = @"UPDATE PFM SET
    accountID = @accountID,
    pefValue = @pefValue,
    fev1Value = @fev1Value,
    measureDate = @measureDate,
    note = @note
WHERE Id = @id";

            cmd.Parameters.AddWithValue("@accountID", pfm.AccountID);
            cmd.Parameters.AddWithValue("@pefValue", pfm.PefValue ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@fev1Value", pfm.Fev1Value ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@measureDate", pfm.MeasureDate ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@note", pfm.Note ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@id", pfm.Id);

            // False when no row has pfm.Id, in which case nothing is written.
            return cmd.ExecuteNonQuery() > 0;
        }

        public bool Delete(int id)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "DELETE FROM PFM WHERE Id = @id";
            cmd.Parameters.AddWithValue("@id", id);

            return cmd.ExecuteNonQuery() > 0;
        }

        public int DeleteByAccountId(int accountId)
        {
            using var cmd = _conn.CreateCommand();
            cmd.CommandText = "DELETE FROM PFM WHERE accountID = @accountID";
            cmd.Parameters.AddWithValue("@accountID", accountId);

            // Returns the number of rows removed, which is zero when the account has no
            // measurements.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Columns are looked up by name, so the column order of SELECT * does not matter; each
        /// nullable column is checked with IsDBNull first, so NULL becomes null and is never read
        /// through a typed getter.
        /// </summary>
        private static Pfm ReadPFM(SqliteDataReader reader)
        {
            return new Pfm
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                AccountID = reader.GetInt32(reader.GetOrdinal("accountID")),
                PefValue = reader.IsDBNull(reader.GetOrdinal("pefValue"))
                           ? null
                           : reader.GetInt32(reader.GetOrdinal("pefValue")),
                Fev1Value = reader.IsDBNull(reader.GetOrdinal("fev1Value"))
                            ? null
                            : reader.GetDouble(reader.GetOrdinal("fev1Value")),
                MeasureDate = reader.IsDBNull(reader.GetOrdinal("measureDate"))
                              ? null
                              : reader.GetString(reader.GetOrdinal("measureDate")),
                Note = reader.IsDBNull(reader.GetOrdinal("note"))
                       ? null
                       : reader.GetString(reader.GetOrdinal("note"))
            };
        }

        public bool Exists(Pfm pfm)
        {
            using var cmd = _conn.CreateCommand();

            // IS is true when both sides are NULL or both are equal, so a missing pef or fev1
            // value matches a row that also lacks it; accountID and measureDate are compared with
            // plain equality.
            cmd.CommandText = @"SELECT 1 FROM PFM
WHERE accountID = @accountID
    AND measureDate = @measureDate
    AND (pefValue IS @pefValue OR pefValue = @pefValue)
    AND (fev1Value IS @fev1Value OR fev1Value = @fev1Value)
LIMIT 1";

            // Note is not part of the match, so two rows that differ only in their note count as
            // the same measurement.
            cmd.Parameters.AddWithValue("@accountID", pfm.AccountID);
            cmd.Parameters.AddWithValue("@measureDate", pfm.MeasureDate ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@pefValue", pfm.PefValue ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@fev1Value", pfm.Fev1Value ?? (object)DBNull.Value);

            using var reader = cmd.ExecuteReader();
            // Read returns true when the query produced a row, meaning a matching measurement
            // exists.
            return reader.Read();
        }
    }
}
