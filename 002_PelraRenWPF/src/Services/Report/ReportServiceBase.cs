/*
 * Abstract base for report generators: subclasses implement Generate, and share helpers that
 * create folders and build cache file paths.
 */
using PelraRen.WPF.Models.Shared;
using System.IO;

namespace PelraRen.WPF.Services.Report
{
    public abstract class ReportServiceBase : IReportService
    {
        public abstract Task<bool> Generate(string destPath, UserData currentUser, DateTimeRangeData dateTimeRangeData, MeasurementsData measurementsData, List<PfmData> pfmDataList);


        protected static void EnsureDirectoryExists(string dir)
        {
            // Null or empty paths are skipped, and CreateDirectory does nothing when the folder
            // already exists.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        protected string GenerateCacheFilePath(string cacheDir, string pageTag)
        {
            EnsureDirectoryExists(cacheDir);
            // The name is a millisecond timestamp followed by the tag, so the tag "Page03" gives
            // "<timestamp>.Page03.cache".
            string file = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + pageTag + ".cache";
            return Path.Combine(cacheDir, file);
        }
    }
}
