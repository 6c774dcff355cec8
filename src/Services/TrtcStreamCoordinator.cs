/*
 * Orchestrates a camera push for the feedback room. StartAsync loads settings and fetches portal
 * credentials when none are passed. It then tears down any earlier session and opens a preview
 * window on the WPF STA dispatcher. That window's image goes to TrtcStreamService, and a periodic
 * camera heartbeat starts. StopAsync undoes these steps in order: heartbeat, local preview,
 * window, then room. The service's StreamEnded is relayed after heartbeats are stopped.
 * StateChanged fires after a successful start and after each completed stop.
 */
using System.Runtime.CompilerServices;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// 反馈室 TRTC 推流编排：设置同步、凭证拉取、预览窗与互斥。
/// </summary>
internal sealed class TrtcStreamCoordinator : IAsyncDisposable
{
    private readonly TrtcStreamService _trtcStreamService = new();
    private readonly JalvavoPortalApiClient _portalApiClient = new();

    private TrtcPreviewWindow? _previewWindow;
    private bool _stopping;
    private CancellationTokenSource? _heartbeatCts;
    private Task? _heartbeatTask;
    /// <summary>
    /// One heartbeat is sent immediately, then one after each two-minute wait.
    /// </summary>
    private static readonly TimeSpan CameraHeartbeatInterval = TimeSpan.FromMinutes(2);

    public TrtcStreamCoordinator()
    {
        _trtcStreamService.StreamEnded += OnStreamEnded;
    }

    /// <summary>
    /// Also true while the window is open before the service has joined the room, or after a failed
    /// start until the fire-and-forget close runs.
    /// </summary>
    public bool IsPreviewActive => _previewWindow != null || _trtcStreamService.IsStreaming;
    public bool IsStreaming => _trtcStreamService.IsStreaming;
    public event Action? StreamEnded;
    public event Action? StateChanged;

    public async Task StartAsync(
        string deviceId,
        string deviceName,
        TrtcCredentials? credentials = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceName);

        var settings = AppState.SettingsService.Load();
        // Credentials are fetched before the running session is stopped. A missing setting or a
        // failed portal request therefore throws and leaves the current stream untouched.
        credentials ??= await FetchCredentialsAsync(settings, cancellationToken);

        await StopAsync();

        // The service receives the window's image only after WaitUntilRenderReadyAsync completes.
        var previewWindow = await ShowPreviewWindowAsync();
        var encode = TrtcEncodeProfiles.Resolve(settings.TrtcVideoQuality);
        try
        {
            await _trtcStreamService.StartAsync(
                credentials,
                encode,
                previewWindow.PreviewImage,
                deviceId,
                deviceName,
                cancellationToken);
        }
        catch
        {
            // The close is fire-and-forget and the original exception is rethrown. No heartbeat is
            // started on this path.
            ClosePreviewWindow();
            throw;
        }

