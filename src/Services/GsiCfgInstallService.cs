/*
 * Builds and writes a CS2 game state integration config that sends game data to a local HTTP
 * endpoint with an auth token. BuildCfgContent produces the text, and ResolveCfgPath and Install
 * both find the cfg folder through Cs2CfgPathService. Install writes the file as UTF-8 without a
 * byte order mark. EnsureInstalled is the non-forcing variant: it leaves an existing file alone
 * when its content already matches, ignoring line-ending style and surrounding whitespace.
 */
using System;
using System.IO;
using System.Text;

namespace OpenSteam.Services;

/// <summary>GSI cfg（CS2：<c>cfg/gamestate_integration_*.cfg</c>）。</summary>
internal static class GsiCfgInstallService
{
    /// <summary>
    /// Because the name is fixed, repeated installs overwrite this one file and never add another
    /// gamestate_integration_*.cfg.
    /// </summary>
    public const string CfgFileName = "gamestate_integration_jalvavo_hud.cfg";
    public const string DefaultUri = "http://127.0.0.1:3100/api/gsi";
    public const string DefaultToken = "jalvavo-gsi-demo";

    public static string BuildCfgContent(string? uri, string? token)
    {
        // Null, empty or whitespace-only arguments fall back to the defaults; otherwise
        // surrounding whitespace is trimmed and the value is inserted as-is between quotes.
        var u = string.IsNullOrWhiteSpace(uri) ? DefaultUri : uri.Trim();
        var t = string.IsNullOrWhiteSpace(token) ? DefaultToken : token.Trim();
        var sb = new StringBuilder();
        sb.AppendLine("\"JALVAVO HUD GSI\"");
        sb.AppendLine("{");
        sb.Append('\t').Append("\"uri\"\t\t\t\"").Append(u).AppendLine("\"");
        // The numeric settings and the data flags below are fixed strings and never depend on the
        // arguments.
        sb.AppendLine("\t\"timeout\"\t\t\"0.5\"");
        sb.AppendLine("\t\"buffer\"\t\t\"0\"");
        sb.AppendLine("\t\"throttle\"\t\t\"0\"");
        sb.AppendLine("\t\"heartbeat\"\t\t\"5.0\"");
        sb.AppendLine("\t\"auth\"");
        sb.AppendLine("\t{");
        sb.Append("\t\t\"token\"\t\t\"").Append(t).AppendLine("\"");
        sb.AppendLine("\t}");
        sb.AppendLine("\t\"output\"");
        sb.AppendLine("\t{");
        sb.AppendLine("\t\t\"precision_time\"\t\t\"1\"");
        sb.AppendLine("\t\t\"precision_position\"\t\"2\"");
        sb.AppendLine("\t\t\"precision_vector\"\t\"2\"");
        sb.AppendLine("\t}");
        sb.AppendLine("\t\"data\"");
        sb.AppendLine("\t{");
        sb.AppendLine("\t\t\"provider\"\t\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"map\"\t\t\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"round\"\t\t\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_id\"\t\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_steamid\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_state\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_weapons\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_match_stats\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"player_position\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_id\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_steamid\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_state\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_weapons\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_match_stats\"\t\t\"1\"");
        sb.AppendLine("\t\t\"allplayers_position\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"allgrenades\"\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"bomb\"\t\t\t\t\t\t\"1\"");
        sb.AppendLine("\t\t\"phase_countdowns\"\t\t\t\"1\"");
        sb.AppendLine("\t\t\"map_round_wins\"\t\t\t\t\"1\"");
        sb.AppendLine("\t}");
        sb.AppendLine("}");
        return sb.ToString();
    }

    /// <summary>
    /// Returns null when no cfg directory resolves, where Install throws instead.
    /// </summary>
    public static string? ResolveCfgPath(string? steamInstallPath)
    {
        var dir = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath);
        return dir == null ? null : Path.Combine(dir, CfgFileName);
    }

    public static string Install(string? steamInstallPath, string? uri, string? token, bool force = true)
    {
        // Throws InvalidOperationException when no cfg directory can be found, so nothing is
        // written.
        var dir = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath)
                  ?? throw new InvalidOperationException("未找到 CS2 cfg 目录，请确认 Steam 路径与 CS2 安装");

        // Creates the directory when it is missing and does nothing when it already exists.
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, CfgFileName);
        var content = BuildCfgContent(uri, token);
        // With force false, an existing file with equivalent content is returned untouched and
        // nothing is logged; a differing file falls through and is overwritten.
        if (!force && File.Exists(path))
        {
            var existing = File.ReadAllText(path);
            if (Normalize(existing) == Normalize(content))
                return path;
        }

        // UTF8Encoding(false) writes the text without a byte order mark.
        File.WriteAllText(path, content, new UTF8Encoding(false));
        AppLog.Info($"已安装 GSI cfg → {path}");
        return path;
    }

    public static string EnsureInstalled(string? steamInstallPath, string? uri, string? token)
    {
        return Install(steamInstallPath, uri, token, force: false);
    }

    /// <summary>
    /// For example, "a\r\nb\n\n" and "a\nb" both become "a\nb", so CRLF line endings or trailing
    /// blank lines alone do not trigger a rewrite.
    /// </summary>
    private static string Normalize(string text) => text.Replace("\r\n", "\n").Trim();
}
