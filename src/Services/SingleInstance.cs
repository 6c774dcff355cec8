using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace OpenSteam.Services;

/// <summary>
/// 单实例：先启动的进程持有命名互斥量并在命名管道上等待；再次启动时连上管道通知前者，随后退出。
/// </summary>
internal static class SingleInstance
{
    // Per user, so two accounts on one machine each get their own instance.
    private static readonly string Name = "OpenSteam.SingleInstance." + Environment.UserName;

    private static Mutex? _mutex;
    private static CancellationTokenSource? _listenCts;

    /// <summary>
    /// True when this process is the first one; the pipe is then listened on and each later
    /// launch runs <paramref name="onHandover"/> (on a pool thread). False when another instance
    /// already runs: it has been signalled, and this process should exit.
    /// </summary>
    public static bool TryAcquire(Action onHandover)
    {
        var mutex = new Mutex(false, Name, out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            SignalRunningInstance();
            return false;
        }

        _mutex = mutex;
        var cts = new CancellationTokenSource();
        _listenCts = cts;
        _ = Task.Run(() => ListenAsync(onHandover, cts.Token));
        return true;
    }

    public static void Release()
    {
        _listenCts?.Cancel();
        _listenCts = null;
        _mutex?.Dispose();
        _mutex = null;
    }

    private static async Task ListenAsync(Action onHandover, CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The connection itself is the signal; nothing is read from it.
                await using var server = new NamedPipeServerStream(
                    Name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(cancellationToken);
                onHandover();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                AppLog.Warn("单实例管道监听失败：" + ex.Message);
                return;
            }
        }
    }

    private static void SignalRunningInstance()
    {
        try
        {
            // Connect retries until the running instance's pipe exists or the wait runs out.
            using var client = new NamedPipeClientStream(".", Name, PipeDirection.Out);
            client.Connect(5000);
        }
        catch (Exception ex)
        {
            AppLog.Warn("通知已运行的实例失败：" + ex.Message);
        }
    }
}
