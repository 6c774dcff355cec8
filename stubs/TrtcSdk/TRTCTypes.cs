// Stand-in for the TRTC SDK's C# wrapper: the enums and structs OpenSteam uses (src/trtc, src/Services/Trtc*).
// Only the members named there; the values carry no meaning for a native library, which is absent.
namespace trtc;

public enum TRTCVideoResolution { TRTCVideoResolution_1280_720, TRTCVideoResolution_1920_1080 }
public enum TRTCVideoResolutionMode { TRTCVideoResolutionModeLandscape }
public enum TRTCRoleType { TRTCRoleAnchor }
public enum TRTCAppScene { TRTCAppSceneLIVE }
public enum TRTCVideoRotation { TRTCVideoRotation0 }
public enum TRTCVideoFillMode { TRTCVideoFillMode_Fill }
public enum TRTCVideoMirrorType { TRTCVideoMirrorType_Enable }
public enum TXMediaDeviceType { TXMediaDeviceTypeCamera }
public enum TXLiteAVError { }
public enum TXLiteAVWarning { }
public enum TRTCVideoStreamType { }
public enum TRTCVideoPixelFormat { }
public enum TRTCVideoBufferType { }
public enum TRTCTranscodingConfigMode { }
public enum TRTCAudioRoute { }
public enum TRTCDeviceType { }
public enum TRTCDeviceState { }

public struct TRTCParams
{
    public uint sdkAppId;
    public uint roomId;
    public string strRoomId;
    public string userId;
    public string userSig;
    public TRTCRoleType role;
}

public struct TRTCVideoEncParam
{
    public TRTCVideoResolution videoResolution;
    public TRTCVideoResolutionMode resMode;
    public uint videoFps;
    public uint videoBitrate;
    public uint minVideoBitrate;
    public bool enableAdjustRes;
}

public struct TRTCRenderParams
{
    public TRTCVideoRotation rotation;
    public TRTCVideoFillMode fillMode;
    public TRTCVideoMirrorType mirrorType;
}

public struct RECT { }
public struct TRTCQualityInfo { }
public struct TRTCStatistics { }
public struct TRTCSpeedTestResult { }
public struct TRTCVolumeInfo { }
