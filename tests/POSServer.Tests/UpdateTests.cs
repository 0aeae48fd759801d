/*
 * Tests the Update client against an update service hosted in-process on a free port, which serves
 * zipped pos_srv packages from channel folders. The fixture builds stable 1.0.0 and 1.2.0 and a
 * beta 2.0.0 dated ten days back. NewUpdate makes a fresh application folder per test, holding an
 * old app.txt and a config.json. The tests cover listing channels, picking the newest version,
 * downloading, backup and replacement, the wait in days, an unreachable service, and version
 * comparison. Properties such as UpdateNow are read right after construction, with no separate
 * check call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CommonClasses;
using Microsoft.AspNetCore.Builder;
using UpdateService;
using Xunit;

namespace POSServer.Tests
{
    /// <summary>
    /// The update-service stand-in on a free 127.0.0.1 port, serving component pos_srv: channel
    /// stable with 1.0.0 and 1.2.0, channel beta with 2.0.0 published ten days ago.
    /// </summary>
    public sealed class UpdateServiceFixture : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "update-tests-" + Guid.NewGuid().ToString("N"));
        public int Port { get; } = ServerFixture.FreePort();
        private readonly WebApplication app;

        public UpdateServiceFixture()
        {
            Package("stable", "1.0.0");
            Package("stable", "1.2.0");
            // The beta package's last write time is set ten days back, and the wait-day checks
            // depend on that age.
            File.SetLastWriteTimeUtc(Package("beta", "2.0.0"), DateTime.UtcNow.AddDays(-10));
            // Packages lie at service/pos_srv/channel/version.zip under Root, and the server is
            // built over the service folder.
            app = UpdateServer.Build(Path.Combine(Root, "service"), Port);
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A package holding app.txt and lib/new.dll, both with the version as text.
        /// </summary>
        private string Package(string channel, string version)
        {
            string dir = Path.Combine(Root, "service", "pos_srv", channel);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, version + ".zip");
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                // Each entry holds the version text, so after an update app.txt reads 1.2.0
                // instead of old. The lib/new.dll entry also forces a subfolder to be created.
                foreach (string name in new[] { "app.txt", "lib/new.dll" })
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(version);
            }
            return file;
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            // This also removes every application folder made by NewUpdate, since those folders
            // live under the same Root.
            Directory.Delete(Root, true);
        }
    }

    public class UpdateTests : IClassFixture<UpdateServiceFixture>
    {
        private readonly UpdateServiceFixture service;

        public UpdateTests(UpdateServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Configured as App.OnStartup configures it, with the application in a fresh folder that
        /// holds the default backup and update folders.
        /// </summary>
        private Update NewUpdate(string channel, string current, uint waitDays = 0, string server = null)
        {
            // A unique folder per call keeps the downloads, backups and updated files of different
            // tests apart while they share one service.
            string app = Path.Combine(service.Root, "app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            // app.txt holds old so the backup can be told apart from new files; config.json is
            // checked for in the backup as well.
            File.WriteAllText(Path.Combine(app, "app.txt"), "old");
            File.WriteAllText(Path.Combine(app, "config.json"), "{}");
            return new Update
            {
                Server = server ?? $"http://127.0.0.1:{service.Port}",
                Service = "update-service",
                APIVersion = "api/v1",
                Component = "pos_srv",
                CurrentVersion = current,
                Channel = channel,
                WaitUpdateDay = waitDays,
                PathApplication = Path.Combine(app, "SelriVia"),
                PathBackup = Path.Combine(app, "backup"),
                PathUpdate = Path.Combine(app, "update"),
                UpdateOnStartApplication = true
            };
        }

        [Fact]
        public void ChannelsAreListed()
        {
            // Channel names are expected in the order beta, stable.
            Assert.Equal(new[] { "beta", "stable" }, NewUpdate("stable", "1.0.0").GetChannels().Select(c => c.name));
        }

        [Fact]
        public void NewerVersionIsOffered()
        {
            var update = NewUpdate("stable", "1.0.0");
            Assert.True(update.UpdateNow);
            // From 1.0.0 on stable, the newest package, 1.2.0, is offered.
            Assert.Equal("1.2.0", update.LastLoadedVersion);
        }

        [Fact]
        public void OfferedVersionIsDownloaded()
        {
            var update = NewUpdate("stable", "1.0.0");
            Assert.True(update.isVersionLoaded(update.LastLoadedVersion));
            // The download is stored in PathUpdate as component_version.zip, here
            // pos_srv_1.2.0.zip.
            string package = Path.Combine(update.PathUpdate, "pos_srv_1.2.0.zip");
            Assert.True(File.Exists(package));
            Assert.True(update.UpdateIsReady);
            using (var zip = ZipFile.OpenRead(package))
                Assert.Equal(new[] { "app.txt", "lib/new.dll" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        }

        [Fact]
        public void UpdateReplacesFilesAfterBackup()
        {
            var update = NewUpdate("stable", "1.0.0");
            Assert.True(update.UpdateIsReady);
            // After the run, the application folder must hold the new files and the backup the old
            // ones.
            update.RunUpdate(false);

            string app = Path.GetDirectoryName(update.PathApplication);
            Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(app, "app.txt")));
            Assert.Equal("1.2.0", File.ReadAllText(Path.Combine(app, "lib", "new.dll")));
            string backup = Path.Combine(update.PathBackup, "1.0.0");
            Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "app.txt")));
            Assert.True(File.Exists(Path.Combine(backup, "config.json")));
            // The backup is a folder named after the current version, 1.0.0; it holds the old
            // files but not the update folder.
            Assert.False(Directory.Exists(Path.Combine(backup, "update")));
        }

        [Fact]
        public void OlderEqualOrTooRecentVersionIsNotOffered()
        {
            // Equal; older; and the beta version, ten days old, inside and outside the wait.
            foreach (var current in new[] { "1.2.0", "1.10.0" })
            {
                var update = NewUpdate("stable", current);
                Assert.False(update.UpdateNow, current);
                Assert.Equal("1.2.0", update.LastLoadedVersion);
                Assert.False(update.UpdateIsReady);
                Assert.False(Directory.Exists(update.PathUpdate));
            }
            // The beta package is ten days old, so a 30-day wait holds it back while a 5-day wait
            // lets it through.
            Assert.False(NewUpdate("beta", "1.2.0", 30).UpdateNow);
            Assert.True(NewUpdate("beta", "1.2.0", 5).UpdateNow);
        }

        [Fact]
        public void UnreachableServiceKeepsCurrentVersion()
        {
            // A port just released by FreePort has no listener, so every call to the service fails
            // to connect.
            var update = NewUpdate("stable", "1.0.0", 0, $"http://127.0.0.1:{ServerFixture.FreePort()}");
            Assert.False(update.UpdateNow);
            // With no answer, there is no latest version, no channel list and nothing loaded.
            Assert.Null(update.LastLoadedVersion);
            Assert.Empty(update.GetChannels());
            Assert.False(update.isVersionLoaded("1.2.0"));
            Assert.False(update.UpdateIsReady);
        }

        [Fact]
        public void VersionsCompareAsDottedNumbers()
        {
            var update = new Update();
            Assert.True(update.isGreateVersion("1.2.1", "1.2.0"));
            // Fields compare as numbers, not text: 10 is greater than 9, so 1.10 is newer than
            // 1.9.
            Assert.True(update.isGreateVersion("1.10", "1.9"));
            Assert.True(update.isGreateVersion("2.0", "1.99.99"));
            Assert.True(update.isGreateVersion("1.2.0.1", "1.2"));
            Assert.False(update.isGreateVersion("1.2.0", "1.2"));
            Assert.False(update.isGreateVersion("1.2", "1.2.1"));
            Assert.False(update.isGreateVersion("1.9", "1.10"));
            // A null first version, an empty second one, or a non-numeric field all yield false.
            Assert.False(update.isGreateVersion(null, "1.0"));
            Assert.False(update.isGreateVersion("1.0", ""));
            Assert.False(update.isGreateVersion("1.x", "1.0"));
        }
    }
}
