using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenSteam.Services;

/// <summary>
/// 把命令交给正在运行的 CS2（宿主程序）。静默注入：按导播热键（cfg 里 bind 到 exec）；
/// 控制台注入：打开控制台（~）逐字输入命令后回车。两种都先把 CS2 窗口切到前台。
/// </summary>
internal static class Cs2ConsoleInjectService
{
    public const string HotkeysCfgFileName = "jalvavo_director_binds.cfg";
    private const string HotkeysExecLine = "exec jalvavo_director_binds";

    // Hotkeys F14/F15/F16: CS2 binds them by SDL scancode (105–107), SendInput presses the PC
    // scancode (0x65–0x67). Order: playdemo, clean HUD, full HUD.
    private static readonly (int SdlScancode, ushort PcScancode, string Command)[] Hotkeys =
    [
        (105, 0x65, "exec " + Path.GetFileNameWithoutExtension(DirectorDemoPlaybackService.PlaydemoCfgFileName)),
        (106, 0x66, DirectorHudCleanService.CleanExecCommand),
        (107, 0x67, DirectorHudCleanService.FullExecCommand),
    ];

    private const ushort ConsoleScancode = 0x29; // ` / ~
    private const ushort EnterScancode = 0x1C;

    public static bool IsCs2Running()
    {
        var processes = Process.GetProcessesByName("cs2");
        foreach (var p in processes)
            p.Dispose();
        return processes.Length > 0;
    }

    /// <summary>
    /// Writes the hotkey binds cfg and adds its exec line to autoexec.cfg once, so CS2 loads the
    /// binds when it starts. Throws when the CS2 cfg folder cannot be found.
    /// </summary>
    public static void EnsureDirectorHotkeys(string steamInstallPath)
    {
        var dir = Cs2CfgPathService.ResolveCs2CfgDirectory(steamInstallPath)
                  ?? throw new InvalidOperationException("未找到 CS2 cfg 目录，请确认 Steam 路径与 CS2 安装");
        Directory.CreateDirectory(dir);
        var binds = string.Concat(Hotkeys.Select(h => $"bind \"scancode{h.SdlScancode}\" \"{h.Command}\"\n"));
        File.WriteAllText(Path.Combine(dir, HotkeysCfgFileName), binds, new UTF8Encoding(false));

        var autoexec = Path.Combine(dir, "autoexec.cfg");
        var existing = File.Exists(autoexec) ? File.ReadAllText(autoexec) : "";
        if (!existing.Contains(HotkeysExecLine, StringComparison.OrdinalIgnoreCase))
        {
            var sep = existing.Length == 0 || existing.EndsWith('\n') ? "" : "\n";
            File.AppendAllText(autoexec, sep + HotkeysExecLine + "\n", new UTF8Encoding(false));
        }
    }

    /// <summary>Starts jalvavo_replay, already copied into csgo/ with its playdemo cfg.</summary>
    public static void InjectPlaydemo(AppSettings settings, bool silent)
    {
        var command = "disconnect; playdemo " + Path.GetFileNameWithoutExtension(DirectorDemoPlaybackService.ReplayDemFileName);
        Inject(settings.SteamInstallPath, silent, 0, command);
    }

    public static void InjectHudClean(string steamInstallPath, bool silent) =>
        Inject(steamInstallPath, silent, 1, DirectorHudCleanService.CleanExecCommand);

    public static void InjectHudFull(string steamInstallPath, bool silent) =>
        Inject(steamInstallPath, silent, 2, DirectorHudCleanService.FullExecCommand);

    /// <summary>Types a command into the running game's console.</summary>
    public static void InjectConsoleCommand(string command) => Inject("", false, 0, command);

    private static void Inject(string steamInstallPath, bool silent, int hotkey, string command)
    {
        var window = FindCs2Window();
        if (window == 0)
            throw new InvalidOperationException("未找到 CS2 窗口");

        SetForegroundWindow(window);
        Thread.Sleep(150);
        if (GetForegroundWindow() != window)
            throw new InvalidOperationException("CS2 窗口未能切到前台");

        if (silent)
        {
            // The bind only fires if CS2 loaded the binds cfg, so it is (re)written first.
            EnsureDirectorHotkeys(steamInstallPath);
            Press(Hotkeys[hotkey].PcScancode);
            return;
        }

        Press(ConsoleScancode);
        Thread.Sleep(150);
        foreach (var c in command)
        {
            Send(c, KeyeventfUnicode);
            Send(c, KeyeventfUnicode | KeyeventfKeyUp);
        }

        Press(EnterScancode);
        Thread.Sleep(100);
        Press(ConsoleScancode);
        AppLog.Info("已向 CS2 控制台输入：" + command);
    }

    private static nint FindCs2Window()
    {
        var processes = Process.GetProcessesByName("cs2");
        try
        {
            return processes.Select(p => p.MainWindowHandle).FirstOrDefault(h => h != 0);
        }
        finally
        {
            foreach (var p in processes)
                p.Dispose();
        }
    }

    private static void Press(ushort scancode)
    {
        Send(scancode, KeyeventfScancode);
        Thread.Sleep(30);
        Send(scancode, KeyeventfScancode | KeyeventfKeyUp);
        Thread.Sleep(30);
    }

    private static void Send(ushort scan, uint flags)
    {
        Input[] input = [new Input { Type = InputKeyboard, Ki = new KeybdInput { Scan = scan, Flags = flags } }];
        if (SendInput(1, input, Marshal.SizeOf<Input>()) != 1)
            throw new InvalidOperationException("SendInput 失败：" + Marshal.GetLastWin32Error());
    }

    private const uint InputKeyboard = 1;
    private const uint KeyeventfKeyUp = 0x2;
    private const uint KeyeventfUnicode = 0x4;
    private const uint KeyeventfScancode = 0x8;

    [StructLayout(LayoutKind.Sequential)]
    private struct KeybdInput
    {
        public ushort Vk;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    /// <summary>INPUT with the keyboard member of its union; the padding gives the mouse member's size.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Input
    {
        public uint Type;
        public KeybdInput Ki;
        public long Padding;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, Input[] inputs, int size);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();
}
