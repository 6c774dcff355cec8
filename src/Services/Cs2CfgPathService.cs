using System.IO;

namespace OpenSteam.Services;

/// <summary>
/// CS2 的 cfg 目录（宿主程序，不随本程序构建）：在 Steam 库（libraryfolders.vdf）里找
/// steamapps/common/Counter-Strike Global Offensive/game/csgo/cfg。
/// </summary>
internal static class Cs2CfgPathService
{
    /// <summary>
    /// Returns null when no Steam library holds CS2. A blank path falls back to the resolved Steam
    /// install. The cfg folder itself may not exist yet; writers create it.
    /// </summary>
    public static string? ResolveCs2CfgDirectory(string? steamInstallPath)
    {
        var steam = string.IsNullOrWhiteSpace(steamInstallPath)
            ? SteamPathCoordinator.TryResolveInstallPath()
            : steamInstallPath;
        var csgo = HighlightsCs2PluginCleanup.EnumerateCsgoDirectories(steam).FirstOrDefault();
        return csgo == null ? null : Path.Combine(csgo, "cfg");
    }

    /// <summary>
    /// Runs on the WPF STA thread, so callers on any thread (UI or pool) can copy. Throws when the
    /// clipboard is held by another program.
    /// </summary>
    public static void CopyToClipboard(string text) =>
        WpfStaDispatcher.Current.Invoke(() => System.Windows.Clipboard.SetText(text));
}
