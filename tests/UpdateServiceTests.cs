using System.Net;
using System.Net.Sockets;
using System.Text;
using AutoUpdaterDotNET;
using PelraRen.WPF.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UpdateService against a manifest served on loopback. The running program's version is the
    /// PelraRen.WPF assembly's, so the manifest versions are set one above and one below it.
    /// </summary>
    public class UpdateServiceTests
    {
        private static readonly Version ProgramVersion = typeof(UpdateService).Assembly.GetName().Version!;

        [Fact]
        public async Task Check_ManifestNamesNewerVersion_RaisesOnUpdateWithItsVersionAndUrl()
        {
            string newer = $"{ProgramVersion.Major + 1}.0.0";

            UpdateInfoEventArgs? args = await CheckAgainstManifest(newer, "https://download.example/PelraRen.zip");

            Assert.NotNull(args);
            Assert.Equal(newer, args.CurrentVersion);
            Assert.Equal("https://download.example/PelraRen.zip", args.DownloadURL);
        }

        [Fact]
        public async Task Check_ManifestNamesOlderVersion_RaisesNothing()
        {
            UpdateInfoEventArgs? args = await CheckAgainstManifest($"{ProgramVersion.Major - 1}.9.9", "https://download.example/PelraRen.zip");

            Assert.Null(args);
        }

        /// <summary>
        /// Serves one manifest request on a free loopback port to a new UpdateService and returns
        /// what OnUpdate raised within two seconds of the reply, or null.
        /// </summary>
        private static async Task<UpdateInfoEventArgs?> CheckAgainstManifest(string version, string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();

            var raised = new TaskCompletionSource<UpdateInfoEventArgs>();
            var service = new UpdateService($"http://127.0.0.1:{port}/AutoCheck.xml");
            service.OnUpdate += args => raised.TrySetResult(args);

            HttpListenerContext context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            byte[] body = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><item><version>{version}</version><url>{url}</url></item>");
            context.Response.ContentType = "text/xml";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();

            await Task.WhenAny(raised.Task, Task.Delay(TimeSpan.FromSeconds(2)));
            return raised.Task.IsCompleted ? await raised.Task : null;
        }
    }
}
