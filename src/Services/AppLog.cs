/*
 * Appends timestamped, level-tagged lines to one log file whose location is resolved lazily and
 * which is rolled over once it grows past a size cap. Info, Warn and Error all funnel into Write.
 * Write holds the Gate lock while it resolves the path, creates the folder, rolls the file if
 * needed and appends one UTF-8 line. Path resolution uses a double-checked lock on that same Gate.
 * Because C# locks are reentrant, calling EnsurePaths from inside Write's lock cannot deadlock.
 */
using System;
using System.IO;
using System.Text;

namespace OpenSteam.Services;

/// <summary>
/// 极简文件日志。消除遍地的空 catch {}：错误会进 logs\OpenSteam.log，
/// 超过 1MB 时滚动为 .1，体积永远封顶。写入失败绝不影响业务。
/// </summary>
internal static class AppLog
{
    /// <summary>
    /// Reading the path forces resolution, so it is available even before the first entry has been
    /// written.
    /// </summary>
    public static string LogFilePath
    {
        get
        {
            EnsurePaths();
            return _logFilePath;
        }
    }

    /// <summary>
    /// The cap is 1,048,576 bytes. The size check runs before each append and only rolls when the
    /// file is strictly larger, so the live file can exceed the cap by at most one entry.
    /// </summary>
    private const long MaxBytes = 1024 * 1024;

    private static readonly object Gate = new();
    private static string? _logDirectory;
    private static string? _logFilePath;

    public static void Info(string message) => Write("INFO", message);

    public static void Warn(string message) => Write("WARN", message);

    public static void Error(string message, Exception? exception = null)
    {
        // When an exception is given, its description starts on a new line under the message.
        Write("ERROR", exception is null ? message : $"{message}{Environment.NewLine}{Describe(exception)}");
    }

    /// <summary>惰性解析日志目录与文件路径（双重检查，内部自行加锁）。</summary>
    private static void EnsurePaths()
    {
        // This is the lock-free fast path once the paths are set.
        if (_logFilePath is not null)
        {
            return;
        }

        lock (Gate)
        {
            // A second check is needed because another thread may have resolved the paths while
            // this one waited for the lock.
            if (_logFilePath is not null)
            {
                return;
            }

            string directory;
            try
            {
                OpenSteamPaths.EnsureInitialized();
                directory = Path.Combine(OpenSteamPaths.Root, "logs");
            }
            catch
            {
                // 数据目录都解出不来的话，退到临时目录兜底。
                directory = Path.Combine(Path.GetTempPath(), "OpenSteam", "logs");
            }

            // Both fields are set together, and Write relies on _logDirectory being non-null
            // whenever _logFilePath is.
            _logDirectory = directory;
            _logFilePath = Path.Combine(directory, "OpenSteam.log");
        }
    }

    private static string Describe(Exception exception)
    {
        var builder = new StringBuilder();
        // This walks the InnerException chain outermost first, writing one indented line per
        // exception, so a wrapper around one inner exception yields two lines. Only the outer
        // exception's stack trace is appended.
        for (var current = exception; current is not null; current = current.InnerException)
        {
            builder.Append("    ").Append(current.GetType().FullName).Append(": ").AppendLine(current.Message);
        }

        if (!string.IsNullOrEmpty(exception.StackTrace))
        {
            builder.AppendLine(exception.StackTrace);
        }

        // The trailing newline is trimmed so that Write's own NewLine ends the entry exactly once.
        return builder.ToString().TrimEnd();
    }

    private static void Write(string level, string message)
    {
        try
        {
            lock (Gate)
            {
                EnsurePaths();
                // The folder is recreated on every write, so a deleted logs folder does not stop
                // logging.
                Directory.CreateDirectory(_logDirectory!);
                RollIfNeeded();

                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}";
                File.AppendAllText(_logFilePath!, line, Encoding.UTF8);
            }
        }
        catch
        {
            // 日志永远不许把业务拖垮。
        }
    }

    private static void RollIfNeeded()
    {
        try
        {
            var info = new FileInfo(_logFilePath!);
            if (!info.Exists || info.Length <= MaxBytes)
            {
                return;
            }

            // Only one archive generation is kept: the old .1 is deleted and the current file
            // takes its place, which bounds disk use to roughly two caps.
            var archive = _logFilePath + ".1";
            File.Delete(archive);
            File.Move(_logFilePath!, archive);
        }
        catch
        {
            // 滚动失败就继续往原文件追加，宁可偏大不可丢日志。
        }
    }
}
