/*
 * Reads config/loginusers.vdf from the Steam install into per-account records. ReadBlocks splits
 * the text with a regex into quoted strings and braces, and collects every nested block that holds
 * key-value pairs. ToUser maps each block to a SteamLoginUser, using the block's key as the
 * SteamID. A missing file yields no accounts.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace OpenSteam.Services;

/// <summary>An account listed in the Steam install's config/loginusers.vdf.</summary>
internal sealed record SteamLoginUser(string SteamId, string AccountName, string? PersonaName, string? Timestamp = null);

/// <summary>读 Steam 安装目录里的配置（KeyValues 文本格式的 .vdf）。</summary>
internal sealed partial class SteamConfigService
{
    /// <summary>
    /// The account marked MostRecent; null when none is, or the file is missing.
    /// </summary>
    public SteamLoginUser? TryGetActiveLoginAccount(SteamPaths paths)
    {
        // Keys are lowercased when read, so mostrecent matches the file's MostRecent.
        var active = Read(paths).FirstOrDefault(u => u.Values.GetValueOrDefault("mostrecent") == "1");
        return active is null ? null : ToUser(active);
    }

    /// <summary>Every account the file lists, in its order.</summary>
    public IReadOnlyList<SteamLoginUser> ReadLoginUsers(SteamPaths paths) =>
        Read(paths).Select(ToUser).ToList();

    private static SteamLoginUser ToUser(Block b) =>
        new(b.Key, b.Values.GetValueOrDefault("accountname") ?? "", b.Values.GetValueOrDefault("personaname"), b.Values.GetValueOrDefault("timestamp"));

    private static List<Block> Read(SteamPaths paths) =>
        File.Exists(paths.LoginUsersFile) ? ReadBlocks(File.ReadAllText(paths.LoginUsersFile)) : [];

    private sealed record Block(string Key, Dictionary<string, string> Values);

    // "users" { "<steamid>" { "Key" "Value" ... } ... }: every innermost block with its key and values.
    private static List<Block> ReadBlocks(string text)
    {
        var blocks = new List<Block>();
        var keys = new Stack<string>();
        Dictionary<string, string>? current = null;
        string? pending = null;
        foreach (Match m in Token().Matches(text))
        {
            if (m.Value == "{")
            {
                // An opening brace names its block by the string just before it, or by an empty
                // key if there was none, and starts a fresh dictionary.
                keys.Push(pending ?? "");
                current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                pending = null;
            }
            else if (m.Value == "}")
            {
                var key = keys.Count > 0 ? keys.Pop() : "";
                // A block is kept only if it is non-empty and still inside another block. Traced:
                // for users { id { AccountName x } }, closing id leaves users on the stack, so id
                // is added. Closing users finds current already null, so the outer block is
                // dropped.
                if (current is { Count: > 0 } && keys.Count > 0) blocks.Add(new Block(key, current));
                current = null;
            }
            else if (pending is null)
            {
                // Strings alternate: the first is held as a key and the next is stored as its
                // value.
                pending = m.Groups[1].Value;
            }
            else
            {
                // Keys are lowercased, and for a duplicate key the first value wins.
                current?.TryAdd(pending.ToLowerInvariant(), m.Groups[1].Value);
                pending = null;
            }
        }

        return blocks;
    }

    /// <summary>
    /// Group 1 captures a quoted string's contents, with backslash escapes kept as written.
    /// </summary>
    [GeneratedRegex("\"((?:[^\"\\\\]|\\\\.)*)\"|[{}]")]
    private static partial Regex Token();
}