        // Heartbeats and StateChanged follow only a successful start.
        StartCameraHeartbeatLoop(settings);
        NotifyStateChanged();
    }

    public async Task StopAsync()
    {
        // A call made while another stop is still awaiting returns at once, without waiting for
        // that stop to finish.
        if (_stopping)
            return;

        _stopping = true;
        try
        {
            await StopCameraHeartbeatLoopAsync();
            // The local preview is stopped before its window closes, and the room is left only
            // after the window is gone.
            await _trtcStreamService.StopPreviewOnlyAsync();
            await ClosePreviewWindowAsync();
            // If a publisher was active, this raises the service's StreamEnded. That reaches
            // OnStreamEnded and this class's own StreamEnded, on normal stops too.
            await _trtcStreamService.LeaveAndDisposeAsync();
            NotifyStateChanged();
        }
        finally
        {
            _stopping = false;
        }
    }

    public async Task<string?> ResolveDeviceIdAsync()
    {
        var settings = AppState.SettingsService.Load();
        // No camera at all yields null.
        var devices = await CameraService.GetVideoDevicesAsync();
        if (devices.Count == 0)
            return null;

        // 配置里保存的设备 ID 优先；匹配不上则回退到首个可用相机。
        if (!string.IsNullOrWhiteSpace(settings.CameraDeviceId))
        {
            var match = devices.FirstOrDefault(d => string.Equals(
                d.Id,
                settings.CameraDeviceId,
                StringComparison.OrdinalIgnoreCase));
            if (match != null)
                return match.Id;
        }

        return devices[0].Id;
    }

    public async Task<CameraDeviceInfo?> ResolveDeviceAsync()
    {
        var deviceId = await ResolveDeviceIdAsync();
        if (deviceId == null)
            return null;

        // Devices are enumerated a second time. The result can be null if the matched camera
        // disappears between the two enumerations.
        var devices = await CameraService.GetVideoDevicesAsync();
        return devices.FirstOrDefault(d => string.Equals(d.Id, deviceId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Null or blank is stored as given. ResolveDeviceIdAsync then treats it as unset and picks the
    /// first camera.
    /// </summary>
    public static void SaveCameraDeviceId(string? deviceId)
    {
        var settings = AppState.SettingsService.Load();
        settings.CameraDeviceId = deviceId;
        AppState.SettingsService.Save(settings);
    }

    private async Task<TrtcCredentials> FetchCredentialsAsync(
        AppSettings settings,
        CancellationToken cancellationToken)
    {
        // Checks run in this order, so only the first missing setting is reported. A match ID of
        // zero or below counts as missing.
        if (string.IsNullOrWhiteSpace(settings.JalvavoApiBaseUrl))
            throw new InvalidOperationException(Loc.T("Trtc_Error_ApiBaseUrlRequired"));

        if (string.IsNullOrWhiteSpace(settings.JalvavoPortalToken))
            throw new InvalidOperationException(Loc.T("Trtc_Error_PortalTokenRequired"));

        if (settings.JalvavoMatchId <= 0)
            throw new InvalidOperationException(Loc.T("Trtc_Error_MatchIdRequired"));

        return await _portalApiClient.FetchTrtcCredentialsAsync(
            settings.JalvavoApiBaseUrl,
            settings.JalvavoPortalToken,
            settings.JalvavoMatchId,
            cancellationToken);
    }

    private async Task<TrtcPreviewWindow> ShowPreviewWindowAsync()
    {
        // The owner handle is read on the calling thread before switching to the dispatcher.
        var ownerHwnd = MainWindow.Hwnd;
        var window = await WpfStaDispatcher.InvokeAsync(() =>
        {
            var w = new TrtcPreviewWindow();
            w.AttachToOwner(ownerHwnd);
            // The window's stop request ends the whole session, and any failure from that
            // StopAsync goes unobserved.
            w.StopRequested += () => _ = StopAsync();
            w.Show();
            w.Activate();
            return w;
        });
        await window.WaitUntilRenderReadyAsync();
        _previewWindow = window;
        return window;
    }

    /// <summary>
    /// Synchronous wrapper for the catch in StartAsync. Failures are logged inside
    /// ClosePreviewWindowAsync.
    /// </summary>
    private void ClosePreviewWindow()
    {
        _ = ClosePreviewWindowAsync();
    }

    private async Task ClosePreviewWindowAsync()
    {
        // The field is cleared before awaiting, so a second call finds null and returns. A close
        // failure is logged rather than thrown.
        var window = _previewWindow;
        _previewWindow = null;
        if (window == null) return;
        try
        {
            await WpfStaDispatcher.InvokeAsync(window.CloseFromOwner);
        }
        catch (Exception ex)
        {
            AppLog.Warn("关闭 TRTC 预览窗口失败：" + ex.Message);
        }
    }

    /// <summary>
    /// No-op when no preview window is open.
    /// </summary>
    public void OnOwnerBoundsChanged()
    {
        _previewWindow?.OnOwnerBoundsChanged();
    }

    private void NotifyStateChanged() => StateChanged?.Invoke();

    private void OnStreamEnded()
    {
        // Heartbeats are stopped without awaiting, before subscribers are told.
        _ = StopCameraHeartbeatLoopAsync();
        StreamEnded?.Invoke();
    }

    private void StartCameraHeartbeatLoop(AppSettings settings)
    {
        // Any earlier loop is cancelled without awaiting, and its fields are cleared synchronously
        // before the new loop is stored.
        _ = StopCameraHeartbeatLoopAsync();

        // Heartbeats are skipped when a portal setting is missing. This can happen when the caller
        // supplied credentials, which skips FetchCredentialsAsync's checks.
        if (string.IsNullOrWhiteSpace(settings.JalvavoApiBaseUrl) ||
            string.IsNullOrWhiteSpace(settings.JalvavoPortalToken) ||
            settings.JalvavoMatchId <= 0)
            return;

        var cts = new CancellationTokenSource();
        _heartbeatCts = cts;
        // Copied to locals so the loop keeps using the settings captured at start.
        var apiBase = settings.JalvavoApiBaseUrl;
        var token = settings.JalvavoPortalToken;
        var matchId = settings.JalvavoMatchId;

        _heartbeatTask = Task.Run(async () =>
        {
            await SendCameraHeartbeatOnceAsync(apiBase, token, matchId, cts.Token);
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // Cancellation during the wait breaks the loop. Cancellation during a send
                    // propagates out and ends the task as canceled.
                    await Task.Delay(CameraHeartbeatInterval, cts.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                await SendCameraHeartbeatOnceAsync(apiBase, token, matchId, cts.Token);
            }
        }, cts.Token);
    }

    private async Task SendCameraHeartbeatOnceAsync(
        string apiBaseUrl,
        string portalToken,
        long matchId,
        CancellationToken cancellationToken)
    {
        try
        {
            await _portalApiClient.PostCameraHeartbeatAsync(
                apiBaseUrl,
                portalToken,
                matchId,
                cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // The stop's cancellation propagates to end the loop; other failures, a request timeout
            // among them, are only logged so a single portal error does not stop heartbeats.
            throw;
        }
        catch (Exception ex)
        {
            AppLog.Warn("摄像头在场心跳失败：" + ex.Message);
        }
    }

    private async Task StopCameraHeartbeatLoopAsync()
    {
        // Both fields are nulled first, so a repeated call returns early. Nothing happens when no
        // loop was started.
        var cts = _heartbeatCts;
        var task = _heartbeatTask;
        _heartbeatCts = null;
        _heartbeatTask = null;

        if (cts == null)
            return;

        try
        {
            cts.Cancel();
            if (task != null)
            {
                try
                {
                    // Waits at most two seconds. Exceptions from the task, including its
                    // cancellation, are swallowed here as well.
                    await task.WaitAsync(TimeSpan.FromSeconds(2));
                }
                catch
                {
                    // 等候心跳线程退出超时则放弃等待；令牌已请求取消。
                }
            }
        }
        finally
        {
            cts.Dispose();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps the StreamEnded raised by the final stop from reaching
        // OnStreamEnded and this class's subscribers.
        _trtcStreamService.StreamEnded -= OnStreamEnded;
        await StopAsync();
        // The service's own stop finds no publisher left and returns without raising StreamEnded.
        await _trtcStreamService.DisposeAsync();
    }
}
