using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using Newtonsoft.Json;
using Serilog;

namespace CommonClasses
{
    /// <summary>
    /// An update channel the update service offers for a component.
    /// </summary>
    public class Channel
    {
        public string name;
    }

    /// <summary>
    /// Client of the update service. Its REST shape, under <c>{Server}/{Service}/{APIVersion}</c>:
    /// <list type="bullet">
    /// <item><c>GET components/{Component}/channels</c> → <c>[{"name":"stable"}, ...]</c></item>
    /// <item><c>GET components/{Component}/channels/{Channel}/latest</c> → <c>{"version":"1.2.0","date":"2025-01-31T00:00:00Z"}</c>,
    /// the newest version and the day it was published</item>
    /// <item><c>GET components/{Component}/channels/{Channel}/versions/{version}</c> → the version's package (zip)</item>
    /// </list>
    /// Server is a host with an optional port ("api.vendor.example", reached over https) or a base
    /// address with its scheme ("http://127.0.0.1:9030"). A service that cannot be reached is logged
    /// and leaves the current version running: nothing is offered and no exception escapes.
    /// </summary>
    public class Update
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string Server { get; set; }
        public string Service { get; set; }
        public string APIVersion { get; set; }
        public string Component { get; set; }
        public string CurrentVersion { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// The program's executable; its folder is the application folder the update replaces.
        /// </summary>
        public string PathApplication { get; set; }
        public string PathBackup { get; set; }
        public string PathUpdate { get; set; }
        /// <summary>
        /// Days a new version must have been published before it is installed; 0 installs it at
        /// once. A version younger than that is not offered yet.
        /// </summary>
        public uint WaitUpdateDay { get; set; }
        public bool UpdateOnStartApplication { get; set; }

        private bool versionChecked;
        private bool updateNow;
        private string lastLoadedVersion;

        /// <summary>
        /// The newest version the service offers in Channel (null when the service cannot be
        /// reached). The service is asked once, on the first read of this or of UpdateNow, so the
        /// settings must be set before.
        /// </summary>
        public string LastLoadedVersion
        {
            get { CheckVersion(); return lastLoadedVersion; }
        }

        /// <summary>
        /// True when the service offers a version newer than CurrentVersion that was published at
        /// least WaitUpdateDay days ago.
        /// </summary>
        public bool UpdateNow
        {
            get { CheckVersion(); return updateNow; }
        }

        /// <summary>
        /// True when an update is due and its package is in PathUpdate; reading it downloads the
        /// package first if it is not there yet.
        /// </summary>
        public bool UpdateIsReady
        {
            get { return UpdateNow && isVersionLoaded(LastLoadedVersion); }
        }

        private string BaseUrl
        {
            get
            {
                string server = Server.Contains("://") ? Server : "https://" + Server;
                return $"{server.TrimEnd('/')}/{Service}/{APIVersion}/components/{Uri.EscapeDataString(Component)}";
            }
        }

        private string PackagePath(string version)
        {
            return Path.Combine(PathUpdate, $"{Component}_{version}.zip");
        }

        private HttpResponseMessage Get(string url)
        {
            var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            return response;
        }

        private string GetString(string url)
        {
            using (var response = Get(url))
            using (var reader = new StreamReader(response.Content.ReadAsStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The newest version in Channel and the day it was published, as the service reports it.
        /// </summary>
        private class Release
        {
            public string version;
            public DateTime date;
        }

        private void CheckVersion()
        {
            if (versionChecked)
                return;
            versionChecked = true;
            try
            {
                var release = JsonConvert.DeserializeObject<Release>(GetString($"{BaseUrl}/channels/{Uri.EscapeDataString(Channel)}/latest"));
                lastLoadedVersion = release.version;
                updateNow = isGreateVersion(release.version, CurrentVersion)
                    && release.date.ToUniversalTime().AddDays(WaitUpdateDay) <= DateTime.UtcNow;
                Log.Information($"Update > {Component}/{Channel}: newest {release.version}, current {CurrentVersion}, update now {updateNow}");
            }
            catch (Exception e)
            {
                Log.Error("Update > version check: " + e.Message);
            }
        }

        /// <summary>
        /// True when version1 is greater than version2. Versions are compared as dotted numbers,
        /// part by part, a missing part counting as 0 ("1.10" &gt; "1.9", "1.2" = "1.2.0"). A blank
        /// version, or one with a part that is not a number, gives false.
        /// </summary>
        public bool isGreateVersion(string version1, string version2)
        {
            if (string.IsNullOrWhiteSpace(version1) || string.IsNullOrWhiteSpace(version2))
                return false;
            string[] parts1 = version1.Trim().Split('.');
            string[] parts2 = version2.Trim().Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                long part1 = 0, part2 = 0;
                if ((i < parts1.Length && !long.TryParse(parts1[i], out part1)) || (i < parts2.Length && !long.TryParse(parts2[i], out part2)))
                    return false;
                if (part1 != part2)
                    return part1 > part2;
            }
            return false;
        }

        /// <summary>
        /// Downloads the package of the version from Channel into PathUpdate unless it is there
        /// already. True when the package is there.
        /// </summary>
        public bool isVersionLoaded(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return false;
            try
            {
                string package = PackagePath(version);
                if (File.Exists(package))
                    return true;
                Directory.CreateDirectory(PathUpdate);
                // Written under another name first, so a broken download is never taken for a package.
                string part = package + ".part";
                using (var response = Get($"{BaseUrl}/channels/{Uri.EscapeDataString(Channel)}/versions/{Uri.EscapeDataString(version)}"))
                using (var file = File.Create(part))
                    response.Content.ReadAsStream().CopyTo(file);
                File.Move(part, package, true);
                Log.Information($"Update > {Component} {version} loaded into {PathUpdate}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Update > load {version}: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Copies the application folder (without PathBackup and PathUpdate) to
        /// PathBackup/CurrentVersion, then unpacks the package of LastLoadedVersion into the
        /// application folder. A file the package replaces is first moved onto its backup copy
        /// (Windows lets a loaded .exe/.dll be renamed, never written over), so no file is written
        /// over in place. When asked, PathApplication is started again once this process has ended:
        /// on Windows a hidden PowerShell waits for this process's id and then starts it, so the new
        /// copy does not meet its single-instance check; elsewhere it is started at once. A failure
        /// is logged; a missing package stops it before anything is copied.
        /// </summary>
        public void RunUpdate(bool restart)
        {
            try
            {
                using var package = ZipFile.OpenRead(PackagePath(LastLoadedVersion));
                string appDir = Path.GetFullPath(Path.GetDirectoryName(PathApplication));
                string backupDir = Path.Combine(PathBackup, CurrentVersion ?? "current");
                string[] skip = { Path.GetFullPath(PathBackup).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                    Path.GetFullPath(PathUpdate).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar };

                foreach (string file in Directory.GetFiles(appDir, "*", SearchOption.AllDirectories))
                {
                    if (file.StartsWith(skip[0]) || file.StartsWith(skip[1]))
                        continue;
                    string target = Path.Combine(backupDir, Path.GetRelativePath(appDir, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
                Log.Information($"Update > {appDir} backed up to {backupDir}");

                foreach (var entry in package.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(appDir, entry.FullName));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length == 0)
                        continue;
                    if (File.Exists(target))
                        File.Move(target, Path.Combine(backupDir, Path.GetRelativePath(appDir, target)), true);
                    entry.ExtractToFile(target);
                }
                Log.Information($"Update > {Component} {LastLoadedVersion} applied to {appDir}");

                if (restart && OperatingSystem.IsWindows())
                    Process.Start(new ProcessStartInfo("powershell")
                    {
                        ArgumentList = { "-NoProfile", "-WindowStyle", "Hidden", "-Command",
                            $"Wait-Process -Id {Environment.ProcessId}; Start-Process -FilePath '{PathApplication.Replace("'", "''")}' -WorkingDirectory '{appDir.Replace("'", "''")}'" },
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                else if (restart)
                    Process.Start(new ProcessStartInfo(PathApplication) { UseShellExecute = false, WorkingDirectory = appDir });
            }
            catch (Exception e)
            {
                Log.Fatal("Update > run update: " + e.Message);
            }
        }

        /// <summary>
        /// The channels the service offers for Component; empty when it cannot be reached.
        /// </summary>
        public Channel[] GetChannels()
        {
            try
            {
                return JsonConvert.DeserializeObject<Channel[]>(GetString($"{BaseUrl}/channels")) ?? new Channel[0];
            }
            catch (Exception e)
            {
                Log.Error("Update > channels: " + e.Message);
                return new Channel[0];
            }
        }
    }
}
