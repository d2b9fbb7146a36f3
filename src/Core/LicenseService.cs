/*
 * Checks and activates licenses for three tools against a Supabase REST RPC backend by posting
 * JSON and reading JSON replies. Each license check resolves an effective hardware id, posts it
 * with a fresh nonce through PostWithFailoverAsync, verifies the returned HMAC signature with
 * VerifyServerSignature, and caches a verified result in one of three static properties that
 * GetLastResult reads. The server URL, key and test flags are shared static state.
 * CheckAndLoadTestConfig runs at type initialization and again before every HWID lookup and every
 * post, so the current contents of test.dll decide the server on each call. The appId dispatchers
 * match "live_search"/"als" and "follow_bot"/"followbot" ignoring case, and send any other id,
 * including null, to Exile Sandbox.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Hub_Manager.Services;

namespace Hub_Manager.Core
{
    /// <summary>
    /// Giao tiếp với Supabase Serverless REST API qua HttpClient.
    /// Tự động nạp cấu hình Supabase từ test.dll cạnh file chạy, phục vụ Test Mode / Dev Mode.
    /// </summary>
    public static class LicenseService
    {
        /// <summary>
        /// Primary server pair. It is the starting configuration, and CheckAndLoadTestConfig
        /// restores it whenever test.dll does not load.
        /// </summary>
        private const string DEFAULT_SUPABASE_URL = "https://primary-license.example";
        private const string DEFAULT_SUPABASE_KEY = "PRIMARY_SUPABASE_ANON_KEY_PLACEHOLDER";

        /// <summary>
        /// Backup server pair, tried after the primary in failover, or before it when the current
        /// URL already equals the backup URL.
        /// </summary>
        private const string BACKUP_SUPABASE_URL = "https://backup-license.example";
        private const string BACKUP_SUPABASE_KEY = "BACKUP_SUPABASE_ANON_KEY_PLACEHOLDER";
        /// <summary>
        /// Key given to HWIDGen.ComputeHMACSHA256 in VerifyServerSignature. If the server signs
        /// with any other value, no signature matches and every check ends with the security alert.
        /// </summary>
        private const string HMAC_SECRET_SALT = "HMAC_SECRET_SALT_PLACEHOLDER";

        /// <summary>
        /// SHA-256 hex digests of machine fingerprints that are allowed to load test.dll. The
        /// comparer ignores case, so a digest written in either upper or lower case hex matches.
        /// </summary>
        private static readonly HashSet<string> AUTHORIZED_DEV_HASHES = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "baeb8443d10862bc6cb1de8ed0ba7d7d0bb8f8aeeeca8b95e05eba53d8ccc35e"
        };

        /// <summary>
        /// True only after test.dll has loaded with a non-empty URL and key on an allowed machine.
        /// Every reload that fails sets it back to false.
        /// </summary>
        public static bool IsTestMode { get; private set; } = false;
        /// <summary>
        /// Optional third line of test.dll. While test mode is on, a non-blank value replaces the
        /// hardware HWID for all three tools.
        /// </summary>
        public static string? CustomTestHwid { get; private set; } = null;

        /// <summary>
        /// Current server URL and key, which must always change together as a matching pair.
        /// CheckAndLoadTestConfig writes them, and PostWithFailoverAsync writes them when a server
        /// other than the current one answers.
        /// </summary>
        private static string _supabaseUrl = DEFAULT_SUPABASE_URL;
        private static string _supabaseKey = DEFAULT_SUPABASE_KEY;

        /// <summary>
        /// One client is shared by all requests. Its 15 second limit is an outer bound: each
        /// attempt in PostWithFailoverAsync also gets its own cancellation token of timeoutSeconds
        /// (6 in every caller here), which fires first.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Serializes CheckAndLoadTestConfig, so two concurrent reloads cannot interleave their
        /// writes to the URL, key, IsTestMode and CustomTestHwid.
        /// </summary>
        private static readonly object _configLock = new object();

        // Lưu lại trạng thái license kiểm tra gần nhất của từng ứng dụng
        public static LicenseCheckResult? LastExileSandboxResult { get; private set; } = null;
        /// <summary>
        /// These caches, like LastExileSandboxResult above, change only when a response passes
        /// signature verification. HTTP errors, format errors, bad signatures and exceptions leave
        /// the previous value in place.
        /// </summary>
        public static LicenseCheckResult? LastAlsResult { get; private set; } = null;
        public static LicenseCheckResult? LastFollowBotResult { get; private set; } = null;

        /// <summary>
        /// Runs once before the first use of the type, so the starting URL and key already reflect
        /// test.dll.
        /// </summary>
        static LicenseService()
        {
            CheckAndLoadTestConfig();
        }

        /// <summary>
        /// Returns true and switches to the test configuration only when test.dll exists, this
        /// machine's digest is in AUTHORIZED_DEV_HASHES, and the first two lines are non-empty
        /// after trimming. Every other outcome, including exceptions from file reads or hardware
        /// queries, falls through to the reset below and returns false. Because it is called again
        /// before every request, deleting or editing the file takes effect on the next call.
        /// </summary>
        public static bool CheckAndLoadTestConfig()
        {
            lock (_configLock)
            {
                try
                {
                    // Resolved against the application base directory rather than the working
                    // directory, so it finds the file next to the executable wherever the process
                    // was started from.
                    string testPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.dll");
                    if (File.Exists(testPath))
                    {
                        // 1. Kiểm tra HWID của máy người dùng có được phép nhận test.dll hay không
                        string uuid = HWIDGen.GetUUID();
                        string diskSerial = HWIDGen.GetDiskSerial();
                        string cpu = HWIDGen.GetCPUID();
                        // Joins UUID, disk serial and CPU id with '|' and a fixed suffix, then
                        // hashes the result. Changing the order, the separator or the suffix
                        // changes the digest, so no listed entry would match any more.
                        string raw = $"{uuid}|{diskSerial}|{cpu}|HWID_SALT_PLACEHOLDER";
                        string currentHash = HWIDGen.ComputeSHA256(raw);

                        if (AUTHORIZED_DEV_HASHES.Contains(currentHash))
                        {
                            // 2. Đọc dữ liệu cấu hình test (URL, KEY, và HWID chỉ định tùy chọn)
                            string[] lines = File.ReadAllLines(testPath);
                            // A file with fewer than two lines falls through to the reset and
                            // returns false.
                            if (lines.Length >= 2)
                            {
                                string tUrl = lines[0].Trim().TrimEnd('/');
                                string tKey = lines[1].Trim();

                                if (!string.IsNullOrEmpty(tUrl) && !string.IsNullOrEmpty(tKey))
                                {
                                    _supabaseUrl = tUrl;
                                    _supabaseKey = tKey;
                                    IsTestMode = true;

                                    // Nếu file test.dll có dòng thứ 3 chứa HWID chỉ định, ưu tiên tuyệt đối dùng HWID này!
                                    CustomTestHwid = lines.Length >= 3 && !string.IsNullOrWhiteSpace(lines[2]) ? lines[2].Trim() : null;

                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                // Reached by every path that does not return true, including swallowed exceptions.
                // All four values are reset, so a test configuration loaded by an earlier call
                // does not remain in effect.
                _supabaseUrl = DEFAULT_SUPABASE_URL;
                _supabaseKey = DEFAULT_SUPABASE_KEY;
                IsTestMode = false;
                CustomTestHwid = null;
                return false;
            }
        }

        /// <summary>
        /// Generates the effective HWID for Exile Sandbox.
        /// Priority: CustomTestHwid (from test.dll) > hardware HWID for Multi_Window.
        /// </summary>
        public static string GetExileSandboxHwid()
        {
            // Reloads first so that the current contents of test.dll decide between the override
            // and the hardware id.
            CheckAndLoadTestConfig();
            if (IsTestMode && !string.IsNullOrWhiteSpace(CustomTestHwid))
            {
                // The null-forgiving operator is backed by the IsNullOrWhiteSpace check in the
                // condition above.
                return CustomTestHwid!;
            }
            // Each tool passes its own label to HWIDGen.GenerateHWID. The same label must also be
            // used by the matching activation, which calls this getter too.
            return HWIDGen.GenerateHWID("Multi_Window");
        }

        /// <summary>
        /// Generates the effective HWID for Auto Live Search.
        /// </summary>
        public static string GetAlsHwid()
        {
            CheckAndLoadTestConfig();
            if (IsTestMode && !string.IsNullOrWhiteSpace(CustomTestHwid))
            {
                return CustomTestHwid!;
            }
            // Same override rule as GetExileSandboxHwid, with the "ALS" label.
            return HWIDGen.GenerateHWID("ALS");
        }

        /// <summary>
        /// Generates the effective HWID for Follow Bot.
        /// </summary>
        public static string GetFollowBotHwid()
        {
            CheckAndLoadTestConfig();
            if (IsTestMode && !string.IsNullOrWhiteSpace(CustomTestHwid))
            {
                return CustomTestHwid!;
            }
            // Same override rule, with the "Follow_Bot" label.
            return HWIDGen.GenerateHWID("Follow_Bot");
        }

        /// <summary>
        /// Generates the effective HWID for the specified target application.
        /// </summary>
        public static string GetAppHwid(string appId)
        {
            // The same alias table appears in GetLastResult, CheckAppLicenseAsync and
            // ActivateAppVoucherAsync. A new alias must be added to all four, or the tools will
            // disagree about which product an id means. string.Equals returns false for null, so a
            // null appId reaches the default branch.
            if (string.Equals(appId, "live_search", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "als", StringComparison.OrdinalIgnoreCase))
            {
                return GetAlsHwid();
            }
            if (string.Equals(appId, "follow_bot", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "followbot", StringComparison.OrdinalIgnoreCase))
            {
                return GetFollowBotHwid();
            }
            return GetExileSandboxHwid();
        }

        /// <summary>
        /// Returns the last cached license check result for the specified app.
        /// </summary>
        public static LicenseCheckResult? GetLastResult(string appId)
        {
            // Returns null until a check for that tool has produced a signature-verified response.
            if (string.Equals(appId, "live_search", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "als", StringComparison.OrdinalIgnoreCase))
            {
                return LastAlsResult;
            }
            if (string.Equals(appId, "follow_bot", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "followbot", StringComparison.OrdinalIgnoreCase))
            {
                return LastFollowBotResult;
            }
            return LastExileSandboxResult;
        }

        /// <summary>
        /// Tries the servers in order. A 5xx, 408 or 429 status moves on to the next server; any
        /// other status, including 4xx license errors, is returned at once. If every server gave a
        /// retryable status, the last of those responses is returned; if none did, the last
        /// exception is rethrown. The caller owns the returned response and must dispose it.
        /// </summary>
        private static async Task<HttpResponseMessage> PostWithFailoverAsync(string relativePath, string jsonPayload, int timeoutSeconds = 6)
        {
            CheckAndLoadTestConfig();
            var servers = new List<(string Url, string Key)>();
            if (IsTestMode)
            {
                // Test mode uses a single server. The POE_SUPABASE_URL environment variable, when
                // it is set, replaces only the URL; the key still comes from test.dll.
                string? envUrl = Environment.GetEnvironmentVariable("POE_SUPABASE_URL");
                string checkUrl = !string.IsNullOrWhiteSpace(envUrl) ? envUrl.TrimEnd('/') : _supabaseUrl;
                servers.Add((checkUrl, _supabaseKey));
            }
            else if (_supabaseUrl == BACKUP_SUPABASE_URL)
            {
                // The backup goes first when it is the current URL, so the server that answered
                // last is tried before the other one.
                servers.Add((BACKUP_SUPABASE_URL, BACKUP_SUPABASE_KEY));
                servers.Add((DEFAULT_SUPABASE_URL, DEFAULT_SUPABASE_KEY));
            }
            else
            {
                // Usual order: the primary first, then the backup.
                servers.Add((DEFAULT_SUPABASE_URL, DEFAULT_SUPABASE_KEY));
                servers.Add((BACKUP_SUPABASE_URL, BACKUP_SUPABASE_KEY));
            }

            Exception? lastEx = null;
            HttpResponseMessage? lastResp = null;

            foreach (var srv in servers)
            {
                try
                {
                    // Per-attempt timeout. When it expires the send throws an
                    // OperationCanceledException, which the catch below records before the loop
                    // tries the next server.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
                    // Plain concatenation, which relies on the base URL having no trailing slash
                    // and the path starting with '/'.
                    using var req = new HttpRequestMessage(HttpMethod.Post, srv.Url + relativePath);
                    req.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    // Supabase reads the key from both the apikey header and the bearer token, so
                    // the same key is sent in both.
                    req.Headers.Add("apikey", srv.Key);
                    req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", srv.Key);

                    var response = await _http.SendAsync(req, cts.Token);
                    int sc = (int)response.StatusCode;
                    // Example: a 503 from the primary moves on to the backup, while a 401 from the
                    // primary is returned immediately as a real answer.
                    if (sc >= 500 || sc == 408 || sc == 429)
                    {
                        // Disposes the earlier retryable response, so at most one is held at a
                        // time. The one kept is returned if no later server succeeds.
                        lastResp?.Dispose();
                        lastResp = response;
                        continue;
                    }

                    // Success or user error (e.g. valid 401 license error)
                    if (!IsTestMode && _supabaseUrl != srv.Url)
                    {
                        // Remembers which pair answered. Test mode is excluded because its single
                        // server comes from test.dll or the environment.
                        _supabaseUrl = srv.Url;
                        _supabaseKey = srv.Key;
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    // Only the exception is kept. If any server returned a retryable status, that
                    // response is still returned ahead of the exception below.
                    lastEx = ex;
                }
            }

            // Example: the primary answers 503 and the backup times out, so the 503 response is
            // returned. If both time out, the backup's exception is rethrown.
            if (lastResp != null) return lastResp;
            throw lastEx ?? new HttpRequestException("Không thể kết nối tới máy chủ bản quyền.");
        }

        /// <summary>
        /// Kiểm tra bản quyền cho Exile Sandbox (Multi-window).
        /// </summary>
        public static async Task<LicenseCheckResult> CheckExileSandboxLicenseAsync(int versionCode = 50)
        {
            // Format "N" gives 32 hex digits with no dashes. A new nonce on each call makes the
            // signature depend on this request, so a reply to an earlier request fails
            // verification.
            string nonce = Guid.NewGuid().ToString("N");
            // Resolved outside the try block, so an exception thrown while computing the HWID
            // escapes this method instead of becoming a "Network error" result.
            string effectiveHwid = GetExileSandboxHwid();

            try
            {
                // With default serializer options the property names become the JSON keys exactly
                // as written, which is how they reach the RPC as its parameter names.
                var payload = new
                {
                    p_hwid = effectiveHwid,
                    p_version_code = versionCode,
                    p_nonce = nonce
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                // The using declaration also disposes a retryable error response that failover
                // handed back after every server failed.
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/bootstrap_multi_window", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                // A non-2xx status, such as a 401 or a final 503, is returned with the body in the
                // message, and the cache is not touched.
                if (!response.IsSuccessStatusCode)
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = $"HTTP {(int)response.StatusCode}: {responseString}"
                    };
                }

                // Malformed JSON throws a JsonException inside the try block, so it is reported as
                // a "Network error".
                using var document = JsonDocument.Parse(responseString);
                var root = document.RootElement;

                if (!root.TryGetProperty("license", out var licenseElem))
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Invalid response format from server."
                    };
                }

                // Only a literal JSON true counts, so a missing flag or the string "true" reads as
                // false. A missing days_left gives -1, and a missing or null expiration_date gives
                // "", which VerifyServerSignature treats as lifetime.
                bool isValid = licenseElem.TryGetProperty("is_valid", out var vElem) && vElem.ValueKind == JsonValueKind.True;
                bool isBanned = licenseElem.TryGetProperty("is_banned", out var bElem) && bElem.ValueKind == JsonValueKind.True;
                // GetInt32 throws for a number that is not a whole Int32, such as 3.5. That
                // exception lands in the catch below.
                int daysLeft = licenseElem.TryGetProperty("days_left", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : -1;
                string expDate = licenseElem.TryGetProperty("expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String ? eElem.GetString() ?? "" : "";

                string signature = licenseElem.TryGetProperty("signature", out var sElem) && sElem.ValueKind == JsonValueKind.String ? sElem.GetString() ?? "" : "";

                // 🔍 Verify HMAC-SHA256 signature matches Nonce & HWID
                if (!VerifyServerSignature(effectiveHwid, isValid, expDate, nonce, signature))
                {
                    // Only the HWID, is_valid, expiration date and nonce take part in the
                    // signature check. Changing how any of them is read here changes what must
                    // match the server's signature.
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Security Alert: Invalid digital signature from server!"
                    };
                }

                // The license is reported valid only when the server says it is valid and not
                // banned. MaxSlots is fixed at 50 whatever the server sends.
                var res = new LicenseCheckResult
                {
                    IsValid = isValid && !isBanned,
                    IsBanned = isBanned,
                    DaysLeft = daysLeft,
                    ExpirationDate = expDate,
                    MaxSlots = 50, // Mặc định siêu rộng cho Multi-window
                    Hwid = effectiveHwid
                };
                // Cached only here, after signature verification has passed.
                LastExileSandboxResult = res;
                return res;
            }
            catch (Exception ex)
            {
                // Covers timeouts, connection failures, JSON parse errors and conversion errors
                // alike.
                return new LicenseCheckResult
                {
                    IsValid = false,
                    Hwid = effectiveHwid,
                    ErrorMessage = "Network error: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Xác minh Chữ ký HMAC-SHA256 khớp chính xác giữa Máy chủ và Client
        /// </summary>
        public static bool VerifyServerSignature(string? hwid, bool isValid, string? expDate, string? nonce, string serverSignature)
        {
            // An empty or missing signature is rejected before any HMAC is computed.
            if (string.IsNullOrWhiteSpace(serverSignature))
                return false;

            // The signed message has the form hwid|valid flag|date|nonce. For example, hwid "ABC",
            // valid, no expiration date and nonce "n1" give "ABC|1|LIFETIME|n1".
            string iv = isValid ? "1" : "0";
            // An empty or null nonce is replaced by "NO_NONCE", so a call without a nonce still
            // has a fixed message to check.
            string safeNonce = string.IsNullOrEmpty(nonce) ? "NO_NONCE" : nonce;
            // An empty date or the literal text "null" in any case counts as lifetime. Any other
            // date is trimmed before it is signed.
            bool isLifetimeDate = string.IsNullOrEmpty(expDate) || string.Equals(expDate, "null", StringComparison.OrdinalIgnoreCase);
            string d = isLifetimeDate ? "LIFETIME" : expDate!.Trim();

            // 1. Kiểm tra Chữ ký Máy chủ (Server Mode)
            string exp1 = $"{hwid ?? ""}|{iv}|{d}|{safeNonce}";
            string sig1 = HWIDGen.ComputeHMACSHA256(exp1, HMAC_SECRET_SALT);
            // The comparison ignores case, so the server may send the hex digest in either upper
            // or lower case.
            if (string.Equals(sig1, serverSignature, StringComparison.OrdinalIgnoreCase))
                return true;

            // 2. Kiểm tra Chữ ký Local (Local Server Mode)
            if (isLifetimeDate)
            {
                // Second accepted form, checked only for lifetime dates, with "FREE" in the date
                // position. Continuing the example: "ABC|1|FREE|n1".
                string exp2 = $"{hwid ?? ""}|{iv}|FREE|{safeNonce}";
                string sig2 = HWIDGen.ComputeHMACSHA256(exp2, HMAC_SECRET_SALT);
                if (string.Equals(sig2, serverSignature, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Posts a voucher for Exile Sandbox. Unlike the license check, it sends no nonce, does no
        /// signature check and does not update any cache. The HTTP status is not examined: the body
        /// is parsed whatever the status, and success comes only from a JSON true.
        /// </summary>
        public static async Task<VoucherActivateResult> ActivateExileSandboxVoucherAsync(string voucherCode, string email = "")
        {
            try
            {
                // Resolved inside the try block here, so a failure while computing the HWID
                // becomes a "Connection error" result.
                string effectiveHwid = GetExileSandboxHwid();

                string uuid = HWIDGen.GetUUID();
                string cpuId = HWIDGen.GetCPUID();
                string diskSerial = HWIDGen.GetDiskSerial();

                var payload = new
                {
                    p_game = "multi_window",
                    p_code = voucherCode.Trim().ToUpperInvariant(),
                    p_hwid = effectiveHwid,
                    p_uuid = uuid,
                    p_cpu_id = cpuId,
                    p_disk_serial = diskSerial,
                    p_email = email.Trim()
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/activate_license", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                using JsonDocument document = JsonDocument.Parse(responseString);
                var root = document.RootElement;

                bool success = root.TryGetProperty("success", out var sElem) && sElem.ValueKind == JsonValueKind.True;
                // No kind check is made here. A message that is a number or an object makes
                // GetString throw, and the whole activation is then reported as a connection
                // error.
                string msg = root.TryGetProperty("message", out var mElem) ? mElem.GetString() ?? "" : "";
                string newExp = "";
                // new_expiration_date is preferred, then expiration_date; if neither is a string,
                // the date stays "".
                if (root.TryGetProperty("new_expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String)
                    newExp = eElem.GetString() ?? "";
                else if (root.TryGetProperty("expiration_date", out var expElem) && expElem.ValueKind == JsonValueKind.String)
                    newExp = expElem.GetString() ?? "";

                // A missing or non-numeric days_added gives 0.
                int added = root.TryGetProperty("days_added", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : 0;
                
                var apps = new List<string>();
                if (root.TryGetProperty("activated_apps", out var appsElem) && appsElem.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in appsElem.EnumerateArray())
                    {
                        // GetString throws on an element that is not a string or null. A blank
                        // entry is skipped, while a numeric entry fails the whole call through the
                        // catch.
                        string? appVal = item.GetString();
                        if (!string.IsNullOrWhiteSpace(appVal)) apps.Add(appVal);
                    }
                }

                return new VoucherActivateResult
                {
                    Success = success,
                    Message = msg,
                    ExpirationDate = newExp,
                    DaysAdded = added,
                    MaxSlots = 50,
                    ActivatedApps = apps
                };
            }
            catch (Exception ex)
            {
                // The other result fields keep their defaults from VoucherActivateResult.
                return new VoucherActivateResult { Success = false, Message = "Connection error: " + ex.Message };
            }
        }

        /// <summary>
        /// Follows the same flow as CheckExileSandboxLicenseAsync, but also sends the hardware
        /// components, a tool tag and a locale, and reports MaxSlots 1. The hardware queries run
        /// before the try block, so their exceptions reach the caller.
        /// </summary>
        public static async Task<LicenseCheckResult> CheckAlsLicenseAsync(int versionCode = 1)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string effectiveHwid = GetAlsHwid();
            string uuid = HWIDGen.GetUUID();
            string cpuId = HWIDGen.GetCPUID();
            string diskSerial = HWIDGen.GetDiskSerial();

            try
            {
                var payload = new
                {
                    p_hwid = effectiveHwid,
                    p_uuid = uuid,
                    p_cpu_id = cpuId,
                    p_disk_serial = diskSerial,
                    p_tool = "ALS",
                    p_version_code = versionCode,
                    p_nonce = nonce,
                    p_locale = "VN"
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                // Uses a different RPC from the Exile Sandbox check. The reply must carry the same
                // license object and the same signature scheme.
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/bootstrap_als", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = $"HTTP {(int)response.StatusCode}: {responseString}"
                    };
                }

                using var document = JsonDocument.Parse(responseString);
                var root = document.RootElement;
                if (!root.TryGetProperty("license", out var licenseElem))
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Invalid response format from server."
                    };
                }

                bool isValid = licenseElem.TryGetProperty("is_valid", out var vElem) && vElem.ValueKind == JsonValueKind.True;
                bool isBanned = licenseElem.TryGetProperty("is_banned", out var bElem) && bElem.ValueKind == JsonValueKind.True;
                int daysLeft = licenseElem.TryGetProperty("days_left", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : -1;
                string expDate = licenseElem.TryGetProperty("expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String ? eElem.GetString() ?? "" : "";
                string signature = licenseElem.TryGetProperty("signature", out var sElem) && sElem.ValueKind == JsonValueKind.String ? sElem.GetString() ?? "" : "";

                if (!VerifyServerSignature(effectiveHwid, isValid, expDate, nonce, signature))
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Security Alert: Invalid digital signature from server!"
                    };
                }

                var res = new LicenseCheckResult
                {
                    IsValid = isValid && !isBanned,
                    IsBanned = isBanned,
                    DaysLeft = daysLeft,
                    ExpirationDate = expDate,
                    MaxSlots = 1,
                    Hwid = effectiveHwid
                };
                // Cached only after signature verification has passed.
                LastAlsResult = res;
                return res;
            }
            catch (Exception ex)
            {
                return new LicenseCheckResult
                {
                    IsValid = false,
                    Hwid = effectiveHwid,
                    ErrorMessage = "Network error: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Same request and parsing as ActivateExileSandboxVoucherAsync, except for the p_game
        /// value, the ALS HWID and MaxSlots 1.
        /// </summary>
        public static async Task<VoucherActivateResult> ActivateAlsVoucherAsync(string voucherCode, string email = "")
        {
            try
            {
                string effectiveHwid = GetAlsHwid();
                string uuid = HWIDGen.GetUUID();
                string cpuId = HWIDGen.GetCPUID();
                string diskSerial = HWIDGen.GetDiskSerial();

                var payload = new
                {
                    p_game = "als",
                    p_code = voucherCode.Trim().ToUpperInvariant(),
                    p_hwid = effectiveHwid,
                    p_uuid = uuid,
                    p_cpu_id = cpuId,
                    p_disk_serial = diskSerial,
                    p_email = email.Trim()
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/activate_license", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                using var document = JsonDocument.Parse(responseString);
                var root = document.RootElement;

                bool success = root.TryGetProperty("success", out var sElem) && sElem.ValueKind == JsonValueKind.True;
                string msg = root.TryGetProperty("message", out var mElem) ? mElem.GetString() ?? "" : "";
                string newExp = "";
                if (root.TryGetProperty("new_expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String)
                    newExp = eElem.GetString() ?? "";
                else if (root.TryGetProperty("expiration_date", out var expElem) && expElem.ValueKind == JsonValueKind.String)
                    newExp = expElem.GetString() ?? "";

                int added = root.TryGetProperty("days_added", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : 0;
                
                var apps = new List<string>();
                if (root.TryGetProperty("activated_apps", out var appsElem) && appsElem.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in appsElem.EnumerateArray())
                    {
                        string? appVal = item.GetString();
                        if (!string.IsNullOrWhiteSpace(appVal)) apps.Add(appVal);
                    }
                }

                return new VoucherActivateResult
                {
                    Success = success,
                    Message = msg,
                    ExpirationDate = newExp,
                    DaysAdded = added,
                    MaxSlots = 1,
                    ActivatedApps = apps
                };
            }
            catch (Exception ex)
            {
                return new VoucherActivateResult { Success = false, Message = "Connection error: " + ex.Message };
            }
        }

        /// <summary>
        /// Same flow as the other checks, except that the slot count comes from the server instead
        /// of being a constant.
        /// </summary>
        public static async Task<LicenseCheckResult> CheckFollowBotLicenseAsync(int versionCode = 100)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string effectiveHwid = GetFollowBotHwid();
            string uuid = HWIDGen.GetUUID();
            string cpuId = HWIDGen.GetCPUID();
            string diskSerial = HWIDGen.GetDiskSerial();

            try
            {
                var payload = new
                {
                    p_hwid = effectiveHwid,
                    p_uuid = uuid,
                    p_cpu_id = cpuId,
                    p_disk_serial = diskSerial,
                    p_tool = "Follow_Bot",
                    p_version_code = versionCode,
                    p_nonce = nonce
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/bootstrap_follow_bot", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = $"HTTP {(int)response.StatusCode}: {responseString}"
                    };
                }

                using var document = JsonDocument.Parse(responseString);
                var root = document.RootElement;
                if (!root.TryGetProperty("license", out var licenseElem))
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Invalid response format from server."
                    };
                }

                bool isValid = licenseElem.TryGetProperty("is_valid", out var vElem) && vElem.ValueKind == JsonValueKind.True;
                bool isBanned = licenseElem.TryGetProperty("is_banned", out var bElem) && bElem.ValueKind == JsonValueKind.True;
                int daysLeft = licenseElem.TryGetProperty("days_left", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : -1;
                string expDate = licenseElem.TryGetProperty("expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String ? eElem.GetString() ?? "" : "";
                string signature = licenseElem.TryGetProperty("signature", out var sElem) && sElem.ValueKind == JsonValueKind.String ? sElem.GetString() ?? "" : "";
                
                // The license object takes priority, then the root, then the default. Example:
                // license {"max_slots":3} gives 3; a root-only {"max_slots":5} gives 5; neither
                // gives 1. This value is not part of the signed message.
                int serverMaxSlots = 1;
                if (licenseElem.TryGetProperty("max_slots", out var msElemInner) && msElemInner.ValueKind == JsonValueKind.Number)
                {
                    serverMaxSlots = msElemInner.GetInt32();
                }
                else if (root.TryGetProperty("max_slots", out var msElemOuter) && msElemOuter.ValueKind == JsonValueKind.Number)
                {
                    serverMaxSlots = msElemOuter.GetInt32();
                }

                // Checked after the slot count has been read, so a bad signature throws away
                // everything parsed, including that count.
                if (!VerifyServerSignature(effectiveHwid, isValid, expDate, nonce, signature))
                {
                    return new LicenseCheckResult
                    {
                        IsValid = false,
                        Hwid = effectiveHwid,
                        ErrorMessage = "Security Alert: Invalid digital signature from server!"
                    };
                }

                var res = new LicenseCheckResult
                {
                    IsValid = isValid && !isBanned,
                    IsBanned = isBanned,
                    DaysLeft = daysLeft,
                    ExpirationDate = expDate,
                    MaxSlots = serverMaxSlots,
                    Hwid = effectiveHwid
                };
                // Cached only after signature verification has passed.
                LastFollowBotResult = res;
                return res;
            }
            catch (Exception ex)
            {
                return new LicenseCheckResult
                {
                    IsValid = false,
                    Hwid = effectiveHwid,
                    ErrorMessage = "Network error: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Same as the other activations, except that the slot count comes from the response root
        /// and defaults to 1.
        /// </summary>
        public static async Task<VoucherActivateResult> ActivateFollowBotVoucherAsync(string voucherCode, string email = "")
        {
            try
            {
                string effectiveHwid = GetFollowBotHwid();
                string uuid = HWIDGen.GetUUID();
                string cpuId = HWIDGen.GetCPUID();
                string diskSerial = HWIDGen.GetDiskSerial();

                var payload = new
                {
                    p_game = "follow_bot",
                    p_code = voucherCode.Trim().ToUpperInvariant(),
                    p_hwid = effectiveHwid,
                    p_uuid = uuid,
                    p_cpu_id = cpuId,
                    p_disk_serial = diskSerial,
                    p_email = email.Trim()
                };

                string jsonPayload = JsonSerializer.Serialize(payload);
                using var response = await PostWithFailoverAsync("/rest/v1/rpc/activate_license", jsonPayload, 6);

                string responseString = await response.Content.ReadAsStringAsync();
                using var document = JsonDocument.Parse(responseString);
                var root = document.RootElement;

                bool success = root.TryGetProperty("success", out var sElem) && sElem.ValueKind == JsonValueKind.True;
                string msg = root.TryGetProperty("message", out var mElem) ? mElem.GetString() ?? "" : "";
                string newExp = "";
                if (root.TryGetProperty("new_expiration_date", out var eElem) && eElem.ValueKind == JsonValueKind.String)
                    newExp = eElem.GetString() ?? "";
                else if (root.TryGetProperty("expiration_date", out var expElem) && expElem.ValueKind == JsonValueKind.String)
                    newExp = expElem.GetString() ?? "";

                int added = root.TryGetProperty("days_added", out var dElem) && dElem.ValueKind == JsonValueKind.Number ? dElem.GetInt32() : 0;
                
                // Read only from the root here, unlike the license check, which looks inside the
                // license object first.
                int maxSlots = root.TryGetProperty("max_slots", out var msElem) && msElem.ValueKind == JsonValueKind.Number ? msElem.GetInt32() : 1;

                var apps = new List<string>();
                if (root.TryGetProperty("activated_apps", out var appsElem) && appsElem.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in appsElem.EnumerateArray())
                    {
                        string? appVal = item.GetString();
                        if (!string.IsNullOrWhiteSpace(appVal)) apps.Add(appVal);
                    }
                }

                return new VoucherActivateResult
                {
                    Success = success,
                    Message = msg,
                    ExpirationDate = newExp,
                    DaysAdded = added,
                    MaxSlots = maxSlots,
                    ActivatedApps = apps
                };
            }
            catch (Exception ex)
            {
                return new VoucherActivateResult { Success = false, Message = "Connection error: " + ex.Message };
            }
        }

        /// <summary>
        /// The version codes passed here are the same as each method's default value: 1 for ALS,
        /// 100 for Follow Bot and 50 for Exile Sandbox.
        /// </summary>
        public static Task<LicenseCheckResult> CheckAppLicenseAsync(string appId)
        {
            if (string.Equals(appId, "live_search", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "als", StringComparison.OrdinalIgnoreCase))
            {
                return CheckAlsLicenseAsync(1);
            }
            if (string.Equals(appId, "follow_bot", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "followbot", StringComparison.OrdinalIgnoreCase))
            {
                return CheckFollowBotLicenseAsync(100);
            }
            return CheckExileSandboxLicenseAsync(50);
        }

        /// <summary>
        /// Email is passed through unchanged, and each target method trims it.
        /// </summary>
        public static Task<VoucherActivateResult> ActivateAppVoucherAsync(string appId, string voucherCode, string email = "")
        {
            if (string.Equals(appId, "live_search", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "als", StringComparison.OrdinalIgnoreCase))
            {
                return ActivateAlsVoucherAsync(voucherCode, email);
            }
            if (string.Equals(appId, "follow_bot", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(appId, "followbot", StringComparison.OrdinalIgnoreCase))
            {
                return ActivateFollowBotVoucherAsync(voucherCode, email);
            }
            return ActivateExileSandboxVoucherAsync(voucherCode, email);
        }
    }
}
