using System;
using System.IO;

namespace OpenSteam.Services;

/// <summary>
/// 应用数据目录（设置、日志、缓存都放在这里）：默认 %LOCALAPPDATA%\OpenSteam，
/// 环境变量 OPENSTEAM_DATA_DIR 有值时改用它指向的目录。
/// </summary>
internal static class OpenSteamPaths
{
    public const string DataDirectoryVariable = "OPENSTEAM_DATA_DIR";

    private static readonly object Gate = new();
    private static string? _root;

    /// <summary>
    /// Throws until EnsureInitialized has resolved the folder.
    /// </summary>
    public static string Root => _root ?? throw new InvalidOperationException("数据目录尚未初始化。");

    public static void EnsureInitialized()
    {
        lock (Gate)
        {
            if (_root is not null)
            {
                return;
            }

            var configured = Environment.GetEnvironmentVariable(DataDirectoryVariable);
            var root = string.IsNullOrWhiteSpace(configured)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OpenSteam")
                : Path.GetFullPath(configured.Trim());
            Directory.CreateDirectory(root);
            _root = root;
        }
    }

    public static string Combine(string relativePath) => Path.Combine(Root, relativePath);

    /// <summary>
    /// Forgets the resolved folder; the next EnsureInitialized resolves it again.
    /// </summary>
    public static void Release()
    {
        lock (Gate)
        {
            _root = null;
        }
    }
}
