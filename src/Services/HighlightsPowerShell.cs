/*
 * Sets up text encodings and environment variables for child processes, turns raw failure text
 * into short user messages, and filters tool output lines down to status-bar phases. The static
 * constructor registers extra code pages so that the console encoding lookup can resolve legacy
 * code pages. FormatUserMessage passes its input to TryFormatRecordingError partway through its
 * checks. PickStatusLine drops lines that IsNoiseStatusLine flags before matching any phase. Both
 * mappers test substrings in a fixed order, and the first match wins.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace OpenSteam.Services;

internal static class HighlightsPowerShell
{
    /// <summary>
    /// Runs before any member is used; without this registration, Encoding.GetEncoding on .NET Core
    /// can resolve only a few built-in encodings and would throw for most console code pages.
    /// </summary>
    static HighlightsPowerShell()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public static void Configure(ProcessStartInfo psi, bool pythonUtf8 = false)
    {
        // With the UTF-8 option, output is decoded as UTF-8. PYTHONIOENCODING makes Python write
        // UTF-8 and replace characters it cannot encode. NO_COLOR and TERM=dumb ask tools not to
        // emit color escape codes, which would otherwise end up in the captured lines.
        if (pythonUtf8)
        {
            psi.StandardOutputEncoding = Encoding.UTF8;
            psi.StandardErrorEncoding = Encoding.UTF8;
            psi.Environment.Remove("PYTHONUTF8");
            psi.Environment["PYTHONIOENCODING"] = "utf-8:replace";
            psi.Environment["NO_COLOR"] = "1";
            psi.Environment["TERM"] = "dumb";
            return;
        }

        // Otherwise, output is decoded with the console code page, and both Python encoding
        // variables are removed so the child falls back to its defaults.
        var cp = GetConsoleEncoding();
        psi.StandardOutputEncoding = cp;
        psi.StandardErrorEncoding = cp;
        psi.Environment.Remove("PYTHONIOENCODING");
        psi.Environment.Remove("PYTHONUTF8");
    }

    /// <summary>
    /// Tries the console's current code page first, then the fixed code page 936, then UTF-8. An
    /// exception at any step moves on to the next.
    /// </summary>
    private static Encoding GetConsoleEncoding()
    {
        try
        {
            return Encoding.GetEncoding(Console.OutputEncoding.CodePage);
        }
        catch
        {
            try
            {
                return Encoding.GetEncoding(936);
            }
            catch
            {
                return Encoding.UTF8;
            }
        }
    }

    /// <summary>User/log-friendly error text.</summary>
    public static string FormatUserMessage(string? raw)
    {
        // Checks return on the first match, so specific patterns must stay above broader ones:
        // text holding both "SyntaxError ... hlae.py" and "退出码 1" gets the patch message, not the
        // exit-code one. Null or whitespace gives a generic failure text, and unmatched input
        // comes back trimmed.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "集锦任务失败";
        }

        var t = raw.Trim();
        if (t.Contains("No highlights matched", StringComparison.OrdinalIgnoreCase)
            || t.Contains("0 kills", StringComparison.OrdinalIgnoreCase))
        {
            return "Demo 中未找到可制作的高光（击杀过少或 demo 不完整，请换完整 demo 重试）";
        }

        if (t.Contains("SyntaxError", StringComparison.OrdinalIgnoreCase)
            && t.Contains("hlae.py", StringComparison.OrdinalIgnoreCase))
        {
            return "集锦引擎补丁损坏（hlae.py）。请点「修复依赖」后重试";
        }

        if (t.Contains("UnicodeEncodeError", StringComparison.OrdinalIgnoreCase)
            || t.Contains("UnicodeDecodeError", StringComparison.OrdinalIgnoreCase))
        {
            return "集锦工具编码错误。请更新 OpenSteam 后重试，或见日志";
        }

        // Recording failures are checked before the exit-code patterns, so a crash log that also
        // reports an exit code still gets the specific recording message.
        var recError = TryFormatRecordingError(t);
        if (recError is not null)
        {
            return recError;
        }

        if (t.Contains("highlights 退出码", StringComparison.Ordinal)
            || t.Contains("退出码 1", StringComparison.Ordinal))
        {
            return "集锦生成失败：Demo 可能没有足够击杀/回合，或上游工具报错（见日志）";
        }

        if (t.Contains("未安装 cs2-highlights-maker", StringComparison.Ordinal))
        {
            return "尚未安装 cs2-highlights-maker，请先点「一键安装/更新」";
        }

        if (t.Contains("未找到 Python", StringComparison.Ordinal))
        {
            return "未找到 Python，请先点「一键安装/更新」安装依赖";
        }

        if (t.Contains("FullyQualifiedErrorId", StringComparison.Ordinal))
        {
            return "PowerShell 脚本执行失败（见日志 OpenSteam.log 中 [highlights]）";
        }

        // This comes before the general access-denied check because text like "Access to the path
        // '...pack-1' is denied" matches both, and it should get the leftover-lock message.
        if (t.Contains("pack-", StringComparison.OrdinalIgnoreCase)
            && t.Contains("is denied", StringComparison.OrdinalIgnoreCase))
        {
            return "上次安装残留文件被锁定。请完全退出 OpenSteam 后重试，或删除 highlights-engine\\tools 文件夹";
        }

        if (t.Contains("Access to the path", StringComparison.OrdinalIgnoreCase)
            && t.Contains("denied", StringComparison.OrdinalIgnoreCase))
        {
            return "文件被占用或权限不足。请退出 OpenSteam 后重试一键安装";
        }

        return t;
    }

    /// <summary>
    /// Returns null when nothing matches, so FormatUserMessage can continue with its remaining
    /// checks. All comparisons here ignore case.
    /// </summary>
    public static string? TryFormatRecordingError(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var t = raw.Trim();
        if (t.Contains("Not enough free disk", StringComparison.OrdinalIgnoreCase))
        {
            return "磁盘空间不足（startmovie 需大量临时空间，建议 ≥30–50GB）。请清理磁盘后重试";
        }

        // Either an explicit "No TGA frames" line, or "startmovie" together with "FileNotFound",
        // counts as missing movie output.
        if (t.Contains("No TGA frames", StringComparison.OrdinalIgnoreCase)
            || (t.Contains("startmovie", StringComparison.OrdinalIgnoreCase)
                && t.Contains("FileNotFound", StringComparison.OrdinalIgnoreCase)))
        {
            return "未找到 startmovie 输出的 TGA。请确认 CS2 以 -insecure 启动且插件正常，见日志";
        }

        // Any one of these crash markers is enough to report a failed recording.
        if (t.Contains("CS2 did not start", StringComparison.OrdinalIgnoreCase)
            || t.Contains("crashed immediately", StringComparison.OrdinalIgnoreCase)
            || t.Contains("accessviolation", StringComparison.OrdinalIgnoreCase)
            || t.Contains("Minidump:", StringComparison.OrdinalIgnoreCase)
            || t.Contains("GameError", StringComparison.OrdinalIgnoreCase))
        {
            return "CS2 录屏失败（崩溃或未启动）。请确认 Steam 已登录、有足够磁盘，并查看 OpenSteam.log";
        }

        if (t.Contains("Steam is not running", StringComparison.OrdinalIgnoreCase))
        {
            return "Steam 未运行，请先启动 Steam 后再出片";
        }

        return null;
    }

    /// <summary>True for python/PowerShell noise (tracebacks, error records, tables).</summary>
    public static bool IsNoiseStatusLine(string line)
    {
        // Blank lines count as noise. "File \"" and "Traceback" lines come from Python tracebacks,
        // while "+ ", CategoryInfo and FullyQualifiedErrorId come from PowerShell error records.
        if (string.IsNullOrWhiteSpace(line))
        {
            return true;
        }

        var t = line.Trim();
        if (t.StartsWith("File \"", StringComparison.Ordinal)
            || t.StartsWith("Traceback", StringComparison.OrdinalIgnoreCase)
            || t.StartsWith("+ ", StringComparison.Ordinal)
            || t.Contains("CategoryInfo", StringComparison.Ordinal)
            || t.Contains("FullyQualifiedErrorId", StringComparison.Ordinal))
        {
            return true;
        }

        // ASCII tables drawn with +, - and | borders
        if (t.Contains('+') && t.Contains('-') && t.Contains('|'))
        {
            return true;
        }

        // Numeric table rows: | 93 | 35 |
        if (t.Count(c => c == '|') >= 2)
        {
            // For example, "| 93 | 35 |" becomes "9335", which is all digits, so it is noise; "|
            // Kills | 5 |" keeps its letters and passes. A line of only pipes and spaces leaves an
            // empty string, and All returns true for that, so it is noise too.
            var inner = t.Replace("|", "").Replace(" ", "");
            if (inner.All(char.IsDigit))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Only short, human-readable phases shown in the status bar.</summary>
    public static string? PickStatusLine(string line)
    {
        if (IsNoiseStatusLine(line))
        {
            return null;
        }

        var t = line.Trim();
        if (t.StartsWith("==>", StringComparison.Ordinal))
        {
            // "==> Running cs2-highlights-maker" becomes the fixed analysis message; any other
            // "==>" line is shown with the marker removed.
            var msg = t[3..].Trim();
            if (msg.Contains("cs2-highlights-maker", StringComparison.OrdinalIgnoreCase))
            {
                return "正在分析 demo 并准备录屏…";
            }

            return msg;
        }

        if (t.Contains("Parsed ", StringComparison.Ordinal))
        {
            // Keeps the text after the first "Parsed ", so "Parsed 42 kills" becomes the prefix
            // plus "42 kills".
            return "解析 demo：" + t[(t.IndexOf("Parsed ", StringComparison.Ordinal) + "Parsed ".Length)..].Trim();
        }

        if (t.Contains("Estimated recording time", StringComparison.OrdinalIgnoreCase))
        {
            return "准备录屏（需启动 CS2，请稍候）…";
        }

        if (t.Contains("Encoding", StringComparison.OrdinalIgnoreCase)
            && t.Contains("TGA", StringComparison.OrdinalIgnoreCase))
        {
            return "正在把 TGA 编码为视频…";
        }

        if (t.Contains("Disk check", StringComparison.OrdinalIgnoreCase))
        {
            return "磁盘空间检查通过，准备录屏…";
        }

        // This broad match sits below the encoding and disk checks, so a line naming both TGA
        // encoding and recording still gets the encoding message.
        if (t.Contains("Recording", StringComparison.OrdinalIgnoreCase)
            || t.Contains("Launching CS2", StringComparison.OrdinalIgnoreCase)
            || t.Contains("startmovie", StringComparison.OrdinalIgnoreCase))
        {
            return "正在 CS2 内录屏（startmovie，耗时较长）…";
        }

        if (t.Contains("JsonOnly 完成", StringComparison.Ordinal))
        {
            return "分析完成（高光列表在 work\\ 下 *-highlights.json）";
        }

        if (t.StartsWith("Done:", StringComparison.OrdinalIgnoreCase)
            || t.Contains("[green]Done:", StringComparison.OrdinalIgnoreCase))
        {
            return "已完成（见 out\\）";
        }

        // Unmatched lines longer than 100 characters are dropped; shorter ones are shown trimmed.
        if (t.Length > 100)
        {
            return null;
        }

        return t;
    }
}
