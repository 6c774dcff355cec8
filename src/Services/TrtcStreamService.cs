/*
 * Holds at most one TRTC room publisher. StartAsync enters the room and starts the camera preview
 * into a WPF Image. The publisher and streaming flag are stored under _gate only after both steps
 * succeed. Teardown is split in two: StopPreviewOnlyAsync, then LeaveAndDisposeAsync, so a caller
 * can close UI in between. StopAsync runs both.
 */
using System.Windows.Controls;
using OpenSteam.Models;
using OpenSteam.Services.Trtc;

namespace OpenSteam.Services;

/// <summary>
/// 反馈室 TRTC 推流服务（Windows 进程内 SDK）。
/// </summary>
internal sealed class TrtcStreamService : IAsyncDisposable
{
    /// <summary>
    /// Guards _isStreaming and _publisher; SDK calls run outside the lock.
    /// </summary>
    private readonly object _gate = new();

    private bool _isStreaming;
    private ITrtcRoomPublisher? _publisher;

    public bool IsStreaming
    {
        get { lock (_gate) return _isStreaming; }
    }

    public event Action? StreamEnded;

    public async Task StartAsync(
        TrtcCredentials credentials,
        TrtcEncodeProfile encode,
        Image previewImage,
        string cameraDeviceId,
        string cameraName,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        ArgumentNullException.ThrowIfNull(encode);
        ArgumentNullException.ThrowIfNull(previewImage);

        // Incomplete credentials are rejected before any running stream is stopped.
        if (credentials.SdkAppId <= 0 ||
            string.IsNullOrWhiteSpace(credentials.RoomId) ||
            string.IsNullOrWhiteSpace(credentials.UserId) ||
            string.IsNullOrWhiteSpace(credentials.UserSig))
            throw new InvalidOperationException("TRTC 凭证不完整");

        await StopAsync();

        var publisher = TrtcRoomPublisherFactory.Create();
        if (!publisher.IsSdkPresent)
        {
            await publisher.DisposeAsync();
            throw new InvalidOperationException(Localization.Loc.T("Trtc_Error_SdkNotInstalled"));
        }

        try
        {
            await publisher.EnterRoomAsync(credentials, encode, cancellationToken);
            publisher.StartLocalPreview(previewImage, cameraDeviceId, cameraName);
        }
        catch
        {
            // Disposing a publisher leaves its room, as on the missing-SDK path above.
            try
            {
                await publisher.DisposeAsync();
            }
            catch (Exception ex)
            {
                AppLog.Warn("离开 TRTC 房间失败：" + ex.Message);
            }

            throw;
        }

        // Set only after both steps succeed, so a failed start leaves the null and false state
        // that StopAsync produced.
        lock (_gate)
        {
            _publisher = publisher;
            _isStreaming = true;
        }

        AppLog.Info($"TRTC 推流已开始：room={credentials.RoomId} user={credentials.UserId}");
    }

    public async Task StopAsync()
    {
        await StopPreviewOnlyAsync();
        await LeaveAndDisposeAsync();
    }

    /// <summary>
    /// Runs synchronously and keeps the publisher stored, so LeaveAndDisposeAsync can still find
    /// it. Errors are logged.
    /// </summary>
    public Task StopPreviewOnlyAsync()
    {
        ITrtcRoomPublisher? publisher;
        lock (_gate) publisher = _publisher;

        if (publisher == null)
            return Task.CompletedTask;

        try
        {
            publisher.StopLocalPreview();
        }
        catch (Exception ex)
        {
            AppLog.Warn("停止 TRTC 本地预览失败：" + ex.Message);
        }

        return Task.CompletedTask;
    }

    public async Task LeaveAndDisposeAsync()
    {
        ITrtcRoomPublisher? publisher;
        lock (_gate)
        {
            // Returns without raising StreamEnded when nothing is running, so repeated stops do
            // nothing.
            if (!_isStreaming && _publisher == null)
                return;

            _isStreaming = false;
            publisher = _publisher;
            _publisher = null;
        }

        if (publisher != null)
        {
            try
            {
                // A failure in any step skips the steps after it and is only logged.
                publisher.StopLocalPreview();
                await publisher.LeaveRoomAsync();
                await publisher.DisposeAsync();
            }
            catch (Exception ex)
            {
                AppLog.Warn("离开 TRTC 房间失败：" + ex.Message);
            }
        }

        AppLog.Info("TRTC 推流已停止。");
        // Raised after the fields are cleared, so handlers see IsStreaming false. It is raised
        // even when leaving failed.
        StreamEnded?.Invoke();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }
}
