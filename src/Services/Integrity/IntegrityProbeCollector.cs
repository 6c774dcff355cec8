using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using OpenSteam.Models;

namespace OpenSteam.Services.Integrity;

/// <summary>
/// 诚信探针采集器：只读采集作弊/调试线索与 HWID 因子。
/// os 为系统名称；board / disk / mac / bios 为单 SHA-256。
/// </summary>
internal static class IntegrityProbeCollector
{
    /// <summary>运行线索：进程名黑名单。</summary>
    internal static readonly string[] BuiltInProcessBlacklist =
    [
        "cheatengine",
        "cheat engine",
        "x64dbg",
        "x32dbg",
        "ollydbg",
        "ida64",
        "ida32",
        "processhacker",
        "extreme injector",
        "titanhide",
        "scylla",
        "dnspy",
        "httpdebugger",
        "wireshark",
        "artmoney",
    ];

    /// <summary>CS2 模块黑名单。</summary>
    internal static readonly string[] BuiltInModuleBlacklist =
    [
        "cheatengine",
        "cheat engine",
        "howdahook",
        "extreme injector",
        "speedhack",
    ];

    /// <summary>窗口标题黑名单（如仍挂在跑的 CE / 调试器窗口）。</summary>
    internal static readonly string[] BuiltInWindowBlacklist =
    [
        "cheat engine",
        "x64dbg",
        "x32dbg",
        "ollydbg",
    ];

    /// <param name="sets">
    /// 为 null 或 FromServer=false 时由客户端按内置兜底；
    /// 为 true 时整表使用运营下发的名单。
    /// </param>
    public static IntegrityProbeReportBody Collect(ProbeSignatureSets? sets = null)
    {
        // When the server has delivered lists, each server list replaces its built-in counterpart,
        // even when it is null or empty. Whitelists exist only when they come from the server.
        var ps = ResolveBlack(sets?.FromServer == true, sets?.ProcessBlacklist, BuiltInProcessBlacklist);
        var pw = NormalizePatterns(sets?.ProcessWhitelist);
        var mb = ResolveBlack(sets?.FromServer == true, sets?.ModuleBlacklist, BuiltInModuleBlacklist);
        var mw = NormalizePatterns(sets?.ModuleWhitelist);
        var wb = ResolveBlack(sets?.FromServer == true, sets?.WindowBlacklist, BuiltInWindowBlacklist);
        var ww = NormalizePatterns(sets?.WindowWhitelist);

        var processHits = ScanBlacklistedProcesses(ps, pw);
        var moduleHits = ScanCs2Modules(mb, mw);
        var windowHits = ScanWindowTitles(wb, ww);
        var debuggerPresent = DetectDebugger();
        var vmSuspected = DetectVmSuspected();

        var flags = new List<string>();
        // Hits are already lower-case, so "cheat" catches both "cheatengine" and "cheat engine".
        // The flags list is not de-duplicated, so "CE" can appear up to three times, once per
        // source.
        if (processHits.Count > 0)
        {
            flags.Add("BLACKLIST_PROC");
            if (processHits.Any(
                    p => p.Contains("cheat", StringComparison.Ordinal)))
            {
                flags.Add("CE");
            }
        }

        if (moduleHits.Count > 0)
        {
            flags.Add("MODULE_HIT");
            if (moduleHits.Any(m => m.Contains("cheat", StringComparison.Ordinal)))
            {
                flags.Add("CE");
            }
        }

        if (windowHits.Count > 0)
        {
            flags.Add("WINDOW_HIT");
            if (windowHits.Any(
                    w => w.Contains("cheat", StringComparison.Ordinal)))
            {
                flags.Add("CE");
            }
        }

        if (debuggerPresent)
        {
            flags.Add("DEBUGGER");
        }

        if (vmSuspected)
        {
            flags.Add("VM");
        }

        // Each hardware factor is hashed on its own, and a factor that can't be read is sent as an
        // empty string.
        return new IntegrityProbeReportBody
        {
            OsCaption = ReadOsCaption(),
            BoardHash = HashOrEmpty(ReadWmiFirst("Win32_BaseBoard", "SerialNumber")),
            DiskHash = HashOrEmpty(ReadWmiFirst("Win32_DiskDrive", "SerialNumber")),
            MacHash = HashOrEmpty(ReadFirstNonVirtualMac()),
            BiosHash = HashOrEmpty(ReadWmiFirst("Win32_BIOS", "SerialNumber")),
            HitFlags = flags,
            ProcessHits = processHits,
            ModuleHits = moduleHits,
            WindowHits = windowHits,
            DebuggerPresent = debuggerPresent,
            VmSuspected = vmSuspected,
        };
    }

