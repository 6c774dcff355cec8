/*
 * Writes two CS2 cfg files into the resolved cfg directory, for the user to run with exec from the
 * console. The clean cfg cuts the spectator HUD down to death notices, and the full cfg sets the
 * same variables back. Each exec command names its file without the .cfg extension.
 */
using System;
using System.IO;
using System.Text;

namespace OpenSteam.Services;

/// <summary>
/// Generates CS2 cfg files for minimal director HUD.
/// Writes into csgo/cfg/; user runs exec from console.
/// </summary>
internal static class DirectorHudCleanService
{
    public const string CleanCfgFileName = "jalvavo_director_clean.cfg";
    public const string FullCfgFileName = "jalvavo_director_hud_full.cfg";
    public const string CleanExecCommand = "exec jalvavo_director_clean";
    public const string FullExecCommand = "exec jalvavo_director_hud_full";

    /// <summary>Minimal HUD: only kill banner.</summary>
    public static string BuildCleanCfgContent() => """
        // JALVAVO 导播：精简观战 HUD（只留击杀条）
        // 在 CS2 控制台：exec jalvavo_director_clean
        cl_draw_only_deathnotices 1
        crosshair 0
        cl_spec_show_bindings 0
        hud_showtargetid 0
        """;

    /// <summary>
    /// Sets the four variables from the clean cfg back to 1, so running it undoes the clean cfg.
    /// </summary>
    public static string BuildFullCfgContent() => """
        // JALVAVO 导播：恢复完整观战 HUD
        // 在 CS2 控制台：exec jalvavo_director_hud_full
        cl_draw_only_deathnotices 0
        crosshair 1
        cl_spec_show_bindings 1
        hud_showtargetid 1
        """;

    public static string EnsureCleanCfg(string steamInstallPath)
        => WriteCfg(CleanCfgFileName, BuildCleanCfgContent(), steamInstallPath);

    public static string EnsureFullCfg(string steamInstallPath)
        => WriteCfg(FullCfgFileName, BuildFullCfgContent(), steamInstallPath);

    /// <summary>
    /// If the cfg directory is missing, the first call throws and neither file is written.
    /// </summary>
    public static void EnsureBoth(string steamInstallPath)
    {
        EnsureCleanCfg(steamInstallPath);
        EnsureFullCfg(steamInstallPath);
    }

    /// <summary>
    /// Converts CRLF to LF, trims the text and adds one trailing newline, then switches to platform
    /// line endings, so the file does not depend on how the source was saved; throws when the cfg
    /// directory cannot be found.
    /// </summary>
    private static string WriteCfg(string fileName, string content, string steamInstallPath)
    {
        var dir = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath)
                  ?? throw new InvalidOperationException("未找到 CS2 cfg 目录，请确认 Steam 路径与 CS2 安装");
        Directory.CreateDirectory(dir);

        var path = Path.Combine(dir, fileName);
        var body = content.Replace("\r\n", "\n").Trim() + "\n";
        File.WriteAllText(path, body.Replace("\n", Environment.NewLine), new UTF8Encoding(false));
        AppLog.Info($"已写入导播 HUD cfg → {path}");
        return path;
    }
}
