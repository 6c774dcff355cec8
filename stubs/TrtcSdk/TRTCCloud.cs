// Stand-in for the TRTC SDK's C# wrapper: the cloud, device-manager and callback members OpenSteam calls.
// The native library (liteav.dll) is never present here, so getting the shared instance fails as the wrapper's does without it.
using System.Windows.Controls;

namespace trtc;

public interface ITRTCCloud
{
    /// <summary>The shared instance lives in liteav.dll; without it no instance can be made.</summary>
    static ITRTCCloud getTRTCShareInstance() =>
        throw new DllNotFoundException("Unable to load DLL 'liteav.dll': TRTC native SDK not present.");

    static void destroyTRTCShareInstance() =>
        throw new DllNotFoundException("Unable to load DLL 'liteav.dll': TRTC native SDK not present.");

    void addCallback(ITRTCCloudCallback callback);
    void removeCallback(ITRTCCloudCallback callback);
    void muteLocalAudio(bool mute);
    void setVideoEncoderParam(ref TRTCVideoEncParam param);
    void enterRoom(ref TRTCParams param, TRTCAppScene scene);
    void exitRoom();
    void startLocalPreview(bool enable, Image view);
    void stopLocalPreview();
    void setLocalRenderParams(TRTCRenderParams param);
    ITXDeviceManager getDeviceManager();
}

public interface ITXDeviceManager
{
    TXDeviceInfo[]? getDevicesList(TXMediaDeviceType type);
    int setCurrentDevice(TXMediaDeviceType type, string deviceId);
}

public sealed class TXDeviceInfo
{
    public string devicePID = "";
    public string deviceName = "";
}

/// <summary>Events the SDK raises; only those OpenSteam acts on.</summary>
public interface ITRTCCloudCallback
{
    void onError(TXLiteAVError errCode, string errMsg, IntPtr arg);
    void onEnterRoom(int result);
    void onExitRoom(int reason);
}