    /// <summary>
    /// A server list that is null or empty yields an empty blacklist, and the matching scan then
    /// returns nothing. It does not fall back to the built-in names.
    /// </summary>
    private static List<string> ResolveBlack(
        bool fromServer,
        IReadOnlyList<string>? serverList,
        string[] builtIn)
    {
        if (!fromServer)
        {
            return NormalizePatterns(builtIn);
        }

        return NormalizePatterns(serverList);
    }

    /// <summary>
    /// Patterns are trimmed, lower-cased and de-duplicated in first-seen order, and blank entries
    /// are dropped. For example, [" X64DBG", "x64dbg", ""] becomes ["x64dbg"]. Scanned text is
    /// lower-cased the same way, so the ordinal substring match is effectively case-insensitive.
    /// </summary>
    private static List<string> NormalizePatterns(IEnumerable<string>? patterns)
    {
        var list = new List<string>();
        if (patterns is null)
        {
            return list;
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var raw in patterns)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            var pattern = raw.Trim().ToLowerInvariant();
            if (seen.Add(pattern))
            {
                list.Add(pattern);
            }
        }

        return list;
    }

    private static List<string> ScanBlacklistedProcesses(
        IReadOnlyList<string> blacklist,
        IReadOnlyList<string> whitelist)
    {
        var hits = new HashSet<string>(StringComparer.Ordinal);
        if (blacklist.Count == 0)
        {
            return [];
        }

        try
        {
            foreach (var p in Process.GetProcesses())
            {
                // Reading a name can throw for a protected process or one that has exited. Only
                // that process is skipped.
                try
                {
                    var name = p.ProcessName;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }

                    var normalized = name.Trim().ToLowerInvariant();
                    // The whitelist is checked before the blacklist, so a whitelisted name is
                    // never reported even if it also contains a blacklisted pattern.
                    if (MatchesAny(normalized, whitelist))
                    {
                        continue;
                    }

                    if (MatchesAny(normalized, blacklist))
                    {
                        // Hits go into a set and are sorted at the end, so several instances of
                        // one tool produce a single entry in a stable order.
                        hits.Add(normalized);
                    }
                }
                catch
                {
                    // 跳过受保护/已退出进程
                }
                finally
                {
                    // Every Process returned by the enumeration is disposed, including skipped
                    // ones, because each holds a handle.
                    p.Dispose();
                }
            }
        }
        catch
        {
            // 枚举失败时返回空
        }

        return hits.OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    /// <summary>只观测 cs2.exe 已加载模块名/路径（不向游戏进程注入或改写）。</summary>
    private static List<string> ScanCs2Modules(
        IReadOnlyList<string> blacklist,
        IReadOnlyList<string> whitelist)
    {
        var hits = new HashSet<string>(StringComparer.Ordinal);
        if (blacklist.Count == 0)
        {
            return [];
        }

        try
        {
            foreach (var p in Process.GetProcessesByName("cs2"))
            {
                try
                {
                    // Reading another process's modules can throw for lack of access or bitness
                    // mismatch. The catch then drops that whole process.
                    foreach (ProcessModule m in p.Modules)
                    {
                        try
                        {
                            var name = m.ModuleName ?? "";
                            var fileName = m.FileName ?? "";
                            // Matching runs on the module name plus its full path, so a pattern
                            // can hit a folder name as well as the file name.
                            var blob = (name + " " + fileName).Trim().ToLowerInvariant();
                            if (string.IsNullOrWhiteSpace(blob))
                            {
                                continue;
                            }

                            if (MatchesAny(blob, whitelist))
                            {
                                continue;
                            }

                            if (MatchesAny(blob, blacklist))
                            {
                                // The reported text is the module name when there is one;
                                // otherwise it is the path, cut to 200 characters.
                                var show = string.IsNullOrWhiteSpace(name)
                                    ? Truncate(fileName.ToLowerInvariant(), 200)
                                    : name.Trim().ToLowerInvariant();
                                if (!string.IsNullOrWhiteSpace(show))
                                {
                                    hits.Add(show);
                                }
                            }
                        }
                        catch
                        {
                            // 跳过未枚举模块
                        }
                        finally
                        {
                            m.Dispose();
                        }
                    }
                }
                catch
                {
                    // 游戏未启动或权限不足
                }
                finally
                {
                    p.Dispose();
                }
            }
        }
        catch
        {
            // 枚举失败时返回空
        }

        return hits.OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    /// <summary>可见顶层窗口标题匹配。</summary>
    private static List<string> ScanWindowTitles(
        IReadOnlyList<string> blacklist,
        IReadOnlyList<string> whitelist)
    {
        var hits = new HashSet<string>(StringComparer.Ordinal);
        if (blacklist.Count == 0)
        {
            return [];
        }

        try
        {
            NativeMethods.EnumWindows(
                (hWnd, _) =>
                {
                    // Returning true from the callback keeps the enumeration going. Returning
                    // false would stop it at the first skipped window.
                    if (!NativeMethods.IsWindowVisible(hWnd))
                    {
                        return true;
                    }

                    var title = GetWindowTitle(hWnd);
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return true;
                    }

                    var normalized = title.Trim().ToLowerInvariant();
                    if (MatchesAny(normalized, whitelist))
                    {
                        return true;
                    }

                    if (MatchesAny(normalized, blacklist))
                    {
                        // Titles are stored cut to 120 characters, so two titles that share their
                        // first 120 characters count as one hit.
                        hits.Add(Truncate(normalized, 120));
                    }

                    return true;
                },
                IntPtr.Zero);
        }
        catch
        {
            // 窗口枚举失败时返回空
        }

        return hits.OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    private static string GetWindowTitle(IntPtr hWnd)
    {
        var len = NativeMethods.GetWindowTextLength(hWnd);
        if (len <= 0)
        {
            return "";
        }

        // One extra slot is needed for the terminating null. Without it GetWindowText would drop
        // the last character.
        var sb = new StringBuilder(len + 1);
        NativeMethods.GetWindowText(hWnd, sb, sb.Capacity);
        return sb.ToString();
    }

    private static bool DetectDebugger()
    {
        try
        {
            // Debugger.IsAttached sees only managed debuggers, while IsDebuggerPresent sees a
            // native debugger on this process.
            if (Debugger.IsAttached || NativeMethods.IsDebuggerPresent())
            {
                return true;
            }

            using var proc = Process.GetCurrentProcess();
            var remote = false;
            // The call's return value reports API success, and only the ref flag says whether a
            // debugger is attached. Both must be true.
            if (NativeMethods.CheckRemoteDebuggerPresent(proc.Handle, ref remote) && remote)
            {
                return true;
            }
        }
        catch
        {
            // API 不可用时忽略
        }

        return false;
    }

    private static bool MatchesAny(string value, IReadOnlyList<string> patterns)
    {
        foreach (var pattern in patterns)
        {
            if (value.Contains(pattern, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    private static string Truncate(string s, int max) =>
        string.IsNullOrEmpty(s) || s.Length <= max ? s : s[..max];

    /// <summary>制造商/型号文本粗判虚拟机（无 WMI 时返回 false）。</summary>
    private static bool DetectVmSuspected()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(
                "SELECT Manufacturer, Model FROM Win32_ComputerSystem");
            foreach (ManagementObject mo in searcher.Get())
            {
                using (mo)
                {
                    var manufacturer = mo["Manufacturer"]?.ToString() ?? "";
                    var model = mo["Model"]?.ToString() ?? "";
                    var blob = (manufacturer + " " + model).ToLowerInvariant();
                    // "virtual" alone already covers many names; the vendor names are listed
                    // alongside it. Plain substring checks mean any manufacturer or model
                    // containing "xen" also counts.
                    if (blob.Contains("vmware", StringComparison.Ordinal)
                        || blob.Contains("virtualbox", StringComparison.Ordinal)
                        || blob.Contains("qemu", StringComparison.Ordinal)
                        || blob.Contains("xen", StringComparison.Ordinal)
                        || blob.Contains("hyper-v", StringComparison.Ordinal)
                        || blob.Contains("virtual", StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
        }
        catch
        {
            // WMI 不可用时跳过
        }

        return false;
    }

    private static string ReadOsCaption()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject mo in searcher.Get())
            {
                using (mo)
                {
                    var caption = mo["Caption"]?.ToString()?.Trim();
                    if (!string.IsNullOrWhiteSpace(caption))
                    {
                        return caption;
                    }
                }
            }
        }
        catch
        {
            // ignore
        }

        // Fallback when WMI gives nothing, so the caption field is never empty.
        return Environment.OSVersion.ToString();
    }

    private static string? ReadWmiFirst(string className, string propertyName)
    {
        try
        {
            // Only the first instance with a non-blank value is used. On a machine with several
            // disks, that is whichever WMI lists first.
            using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}");
            foreach (ManagementObject mo in searcher.Get())
            {
                using (mo)
                {
                    var raw = mo[propertyName]?.ToString()?.Trim();
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        return raw;
                    }
                }
            }
        }
        catch
        {
            // missing provider or denied
        }

        return null;
    }

    private static string? ReadFirstNonVirtualMac()
    {
        try
        {
            // Interfaces that are up come first. The sort is stable, so system enumeration order
            // decides within each group.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic =>
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && !IsVirtualNic(nic.Description, nic.Name))
                .OrderByDescending(nic => nic.OperationalStatus == OperationalStatus.Up)
                .ToList();

            foreach (var nic in interfaces)
            {
                var bytes = nic.GetPhysicalAddress().GetAddressBytes();
                // All-zero or missing addresses are skipped, so an adapter without a real MAC
                // doesn't become the identifier.
                if (bytes.Length == 0 || bytes.All(b => b == 0))
                {
                    continue;
                }

                // Bytes become two-digit upper-case hex joined by colons. For example, 0x0A, 0xFF
                // gives "0A:FF".
                return string.Join(":", bytes.Select(b => b.ToString("X2")));
            }
        }
        catch
        {
            // ignore
        }

        return null;
    }

    /// <summary>
    /// This is a plain substring test on description and name. A short token such as "tap" also
    /// matches any longer word that contains those letters.
    /// </summary>
    private static bool IsVirtualNic(string description, string name)
    {
        var blob = (description + " " + name).ToLowerInvariant();
        return blob.Contains("virtual", StringComparison.Ordinal)
               || blob.Contains("vmware", StringComparison.Ordinal)
               || blob.Contains("virtualbox", StringComparison.Ordinal)
               || blob.Contains("hyper-v", StringComparison.Ordinal)
               || blob.Contains("vbox", StringComparison.Ordinal)
               || blob.Contains("loopback", StringComparison.Ordinal)
               || blob.Contains("pseudo", StringComparison.Ordinal)
               || blob.Contains("tap", StringComparison.Ordinal)
               || blob.Contains("tunnel", StringComparison.Ordinal)
               || blob.Contains("vpn", StringComparison.Ordinal);
    }

    private static string HashOrEmpty(string? raw)
    {
        // Missing values stay empty rather than being hashed, so the server can tell "unreadable"
        // apart from a real value.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "";
        }

        // Trimming before hashing makes values that differ only in surrounding whitespace hash the
        // same. The output is 64 lower-case hex characters.
        var seed = raw.Trim();
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport(
            "user32.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int GetWindowText(
            IntPtr hWnd,
            System.Text.StringBuilder lpString,
            int nMaxCount);

        [System.Runtime.InteropServices.DllImport(
            "user32.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern bool IsDebuggerPresent();

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CheckRemoteDebuggerPresent(IntPtr hProcess, ref bool isDebuggerPresent);

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    }
}
