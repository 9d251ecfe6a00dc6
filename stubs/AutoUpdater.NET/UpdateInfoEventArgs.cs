// Stand-in for the AutoUpdater.NET package (not served here): UpdateInfoEventArgs, the outcome of one update check.
namespace AutoUpdaterDotNET
{
    /// <summary>
    /// What one manifest check found: the version the manifest names, its download link, and
    /// whether that version is newer than the installed one.
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>
        /// The version named in the manifest, as written there.
        /// </summary>
        public string? CurrentVersion { get; init; }

        public string? DownloadURL { get; init; }

        public bool IsUpdateAvailable { get; init; }
    }
}
