/*
 * Finds the Steam install folder and the paths derived from it, and checks whether a Steam process
 * is running. A settings path wins when it is non-blank and exists after trimming. Otherwise the
 * per-OS default locations are tried in order and the first existing one is taken. Settings are
 * reloaded from AppState.SettingsService on every call, so a path saved by EnsureResolvedAsync is
 * picked up by later look-ups without a restart.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using OpenSteam.Localization;

namespace OpenSteam.Services;

/// <summary>The folders of the Steam install that the services read.</summary>
internal sealed record SteamPaths(string InstallPath, string ConfigDirectory, string LoginUsersFile, string SteamExe);

/// <summary>
/// Steam 安装目录：设置里的 SteamInstallPath 优先，否则找本机安装位置（Windows 注册表，其他系统的常见目录）。
/// </summary>
internal static class SteamPathCoordinator
{
    /// <summary>
    /// The `??` means the disk and registry are searched only when the settings give no usable
    /// path.
    /// </summary>
    public static string? TryResolveInstallPath() => Configured(AppState.SettingsService.Load()) ?? FindInstalled();

    public static SteamPaths ResolvePathsOrThrow()
    {
        // Fails with a localized InvalidOperationException when neither the settings nor the
        // default locations give an existing folder.
        var install = TryResolveInstallPath()
            ?? throw new InvalidOperationException(Loc.T("Steam_Error_InstallNotFound"));
        var config = Path.Combine(install, "config");
        // The config folder, loginusers.vdf and the executable are only combined here, not checked
        // for existence; the executable is steam.exe on Windows and steam elsewhere.
        return new SteamPaths(install, config, Path.Combine(config, "loginusers.vdf"),
            Path.Combine(install, OperatingSystem.IsWindows() ? "steam.exe" : "steam"));
    }

    /// <summary>
    /// True when Steam is found; a path found outside the settings is saved there, so the settings
    /// page shows it and later look-ups are direct.
    /// </summary>
    public static Task<bool> EnsureResolvedAsync() => Task.Run(() =>
    {
        var settings = AppState.SettingsService.Load();
        // A usable setting is left as typed; it is not rewritten, so surrounding whitespace stays
        // in the saved value.
        if (Configured(settings) is not null)
        {
            return true;
        }

        var found = FindInstalled();
        if (found is null)
        {
            return false;
        }

        settings.SteamInstallPath = found;
        AppState.SettingsService.Save(settings);
        return true;
    });

    // The settings' install path when that folder exists.
    private static string? Configured(AppSettings settings) =>
        !string.IsNullOrWhiteSpace(settings.SteamInstallPath) && Directory.Exists(settings.SteamInstallPath.Trim())
            ? settings.SteamInstallPath.Trim()
            : null;

    /// <summary>
    /// Candidates are tried in list order, so on Windows the registry's SteamPath beats Program
    /// Files (x86)\Steam.
    /// </summary>
    private static string? FindInstalled()
    {
        var candidates = new List<string?>();
        if (OperatingSystem.IsWindows())
        {
            // A missing key or value gives null, and a non-string value becomes null through `as`;
            // the filter below drops both.
            candidates.Add(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string);
            candidates.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam"));
        }
        else
        {
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            candidates.Add(Path.Combine(home, ".steam", "steam"));
            candidates.Add(Path.Combine(home, ".local", "share", "Steam"));
        }

        // Forward slashes become the platform separator, so "C:/Games/Steam" turns into
        // "C:\Games\Steam" on Windows; elsewhere the separator is already '/', so nothing changes.
        return candidates.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c) && Directory.Exists(c))
            ?.Replace('/', Path.DirectorySeparatorChar);
    }
}

internal static class SteamProcessService
{
    public static bool IsSteamRunning()
    {
        // The name is matched without an extension, and each Process handle is disposed; the array
        // length is still valid after disposal.
        var processes = Process.GetProcessesByName("steam");
        foreach (var p in processes) p.Dispose();
        return processes.Length > 0;
    }
}
