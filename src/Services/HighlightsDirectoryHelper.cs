/*
 * Checks whether the cs2-highlights-maker checkout is usable and deletes it when it is present but
 * incomplete. CleanupBrokenMakerRepo returns early when HighlightsRunnerService reports the maker
 * installed. Otherwise it finds the repo under the HighlightsLayout root or the package install
 * root and force-deletes it if validation fails. ForceDeleteDirectory stops matching git and
 * Python processes, clears file attributes, then removes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace OpenSteam.Services;

/// <summary>Maker 仓库校验与不完整仓库清理。</summary>
internal static class HighlightsDirectoryHelper
{
    /// <summary>
    /// A repo is valid when it has pyproject.toml and its .venv\Scripts folder holds either
    /// highlights.exe or python.exe.
    /// </summary>
    public static bool IsMakerRepoValid(string repo) =>
        File.Exists(Path.Combine(repo, "pyproject.toml"))
        && (File.Exists(Path.Combine(repo, ".venv", "Scripts", "highlights.exe"))
            || File.Exists(Path.Combine(repo, ".venv", "Scripts", "python.exe")));

    public static void CleanupBrokenMakerRepo()
    {
        if (HighlightsRunnerService.IsMakerInstalled())
            return;

        var repo = Path.Combine(
            HighlightsLayout.Resolve() ?? HighlightsPackageService.GetInstallRoot(),
            "tools",
            "cs2-highlights-maker");
        if (!Directory.Exists(repo) || IsMakerRepoValid(repo))
            return;

        ForceDeleteDirectory(repo);
        AppLog.Info("已清理不完整的 cs2-highlights-maker 仓库");
    }

    public static void ForceDeleteDirectory(string path)
    {
        if (!Directory.Exists(path))
            return;

        foreach (var process in Process.GetProcesses())
        {
            try
            {
                var name = process.ProcessName;
                // Git and Python are killed only when their module path names the engine or maker
                // folder.
                if (!name.Equals("git", StringComparison.OrdinalIgnoreCase)
                    && !name.Equals("python", StringComparison.OrdinalIgnoreCase)
                    && !name.Equals("python3", StringComparison.OrdinalIgnoreCase))
                    continue;

                var modulePath = process.MainModule?.FileName ?? "";
                if (modulePath.Contains("highlights-engine", StringComparison.OrdinalIgnoreCase)
                    || modulePath.Contains("cs2-highlights-maker", StringComparison.OrdinalIgnoreCase))
                {
                    process.Kill(entireProcessTree: true);
                }
            }
            catch
            {
                // ignore
            }
        }

        // Gives the killed processes time to exit before deletion starts.
        Thread.Sleep(500);

        foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
        {
            // Resets attributes such as read-only, which would otherwise make the recursive delete
            // fail on those files.
            try { File.SetAttributes(file, FileAttributes.Normal); }
            catch { /* ignore */ }
        }

        // Unlike the steps above, an exception here reaches the caller.
        Directory.Delete(path, recursive: true);
    }
}
