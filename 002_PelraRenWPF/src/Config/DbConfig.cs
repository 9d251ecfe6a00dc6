/*
 * Keeps application settings as string key/value pairs through DbService.Config and exposes typed
 * properties over them. Reading a key through Get writes its default first when the key is absent,
 * so the first read of a setting also persists it. Integer settings parse the stored text and fall
 * back to their default constant when parsing fails. SelectedProfileId also checks the stored id
 * against the profiles from DbService.Profile and rewrites it when no profile has that id.
 */
using PelraRen.WPF.Services;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace PelraRen.WPF.Config
{
    public static class DbConfig
    {
        // 當前 AAPlus DB 結構版本（用於 migration）
        private const string DbVersionKey = "DBVersion";
        private const string DefaultDbVersion = "1.0.1";

        // 目前使用者所選擇的度量單位 (0: 公制, 1: 英制)
        [Obsolete("此參數在 1.2.0 後已棄用")]
        private const string RegionKey = "Region";
        [Obsolete("此參數在 1.2.0 後已棄用")]
        private const int DefaultRegion = Commons.Region.Type.Other;

        // 與裝置 RS485 通訊所使用的度量單位(mxi/kpa)
        private const string UnitKey = "Unit";
        private const int DefaultUnit = Commons.Unit.Type.Metric;

        // 目前使用者所選擇的 Profile ID
        private const string SelectedProfileIdKey = "SelectedProfileId";
        private const int DefaultProfileId = 1;

        // Cloud 清除資料後要不要詢問是否自動同步
        private const string SyncAfterClearKey = "SyncAfterClear";
        private const int DefaultSyncAfterClear = Commons.SyncAfterClear.Type.Clear;

        // --- Generic Get/Set ---
        public static string Get(string key, string defaultValue = "")
        {
            if (!DbService.Config.Exists(key))
            {
                DbService.Config.Set(key, defaultValue);
            }

            return DbService.Config.Get(key) ?? defaultValue;
        }

        public static void Set(string key, string value)
        {
            DbService.Config.Set(key, value);
        }


        // --- 常用參數封裝 ---
        public static string DbVersion
        {
            get => Get(DbVersionKey, DefaultDbVersion);
            // A null assignment stores DefaultDbVersion rather than clearing the key.
            set => Set(DbVersionKey, value ?? DefaultDbVersion);
        }

        /// <summary>
        /// This checks presence without the write-on-read done by the Region getter. It must be
        /// read before Region to tell a stored value from a default.
        /// </summary>
        [Obsolete("此參數在 1.2.0 後已棄用，僅用於升級、降級程序")]
        public static bool IsRegionSet => DbService.Config.Exists(RegionKey);
        [Obsolete("此參數在 1.2.0 後已棄用，請改用 DbConfig.Unit")]
        public static int Region
        {
            get 
            {
                var region = Get(RegionKey, DefaultRegion.ToString());
                // Unparsable text such as "abc" yields DefaultRegion, but that text is left in the
                // store.
                return int.TryParse(region, out int regionInt) ? regionInt : DefaultRegion;
            }
            set => Set(RegionKey, value.ToString());
        }

        /// <summary>
        /// Read this before Unit, because the Unit getter writes DefaultUnit when the key is
        /// missing, and after that this reports true.
        /// </summary>
        public static bool IsUnitSet => DbService.Config.Exists(UnitKey);
        public static int Unit
        {
            get
            { 
                var unit = Get(UnitKey, DefaultUnit.ToString());
                return int.TryParse(unit, out int unitInt) ? unitInt : DefaultUnit;
            }
            set => Set(UnitKey, value.ToString());
        }

        public static int SelectedProfileId
        {
            get
            {
                var raw = Get(SelectedProfileIdKey, DefaultProfileId.ToString());
                var allProfiles = DbService.Profile.GetAll().ToList();
                // For example, a stored "abc" with profiles 3 and 5 stores and returns 3. With no
                // profiles at all, the result is DefaultProfileId even when the stored text
                // parses.
                if (!int.TryParse(raw, out int parsedProfileId) || allProfiles.Count == 0)
                {
                    int fallback = allProfiles.Any() ? allProfiles.First().Id : DefaultProfileId;
                    Set(SelectedProfileIdKey, fallback.ToString());
                    return fallback;
                }

                // The list is known to be non-empty here, so First() cannot throw. A stored 7 with
                // profiles 3 and 5 is replaced by 3, the first one GetAll returns.
                if (!allProfiles.Any(p => p.Id == parsedProfileId))
                {
                    int fallback = allProfiles.First().Id;
                    Set(SelectedProfileIdKey, fallback.ToString());
                    return fallback;
                }

                return parsedProfileId;
            }
            set => Set(SelectedProfileIdKey, value.ToString());
        }

        public static int SyncAfterClear
        {
            get
            {
                return (int.TryParse(Get(SyncAfterClearKey, DefaultSyncAfterClear.ToString()), out int i)? i: DefaultSyncAfterClear);
            }
            set => Set(SyncAfterClearKey, value.ToString());
        }
    }
}
