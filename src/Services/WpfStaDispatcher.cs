/*
 * Runs one WPF dispatcher on a dedicated background STA thread and lets other threads queue work
 * onto it. EnsureStarted, guarded by a lock, creates the thread on first use or after a shutdown
 * and blocks until the dispatcher is ready. Current and both InvokeAsync overloads go through it,
 * so they start the thread on demand, and InvokeAsync returns a task that carries the result or
 * the exception. Shutdown detaches the shared dispatcher under the lock and then stops it, so the
 * next use of Current starts a fresh thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace OpenSteam.Services
{
    /// <summary>
    /// 专用 STA 线程上的 WPF <see cref="Dispatcher" />，供 TRTC Windows SDK（voip-windows）使用。
    /// 非交互组进程需显式启动 Dispatcher 并安装 <see cref="DispatcherSynchronizationContext" />。
    /// </summary>
    internal static class WpfStaDispatcher
    {
        private static readonly object Gate = new();

        private static Dispatcher? _dispatcher;

        public static Dispatcher Current
        {
            get
            {
                EnsureStarted();
                return _dispatcher!;
            }
        }

        /// <summary>启动 STA Dispatcher 线程（幂等）。</summary>
        public static void EnsureStarted()
        {
            lock (Gate)
            {
                // A dispatcher whose shutdown has begun can no longer run work, so it is replaced
                // by a new thread rather than reused.
                if (_dispatcher != null && !_dispatcher.HasShutdownStarted)
                    return;

                var ready = new TaskCompletionSource<Dispatcher>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                var thread = new Thread(() =>
                {
                    try
                    {
                        var dispatcher = Dispatcher.CurrentDispatcher;
                        SynchronizationContext.SetSynchronizationContext(
                            new DispatcherSynchronizationContext(dispatcher));

                        // Creating an Application with explicit shutdown mode gives WPF code an
                        // Application.Current that does not close when its windows close; an
                        // Application that already exists is left alone.
                        if (Application.Current == null)
                        {
                            _ = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                        }

                        // Readiness is signalled before Dispatcher.Run because Run blocks this
                        // thread until the dispatcher shuts down.
                        ready.TrySetResult(dispatcher);
                        Dispatcher.Run();
                    }
                    catch (Exception ex)
                    {
                        ready.TrySetException(ex);
                    }
                })
                {
                    // A background thread does not keep the process alive at exit.
                    IsBackground = true,
                    Name = "OpenSteam-TRTC-Preview",
                };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // Blocks the caller, while it holds the lock, until the new thread signals; a
                // startup exception is rethrown here, and _dispatcher keeps its previous value.
                _dispatcher = ready.Task.GetAwaiter().GetResult();
            }
        }

        public static Task InvokeAsync(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            var dispatcher = Current;
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Exceptions from the action are captured in the returned task instead of escaping
            // onto the dispatcher thread.
            dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        action();
                        tcs.TrySetResult();
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }),
                DispatcherPriority.Normal);
            return tcs.Task;
        }

        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            ArgumentNullException.ThrowIfNull(func);
            var dispatcher = Current;
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        tcs.TrySetResult(func());
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }),
                DispatcherPriority.Normal);
            return tcs.Task;
        }

        public static void Shutdown()
        {
            Dispatcher? dispatcher;
            lock (Gate)
            {
                dispatcher = _dispatcher;
                _dispatcher = null;
            }

            if (dispatcher is null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                return;

            try
            {
                dispatcher.Invoke(
                    () =>
                    {
                        var app = Application.Current;
                        if (app is not null)
                        {
                            // Shutting down the Application also shuts down its dispatcher, so the
                            // direct dispatcher shutdown below runs only when no Application
                            // exists.
                            app.Shutdown();
                            return;
                        }

                        if (!dispatcher.HasShutdownStarted)
                            dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                    },
                    DispatcherPriority.Send);
            }
            catch
            {
                try
                {
                    dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}
