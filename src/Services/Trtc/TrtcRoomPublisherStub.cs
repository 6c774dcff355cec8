/*
 * Stands in when the TRTC SDK is absent and publishes nothing. Entering a room and starting a
 * preview throw a localized "SDK not installed" error. Stopping, leaving and disposing complete
 * immediately, so cleanup paths run unchanged without the SDK.
 */
using System.Windows.Controls;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services.Trtc;

/// <summary>无 SDK 时的降级实现：不推流。</summary>
internal sealed class TrtcRoomPublisherStub : ITrtcRoomPublisher
{
    /// <summary>
    /// Callers can check this before trying to enter, rather than catching the exception.
    /// </summary>
    public bool IsSdkPresent => false;

    public Task EnterRoomAsync(TrtcCredentials credentials, TrtcEncodeProfile encode, CancellationToken cancellationToken = default)
        => throw new InvalidOperationException(Loc.T("Trtc_Error_SdkNotInstalled"));

    public void StartLocalPreview(Image view, string? cameraDeviceId, string? cameraName)
        => throw new InvalidOperationException(Loc.T("Trtc_Error_SdkNotInstalled"));

    public void StopLocalPreview()
    {
        // 无 SDK 时无预览可停
    }

    public Task LeaveRoomAsync() => Task.CompletedTask;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
