using AutoUpdaterDotNET;

namespace PelraRen.WPF.Services
{
    /// <summary>
    /// Checks the update manifest once, as soon as it is made, and raises OnUpdate only when the
    /// manifest names a newer version than this program's assembly version.
    /// </summary>
    public class UpdateService
    {
        public event Action<UpdateInfoEventArgs>? OnUpdate;

        public UpdateService(string xmlUrl)
        {
            _ = CheckAsync(xmlUrl);
        }

        private async Task CheckAsync(string xmlUrl)
        {
            UpdateInfoEventArgs args = await AutoUpdater.CheckForUpdateAsync(xmlUrl, typeof(UpdateService).Assembly.GetName().Version!);

            if (args.IsUpdateAvailable)
            {
                OnUpdate?.Invoke(args);
            }
        }
    }
}
