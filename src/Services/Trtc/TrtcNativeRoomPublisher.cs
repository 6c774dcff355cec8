/*
 * Publishes the local camera into a TRTC room through the native SDK's shared cloud instance and
 * renders a preview into a WPF Image. The call order is EnterRoomAsync, then StartLocalPreview,
 * optionally StopLocalPreview, then LeaveRoomAsync or DisposeAsync. Entering waits for the SDK's
 * enter-room callback through a TaskCompletionSource. Leaving hands the callback a second one for
 * the exit event and destroys the shared instance. State is kept under one lock, and native calls
 * run outside it.
 */
using System.Windows.Controls;
using OpenSteam.Models;

namespace OpenSteam.Services.Trtc;

/// <summary>
/// 真实 TRTC 推流：进房/退房 + 本地摄像头预览（startLocalPreview 渲染到 WPF Image 控件）。
/// </summary>
internal sealed class TrtcNativeRoomPublisher : ITrtcRoomPublisher
{
    /// <summary>
    /// Guards _cloud, _callback, _entered and _previewStarted; fields are copied out under the lock
    /// and used after it is released.
    /// </summary>
    private readonly object _gate = new();
    private trtc.ITRTCCloud? _cloud;
    private TrtcEnterRoomCallback? _callback;
    private bool _entered;
    private bool _previewStarted;

    public bool IsSdkPresent => true;

    /// <summary>
    /// Succeeds only when the native loader reports the SDK available; otherwise the out value is
    /// null and the caller must fall back.
    /// </summary>
    public static bool TryCreate(out ITrtcRoomPublisher publisher)
    {
        if (TrtcNativeLoader.IsAvailable)
        {
            publisher = new TrtcNativeRoomPublisher();
            return true;
        }

        publisher = null!;
        return false;
    }

    public async Task EnterRoomAsync(
        TrtcCredentials credentials,
        TrtcEncodeProfile encode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        ArgumentNullException.ThrowIfNull(encode);

        // _entered is set only after a successful join, so this check rejects a second entry into
        // an already joined room.
        lock (_gate)
        {
            if (_entered)
                throw new InvalidOperationException("TRTC 已在房间中");
        }

        TrtcNativeLoader.EnsureLoaded();

        var cloud = trtc.ITRTCCloud.getTRTCShareInstance();
        var callback = new TrtcEnterRoomCallback();
        // RunContinuationsAsynchronously keeps the SDK callback thread that completes this task
        // from running the awaiting code inline.
        var enterTcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        callback.EnterRoomTcs = enterTcs;

        // The callback is registered before enterRoom so the enter-room result cannot arrive
        // before anything is listening.
        cloud.addCallback(callback);
        // Audio is muted locally, so only video is published.
        cloud.muteLocalAudio(true);

        var encParam = new trtc.TRTCVideoEncParam
        {
            videoResolution = TrtcEncodeProfiles.ToResolution(encode),
            resMode = trtc.TRTCVideoResolutionMode.TRTCVideoResolutionModeLandscape,
            videoFps = (uint)encode.Fps,
            videoBitrate = (uint)encode.BitrateKbps,
            minVideoBitrate = (uint)encode.MinBitrateKbps,
            enableAdjustRes = true,
        };
        cloud.setVideoEncoderParam(ref encParam);
        AppLog.Info($"TRTC 编码：{encode.Key} {encode.Width}x{encode.Height} {encode.Fps}fps {encode.BitrateKbps}kbps");

        var param = new trtc.TRTCParams
        {
            sdkAppId = (uint)credentials.SdkAppId,
            userId = credentials.UserId,
            userSig = credentials.UserSig,
            strRoomId = credentials.RoomId,
            roomId = 0,
            role = trtc.TRTCRoleType.TRTCRoleAnchor,
        };

        AppLog.Info($"TRTC 进房中：room={credentials.RoomId} user={credentials.UserId}");
        cloud.enterRoom(ref param, trtc.TRTCAppScene.TRTCAppSceneLIVE);

        // Cancelling completes the task as cancelled, and the await then throws instead of
        // returning a result.
        using var reg = cancellationToken.Register(() => enterTcs.TrySetCanceled(cancellationToken));
        var result = await enterTcs.Task.ConfigureAwait(true);
        // A positive result is the join time in milliseconds, as logged below; zero or negative is
        // an error code, so a result of -1 removes the callback and throws.
        if (result <= 0)
        {
            cloud.removeCallback(callback);
            throw new InvalidOperationException($"TRTC 进房失败，错误码 {result}");
        }

        // The state is committed only after success, so a failed or cancelled join leaves the
        // publisher still able to enter.
        lock (_gate)
        {
            _cloud = cloud;
            _callback = callback;
            _entered = true;
        }

        AppLog.Info($"TRTC 进房成功，耗时 {result} ms");
    }

    public void StartLocalPreview(Image view, string? cameraDeviceId, string? cameraName)
    {
        ArgumentNullException.ThrowIfNull(view);

        trtc.ITRTCCloud? cloud;
        lock (_gate)
        {
            if (!_entered)
            {
                throw new InvalidOperationException("TRTC 尚未进房");
            }

            cloud = _cloud;
        }

        if (cloud is null)
        {
            throw new InvalidOperationException("TRTC 尚未进房");
        }

        // The camera is chosen before capture starts, so the preview and the pushed stream use the
        // selected device.
        TrySelectCamera(cloud, cameraDeviceId, cameraName);

        cloud.startLocalPreview(true, view);
        cloud.setLocalRenderParams(new trtc.TRTCRenderParams
        {
            rotation = trtc.TRTCVideoRotation.TRTCVideoRotation0,
            fillMode = trtc.TRTCVideoFillMode.TRTCVideoFillMode_Fill,
            mirrorType = trtc.TRTCVideoMirrorType.TRTCVideoMirrorType_Enable,
        });

        lock (_gate)
        {
            _previewStarted = true;
        }

        AppLog.Info("TRTC startLocalPreview 已启动（SDK 采集摄像头，WPF 预览 + 房间推流）。");
    }

