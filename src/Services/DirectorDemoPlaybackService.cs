/*
 * Puts a CS2 replay demo into the game's csgo folder as jalvavo_replay.dem and writes a cfg that
 * runs playdemo on it, reusing a local demo-cache copy when one matches. TryPrepareFromCache
 * checks the sidecar JSON metadata and the demo header before it copies the cached file.
 * PrepareFromDownloadAsync decompresses Zstandard input when needed, writes the demo and then
 * saves it to the cache. Both paths then write the playdemo cfg and put a disconnect-and-playdemo
 * command on the clipboard. Cache entries are found by a file-name stem built from ReplayCacheKey,
 * so the key used to save an entry must equal the one used to look it up.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZstdSharp;

namespace OpenSteam.Services;

/// <summary>
/// Prepares CS2 replay Demo under csgo/ (jalvavo_replay.dem).
/// Local cache first (demo-cache/).
/// </summary>
internal static class DirectorDemoPlaybackService
{
    /// <summary>
    /// Every prepare path overwrites this one file in csgo/, so only the most recent replay can be
    /// played.
    /// </summary>
    public const string ReplayDemFileName = "jalvavo_replay.dem";
    public const string PlaydemoCfgFileName = "jalvavo_director_playdemo.cfg";

    private const string CacheFolderName = "demo-cache";

    /// <summary>
    /// Identifies a cached replay: BuildCacheStem turns it into the base name shared by the .dem
    /// and .json cache files, and FileName and FileSize are also checked against the stored
    /// metadata.
    /// </summary>
    public readonly record struct ReplayCacheKey(
        long MatchId,
        string Kind,
        long? RoundId,
        int? MapIndex,
        string FileName,
        long? FileSize);

    /// <summary>Returns true if cache hit and csgo/ was updated.</summary>
    public static bool TryPrepareFromCache(ReplayCacheKey key, string steamInstallPath, IProgress<string>? progress = null)
    {
        // The csgo directory is resolved before the cache is read, so a missing CS2 install throws
        // even when the cache would miss.
        var csgoDir = ResolveCsgoDir(steamInstallPath)
                      ?? throw new InvalidOperationException("未找到 CS2 game/csgo 目录，请确认 Steam 路径");

        var stem = BuildCacheStem(key);
        var cacheDem = Path.Combine(GetCacheDir(), stem + ".dem");
        var metaPath = Path.Combine(GetCacheDir(), stem + ".json");

        if (!File.Exists(cacheDem))
            return false;

        // Metadata is optional: if it is absent or fails to parse, the cached demo is still used
        // as long as its header checks pass.
        if (File.Exists(metaPath))
        {
            try
            {
                var meta = JsonSerializer.Deserialize<CacheMeta>(File.ReadAllText(metaPath));
                if (meta is not null)
                {
                    // Each comparison runs only when both sides have a value, so an unknown size
                    // or name never causes a miss.
                    if (key.FileSize is > 0
                        && meta.SourceFileSize is > 0
                        && meta.SourceFileSize != key.FileSize)
                    {
                        AppLog.Info($"replay cache size mismatch key={stem} meta={meta.SourceFileSize} catalog={key.FileSize}");
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(key.FileName)
                        && !string.IsNullOrWhiteSpace(meta.SourceFileName)
                        && !string.Equals(
                            Path.GetFileName(key.FileName),
                            Path.GetFileName(meta.SourceFileName),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        AppLog.Info($"replay cache name mismatch key={stem}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Warn("replay cache meta read failed: " + ex.Message);
            }
        }

        var fi = new FileInfo(cacheDem);
        // Rejects truncated or non-demo files, for example a 40-byte file or one that starts with
        // neither known demo signature.
        if (fi.Length < 64 || !LooksLikeDemHeader(cacheDem))
        {
            AppLog.Warn("replay cache dem invalid, ignore: " + cacheDem);
            return false;
        }

        progress?.Report("使用本地缓存 Demo…");
        Directory.CreateDirectory(Path.Combine(csgoDir, "cfg"));
        var destDem = Path.Combine(csgoDir, ReplayDemFileName);
        // Copies rather than moves, so the cache entry stays available for later runs.
        File.Copy(cacheDem, destDem, overwrite: true);
        EnsurePlaydemoCfg(csgoDir, Path.GetFileNameWithoutExtension(ReplayDemFileName));
        CopyManualClipboard();
        AppLog.Info($"replay cache hit dem={cacheDem} → {destDem} size={fi.Length}");
        return true;
    }

    /// <summary>
    /// Download completed manually: write into csgo/ (zst → dem), save cache.
    /// </summary>
    public static async Task PrepareFromDownloadAsync(
        ReplayCacheKey key,
        byte[] downloadedBytes,
        string downloadedFileName,
        string steamInstallPath,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(downloadedBytes);
        if (downloadedBytes.Length == 0)
            throw new InvalidOperationException("Demo 内容为空");

        var csgoDir = ResolveCsgoDir(steamInstallPath)
                      ?? throw new InvalidOperationException("未找到 CS2 game/csgo 目录，请确认 Steam 路径");

        Directory.CreateDirectory(Path.Combine(csgoDir, "cfg"));
        progress?.Report("正在解压 / 写入 Demo…");

        // Decompression and file writes run on the thread pool; the token can stop the work only
        // before it starts, not partway through a write.
        var destDemPath = await Task.Run(
            () => MaterializeDemFile(key, downloadedBytes, downloadedFileName, csgoDir),
            cancellationToken).ConfigureAwait(false);

        // destDemPath always ends in ReplayDemFileName, so the cfg plays jalvavo_replay.
        EnsurePlaydemoCfg(csgoDir, Path.GetFileNameWithoutExtension(destDemPath));
        CopyManualClipboard();
        AppLog.Info($"replay ready dem={destDemPath} size={new FileInfo(destDemPath).Length} cached=true");
    }

    /// <summary>Prepares downloaded bytes and requires CS2 to be running.</summary>
    public static async Task PlayAsync(
        byte[] downloadedBytes,
        string downloadedFileName,
        string steamInstallPath,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Ad-hoc plays use match 0 and kind adhoc, with the downloaded length as the size, so they
        // are still cached under a stem built from the file name and that length.
        await PrepareFromDownloadAsync(
                new ReplayCacheKey(0, "adhoc", null, null, downloadedFileName, downloadedBytes.Length),
                downloadedBytes,
                downloadedFileName,
                steamInstallPath,
                progress,
                cancellationToken)
            .ConfigureAwait(false);

        // The check runs after preparation, so the demo, cfg and clipboard command are already in
        // place when this throws, which is what the message tells the user.
        if (!Cs2ConsoleInjectService.IsCs2Running())
        {
            throw new InvalidOperationException(
                "CS2 未运行。已复制命令到剪贴板，请启动 CS2 后在控制台粘贴执行。");
        }
    }

    /// <summary>Ensure cfg exists without downloading (first-run / settings).</summary>
    public static void EnsurePlaydemoCfgExists(string steamInstallPath)
    {
        WritePlaydemoOnlyCfg(steamInstallPath);
    }

    /// <summary>Only writes playdemo cfg; assumes jalvavo_replay.dem already in csgo/.</summary>
    public static void WritePlaydemoOnlyCfg(string steamInstallPath)
    {
        var csgoDir = ResolveCsgoDir(steamInstallPath);
        // Returns without doing anything when CS2 cannot be found, whereas the prepare methods
        // throw.
        if (csgoDir is null)
            return;

        EnsurePlaydemoCfg(csgoDir, Path.GetFileNameWithoutExtension(ReplayDemFileName));
    }

    private static void CopyManualClipboard()
    {
        var line = "disconnect; playdemo " + Path.GetFileNameWithoutExtension(ReplayDemFileName);
        // Clipboard errors are swallowed so that they cannot fail a prepare that has already
        // written its files.
        try
        {
            Cs2CfgPathService.CopyToClipboard(line);
        }
        catch
        {
            // Clipboard access may fail
        }
    }

    private static void EnsurePlaydemoCfg(string csgoDir, string playName)
    {
        var cfgDir = Path.Combine(csgoDir, "cfg");
        Directory.CreateDirectory(cfgDir);
        var body = "playdemo " + playName + "\n";
        var cfgPath = Path.Combine(cfgDir, PlaydemoCfgFileName);
        // Written as UTF-8 without a byte order mark, using the platform line ending.
        File.WriteAllText(cfgPath, body.Replace("\n", Environment.NewLine), new UTF8Encoding(false));
        AppLog.Info("playdemo cfg → " + cfgPath);
    }

    private static string MaterializeDemFile(ReplayCacheKey key, byte[] bytes, string? fileName, string csgoDir)
    {
        // A missing name defaults to replay.dem.zst, which sends the bytes through decompression
        // below.
        var sourceName = SanitizeFileName(string.IsNullOrWhiteSpace(fileName) ? "replay.dem.zst" : fileName!);
        byte[] demBytes;

        // Either the .zst extension or the leading byte signature selects decompression, so
        // compressed data under a .dem name is still unpacked.
        if (sourceName.EndsWith(".zst", StringComparison.OrdinalIgnoreCase) || LooksLikeZstd(bytes))
        {
            demBytes = DecompressZstd(bytes);
            // The 64-byte minimum is the same one TryPrepareFromCache applies to cached files.
            if (demBytes.Length < 64)
                throw new InvalidOperationException("Demo 解压后过小，可能不是有效 .dem");
        }
        else
        {
            demBytes = bytes;
        }

        var destPath = Path.Combine(csgoDir, ReplayDemFileName);
        File.WriteAllBytes(destPath, demBytes);

        // The demo is already in csgo/ at this point, so a failed cache write is only logged and
        // playback preparation continues.
        try
        {
            SaveToCache(key, sourceName, bytes.Length, demBytes);
        }
        catch (Exception ex)
        {
            AppLog.Warn("replay cache save failed: " + ex.Message);
        }

        return destPath;
    }

    /// <summary>
    /// sourceBytes is the length of the bytes as downloaded, compressed if they were .zst, and
    /// becomes SourceFileSize only when the key has no positive size.
    /// </summary>
    private static void SaveToCache(ReplayCacheKey key, string sourceFileName, long sourceBytes, byte[] demBytes)
    {
        var dir = GetCacheDir();
        Directory.CreateDirectory(dir);
        var stem = BuildCacheStem(key);
        var demPath = Path.Combine(dir, stem + ".dem");
        var metaPath = Path.Combine(dir, stem + ".json");

        // The .dem is written before the .json, so a failure between the two leaves a demo without
        // metadata, which TryPrepareFromCache still accepts if its header checks pass.
        File.WriteAllBytes(demPath, demBytes);
        var meta = new CacheMeta
        {
            MatchId = key.MatchId,
            Kind = key.Kind,
            RoundId = key.RoundId,
            MapIndex = key.MapIndex,
            SourceFileName = sourceFileName,
            SourceFileSize = key.FileSize is > 0 ? key.FileSize : sourceBytes,
            DemBytes = demBytes.Length,
            SavedUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
        };

        File.WriteAllText(metaPath, JsonSerializer.Serialize(meta, new JsonSerializerOptions { WriteIndented = true }));
        AppLog.Info($"replay cache saved {demPath} demBytes={demBytes.Length}");
    }

    private static string GetCacheDir()
    {
        OpenSteamPaths.EnsureInitialized();
        return Path.Combine(OpenSteamPaths.Root, CacheFolderName);
    }

    /// <summary>
    /// Example: MatchId 123, Kind " Round ", RoundId 5, MapIndex null, FileName x.dem.zst and
    /// FileSize 1000 give m123_round_i-1_r5_x.dem_s1000; only the last extension is stripped, and
    /// the name part is cut to 48 characters.
    /// </summary>
    private static string BuildCacheStem(ReplayCacheKey key)
    {
        var kind = string.IsNullOrWhiteSpace(key.Kind) ? "demo" : key.Kind.Trim().ToLowerInvariant();
        var name = SanitizeFileName(Path.GetFileNameWithoutExtension(key.FileName ?? "demo"));
        if (name.Length > 48)
            name = name[..48];
        var sizePart = key.FileSize is > 0 ? "_s" + key.FileSize.Value.ToString(CultureInfo.InvariantCulture) : "";
        return string.Create(
            CultureInfo.InvariantCulture,
            $"m{key.MatchId}_{kind}_i{key.MapIndex ?? -1}_r{key.RoundId ?? 0}_{name}{sizePart}");
    }

    /// <summary>
    /// Decompresses with the streaming API first and, only if that yields no bytes, falls back to a
    /// one-shot Unwrap into a pooled buffer.
    /// </summary>
    private static byte[] DecompressZstd(byte[] compressed)
    {
        using var inMs = new MemoryStream(compressed);
        using var outMs = new MemoryStream();
        using (var decompressionStream = new DecompressionStream(inMs, bufferSize: 0, leaveOpen: true,
                   checkEndOfStream: true))
        {
            decompressionStream.CopyTo(outMs);
        }

        var result = outMs.ToArray();
        if (result.Length == 0)
        {
            using var decompressor = new Decompressor();
            // The buffer size assumes a 40x ratio, capped at 256 MiB: 1,000,000 compressed bytes
            // give 40,000,000. The long multiply keeps the product from overflowing int before the
            // cap is applied.
            var capacity = (int)Math.Min(compressed.Length * 40L, 256 * 1024 * 1024);
            var scratch = System.Buffers.ArrayPool<byte>.Shared.Rent(capacity);
            try
            {
                var count = decompressor.Unwrap(compressed, scratch);
                // A rented array can be larger than requested, so only the first count bytes are
                // copied out before the array goes back to the pool.
                result = new byte[count];
                Buffer.BlockCopy(scratch, 0, result, 0, count);
            }
            finally
            {
                System.Buffers.ArrayPool<byte>.Shared.Return(scratch);
            }
        }

        return result;
    }

    private static bool LooksLikeZstd(byte[] bytes)
    {
        // Needs at least four bytes, so shorter input is never treated as compressed.
        return bytes.Length >= 4
               && bytes[0] == 0x28
               && bytes[1] == 0xB5
               && bytes[2] == 0x2F
               && bytes[3] == 0xFD;
    }

    private static bool LooksLikeDemHeader(string path)
    {
        try
        {
            using var fs = File.OpenRead(path);
            Span<byte> buf = stackalloc byte[8];
            var read = fs.Read(buf);
            // Six bytes is the length of the shorter signature, PBDEMS, and up to seven bytes are
            // decoded so that HL2DEMO can also match.
            if (read < 6)
                return false;
            var magic = Encoding.ASCII.GetString(buf[..Math.Min(read, 7)]);
            return magic.StartsWith("HL2DEMO", StringComparison.Ordinal)
                   || magic.StartsWith("PBDEMS", StringComparison.Ordinal);
        }
        catch
        {
            // Any I/O error counts as not a demo, which turns the cache lookup into a miss.
            return false;
        }
    }

    private static string SanitizeFileName(string name)
    {
        // GetFileName drops any directory part, so a/b/c.zst becomes c.zst before invalid
        // characters are replaced with underscores; an all-blank result falls back to replay.dem.
        var safe = Path.GetFileName(name.Trim());
        foreach (var c in Path.GetInvalidFileNameChars())
            safe = safe.Replace(c, '_');
        return string.IsNullOrWhiteSpace(safe) ? "replay.dem" : safe;
    }

    private static string? ResolveCsgoDir(string steamInstallPath)
    {
        var cfgDir = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath);
        // csgo is taken to be the parent of the resolved cfg directory.
        return cfgDir is null ? null : Directory.GetParent(cfgDir)?.FullName;
    }

    /// <summary>
    /// Sidecar JSON saved next to each cached demo under the serializer's default property names;
    /// SavedUtc holds a round-trip ISO 8601 UTC timestamp.
    /// </summary>
    private sealed class CacheMeta
    {
        public long MatchId { get; set; }
        public string Kind { get; set; } = "";
        public long? RoundId { get; set; }
        public int? MapIndex { get; set; }
        public string? SourceFileName { get; set; }
        public long? SourceFileSize { get; set; }
        public long DemBytes { get; set; }
        public string SavedUtc { get; set; } = "";
    }
}
