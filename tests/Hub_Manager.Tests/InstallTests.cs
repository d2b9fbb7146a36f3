using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Hub_Manager.Core;
using Hub_Manager.Models;
using Hub_Manager.Services;
using Xunit;

namespace Hub_Manager.Tests
{
    /// <summary>
    /// Serves one zip on 127.0.0.1, holding the tuner's 2 Mb exe inside a top folder; any other
    /// path answers 404.
    /// </summary>
    public sealed class ZipServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string ZipUrl { get; }
        public string MissingUrl { get; }

        public ZipServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = $"http://127.0.0.1:{port}/";
            ZipUrl = root + "tool.zip";
            MissingUrl = root + "missing.zip";

            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("POE Tune Graphic/POE tune Graphic.exe").Open()))
            {
                writer.Write(new string('x', 2 * 1024 * 1024));
            }
            byte[] body = zip.ToArray();

            _listener.Prefixes.Add(root);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    if (ctx.Request.Url!.AbsolutePath == "/tool.zip")
                    {
                        ctx.Response.ContentLength64 = body.Length;
                        await ctx.Response.OutputStream.WriteAsync(body);
                    }
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }

    public class InstallTests : IClassFixture<ZipServer>
    {
        private readonly ZipServer _server;
        private readonly AppInstallerService _installer = new AppInstallerService();
        private readonly ProcessManagerService _processes = new ProcessManagerService();

        public InstallTests(ZipServer server) => _server = server;

        private AppItem Tuner(params string[] urls)
        {
            var app = AppCatalog.GetDefaultApps()[0];
            app.RelDir = "Apps/Test " + Guid.NewGuid().ToString("N");
            app.DownloadUrls = new List<string>(urls);
            return app;
        }

        [Fact]
        public async Task InstallsIntoTheAppFolderThenDeletes()
        {
            var app = Tuner(_server.ZipUrl);
            app.IsInstalling = true;
            var labels = new List<string>();
            app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AppItem.ActionButtonText)) labels.Add(app.ActionButtonText); };

            Assert.True(await _installer.InstallAppAsync(app, _processes.GetAppDir(app), pct => app.InstallProgressPercent = pct));

            Assert.True(File.Exists(Path.Combine(_processes.GetAppDir(app), "POE tune Graphic.exe")));
            Assert.Equal(string.Format(I18n.Get("ACTION_INSTALLING"), 100), labels[^1]);
            app.IsInstalling = false;

            _processes.RefreshStates(new[] { app });
            Assert.True(app.IsInstalled);
            Assert.False(app.IsRunning);
            Assert.Equal("(2 Mb)", app.AppSizeText);

            _processes.DeleteApp(app);
            Assert.False(Directory.Exists(_processes.GetAppDir(app)));
            Assert.False(app.IsInstalled);
            Assert.Equal("(0 Mb)", app.AppSizeText);
        }

        [Fact]
        public async Task ComingSoonAndLicenceLockedAppsAreRefused()
        {
            var soon = Tuner(_server.ZipUrl);
            soon.IsComingSoon = true;
            var locked = Tuner(_server.ZipUrl);
            locked.RequiresLicense = true;

            var ex1 = await Assert.ThrowsAsync<InvalidOperationException>(() => _installer.InstallAppAsync(soon, _processes.GetAppDir(soon), _ => { }));
            Assert.Equal(I18n.Get("ERR_APP_COMING_SOON"), ex1.Message);
            var ex2 = await Assert.ThrowsAsync<InvalidOperationException>(() => _installer.InstallAppAsync(locked, _processes.GetAppDir(locked), _ => { }));
            Assert.Equal(I18n.Get("ERR_LICENSE_REQUIRED"), ex2.Message);
            Assert.False(Directory.Exists(_processes.GetAppDir(locked)));
        }

        [Fact]
        public async Task FailsWhenEveryLinkFails()
        {
            var app = Tuner(_server.MissingUrl, _server.MissingUrl.Replace("missing", "gone"));

            await Assert.ThrowsAsync<HttpRequestException>(() => _installer.InstallAppAsync(app, _processes.GetAppDir(app), _ => { }));
            Assert.False(Directory.Exists(_processes.GetAppDir(app)));
        }

        [Fact]
        public async Task DownloadUrlFallsBackToTheCatalogWhenNoServerAnswers()
        {
            var app = AppCatalog.GetDefaultApps()[1];

            Assert.Equal(app.FallbackDownloadUrl, await _installer.GetDownloadUrlAsync(app));
        }
    }
}
