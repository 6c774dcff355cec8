using System.IO;

namespace OpenSteam.Services;

internal enum HighlightsRecordingReadiness
{
    Ready,
    WillPatch,
    WillPrepare,
    Cs2Missing,
    FfmpegMissing,
    LowDisk,
}

/// <summary>
/// 录屏前检查：CS2 是否安装（及其版本 PatchVersion）、startmovie 临时帧所需磁盘、录制依赖
/// （cs2-highlights-maker、ffmpeg）与旧版残留插件。
/// </summary>
internal static class HighlightsHlaeCompatibility
{
    /// <summary>startmovie 的 TGA 帧很占空间，建议 ≥30GB。</summary>
    private const long MinFreeBytes = 30L * 1024 * 1024 * 1024;

    /// <summary>
    /// Checked in order: CS2 missing, low disk on the CS2 drive, maker not installed (the run
    /// prepares it), ffmpeg missing, old CSDM plugin left in csgo/ (the run removes it), ready.
    /// </summary>
    public static HighlightsRecordingCheck Check(string? steamInstallPath)
    {
        var cfg = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath);
        if (cfg == null)
            return new HighlightsRecordingCheck(HighlightsRecordingReadiness.Cs2Missing, "未找到 CS2 安装，无法录屏", "", null);

        var csgo = Path.GetDirectoryName(cfg)!;
        var inf = Path.Combine(csgo, "steam.inf");
        var patch = (File.Exists(inf)
            ? File.ReadLines(inf).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("PatchVersion=", StringComparison.OrdinalIgnoreCase))?["PatchVersion=".Length..]
            : null) ?? "?";
        var free = new DriveInfo(Path.GetPathRoot(csgo)!).AvailableFreeSpace;
        HighlightsRecordingCheck Result(HighlightsRecordingReadiness readiness, string text) =>
            new(readiness, $"CS2 {patch}：{text}（可用 {free / 1073741824.0:0.#} GB）", patch, free);

        if (free < MinFreeBytes)
            return Result(HighlightsRecordingReadiness.LowDisk, "磁盘空间不足，startmovie 建议 ≥30GB");
        if (!HighlightsRunnerService.IsMakerInstalled())
            return Result(HighlightsRecordingReadiness.WillPrepare, "首次录制会先安装 cs2-highlights-maker");
        if (!HasFfmpeg())
            return Result(HighlightsRecordingReadiness.FfmpegMissing, "未找到 ffmpeg，请先点「修复依赖」");
        if (Directory.Exists(Path.Combine(csgo, "csdm")) || File.Exists(Path.Combine(csgo, "gameinfo.gi.backup")))
            return Result(HighlightsRecordingReadiness.WillPatch, "录制前会清理残留的 CSDM 插件");
        return Result(HighlightsRecordingReadiness.Ready, "可以录制");
    }

    /// <summary>ffmpeg.exe under the engine's tools/ffmpeg, or on PATH.</summary>
    private static bool HasFfmpeg()
    {
        var bundled = Path.Combine(HighlightsPackageService.GetInstallRoot(), "tools", "ffmpeg");
        return (Directory.Exists(bundled) && Directory.EnumerateFiles(bundled, "ffmpeg.exe", SearchOption.AllDirectories).Any())
               || (Environment.GetEnvironmentVariable("PATH") ?? "")
                   .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                   .Any(dir => File.Exists(Path.Combine(dir.Trim(), "ffmpeg.exe")));
    }
}
