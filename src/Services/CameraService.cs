/*
 * Manages one webcam capture session for a WinUI app and feeds it in two ways. A software preview
 * pushes BGRA frames into an Image control through the UI dispatcher, and a frame pump writes
 * fixed-size raw BGRA frames to a caller's Stream. Static helpers list video devices and settle
 * webcam permission, first through the app capability and then by briefly opening a capture
 * device. The pump needs its calls in order: StartCaptureForPumpAsync opens the device,
 * PrepareFrameSourceForPumpAsync picks a format and records the frame size, then
 * StartFramePumpAsync starts writing. Preview and pump share _mediaCapture, the _previewUpdating
 * gate and the preview image fields, so pumped frames can also appear in a preview bound with
 * BindSoftwarePreview.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using OpenSteam.Localization;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Security.Authorization.AppCapabilityAccess;

namespace OpenSteam.Services;

/// <summary>
/// Holds at most one MediaCapture at a time: both paths that open a device dispose the previous one
/// first, and DisposeAsync stops both readers before releasing it.
/// </summary>
internal sealed class CameraService : IAsyncDisposable
{
    private MediaCapture? _mediaCapture;
    /// <summary>
    /// Reader that feeds the frame pump; whether it is null is what IsFramePumpActive reports.
    /// </summary>
    private MediaFrameReader? _frameReader;
    /// <summary>
    /// Reader for the standalone software preview; StopSoftwarePreviewAsync unsubscribes and
    /// disposes it.
    /// </summary>
    private MediaFrameReader? _previewReader;
    /// <summary>
    /// Linked to the caller's token in StartFramePumpAsync; once it is cancelled, the FrameArrived
    /// handler ignores later frames.
    /// </summary>
    private CancellationTokenSource? _framePumpCts;
    /// <summary>
    /// Dispatcher of the thread that bound the preview; bitmap updates run on it because the Image
    /// and its source belong to that UI thread.
    /// </summary>
    private DispatcherQueue? _previewDispatcher;
    private Image? _previewImage;
    private SoftwareBitmapSource? _previewBitmapSource;
    /// <summary>
    /// Bitmap currently on screen; it is kept alive until a newer one has been set, then disposed.
    /// </summary>
    private SoftwareBitmap? _displayedPreviewBitmap;
    /// <summary>
    /// A 0/1 gate set with Interlocked.Exchange; while it is 1, new frames are dropped, so at most
    /// one bitmap is on its way to the UI thread.
    /// </summary>
    private int _previewUpdating;
    /// <summary>
    /// Raised on the UI thread after each successful SetBitmapAsync; the start loop polls it to
    /// confirm that the preview works.
    /// </summary>
    private int _previewFramesShown;
    /// <summary>
    /// Width and height stored by PrepareFrameSourceForPumpAsync; both must be positive before the
    /// pump can start, and they size every pumped frame.
    /// </summary>
    private int _frameWidth;
    private int _frameHeight;
    /// <summary>
    /// Limits the missing-bitmap warning to five per pump run.
    /// </summary>
    private int _nullFrameLogCount;
    /// <summary>
    /// Count of frames written to the output; StartFramePumpAsync polls it to detect the first
    /// frame.
    /// </summary>
    private int _framesWritten;

    /// <summary>
    /// True while a preview image is bound or the pump runs, so a preview fed only by pumped frames
    /// still counts as active.
    /// </summary>
    public bool IsPreviewActive => _previewImage is not null || IsFramePumpActive;

    public bool IsCaptureActive => _mediaCapture is not null;

    public bool IsFramePumpActive => _frameReader is not null;

    /// <summary>
    /// Lists cameras through the video capture device selector; a device with a blank name shows
    /// its Id as the display name.
    /// </summary>
    public static async Task<IReadOnlyList<CameraDeviceInfo>> GetVideoDevicesAsync()
    {
        var collection = await DeviceInformation.FindAllAsync(MediaDevice.GetVideoCaptureSelector());
        return collection
            .Select(d => new CameraDeviceInfo(d.Id, string.IsNullOrWhiteSpace(d.Name) ? d.Id : d.Name))
            .ToList();
    }

    /// <summary>
    /// Reads the current webcam permission without asking the user; if the check throws, it reports
    /// UserPromptRequired, so EnsureWebcamAccessAsync still goes on to request access.
    /// </summary>
    public static AppCapabilityAccessStatus GetWebcamAccessStatus()
    {
        try
        {
            return AppCapability.Create("Webcam").CheckAccess();
        }
        catch (Exception ex)
        {
            AppLog.Warn("读取摄像头授权状态失败：" + ex.Message);
            return AppCapabilityAccessStatus.UserPromptRequired;
        }
    }

    /// <summary>
    /// Asks the platform for webcam access, which may prompt the user; a thrown error is reported
    /// as DeniedBySystem, a status that EnsureWebcamAccessAsync then checks by probing.
    /// </summary>
    public static async Task<AppCapabilityAccessStatus> RequestWebcamAccessAsync()
    {
        try
        {
            return await AppCapability.Create("Webcam").RequestAccessAsync().AsTask();
        }
        catch (Exception ex)
        {
            AppLog.Warn("请求摄像头授权失败：" + ex.Message);
            return AppCapabilityAccessStatus.DeniedBySystem;
        }
    }

    /// <summary>
    /// 摄像头授权检查：先查 AppCapability，再尝试 MediaCapture 探测。
    /// </summary>
    public static async Task<bool> EnsureWebcamAccessAsync()
    {
        var status = GetWebcamAccessStatus();
        AppLog.Info($"摄像头 AppCapability 状态：{status}");

        if (status == AppCapabilityAccessStatus.Allowed)
        {
            return true;
        }

        // Only these two statuses are re-requested; DeniedBySystem and any other status go
        // straight to the probe, as does a request that still does not return Allowed.
        if (status is AppCapabilityAccessStatus.DeniedByUser or AppCapabilityAccessStatus.UserPromptRequired)
        {
            status = await RequestWebcamAccessAsync();
            AppLog.Info($"摄像头 AppCapability 请求结果：{status}");
            if (status == AppCapabilityAccessStatus.Allowed)
            {
                return true;
            }
        }

        // The probe decides: if a capture device opens, access is taken as granted whatever status
        // was reported above.
        return await ProbeWebcamAccessAsync();
    }

    /// <summary>
    /// Tries to open the default video device in shared read-only mode and then in exclusive mode,
    /// disposing each attempt. An UnauthorizedAccessException ends the probe with false at once,
    /// while any other error moves on to the next mode; false is returned when both modes fail.
    /// </summary>
    private static async Task<bool> ProbeWebcamAccessAsync()
    {
        MediaCaptureSharingMode[] modes =
        [
            MediaCaptureSharingMode.SharedReadOnly,
            MediaCaptureSharingMode.ExclusiveControl
        ];

        foreach (var mode in modes)
        {
            MediaCapture? probe = null;
            try
            {
                probe = new MediaCapture();
                await probe.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    SharingMode = mode,
                    MemoryPreference = MediaCaptureMemoryPreference.Cpu
                });
                AppLog.Info($"摄像头授权探测成功（{mode}）。");
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                AppLog.Warn($"摄像头授权探测被拒绝（{mode}）。");
                return false;
            }
            catch (Exception ex)
            {
                AppLog.Warn($"摄像头授权探测失败（{mode}）：{ex.Message}");
            }
            finally
            {
                probe?.Dispose();
            }
        }

        return false;
    }

    /// <summary>
    /// Tries exclusive control first, then shared read-only; after a failed attempt the preview and
    /// the capture device are torn down so that the next mode starts from scratch, and if both
    /// modes fail the last error is rethrown.
    /// </summary>
    public async Task StartSoftwarePreviewAsync(Image previewImage, string? deviceId = null)
    {
        ArgumentNullException.ThrowIfNull(previewImage);

        Exception? lastError = null;
        foreach (var sharingMode in new[]
        {
            MediaCaptureSharingMode.ExclusiveControl,
            MediaCaptureSharingMode.SharedReadOnly
        })
        {
            try
            {
                await StartSoftwarePreviewCoreAsync(previewImage, deviceId, sharingMode);
                return;
            }
            catch (Exception ex)
            {
                lastError = ex;
                AppLog.Warn($"摄像头预览启动失败（{sharingMode}）：{ex.Message}");
                // Clears the half-started reader and image binding; the capture device is disposed
                // separately below because StopSoftwarePreviewAsync leaves it open.
                await StopSoftwarePreviewAsync();
                if (_mediaCapture is not null)
                {
                    _mediaCapture.Dispose();
                    _mediaCapture = null;
                }
            }
        }

        throw lastError
            ?? new InvalidOperationException(Loc.T("Camera_Error_FramePumpNoFrames"));
    }

    private async Task StartSoftwarePreviewCoreAsync(
        Image previewImage,
        string? deviceId,
        MediaCaptureSharingMode sharingMode)
    {
        // Releases any earlier preview reader and capture device so that this attempt owns a new
        // one; the pump reader is not stopped here.
        await StopSoftwarePreviewAsync();

        if (_mediaCapture is not null)
        {
            _mediaCapture.Dispose();
            _mediaCapture = null;
        }

        // Takes the calling thread's dispatcher, so this must run on the UI thread that owns
        // previewImage; on a thread without one the dispatcher is null, every frame is dropped and
        // the wait below ends with the no-frames error.
        _previewDispatcher = DispatcherQueue.GetForCurrentThread();
        _previewImage = previewImage;
        _previewBitmapSource = new SoftwareBitmapSource();
        previewImage.Source = _previewBitmapSource;
        _previewFramesShown = 0;

        await InitializeCaptureAsync(deviceId, sharingMode);

        // InitializeCaptureAsync either assigns _mediaCapture or throws, so it is non-null here.
        var frameSource = FindPreviewFrameSource(_mediaCapture!)
            ?? throw new InvalidOperationException(Loc.T("Camera_Error_NoPreviewStream"));

        // Picks the BGRA format closest to 640x360; if the source offers no BGRA format, its
        // current format is kept and the reader below still delivers Bgra8.
        var bgraFormat = SelectBgraFormat(frameSource, 640, 360);
        if (bgraFormat is not null)
        {
            await frameSource.SetFormatAsync(bgraFormat);
        }

        _previewReader = await _mediaCapture!.CreateFrameReaderAsync(
            frameSource,
            Windows.Media.MediaProperties.MediaEncodingSubtypes.Bgra8);

        // Realtime mode lets the reader drop frames that are not collected in time instead of
        // queuing them.
        _previewReader.AcquisitionMode = MediaFrameReaderAcquisitionMode.Realtime;
        _previewReader.FrameArrived += OnSoftwarePreviewFrame;

        if (await _previewReader.StartAsync() != MediaFrameReaderStartStatus.Success)
        {
            throw new InvalidOperationException(Loc.T("Camera_Error_FramePumpFailed"));
        }

        // Polls every 100 ms for up to 30 tries, about 3 seconds, until the UI thread has shown a
        // frame; _previewFramesShown only rises after a successful SetBitmapAsync.
        for (var attempt = 0; attempt < 30; attempt++)
        {
            await Task.Delay(100);
            if (_previewFramesShown > 0)
            {
                break;
            }
        }

        // A preview that shows nothing in that time counts as a failed start, so
        // StartSoftwarePreviewAsync moves on to the next sharing mode.
        if (_previewFramesShown == 0)
        {
            throw new InvalidOperationException(Loc.T("Camera_Error_FramePumpNoFrames"));
        }
    }

    /// <summary>
    /// Needs an open device from StartCaptureForPumpAsync or a started preview. It sets the BGRA
    /// format nearest the requested size and returns the actual size, which can differ from the
    /// request: asking for 1280x720 from a source offering 640x480 and 1920x1080 gives 640x480,
    /// because 640+240=880 beats 640+360=1000.
    /// </summary>
    public async Task<(int Width, int Height)> PrepareFrameSourceForPumpAsync(int preferredWidth, int preferredHeight)
    {
        if (_mediaCapture is null)
        {
            throw new InvalidOperationException(Loc.T("Camera_Error_NotInitialized"));
        }

        // 推流优先走录制流：SharingMode=SharedReadOnly 时，Preview 流在 Discord 等客户端抢占摄像头后经常返回 0 帧，
        // 而 Record 流能稳定继续出帧。回退到 Preview 只覆盖只有预览流可用的设备。
        var frameSource = FindRecordFrameSource(_mediaCapture)
            ?? FindPreviewFrameSource(_mediaCapture)
            ?? throw new InvalidOperationException(Loc.T("Camera_Error_NoPreviewStream"));

        var format = SelectBgraFormat(frameSource, preferredWidth, preferredHeight);
        if (format is not null)
        {
            await frameSource.SetFormatAsync(format);
        }

        // The size is read back from CurrentFormat, so it is correct even when no BGRA format
        // could be set.
        var videoFormat = frameSource.CurrentFormat.VideoFormat;
        _frameWidth = (int)videoFormat.Width;
        _frameHeight = (int)videoFormat.Height;
        return (_frameWidth, _frameHeight);
    }

    /// <summary>
    /// Needs an open device and a prior PrepareFrameSourceForPumpAsync. Each frame is written to
    /// output as width*height*4 bytes of BGRA with no header, synchronously from the FrameArrived
    /// callback. The method returns once the first frame is written, or stops the reader and throws
    /// after about 3 seconds without one.
    /// </summary>
    public async Task StartFramePumpAsync(Stream output, CancellationToken cancellationToken = default)
    {
        if (_mediaCapture is null)
        {
            throw new InvalidOperationException(Loc.T("Camera_Error_NotInitialized"));
        }

        if (_frameWidth <= 0 || _frameHeight <= 0)
        {
            throw new InvalidOperationException(Loc.T("Camera_Error_FramePumpNotPrepared"));
        }

        // 避免与软件预览上的 BGRA FrameReader 并行，否则 Preview 流会经常异常结束。
        await StopFramePumpAsync();

        // Same choice of source as PrepareFrameSourceForPumpAsync, so the reader sees the format
        // set there.
        var frameSource = FindRecordFrameSource(_mediaCapture)
            ?? FindPreviewFrameSource(_mediaCapture)
            ?? throw new InvalidOperationException(Loc.T("Camera_Error_NoPreviewStream"));

        // Linking lets either the caller's token or StopFramePumpAsync silence the handler.
        _framePumpCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var linkedToken = _framePumpCts.Token;

        // For 640x360 this is 640*360*4 = 921,600 bytes; the buffer is allocated once and reused
        // for every frame.
        var frameSize = _frameWidth * _frameHeight * 4;
        var buffer = new byte[frameSize];

        _nullFrameLogCount = 0;
        _framesWritten = 0;
        // Passing a BitmapSize asks the reader to scale frames to the prepared size, which the
        // size check in the handler relies on.
        _frameReader = await _mediaCapture.CreateFrameReaderAsync(
            frameSource,
            Windows.Media.MediaProperties.MediaEncodingSubtypes.Bgra8,
            new BitmapSize
            {
                Width = (uint)_frameWidth,
                Height = (uint)_frameHeight
            });
        _frameReader.AcquisitionMode = MediaFrameReaderAcquisitionMode.Realtime;

        _frameReader.FrameArrived += (sender, _) =>
        {
            if (linkedToken.IsCancellationRequested)
            {
                return;
            }

            // Takes only the newest frame, so older frames are skipped.
            using var frameRef = sender.TryAcquireLatestFrame();
            var bitmap = frameRef?.VideoMediaFrame?.SoftwareBitmap;
            if (bitmap is null)
            {
                _nullFrameLogCount++;
                if (_nullFrameLogCount <= 5)
                {
                    AppLog.Warn("推流帧缺少 SoftwareBitmap，跳过该帧。");
                }

                return;
            }

            try
            {
                // Copying even when the bitmap is already Bgra8 gives the handler its own bitmap,
                // which it disposes apart from the frame reference.
                using var converted = bitmap.BitmapPixelFormat == BitmapPixelFormat.Bgra8
                    ? SoftwareBitmap.Copy(bitmap)
                    : SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

                // A frame of another size is skipped rather than written, because every write must
                // be exactly frameSize bytes to keep the frames aligned in the stream.
                if (converted.PixelWidth != _frameWidth || converted.PixelHeight != _frameHeight)
                {
                    AppLog.Warn(
                        $"推流帧尺寸不匹配：期望 {_frameWidth}x{_frameHeight}，实际 {converted.PixelWidth}x{converted.PixelHeight}。");
                    return;
                }

                converted.CopyToBuffer(buffer.AsBuffer());
                output.Write(buffer, 0, frameSize);
                _framesWritten++;
                if (_framesWritten == 1)
                {
                    AppLog.Info($"推流帧管道已写入首帧（{_frameWidth}x{_frameHeight}）。");
                }

                // Copies the same bytes into a new bitmap right away, before the next frame
                // overwrites the buffer, so a bound preview shows what was just written.
                TryPreviewPumpedFrame(buffer);
            }
            catch (OperationCanceledException)
            {
                // 停止采集时忽略
            }
            catch (Exception ex)
            {
                AppLog.Warn("写入推流帧失败：" + ex.Message);
            }
        };

        // A failed start disposes the reader again, so IsFramePumpActive goes back to false.
        if (await _frameReader.StartAsync() != MediaFrameReaderStartStatus.Success)
        {
            await StopFramePumpAsync();
            throw new InvalidOperationException(Loc.T("Camera_Error_FramePumpFailed"));
        }

        // 等待首帧进入管道，避免直接把固定分辨率链路托付给 Discord，
        // 再由 ffmpeg 按第一帧自动猜大小。
        for (var attempt = 0; attempt < 30 && _framesWritten == 0; attempt++)
        {
            await Task.Delay(100, cancellationToken);
        }

        if (_framesWritten == 0)
        {
            await StopFramePumpAsync();
            throw new InvalidOperationException(Loc.T("Camera_Error_FramePumpNoFrames"));
        }
    }

    /// <summary>
    /// With no pump running, this only clears fields; cancelling first makes handler calls that
    /// begin after this point return at once. The reader is disposed even if StopAsync throws.
    /// </summary>
    public async Task StopFramePumpAsync()
    {
        _framePumpCts?.Cancel();
        _framePumpCts?.Dispose();
        _framePumpCts = null;

        if (_frameReader is not null)
        {
            try
            {
                await _frameReader.StopAsync();
            }
            catch (Exception ex)
            {
                AppLog.Warn("停止帧读取器失败：" + ex.Message);
            }
            finally
            {
                _frameReader.Dispose();
                _frameReader = null;
            }
        }
    }

    /// <summary>
    /// Stops the software preview; only when no pump is running does it also release the device and
    /// clear the prepared size.
    /// </summary>
    public async Task StopPreviewAsync()
    {
        await StopSoftwarePreviewAsync();

        if (IsFramePumpActive)
        {
            // 保留采集设备，供管道继续使用
            return;
        }

        if (_mediaCapture is not null)
        {
            _mediaCapture.Dispose();
            _mediaCapture = null;
        }

        _frameWidth = 0;
        _frameHeight = 0;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Opens the device without any preview UI, trying exclusive control first and then shared
    /// read-only, and disposes a failed attempt before the next one. PrepareFrameSourceForPumpAsync
    /// must run after this.
    /// </summary>
    public async Task StartCaptureForPumpAsync(string? deviceId = null)
    {
        Exception? lastError = null;

        // 推流不需要本地预览 UI；优先独占采集，减少多客户端/系统枚举造成的抢占问题。
        foreach (var sharingMode in new[]
        {
            MediaCaptureSharingMode.ExclusiveControl,
            MediaCaptureSharingMode.SharedReadOnly
        })
        {
            try
            {
                await StopSoftwarePreviewAsync();

                if (_mediaCapture is not null)
                {
                    _mediaCapture.Dispose();
                    _mediaCapture = null;
                }

                await InitializeCaptureAsync(deviceId, sharingMode);
                AppLog.Info($"摄像头采集已启动（{sharingMode}）。");
                return;
            }
            catch (Exception ex)
            {
                lastError = ex;
                AppLog.Warn($"摄像头采集启动失败（{sharingMode}）：{ex.Message}");
                if (_mediaCapture is not null)
                {
                    _mediaCapture.Dispose();
                    _mediaCapture = null;
                }
            }
        }

        throw lastError ?? new InvalidOperationException(Loc.T("Camera_Error_NotInitialized"));
    }

    /// <summary>
    /// 软件预览：从 Preview 流的 BGRA 帧读取器持续更新 Image 控件。
    /// </summary>
    public void BindSoftwarePreview(Image previewImage)
    {
        ArgumentNullException.ThrowIfNull(previewImage);

        // Unlike StartSoftwarePreviewAsync, this creates no reader: frames reach the Image only
        // through TryPreviewPumpedFrame while the pump runs, and an existing bitmap source is
        // reused. It must be called on the UI thread.
        _previewDispatcher = DispatcherQueue.GetForCurrentThread();
        _previewImage = previewImage;
        _previewBitmapSource ??= new SoftwareBitmapSource();
        previewImage.Source = _previewBitmapSource;
    }

    public async ValueTask DisposeAsync()
    {
        // Stops the preview before the pump, then disposes the device both readers used.
        await StopSoftwarePreviewAsync();
        await StopFramePumpAsync();

        if (_mediaCapture is not null)
        {
            _mediaCapture.Dispose();
            _mediaCapture = null;
        }
    }

    /// <summary>
    /// _mediaCapture is assigned only after InitializeAsync succeeds; on failure the new instance
    /// is disposed and the field keeps its earlier value, which the callers have already set to
    /// null. A refusal of access becomes an InvalidOperationException with the localized
    /// access-denied text.
    /// </summary>
    private async Task InitializeCaptureAsync(
        string? deviceId,
        MediaCaptureSharingMode sharingMode = MediaCaptureSharingMode.SharedReadOnly)
    {
        var settings = new MediaCaptureInitializationSettings
        {
            StreamingCaptureMode = StreamingCaptureMode.Video,
            SharingMode = sharingMode,
            MemoryPreference = MediaCaptureMemoryPreference.Cpu
        };

        // A blank id leaves VideoDeviceId unset, so the default camera is used.
        if (!string.IsNullOrWhiteSpace(deviceId))
        {
            settings.VideoDeviceId = deviceId;
        }

        var mediaCapture = new MediaCapture();
        try
        {
            await mediaCapture.InitializeAsync(settings);
        }
        catch (UnauthorizedAccessException)
        {
            mediaCapture.Dispose();
            throw new InvalidOperationException(Loc.T("Camera_Error_AccessDenied"));
        }
        catch
        {
            mediaCapture.Dispose();
            throw;
        }

        _mediaCapture = mediaCapture;
    }

    /// <summary>
    /// Runs on the reader's thread and converts the newest frame to premultiplied Bgra8, the form
    /// SoftwareBitmapSource accepts, before handing it to the UI thread. Every early return after
    /// the gate is taken resets _previewUpdating; otherwise the gate would stay at 1 and the
    /// preview would freeze.
    /// </summary>
    private void OnSoftwarePreviewFrame(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
    {
        if (_previewImage is null || _previewDispatcher is null)
        {
            return;
        }

        // If an earlier bitmap is still being applied, this frame is dropped.
        if (Interlocked.Exchange(ref _previewUpdating, 1) == 1)
        {
            return;
        }

        SoftwareBitmap? bitmapToShow = null;

        try
        {
            using var frameRef = sender.TryAcquireLatestFrame();
            var bitmap = frameRef?.VideoMediaFrame?.SoftwareBitmap;
            if (bitmap is null)
            {
                Interlocked.Exchange(ref _previewUpdating, 0);
                return;
            }

            bitmapToShow = bitmap.BitmapPixelFormat == BitmapPixelFormat.Bgra8 &&
                           bitmap.BitmapAlphaMode == BitmapAlphaMode.Premultiplied
                ? SoftwareBitmap.Copy(bitmap)
                : SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        }
        catch (Exception ex)
        {
            AppLog.Warn("读取预览帧失败：" + ex.Message);
            Interlocked.Exchange(ref _previewUpdating, 0);
            return;
        }

        if (bitmapToShow is null)
        {
            Interlocked.Exchange(ref _previewUpdating, 0);
            return;
        }

        EnqueueSoftwarePreview(bitmapToShow);
    }

    /// <summary>
    /// Called synchronously from the pump handler, so the copy into a new bitmap of the prepared
    /// size finishes before the shared buffer is reused. It shares the gate with
    /// OnSoftwarePreviewFrame, so frames are dropped here while an update is pending.
    /// </summary>
    private void TryPreviewPumpedFrame(byte[] bgra)
    {
        if (_previewImage is null || _previewDispatcher is null || _frameWidth <= 0 || _frameHeight <= 0)
        {
            return;
        }

        if (Interlocked.Exchange(ref _previewUpdating, 1) == 1)
        {
            return;
        }

        SoftwareBitmap? bitmapToShow = null;
        try
        {
            bitmapToShow = new SoftwareBitmap(
                BitmapPixelFormat.Bgra8,
                _frameWidth,
                _frameHeight,
                BitmapAlphaMode.Premultiplied);
            bitmapToShow.CopyFromBuffer(bgra.AsBuffer());
        }
        catch (Exception ex)
        {
            bitmapToShow?.Dispose();
            Interlocked.Exchange(ref _previewUpdating, 0);
            AppLog.Warn("复制推流预览帧失败：" + ex.Message);
            return;
        }

        EnqueueSoftwarePreview(bitmapToShow);
    }

    /// <summary>
    /// Passes ownership of the bitmap to the UI thread. If there is no dispatcher or TryEnqueue
    /// fails, the bitmap is disposed and the gate is reopened here, because the queued callback
    /// will never run.
    /// </summary>
    private void EnqueueSoftwarePreview(SoftwareBitmap bitmapToShow)
    {
        if (bitmapToShow is null)
        {
            Interlocked.Exchange(ref _previewUpdating, 0);
            return;
        }

        if (_previewDispatcher is null || !_previewDispatcher.TryEnqueue(async () =>
        {
            try
            {
                // The preview can be stopped between enqueue and run; the bitmap is then
                // discarded.
                if (_previewImage is null || _previewBitmapSource is null)
                {
                    bitmapToShow.Dispose();
                    return;
                }

                await _previewBitmapSource.SetBitmapAsync(bitmapToShow);

                // Puts the bitmap source back if something else has replaced the Image's source.
                if (!ReferenceEquals(_previewImage.Source, _previewBitmapSource))
                {
                    _previewImage.Source = _previewBitmapSource;
                }

                // The previous bitmap is disposed only after the new one has been set, so the
                // source never points at a disposed bitmap.
                var previous = _displayedPreviewBitmap;
                _displayedPreviewBitmap = bitmapToShow;
                previous?.Dispose();

                _previewFramesShown++;
                if (_previewFramesShown == 1)
                {
                    AppLog.Info("摄像头软件预览已显示首帧。");
                }
            }
            catch (Exception ex)
            {
                bitmapToShow.Dispose();
                AppLog.Warn("更新预览画面失败：" + ex.Message);
            }
            finally
            {
                // The gate reopens only after the UI update ends, which keeps the preview to one
                // pending bitmap.
                Interlocked.Exchange(ref _previewUpdating, 0);
            }
        }))
        {
            bitmapToShow.Dispose();
            Interlocked.Exchange(ref _previewUpdating, 0);
        }
    }

    /// <summary>
    /// Fields are cleared before the await, so frames arriving meanwhile find no image and return
    /// early. Clearing _previewImage also unbinds a preview attached with BindSoftwarePreview,
    /// while the capture device stays open for the caller to handle.
    /// </summary>
    public async Task StopSoftwarePreviewAsync()
    {
        var reader = _previewReader;
        _previewReader = null;
        _previewImage = null;

        if (reader is not null)
        {
            reader.FrameArrived -= OnSoftwarePreviewFrame;

            try
            {
                await reader.StopAsync();
            }
            catch (Exception ex)
            {
                AppLog.Warn("停止预览帧读取器失败：" + ex.Message);
            }

            reader.Dispose();
        }

        var displayed = _displayedPreviewBitmap;
        _displayedPreviewBitmap = null;
        displayed?.Dispose();
        _previewBitmapSource = null;
        _previewDispatcher = null;
        _previewUpdating = 0;
        _previewFramesShown = 0;
    }

    /// <summary>
    /// Returns null when the device exposes no color stream of either type.
    /// </summary>
    private static MediaFrameSource? FindPreviewFrameSource(MediaCapture mediaCapture)
    {
        // 优先按 Preview + Color 查找，找不到再退回 Record + Color。
        var frameSource = mediaCapture.FrameSources.Values.FirstOrDefault(source =>
            source.Info.MediaStreamType == MediaStreamType.VideoPreview &&
            source.Info.SourceKind == MediaFrameSourceKind.Color);

        if (frameSource is not null)
        {
            return frameSource;
        }

        return mediaCapture.FrameSources.Values.FirstOrDefault(source =>
            source.Info.MediaStreamType == MediaStreamType.VideoRecord &&
            source.Info.SourceKind == MediaFrameSourceKind.Color);
    }

    /// <summary>
    /// Prefers the opposite stream to FindPreviewFrameSource: a record color stream first, then
    /// whatever that method finds.
    /// </summary>
    private static MediaFrameSource? FindRecordFrameSource(MediaCapture mediaCapture)
    {
        var frameSource = mediaCapture.FrameSources.Values.FirstOrDefault(source =>
            source.Info.MediaStreamType == MediaStreamType.VideoRecord &&
            source.Info.SourceKind == MediaFrameSourceKind.Color);

        if (frameSource is not null)
        {
            return frameSource;
        }

        return FindPreviewFrameSource(mediaCapture);
    }

    /// <summary>
    /// Ranks the Bgra8 formats by the sum of their width and height differences from the preferred
    /// size and returns the smallest, with ties kept in source order because OrderBy is stable. For
    /// 640x360, a 640x480 format scores 120 and 1280x720 scores 1000, so 640x480 is picked; null is
    /// returned when no format is Bgra8.
    /// </summary>
    private static MediaFrameFormat? SelectBgraFormat(
        MediaFrameSource frameSource,
        int preferredWidth,
        int preferredHeight)
    {
        return frameSource.SupportedFormats
            .Where(format =>
                format.Subtype == Windows.Media.MediaProperties.MediaEncodingSubtypes.Bgra8 &&
                format.VideoFormat is not null)
            .OrderBy(format =>
            {
                var width = format.VideoFormat.Width;
                var height = (int)format.VideoFormat.Height;
                return Math.Abs((int)width - preferredWidth) + Math.Abs(height - preferredHeight);
            })
            .FirstOrDefault();
    }
}
