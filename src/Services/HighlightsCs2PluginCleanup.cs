/*
 * Removes leftovers of a CSDM plugin from each CS2 game/csgo folder found under the Steam install
 * and the extra library folders listed in steamapps/libraryfolders.vdf. TryCleanup walks the
 * folders from EnumerateCsgoDirectories and calls TryCleanupOne on each. TryCleanupOne deletes the
 * csdm folder, restores or edits gameinfo.gi, and deletes csdm.log, logging failures instead of
 * throwing. The method returns true with a joined message only when at least one folder changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OpenSteam.Services;

/// <summary>
/// 移除旧版「局后集锦」残留的 CSDM 插件（csgo/csdm）。
/// </summary>
internal static class HighlightsCs2PluginCleanup
{
    /// <summary>
    /// The tab-separated search path entry is matched as an ordinal substring against each line of
    /// gameinfo.gi.
    /// </summary>
    private const string CsdmGameLine = "Game\tcsgo/csdm";

    public static bool TryCleanup(string? steamInstallPath, out string message)
    {
        var removedAny = false;
        var details = new List<string>();

        foreach (var csgoDir in EnumerateCsgoDirectories(steamInstallPath))
        {
            // A folder where nothing was removed adds no detail and does not set removedAny.
            if (!TryCleanupOne(csgoDir, out var detail))
                continue;
            removedAny = true;
            details.Add(detail);
        }

        if (!removedAny)
        {
            message = "未发现残留的 CSDM 插件";
            return false;
        }

        message = "已清理 CS2 集锦插件：" + string.Join("；", details);
        AppLog.Info(message);
        return true;
    }

    internal static IEnumerable<string> EnumerateCsgoDirectories(string? steamInstallPath)
    {
        foreach (var root in EnumerateSteamLibraryRoots(steamInstallPath))
        {
            // Only library roots that actually contain this game path are yielded, and the yield
            // makes enumeration lazy.
            var candidate = Path.Combine(
                root,
                "steamapps",
                "common",
                "Counter-Strike Global Offensive",
                "game",
                "csgo");
            if (Directory.Exists(candidate))
                yield return candidate;
        }
    }

    private static IEnumerable<string> EnumerateSteamLibraryRoots(string? steamInstallPath)
    {
        // A list with case-insensitive Contains keeps insertion order, so the given install path
        // stays first and is the one used to find the vdf.
        var seen = new List<string>();
        void Add(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;
            // Trailing separators are stripped so that C:\Steam\ and C:\Steam count as the same
            // root.
            var full = path.Trim().TrimEnd('\\', '/');
            if (seen.Contains(full, StringComparer.OrdinalIgnoreCase))
                return;
            seen.Add(full);
        }

        if (!string.IsNullOrWhiteSpace(steamInstallPath))
            Add(steamInstallPath);

        try
        {
            var steamRoot = seen.FirstOrDefault();
            // Without an install path there is no vdf to read, so an empty list is returned.
            if (steamRoot == null)
                return seen;

            var vdf = Path.Combine(steamRoot, "steamapps", "libraryfolders.vdf");
            if (!File.Exists(vdf))
                return seen;

            // Lines are scanned instead of parsed as full VDF. A line such as "path" followed by
            // tabs and "D:\\SteamLibrary" splits on quotes into path and D:\\SteamLibrary, and the
            // doubled backslashes then collapse to D:\SteamLibrary.
            foreach (var line in File.ReadAllText(vdf).Split('\n'))
            {
                var trimmed = line.Trim();
                if (!trimmed.Contains("\"path\"", StringComparison.OrdinalIgnoreCase))
                    continue;

                var parts = trimmed.Split('"', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    if (!parts[i].Equals("path", StringComparison.OrdinalIgnoreCase))
                        continue;
                    var raw = parts[i + 1].Replace(@"\\", @"\");
                    // A path missing on disk is skipped, and only the first path key on a line is
                    // considered.
                    if (string.IsNullOrWhiteSpace(raw) || !Directory.Exists(raw))
                        break;
                    var full = raw.Trim().TrimEnd('\\', '/');
                    if (!seen.Contains(full, StringComparer.OrdinalIgnoreCase))
                        seen.Add(full);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // If the file cannot be read, the roots collected so far are still returned, so the
            // install path itself is still searched.
            AppLog.Warn($"解析 libraryfolders.vdf 失败: {ex.Message}");
        }

        return seen;
    }

    private static bool TryCleanupOne(string csgoDir, out string detail)
    {
        // The detail is the folder path itself and carries no record of which steps succeeded.
        detail = csgoDir;
        var changed = false;

        var csdmDir = Path.Combine(csgoDir, "csdm");
        if (Directory.Exists(csdmDir))
        {
            try
            {
                Directory.Delete(csdmDir, recursive: true);
                changed = true;
            }
            catch (Exception ex)
            {
                AppLog.Warn($"删除 {csdmDir} 失败: {ex.Message}");
            }
        }

        var gameInfo = Path.Combine(csgoDir, "gameinfo.gi");
        var gameInfoBackup = gameInfo + ".backup";
        // A .backup copy takes priority: it is copied over gameinfo.gi and then deleted, and the
        // line edit below is skipped.
        if (File.Exists(gameInfoBackup))
        {
            try
            {
                File.Copy(gameInfoBackup, gameInfo, overwrite: true);
                File.Delete(gameInfoBackup);
                changed = true;
            }
            catch (Exception ex)
            {
                AppLog.Warn($"恢复 gameinfo.gi 失败: {ex.Message}");
            }
        }
        else if (File.Exists(gameInfo))
        {
            try
            {
                var content = File.ReadAllText(gameInfo);
                if (content.Contains(CsdmGameLine, StringComparison.Ordinal))
                {
                    // Drops every line containing the entry and rejoins the rest with \n. Because
                    // the split is on \n only, CRLF files keep their \r on the remaining lines.
                    var lines = content.Split('\n').Where(l => !l.Contains(CsdmGameLine, StringComparison.Ordinal)).ToArray();
                    File.WriteAllText(gameInfo, string.Join('\n', lines));
                    changed = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Warn($"编辑 gameinfo.gi 失败: {ex.Message}");
            }
        }

        // csdm.log lies in bin/win64 beside the csgo folder; GetFullPath resolves the .. segment
        // before the existence check.
        var csdmLog = Path.Combine(csgoDir, "..", "bin", "win64", "csdm.log");
        csdmLog = Path.GetFullPath(csdmLog);
        if (File.Exists(csdmLog))
        {
            try
            {
                File.Delete(csdmLog);
                changed = true;
            }
            catch
            {
                // ignore
            }
        }

        // True when any of the three steps removed or changed something, even if another step
        // failed.
        return changed;
    }
}
