using System.IO;

namespace OpenSteam.Services;

/// <summary>
/// 集锦引擎的安装：引擎包（HighlightsPackageService）加录制依赖（引擎的 scripts/setup.ps1：
/// Python 环境、cs2-highlights-maker、ffmpeg）。
/// </summary>
internal static class HighlightsInstallService
{
    /// <summary>「一键安装/更新」：引擎包保持最新；maker 还不完整时再装依赖。</summary>
    public static Task EnsureFullAsync(
        AppSettings settings,
        DirectorApiClient api,
        IProgress<HighlightsPackageProgress>? progress = null,
        CancellationToken cancellationToken = default) =>
        HighlightsRunnerService.IsMakerInstalled()
            ? HighlightsPackageService.EnsureCurrentAsync(settings, api, progress, cancellationToken)
            : EnsureDependenciesAsync(settings, api, progress, cancellationToken);

    /// <summary>
    /// 「修复依赖」：先让引擎包保持最新，清掉不完整的 maker 仓库，再运行 setup.ps1。Its output
    /// lines are reported as indeterminate progress; a non-zero exit throws the formatted error.
    /// </summary>
    public static async Task EnsureDependenciesAsync(
        AppSettings settings,
        DirectorApiClient api,
        IProgress<HighlightsPackageProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        await HighlightsPackageService.EnsureCurrentAsync(settings, api, progress, cancellationToken);
        HighlightsDirectoryHelper.CleanupBrokenMakerRepo();

        var script = Path.Combine(HighlightsLayout.Resolve()!, "scripts", "setup.ps1");
        progress?.Report(new HighlightsPackageProgress(0, "安装集锦依赖（setup.ps1）…", IsIndeterminate: true));
        using var process = HighlightsRunnerService.CreatePowerShell(script, [], pythonUtf8: false);
        var tail = new Queue<string>();
        void Report(string status) => progress?.Report(new HighlightsPackageProgress(0, status, IsIndeterminate: true));
        process.OutputDataReceived += (_, e) => HighlightsRunnerService.OnLine(e.Data, tail, Report);
        process.ErrorDataReceived += (_, e) => HighlightsRunnerService.OnLine(e.Data, tail, Report);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        if (process.ExitCode != 0)
        {
            // A known cause gets its advice; otherwise the last output line (the full output is in the log).
            var text = HighlightsRunnerService.TailText(tail);
            var message = HighlightsPowerShell.FormatUserMessage(text);
            throw new InvalidOperationException($"setup.ps1 退出码 {process.ExitCode}："
                                                + (message == text.Trim() ? text.Split('\n')[^1] : message));
        }

        AppLog.Info("[highlights] setup.ps1 完成");
    }
}
