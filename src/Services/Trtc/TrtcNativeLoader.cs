/*
 * Finds the TRTC native SDK next to the application and loads its DLLs once per process, before
 * any SDK call. IsAvailable and EnsureLoaded probe the same directories in the same order. A lock
 * plus a flag make every EnsureLoaded call after the first success return at once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OpenSteam.Services.Trtc
{
    internal static class TrtcNativeLoader
    {
        /// <summary>
        /// The directories are probed in order relative to the application base directory, so a
        /// liteav.dll next to the executable wins over the one in the ThirdParty plugin folder.
        /// </summary>
        private static readonly string[] PluginRelativeDirs =
        [
            ".",
            Path.Combine("ThirdParty", "TRTCSDK", "Plugins", "x86_64"),
        ];

        /// <summary>
        /// Loaded in the listed order, so the two helper libraries are already in the process
        /// before liteav.dll.
        /// </summary>
        private static readonly string[] PreloadDlls =
        [
            "txffmpeg.dll",
            "txsoundtouch.dll",
            "liteav.dll",
        ];

        private static readonly object Gate = new();
        private static bool _loaded;

        public static bool IsAvailable
        {
            get
            {
                foreach (var rel in PluginRelativeDirs)
                {
                    var dir = Path.Combine(AppContext.BaseDirectory, rel);
                    if (File.Exists(Path.Combine(dir, "liteav.dll")))
                        return true;
                }
                return false;
            }
        }

        public static void EnsureLoaded()
        {
            lock (Gate)
            {
                if (_loaded) return;

                // Throwing here leaves _loaded false, so a later call repeats the whole probe.
                var pluginDir = ResolvePluginDirectory()
                    ?? throw new DllNotFoundException("未找到 TRTC native SDK (liteav.dll)。");

                // 让 liteav 内部可通过进程搜索路径继续加载依赖（txsoundtouch.dll 等）。
                try { AddDllDirectory(pluginDir); }
                catch { /* 若已在同一路径或权限问题，仍继续显式预加载。 */ }

                foreach (var name in PreloadDlls)
                {
                    var path = Path.Combine(pluginDir, name);
                    // A missing helper file is skipped without error; only liteav.dll is known to
                    // exist, because it is what selected this directory.
                    if (File.Exists(path))
                        NativeLibrary.Load(path);
                }

                _loaded = true;
            }
        }

        private static string? ResolvePluginDirectory()
        {
            foreach (var rel in PluginRelativeDirs)
            {
                var dir = Path.Combine(AppContext.BaseDirectory, rel);
                if (File.Exists(Path.Combine(dir, "liteav.dll")))
                    return dir;
            }
            return null;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr AddDllDirectory(string newDirectory);
    }
}
