/*
 * Downloads and installs app archives and checks for hub updates against a REST backend, using a
 * primary and a backup server. The static constructor builds one shared HttpClient and may switch
 * to a test server. The static URL and key fields are shared state: GetWithFailoverAsync rewrites
 * them when a request succeeds on the other server, so later calls start there.
 * GetDownloadUrlAsync asks the server for an app's link and falls back to the app's own fields.
 * InstallAppAsync tries links in order, streams the first that works to a temporary zip, extracts
 * it, picks the folder holding the app and copies it into the target directory, while
 * CheckHubUpdateAsync compares the newest version row with the caller's version code.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Hub_Manager.Models;

namespace Hub_Manager.Services
{
    public class AppInstallerService
    {
        private const string DEFAULT_SUPABASE_URL = "https://hub-primary.example";
        private const string DEFAULT_SUPABASE_KEY = "<PRIMARY_SUPABASE_ANON_KEY>";

        private const string BACKUP_SUPABASE_URL = "https://hub-backup.example";
        private const string BACKUP_SUPABASE_KEY = "<BACKUP_SUPABASE_ANON_KEY>";

        /// <summary>
        /// Lookups ignore case, so an upper- or lower-case hex digest from HWIDGen.ComputeSHA256
        /// matches the same entry.
        /// </summary>
        private static readonly HashSet<string> AUTHORIZED_DEV_HASHES = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "<AUTHORIZED_DEV_HASH>"
        };

        /// <summary>
        /// Shared by every request in the process; the ten-minute timeout is only an upper bound,
        /// which the failover and update calls cut shorter with their own cancellation tokens.
        /// </summary>
        private static readonly HttpClient _httpClient;

        /// <summary>
        /// Starts at the primary server; only CheckAndLoadTestConfig or a successful answer from
        /// the other server in GetWithFailoverAsync changes it.
        /// </summary>
        private static string _supabaseUrl = DEFAULT_SUPABASE_URL;
        private static string _supabaseKey = DEFAULT_SUPABASE_KEY;

        public static string SupabaseUrl => _supabaseUrl;
        public static string SupabaseKey => _supabaseKey;

        /// <summary>
        /// Once true, GetWithFailoverAsync sends requests only to the test server and never
        /// switches to primary or backup.
        /// </summary>
        public static bool IsTestMode { get; private set; } = false;

        static AppInstallerService()
        {
            _httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(10)
            };

            // Runs once before any member is used, so test settings are in place before the first
            // request goes out.
            CheckAndLoadTestConfig();
        }

        /// <summary>
        /// Enables test mode only when test.dll exists beside the executable, the machine hash is
        /// in the authorized set, and the file's first two lines give a non-empty URL and key; if
        /// any step fails or throws, the current settings stay as they are. Calling it again
        /// re-reads the file but never turns test mode off.
        /// </summary>
        public static void CheckAndLoadTestConfig()
        {
            try
            {
                string currentDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                string testFile = Path.Combine(currentDir, "test.dll");
                if (File.Exists(testFile))
                {
                    string uuid = HWIDGen.GetUUID();
                    string diskSerial = HWIDGen.GetDiskSerial();
                    string cpuId = HWIDGen.GetCPUID();
                    // The three hardware values are joined with '|' and a fixed suffix before
                    // hashing, so a change in any one of them gives a different hash.
                    string rawHwid = $"{uuid}|{diskSerial}|{cpuId}|<HWID_SALT>";
                    string calculatedHash = HWIDGen.ComputeSHA256(rawHwid);

                    if (!AUTHORIZED_DEV_HASHES.Contains(calculatedHash))
                    {
                        // On a machine whose hash is not listed, the file's contents are never
                        // read.
                        return;
                    }

                    var lines = File.ReadAllLines(testFile);
                    if (lines.Length >= 2)
                    {
                        string url = lines[0].Trim().TrimEnd('/');
                        string key = lines[1].Trim();
                        if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(key))
                        {
                            _supabaseUrl = url;
                            _supabaseKey = key;
                            IsTestMode = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Tries each server in turn and returns the first response that is not 5xx, 408 or 429. A
        /// 4xx such as 404 counts as an answer and is returned rather than retried. The caller owns
        /// the returned response and must dispose it.
        /// </summary>
        private static async Task<HttpResponseMessage> GetWithFailoverAsync(string relativePath, int timeoutSeconds = 6)
        {
            // If an earlier call switched to the backup, the order is backup then primary;
            // otherwise primary then backup. Test mode uses its single server.
            var servers = IsTestMode
                ? new[] { (_supabaseUrl, _supabaseKey) }
                : (_supabaseUrl == BACKUP_SUPABASE_URL
                    ? new[] { (BACKUP_SUPABASE_URL, BACKUP_SUPABASE_KEY), (DEFAULT_SUPABASE_URL, DEFAULT_SUPABASE_KEY) }
                    : new[] { (DEFAULT_SUPABASE_URL, DEFAULT_SUPABASE_KEY), (BACKUP_SUPABASE_URL, BACKUP_SUPABASE_KEY) });

            Exception? lastEx = null;
            HttpResponseMessage? lastResp = null;

            foreach (var srv in servers)
            {
                try
                {
                    // Each attempt gets its own timeout, six seconds by default, so a hung server
                    // hands over to the next one instead of holding the request for the client's
                    // ten minutes.
                    using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
                    using var req = new HttpRequestMessage(HttpMethod.Get, srv.Item1 + relativePath);
                    req.Headers.Add("apikey", srv.Item2);
                    req.Headers.Add("Authorization", "Bearer " + srv.Item2);
                    var resp = await _httpClient.SendAsync(req, cts.Token);

                    if ((int)resp.StatusCode < 500 && 
                        resp.StatusCode != System.Net.HttpStatusCode.RequestTimeout && 
                        resp.StatusCode != System.Net.HttpStatusCode.TooManyRequests)
                    {
                        // Remembers the server that answered so the next call tries it first.
                        if (!IsTestMode && _supabaseUrl != srv.Item1)
                        {
                            _supabaseUrl = srv.Item1;
                            _supabaseKey = srv.Item2;
                        }
                        return resp;
                    }
                    // Only the latest retryable response is kept; the earlier one is disposed so
                    // its connection is released.
                    lastResp?.Dispose();
                    lastResp = resp;
                }
                catch (Exception ex)
                {
                    lastEx = ex;
                }
            }

            // A retryable error response is returned in preference to an exception, so the caller
            // still sees a status code. An exception is thrown only when no server answered at
            // all.
            if (lastResp != null)
            {
                return lastResp;
            }
            throw lastEx ?? new HttpRequestException(I18n.Get("ERR_CONNECT_SERVERS"));
        }

        /// <summary>
        /// Asks for at most one row matching the app id. Any network, status or JSON failure, an
        /// empty array or a blank URL falls through silently to the app's DownloadUrl, then
        /// FallbackDownloadUrl. It returns null only when all three give nothing.
        /// </summary>
        public async Task<string?> GetDownloadUrlAsync(AppItem app)
        {
            try
            {
                using var res = await GetWithFailoverAsync($"/rest/v1/hub_app_info?id=eq.{app.Id}&select=download_url&limit=1");
                if (res.IsSuccessStatusCode)
                {
                    string json = await res.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(json);
                    var root = doc.RootElement;
                    if (root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 0)
                    {
                        var item = root[0];
                        if (item.TryGetProperty("download_url", out var urlProp))
                        {
                            string? url = urlProp.GetString();
                            if (!string.IsNullOrWhiteSpace(url))
                            {
                                return url;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Fallback to local configured URLs
            if (!string.IsNullOrWhiteSpace(app.DownloadUrl)) return app.DownloadUrl;
            if (!string.IsNullOrWhiteSpace(app.FallbackDownloadUrl)) return app.FallbackDownloadUrl;

            return null;
        }

        /// <summary>
        /// Returns true on success and reports every failure by throwing rather than returning
        /// false. The coming-soon and license checks run before any network access.
        /// </summary>
        public async Task<bool> InstallAppAsync(AppItem app, string targetDir, Action<int> progressCallback)
        {
            if (app.IsComingSoon)
            {
                throw new InvalidOperationException(I18n.Get("ERR_APP_COMING_SOON"));
            }

            if (app.RequiresLicense && !app.IsLicenseValid)
            {
                throw new InvalidOperationException(I18n.Get("ERR_LICENSE_REQUIRED"));
            }

            // Candidates come from DownloadUrls first; FallbackDownloadUrl, split on ';', '|' or
            // ',', is used only if that gave none; DownloadUrl only if both gave none. Duplicates
            // are dropped case-insensitively after trimming, so "a.zip; b.zip|A.zip" yields a.zip
            // then b.zip.
            var candidateUrls = new List<string>();

            if (app.DownloadUrls != null && app.DownloadUrls.Count > 0)
            {
                foreach (var url in app.DownloadUrls)
                {
                    if (!string.IsNullOrWhiteSpace(url) && !candidateUrls.Contains(url.Trim(), StringComparer.OrdinalIgnoreCase))
                        candidateUrls.Add(url.Trim());
                }
            }

            if (candidateUrls.Count == 0 && !string.IsNullOrWhiteSpace(app.FallbackDownloadUrl))
            {
                var splitUrls = app.FallbackDownloadUrl
                    .Split(new[] { ';', '|', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var url in splitUrls)
                {
                    if (!candidateUrls.Contains(url, StringComparer.OrdinalIgnoreCase))
                        candidateUrls.Add(url);
                }
            }

            if (candidateUrls.Count == 0 && !string.IsNullOrWhiteSpace(app.DownloadUrl))
            {
                candidateUrls.Add(app.DownloadUrl.Trim());
            }

            if (candidateUrls.Count == 0)
            {
                throw new InvalidOperationException(I18n.Get("ERR_NO_DOWNLOAD_LINK"));
            }

            // A fresh GUID in the name keeps parallel installs of the same app from writing to the
            // same file.
            string tempZip = Path.Combine(Path.GetTempPath(), $"{app.Id}_{Guid.NewGuid():N}.zip");

            try
            {
                bool downloaded = false;
                Exception? lastDownloadEx = null;

                for (int i = 0; i < candidateUrls.Count; i++)
                {
                    string url = candidateUrls[i].Trim();

                    // A GitHub blob link serves an HTML page; switching the host and dropping
                    // "/blob/" gives the raw file, e.g. github.com/u/r/blob/main/x.zip becomes
                    // raw.githubusercontent.com/u/r/main/x.zip.
                    if (url.Contains("github.com") && url.Contains("/blob/"))
                    {
                        url = url.Replace("github.com", "raw.githubusercontent.com").Replace("/blob/", "/");
                    }

                    try
                    {
                        // Clears a partial file in case an earlier attempt's cleanup failed to
                        // delete it.
                        if (File.Exists(tempZip))
                        {
                            try { File.Delete(tempZip); } catch { }
                        }

                        // Progress restarts at 0 for each link tried.
                        progressCallback(0);

                        using var req = new HttpRequestMessage(HttpMethod.Get, url);

                        // Handle Elnovik API key header for files.elnovikhub.example
                        if (url.Contains("files.elnovikhub.example", StringComparison.OrdinalIgnoreCase))
                        {
                            req.Headers.TryAddWithoutValidation("x-elnovik-key", "<FILES_API_KEY>");
                        }

                        // ResponseHeadersRead lets the body stream to disk as it arrives instead
                        // of being buffered in memory first, which is what allows per-chunk
                        // progress on large archives.
                        using var res = await _httpClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead);
                        res.EnsureSuccessStatusCode();

                        // Set to -1 when the server sends no Content-Length; in that case no
                        // percentage is reported during the download.
                        long totalBytes = res.Content.Headers.ContentLength ?? -1L;

                        using var stream = await res.Content.ReadAsStreamAsync();
                        using var fileStream = new FileStream(tempZip, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);

                        byte[] buffer = new byte[81920];
                        long readBytes = 0;
                        int bytesRead;

                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                            readBytes += bytesRead;

                            if (totalBytes > 0)
                            {
                                // Capped at 99 so 100 is reported only after extraction and
                                // copying finish; 5,000,000 of 20,000,000 bytes gives 25.
                                int pct = (int)((readBytes * 100) / totalBytes);
                                progressCallback(Math.Clamp(pct, 0, 99));
                            }
                        }

                        downloaded = true;
                        break; // Download successful from this URL!
                    }
                    catch (Exception dlEx)
                    {
                        // Any failure moves on to the next candidate; if every link fails, only
                        // the last exception is rethrown.
                        lastDownloadEx = dlEx;
                        if (File.Exists(tempZip)) { try { File.Delete(tempZip); } catch { } }
                    }
                }

                if (!downloaded)
                {
                    throw lastDownloadEx ?? new HttpRequestException(I18n.Get("ERR_ALL_LINKS_FAILED"));
                }

                progressCallback(99);

                // Extraction and copying are synchronous file operations, run on the thread pool
                // so the caller's thread is not blocked.
                await Task.Run(() =>
                {
                    string tempExtract = Path.Combine(Path.GetTempPath(), $"poe_extract_{Guid.NewGuid():N}");
                    try
                    {
                        if (Directory.Exists(tempExtract)) Directory.Delete(tempExtract, true);
                        Directory.CreateDirectory(tempExtract);
                        ZipFile.ExtractToDirectory(tempZip, tempExtract, true);

                        // If the archive holds an "Apps" folder, the app files are inside it.
                        string sourceDir = tempExtract;
                        string appsFolder = Path.Combine(tempExtract, "Apps");
                        // With an Apps folder, the first subfolder where
                        // ProcessManagerService.ResolveMainExePathStatic finds a main executable
                        // is chosen, otherwise the first subfolder. An Apps folder with no
                        // subfolders leaves the extraction root as the source.
                        if (Directory.Exists(appsFolder))
                        {
                            string[] dirs = Directory.GetDirectories(appsFolder);
                            if (dirs.Length > 0)
                            {
                                // Default to first directory.
                                sourceDir = dirs[0];
                                
                                // If multiple apps exist, pick the one whose main executable resolves
                                foreach (var d in dirs)
                                {
                                    if (!string.IsNullOrEmpty(ProcessManagerService.ResolveMainExePathStatic(d, app)))
                                    {
                                        sourceDir = d;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The ZIP may hold the app folder directly at root level.
                            string[] topDirs = Directory.GetDirectories(tempExtract);
                            string[] topFiles = Directory.GetFiles(tempExtract);

                            // A single folder with no files beside it is taken as the app.
                            // Otherwise, if the root itself has no resolvable executable, the
                            // first subfolder that has one is used; if none do, the root is
                            // copied.
                            if (topDirs.Length == 1 && topFiles.Length == 0)
                            {
                                sourceDir = topDirs[0];
                            }
                            else if (topDirs.Length > 0 && string.IsNullOrEmpty(ProcessManagerService.ResolveMainExePathStatic(tempExtract, app)))
                            {
                                foreach (var d in topDirs)
                                {
                                    if (!string.IsNullOrEmpty(ProcessManagerService.ResolveMainExePathStatic(d, app)))
                                    {
                                        sourceDir = d;
                                        break;
                                    }
                                }
                            }
                        }

                        // Existing files in the target are overwritten, and files not in the
                        // archive are left in place.
                        if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                        // Smart copy: overwrite existing, and copy new files.
                        CopyDirectoryRecursive(sourceDir, targetDir, true);
                    }
                    finally
                    {
                        // Cleanup errors are swallowed so they cannot replace an exception thrown
                        // during extraction or copying.
                        try { if (Directory.Exists(tempExtract)) Directory.Delete(tempExtract, true); } catch { }
                    }
                });

                progressCallback(100);
                return true;
            }
            finally
            {
                // The temporary zip is removed whether the install succeeded or threw.
                try { if (File.Exists(tempZip)) File.Delete(tempZip); } catch { }
            }
        }

        /// <summary>
        /// Copies this folder's files first, then recurses into each subfolder, creating
        /// destination folders as needed. A missing source does nothing. With overwrite false,
        /// CopyTo throws on any file that already exists.
        /// </summary>
        private static void CopyDirectoryRecursive(string sourceDir, string destinationDir, bool overwrite)
        {
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists) return;

            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            foreach (var file in dir.GetFiles())
            {
                string newPath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(newPath, overwrite);
            }

            foreach (var subdir in dir.GetDirectories())
            {
                string newSubDir = Path.Combine(destinationDir, subdir.Name);
                CopyDirectoryRecursive(subdir.FullName, newSubDir, overwrite);
            }
        }

        /// <summary>
        /// Queries only the current server, without failover, for the row with the highest
        /// version_code. It reports an update only when that code is strictly greater than
        /// currentVersionCode and a download URL is present: with 41 current, 42 on the server
        /// returns true and 41 returns false. Any error, empty result or non-numeric code yields
        /// (false, "", "", ""), and a missing version_code counts as 0.
        /// </summary>
        public async Task<(bool hasUpdate, string latestVersionName, string downloadUrl, string changelog)> CheckHubUpdateAsync(int currentVersionCode)
        {
            try
            {
                string queryUrl = SupabaseUrl + "/rest/v1/hub_app_versions?select=version_code,version_name,download_url,changelog&order=version_code.desc&limit=1";
                using var req = new HttpRequestMessage(HttpMethod.Get, queryUrl);
                req.Headers.Add("apikey", SupabaseKey);
                req.Headers.Add("Authorization", "Bearer " + SupabaseKey);
                
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(6));
                using var res = await _httpClient.SendAsync(req, cts.Token);
                if (res.IsSuccessStatusCode)
                {
                    string json = await res.Content.ReadAsStringAsync();
                    using var doc = JsonDocument.Parse(json);
                    var root = doc.RootElement;
                    if (root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 0)
                    {
                        var item = root[0];
                        int version_code = item.TryGetProperty("version_code", out var vc) ? vc.GetInt32() : 0;
                        string version_name = item.TryGetProperty("version_name", out var vn) ? vn.GetString() ?? "" : "";
                        string download_url = item.TryGetProperty("download_url", out var dl) ? dl.GetString() ?? "" : "";
                        string changelog = item.TryGetProperty("changelog", out var cl) ? cl.GetString() ?? "" : "";

                        if (version_code > currentVersionCode && !string.IsNullOrWhiteSpace(download_url))
                        {
                            return (true, version_name, download_url, changelog);
                        }
                    }
                }
            }
            catch { }

            return (false, "", "", "");
        }
    }
}
