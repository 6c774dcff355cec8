/*
 * Contract for a TRTC room publisher: entering a room with credentials and an encode profile,
 * previewing a camera in a WPF Image, and leaving, with asynchronous disposal.
 */
using System.Windows.Controls;
using OpenSteam.Models;

namespace OpenSteam.Services.Trtc;

/// <summary>TRTC 进房推流与本地预览；无 SDK 时由桩实现顶替（IsSdkPresent=false）。</summary>
internal interface ITrtcRoomPublisher : IAsyncDisposable
{
    bool IsSdkPresent { get; }

    Task EnterRoomAsync(TrtcCredentials credentials, TrtcEncodeProfile encode, CancellationToken cancellationToken = default);

    void StartLocalPreview(Image view, string? cameraDeviceId, string? cameraName);

    void StopLocalPreview();

    Task LeaveRoomAsync();
}