    public void StopLocalPreview()
    {
        trtc.ITRTCCloud? cloud;
        lock (_gate)
        {
            // This returns early when no preview is running, so repeated calls are no-ops. The
            // flag is cleared before the native stop, so a failed stop is not retried.
            if (!_previewStarted)
                return;

            _previewStarted = false;
            cloud = _cloud;
        }

        try
        {
            cloud?.stopLocalPreview();
        }
        catch (Exception ex)
        {
            AppLog.Warn("停止 TRTC 本地预览失败：" + ex.Message);
        }
    }

    public async Task LeaveRoomAsync()
    {
        trtc.ITRTCCloud? cloud;
        TrtcEnterRoomCallback? callback;

        // All state is cleared up front, so a second LeaveRoomAsync returns at the null check and
        // a later EnterRoomAsync is allowed.
        lock (_gate)
        {
            cloud = _cloud;
            callback = _callback;
            _cloud = null;
            _callback = null;
            _entered = false;
            _previewStarted = false;
        }

        if (cloud is null)
            return;

        var exitTcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Without a registered callback, no exit event can arrive, so the task is completed at
        // once.
        if (callback is not null)
            callback.ExitRoomTcs = exitTcs;
        else
            exitTcs.TrySetResult(0);

        try
        {
            try
            {
                cloud.stopLocalPreview();
            }
            catch (Exception ex)
            {
                AppLog.Warn("停止 TRTC 本地预览失败：" + ex.Message);
            }

            cloud.exitRoom();
            AppLog.Info("TRTC exitRoom 已调用，等待 onExitRoom…");

            // This waits at most 3000 ms for onExitRoom; on timeout, teardown still proceeds.
            var done = await Task.WhenAny(exitTcs.Task, Task.Delay(3000)).ConfigureAwait(true);
            if (done == exitTcs.Task)
            {
                var reason = await exitTcs.Task.ConfigureAwait(true);
                AppLog.Info($"TRTC onExitRoom reason={reason}");
            }
            else
            {
                AppLog.Warn("TRTC onExitRoom 超时，仍销毁实例");
            }
        }
        catch (Exception ex)
        {
            AppLog.Warn("TRTC 退房失败：" + ex.Message);
        }
        finally
        {
            // Callback removal and instance destruction each have their own try, so a failure in
            // one does not skip the other. Both run even if exitRoom threw.
            try
            {
                if (callback is not null)
                    cloud.removeCallback(callback);
            }
            catch (Exception ex)
            {
                AppLog.Warn("移除 TRTC 回调失败：" + ex.Message);
            }

            try
            {
                trtc.ITRTCCloud.destroyTRTCShareInstance();
                AppLog.Info("TRTC 实例已销毁。");
            }
            catch (Exception ex)
            {
                AppLog.Warn("destroyTRTCShareInstance 失败：" + ex.Message);
            }
        }
    }

    public ValueTask DisposeAsync() => new(LeaveRoomAsync());

    /// <summary>
    /// Walks the SDK's camera list and takes the first camera that matches either rule. The first
    /// rule is an id match: equal, or either id containing the other, ignoring case. For example, a
    /// Windows id "cam-01-x" matches devicePID "cam-01". The second rule is an exact name match.
    /// The id is tested before the name for each camera. With no match, cameras[0] is used, and any
    /// exception leaves the SDK default device in place.
    /// </summary>
    private static void TrySelectCamera(trtc.ITRTCCloud cloud, string? windowsDeviceId, string? windowsDeviceName)
    {
        try
        {
            var dm = cloud.getDeviceManager();
            var cameras = dm.getDevicesList(trtc.TXMediaDeviceType.TXMediaDeviceTypeCamera);
            if (cameras is null || cameras.Length == 0)
            {
                AppLog.Warn("TRTC 未枚举到摄像头，使用 SDK 默认设备。");
                return;
            }

            var target = cameras[0];
            foreach (var cam in cameras)
            {
                if (!string.IsNullOrWhiteSpace(windowsDeviceId)
                    && !string.IsNullOrWhiteSpace(cam.devicePID)
                    && (string.Equals(cam.devicePID, windowsDeviceId, StringComparison.OrdinalIgnoreCase)
                        || windowsDeviceId.Contains(cam.devicePID, StringComparison.OrdinalIgnoreCase)
                        || cam.devicePID.Contains(windowsDeviceId, StringComparison.OrdinalIgnoreCase)))
                {
                    target = cam;
                    break;
                }

                if (!string.IsNullOrWhiteSpace(windowsDeviceName)
                    && string.Equals(cam.deviceName, windowsDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    target = cam;
                    break;
                }
            }

            var result = dm.setCurrentDevice(trtc.TXMediaDeviceType.TXMediaDeviceTypeCamera, target.devicePID);
            AppLog.Info($"TRTC 摄像头：{target.deviceName} id={target.devicePID} result={result}");
        }
        catch (Exception ex)
        {
            AppLog.Warn("选择 TRTC 摄像头失败，使用默认设备：" + ex.Message);
        }
    }
}
