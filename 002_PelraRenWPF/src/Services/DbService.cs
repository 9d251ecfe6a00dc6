using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.DataAccess;
using PelraRen.WPF.DataAccess.DbRepositories;
using System.Diagnostics;
using System.IO;

namespace PelraRen.WPF.Services
{
    /// <summary>
    /// Holds the one open database and its repositories for the whole program; Init must run
    /// before any repository is used.
    /// </summary>
    public static class DbService
    {
        private static DbContext? _context;
        private static ConfigRepository? _config;
        private static ProfileRepository? _profile;
        private static PfmRepository? _pfm;

        public static ConfigRepository Config => _config ?? throw NotInit();
        public static ProfileRepository Profile => _profile ?? throw NotInit();
        public static PfmRepository PFM => _pfm ?? throw NotInit();

        /// <summary>
        /// The key of the open database; copies made by AutoBackup and ExportDatabase open with it.
        /// </summary>
        public static string DbPassword { get; private set; } = string.Empty;

        /// <summary>
        /// Opens the database file, or creates it when missing, with the given key. A database
        /// opened before is closed first.
        /// </summary>
        public static void Init(string dbFile, string password)
        {
            try
            {
                _context?.Dispose();
                _context = null;
                _config = null;
                _profile = null;
                _pfm = null;

                var context = new DbContext(dbFile, password);
                _context = context;
                _config = new ConfigRepository(context);
                _profile = new ProfileRepository(context);
                _pfm = new PfmRepository(context);
                DbPassword = password;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[DbService] Init failed: {ex.Message}");
                throw new AppException(ErrorCode.Database.InitFailed, "Failed to open database.", ex);
            }
        }

        /// <summary>
        /// Writes a copy named with the current date and time into PathConfig.Backup.
        /// </summary>
        public static async Task AutoBackup()
        {
            string path = Path.Combine(PathConfig.Backup, $"AAPlus_DB_Backup_{DateTime.Now:yyyyMMddHHmmss}.bak");
            await Task.Run(() => CopyTo(path));
        }

        /// <summary>
        /// Writes a copy to the path chosen; a file already there is replaced.
        /// </summary>
        public static async Task ExportDatabase(string path)
        {
            await Task.Run(() => CopyTo(path));
        }

        /// <summary>
        /// VACUUM INTO on the keyed connection writes a compacted copy encrypted with the same
        /// key, so the copy opens with DbPassword.
        /// </summary>
        private static void CopyTo(string path)
        {
            if (_context == null) throw NotInit();

            try
            {
                string? dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // VACUUM INTO refuses a target that already holds data.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                using var cmd = _context.GetConnection().CreateCommand();
                cmd.CommandText = "VACUUM INTO @path";
                cmd.Parameters.AddWithValue("@path", path);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[DbService] Copy to {path} failed: {ex.Message}");
                throw new AppException(ErrorCode.Database.Export, "Failed to copy database.", ex);
            }
        }

        private static AppException NotInit()
        {
            return new AppException(ErrorCode.Database.NotInit, "Database is not initialized.");
        }
    }
}
