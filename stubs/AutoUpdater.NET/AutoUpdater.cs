// Stand-in for the AutoUpdater.NET package (not served here): AutoUpdater, reads the update manifest and compares versions.
using System.Diagnostics;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// Checks an update manifest of the form <c>&lt;item&gt;&lt;version&gt;…&lt;/version&gt;&lt;url&gt;…&lt;/url&gt;&lt;/item&gt;</c>.
    /// </summary>
    public static class AutoUpdater
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Fetches the manifest over HTTP(S) and compares its version with the installed one.
        /// A manifest that cannot be fetched or read counts as no update.
        /// </summary>
        public static async Task<UpdateInfoEventArgs> CheckForUpdateAsync(string xmlUrl, Version installedVersion)
        {
            try
            {
                XElement item = XDocument.Parse(await _httpClient.GetStringAsync(xmlUrl)).Root!;
                string version = item.Element("version")!.Value.Trim();

                return new UpdateInfoEventArgs
                {
                    CurrentVersion = version,
                    DownloadURL = item.Element("url")?.Value.Trim(),
                    IsUpdateAvailable = Version.Parse(version) > installedVersion
                };
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(AutoUpdater)}.{nameof(CheckForUpdateAsync)}, Message: {ex.Message}");
                return new UpdateInfoEventArgs();
            }
        }
    }
}
