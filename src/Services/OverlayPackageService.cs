/*
 * Keeps the local spectator overlay in step with the package the backend publishes.
 * EnsureCurrentAsync asks the API for the current package and falls back to an existing local
 * overlay when nothing is published or the check fails. Otherwise it compares the version and
 * SHA-256 with installed.manifest.json and calls InstallFromUrlAsync when they differ.
 * Installation buffers the zip in memory, verifies its hash, extracts it in a temp staging folder,
 * replaces the overlay folder and then rewrites the manifest. OverlayLayout.Resolve is the shared
 * test of a usable install. Progress runs through fixed stages: 0, 3, 5, 8–85 while downloading,
 * 88, 90 and 100.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>观战叠层下载/安装进度（百分比与提示文字）。</summary>
internal sealed record OverlayPackageProgress(int Percent, string Message, bool IsIndeterminate = false);

internal static class OverlayPackageService
{
    /// <summary>
    /// Created once and reused by every download, with a 15-minute value passed in to allow for
    /// large packages.
    /// </summary>
    private static readonly HttpClient Http = DirectHttp.Create(TimeSpan.FromMinutes(15));

    /// <summary>
    /// Every path in this file, including the manifest and OverlayLayout.Resolve, starts here, so
    /// the base paths are initialized before the overlay folder is combined.
    /// </summary>
    public static string GetInstallRoot()
    {
        OpenSteamPaths.EnsureInitialized();
        return OpenSteamPaths.Combine("overlay");
    }

    /// <summary>
    /// Returns false when no overlay folder exists. Otherwise the whole folder is deleted together
    /// with its manifest.
    /// </summary>
    public static bool UninstallLocal()
    {
        var dir = GetInstallRoot();
        if (!Directory.Exists(dir))
        {
            return false;
        }

        Directory.Delete(dir, recursive: true);
        AppLog.Info($"已卸载本机观战叠层：{dir}");
        return true;
    }

    /// <summary>
    /// Any read or parse error is treated as no manifest. EnsureCurrentAsync then sees no matching
    /// version and reinstalls.
    /// </summary>
    public static OverlayPackageManifest? ReadInstalledManifest()
    {
        try
        {
            var path = Path.Combine(GetInstallRoot(), "installed.manifest.json");
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize(File.ReadAllText(path), OverlayPackageJsonContext.Default.OverlayPackageManifest);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// 打开观战前必须调用：向后台校验版本，若本机非最新则下载、校验并替换 overlay。
    /// 无可用叠层时抛出异常，调用方应阻止启动观战。
    /// </summary>
    public static async Task EnsureCurrentAsync(
        AppSettings settings,
        DirectorApiClient api,
        IProgress<OverlayPackageProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Trailing slashes are removed so a download path starting with "/" can be appended
        // without doubling the slash.
        var apiBase = string.IsNullOrWhiteSpace(settings.JalvavoApiBaseUrl) ? null : settings.JalvavoApiBaseUrl.Trim().TrimEnd('/');
        var token = settings.DirectorToken?.Trim();
        if (string.IsNullOrWhiteSpace(apiBase) || string.IsNullOrWhiteSpace(token))
        {
            throw new InvalidOperationException("请先在设置中配置 API 地址并解锁导播助手。");
        }

        progress?.Report(new OverlayPackageProgress(0, "校验观战叠层版本…"));
        var remoteResult = await api.GetOverlayPackageAsync(apiBase, token, cancellationToken).ConfigureAwait(false);
        // NotFound means nothing has been published, so a usable local overlay is kept instead of
        // failing.
        if (remoteResult.Status == DirectorApiStatus.NotFound)
        {
            var localIfMissing = OverlayLayout.Resolve();
            if (localIfMissing != null)
            {
                AppLog.Warn("后台尚未发布观战叠层包，继续使用本机已有 overlay");
                progress?.Report(new OverlayPackageProgress(100, "使用本机叠层（后台无发布包）"));
                return;
            }

            throw new InvalidOperationException("后台尚未上传观战叠层包。请在管理后台「观战叠层」上传 zip 后再试。");
        }

        // An invalid key always throws, even when a local overlay exists, unlike the general
        // failure below.
        if (remoteResult.Status == DirectorApiStatus.Unauthorized)
        {
            throw new InvalidOperationException("导播密钥无效，无法校验叠层版本。");
        }

        // Any other non-success status, or a success without data, falls back to the local overlay
        // when Resolve finds one.
        if (remoteResult.Status != DirectorApiStatus.Success || remoteResult.Data == null)
        {
            var localOnFail = OverlayLayout.Resolve();
            if (localOnFail != null)
            {
                AppLog.Warn($"叠层版本校验失败，继续使用本机 overlay：{remoteResult.Message ?? remoteResult.Status.ToString()}");
                progress?.Report(new OverlayPackageProgress(100, "版本校验失败，使用本机叠层"));
                return;
            }

            throw new InvalidOperationException($"校验叠层版本失败：{remoteResult.Message ?? remoteResult.Status.ToString()}");
        }

        var remote = remoteResult.Data;
        if (string.IsNullOrWhiteSpace(remote.DownloadUrl))
        {
            throw new InvalidOperationException("后台叠层包缺少 downloadUrl。");
        }

        // The view object is changed in place, so the rewritten URL is both what gets downloaded
        // and what is stored in the manifest.
        remote.DownloadUrl = ResolveDownloadUrl(remote.DownloadUrl, apiBase);

        var installed = ReadInstalledManifest();
        var local = OverlayLayout.Resolve();
        // A blank remote version never counts as the same version, so it always forces a
        // reinstall. The version match is exact and case-sensitive.
        var sameVersion = installed != null
            && !string.IsNullOrWhiteSpace(remote.Version)
            && string.Equals(installed.Version, remote.Version, StringComparison.Ordinal);
        // A blank remote hash skips the hash check. Otherwise the hash is compared ignoring case,
        // so a stored "ab12" matches a remote "AB12".
        var hashOk = string.IsNullOrWhiteSpace(remote.Sha256)
            || (installed != null && string.Equals(installed.Sha256, remote.Sha256, StringComparison.OrdinalIgnoreCase));

        // All three conditions must hold. A matching manifest with missing gsi or hud files still
        // downloads again.
        if (local != null && sameVersion && hashOk)
        {
            progress?.Report(new OverlayPackageProgress(100, $"叠层已是最新（{remote.Version}）"));
            AppLog.Info($"overlay 版本已最新 version={remote.Version}");
            return;
        }

        // The running host is stopped before extraction deletes and replaces the folder it serves
        // from.
        if (OverlayHostService.Instance.IsRunning)
        {
            progress?.Report(new OverlayPackageProgress(3, "检测到版本更新，先停止本机叠层…"));
            OverlayHostService.Instance.Stop();
        }

        var reason = local == null
            ? "本机无叠层"
            : $"版本更新 {installed?.Version ?? "?"} → {remote.Version}";
        progress?.Report(new OverlayPackageProgress(5, $"{reason}，开始下载…"));
        AppLog.Info($"overlay 需更新：{reason} url={remote.DownloadUrl}");

        await InstallFromUrlAsync(remote, progress, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>相对路径、本机地址或 /profile/ 下载链接改为与当前 API 同源。</summary>
    internal static string ResolveDownloadUrl(string downloadUrl, string apiBaseUrl)
    {
        // If the API base is not an absolute URI, the download URL is returned unchanged.
        var raw = downloadUrl.Trim();
        var apiBase = apiBaseUrl.Trim().TrimEnd('/');
        if (!Uri.TryCreate(apiBase, UriKind.Absolute, out var apiUri))
        {
            return raw;
        }

        // A root-relative path is appended to the full API base and keeps any path the base has.
        // For example, a base ending in /api plus /profile/a.zip gives base/api/profile/a.zip.
        if (raw.StartsWith("/", StringComparison.Ordinal))
        {
            return apiBase + raw;
        }

        // Other relative strings cannot be rebased and pass through unchanged.
        if (!Uri.TryCreate(raw, UriKind.Absolute, out var rawUri))
        {
            return raw;
        }

        var rawHost = rawUri.Host;
        // Only loopback hosts or paths under /profile/ are rebased onto the API origin; any other
        // absolute URL is kept as given.
        var rawIsLocal = string.Equals(rawHost, "localhost", StringComparison.OrdinalIgnoreCase)
            || string.Equals(rawHost, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
            || string.Equals(rawHost, "::1", StringComparison.OrdinalIgnoreCase);
        var pathLooksLikeOverlayDownload = rawUri.AbsolutePath.StartsWith("/profile/", StringComparison.OrdinalIgnoreCase);

        if (!rawIsLocal && !pathLooksLikeOverlayDownload)
        {
            return raw;
        }

        // Because PathAndQuery starts with "/", resolving it keeps only the API's scheme, host and
        // port and drops any path on the base. A log line is written only when the URL actually
        // changed.
        var mapped = new Uri(apiUri, rawUri.PathAndQuery);
        if (!string.Equals(mapped.AbsoluteUri, raw, StringComparison.OrdinalIgnoreCase))
        {
            AppLog.Info($"overlay downloadUrl 已改写：{raw} → {mapped.AbsoluteUri}");
        }

        return mapped.AbsoluteUri;
    }

    public static async Task InstallFromUrlAsync(
        DirectorOverlayPackageView remote,
        IProgress<OverlayPackageProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var url = remote.DownloadUrl.Trim();

        progress?.Report(new OverlayPackageProgress(8, "下载观战叠层包…"));
        // The whole package is held in memory before hashing and extraction.
        var bytes = await DownloadBytesAsync(url, progress, cancellationToken).ConfigureAwait(false);

        if (!string.IsNullOrWhiteSpace(remote.Sha256))
        {
            progress?.Report(new OverlayPackageProgress(88, "校验 SHA256…"));
            // The computed hex is lowercase, while the expected value is trimmed and compared
            // ignoring case.
            var hex = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
            if (!string.Equals(hex, remote.Sha256.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException($"叠层包校验失败（期望 {remote.Sha256}，实际 {hex}）。");
            }
        }

        progress?.Report(new OverlayPackageProgress(90, "解压观战叠层包…"));
        // If the zip is invalid, this throws before the existing folder is deleted, so the current
        // overlay survives a bad package.
        ExtractToInstallRoot(bytes);

        // The check is repeated on the final location, after the move, through the same test that
        // EnsureCurrentAsync uses.
        if (OverlayLayout.Resolve() == null)
        {
            throw new InvalidOperationException("解压完成但仍缺少 gsi/dist/main.js 或 hud/dist/index.html，请检查包内容。");
        }

        // The old manifest was deleted along with the install folder, so it is written again here.
        // A write failure is only logged, and the next check will find no manifest and download
        // again.
        var manifest = new OverlayPackageManifest
        {
            Version = remote.Version,
            Sha256 = remote.Sha256,
            ZipFile = remote.FileName ?? "overlay.zip",
            SizeBytes = remote.SizeBytes,
            DownloadUrl = remote.DownloadUrl,
            PackageId = remote.PackageId
        };
        try
        {
            var path = Path.Combine(GetInstallRoot(), "installed.manifest.json");
            File.WriteAllText(path, JsonSerializer.Serialize(manifest, OverlayPackageJsonContext.Default.OverlayPackageManifest));
        }
        catch (Exception ex)
        {
            AppLog.Warn($"写入 installed.manifest.json 失败: {ex.Message}");
        }

        progress?.Report(new OverlayPackageProgress(100, $"已安装叠层 {remote.Version}"));
        AppLog.Info($"overlay 包已安装到 {GetInstallRoot()} version={remote.Version}");
    }

    private static async Task<byte[]> DownloadBytesAsync(
        string url,
        IProgress<OverlayPackageProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Reading only the headers first lets the body be streamed so progress can be reported as
        // it arrives.
        using var resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        if (!resp.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"下载叠层包失败 HTTP {(int)resp.StatusCode}：{url}");
        }

        var total = resp.Content.Headers.ContentLength;
        await using var stream = await resp.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        // Capacity is preset from Content-Length when that fits in an int; otherwise the stream
        // grows as needed.
        await using var ms = new MemoryStream(total is > 0 and <= int.MaxValue ? (int)total.Value : 0);
        var buffer = new byte[128 * 1024];
        long readTotal = 0;
        int read;
        while ((read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await ms.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            readTotal += read;
            // Without a Content-Length, no progress is reported during the download.
            if (total is > 0)
            {
                // Maps the download onto 8–85. For example, 5 MB of 10 MB gives 8 + 37 = 45. The
                // clamp holds the value at 85 if more bytes arrive than were announced.
                var pct = 8 + (int)(readTotal * 75 / total.Value);
                progress?.Report(new OverlayPackageProgress(
                    Math.Clamp(pct, 8, 85),
                    $"下载中 {readTotal / 1048576.0:0.0}/{total.Value / 1048576.0:0.0} MB"));
            }
        }

        return ms.ToArray();
    }

    private static void ExtractToInstallRoot(byte[] zipBytes)
    {
        var installRoot = GetInstallRoot();
        // A fresh GUID-named folder keeps concurrent or leftover extractions apart.
        var staging = Path.Combine(Path.GetTempPath(), "jalvavo-overlay-extract-" + Guid.NewGuid().ToString("n"));
        Directory.CreateDirectory(staging);
        try
        {
            var tempZip = Path.Combine(staging, "overlay.zip");
            File.WriteAllBytes(tempZip, zipBytes);
            var unpackDir = Path.Combine(staging, "unpacked");
            Directory.CreateDirectory(unpackDir);

            System.IO.Compression.ZipFile.ExtractToDirectory(tempZip, unpackDir, overwriteFiles: true);
            var contentRoot = FindContentRoot(unpackDir);
            var mainJs = Path.Combine(contentRoot, "gsi", "dist", "main.js");
            var indexHtml = Path.Combine(contentRoot, "hud", "dist", "index.html");
            // Validation happens before the existing install is deleted.
            if (!File.Exists(mainJs) || !File.Exists(indexHtml))
            {
                throw new InvalidOperationException("叠层 zip 结构无效（需要 gsi/dist/main.js 与 hud/dist/index.html）。");
            }

            if (Directory.Exists(installRoot))
            {
                Directory.Delete(installRoot, recursive: true);
            }

            // The parent folder must exist before the directory can be moved into it.
            Directory.CreateDirectory(Path.GetDirectoryName(installRoot)!);
            MoveDirectory(contentRoot, installRoot);
        }
        finally
        {
            // Cleanup errors are swallowed so they do not hide the install result or an exception
            // already thrown.
            try
            {
                if (Directory.Exists(staging))
                {
                    Directory.Delete(staging, recursive: true);
                }
            }
            catch
            {
                // best effort
            }
        }
    }

    /// <summary>找到含 gsi/dist/main.js 的根目录（兼容 zip 内多一层包裹目录）。</summary>
    private static string FindContentRoot(string unpackRoot)
    {
        // Accepts the unpack root or its first immediate subfolder that holds gsi/dist/main.js.
        // Deeper nesting is not searched, and when nothing matches the unpack root is returned so
        // the caller's check rejects it.
        if (File.Exists(Path.Combine(unpackRoot, "gsi", "dist", "main.js")))
        {
            return unpackRoot;
        }

        foreach (var dir in Directory.EnumerateDirectories(unpackRoot))
        {
            if (File.Exists(Path.Combine(dir, "gsi", "dist", "main.js")))
            {
                return dir;
            }
        }

        return unpackRoot;
    }

    /// <summary>
    /// A move can fail, for example when the temp folder and the install folder are on different
    /// volumes. The fallback copies the tree and then deletes the source.
    /// </summary>
    private static void MoveDirectory(string source, string dest)
    {
        try
        {
            Directory.Move(source, dest);
        }
        catch
        {
            CopyDirectory(source, dest);
            Directory.Delete(source, recursive: true);
        }
    }

    /// <summary>
    /// Recurses depth-first, creating each destination folder and overwriting existing files.
    /// </summary>
    private static void CopyDirectory(string source, string dest)
    {
        Directory.CreateDirectory(dest);
        foreach (var file in Directory.EnumerateFiles(source))
        {
            File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), overwrite: true);
        }

        foreach (var dir in Directory.EnumerateDirectories(source))
        {
            CopyDirectory(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }
    }
}

/// <summary>
/// Checks files only, not the manifest, so a folder can count as installed with no manifest, and
/// the reverse.
/// </summary>
internal static class OverlayLayout
{
    /// <summary>本机叠层根目录；缺 gsi/dist/main.js 或 hud/dist/index.html 时为 null。</summary>
    public static string? Resolve()
    {
        var root = OverlayPackageService.GetInstallRoot();
        return File.Exists(Path.Combine(root, "gsi", "dist", "main.js"))
               && File.Exists(Path.Combine(root, "hud", "dist", "index.html"))
            ? root
            : null;
    }
}
