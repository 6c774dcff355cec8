/*
 * Implements every callback in the TRTC callback interface with an empty virtual body, so the
 * native SDK can raise any event and find a handler for it. Subclasses derive from it and override
 * only the events they need, and every other event is dropped. It holds no state and needs no call
 * order, so a callback raised on any thread returns at once.
 */
using System;
using trtc;

namespace OpenSteam.Services.Trtc
{
    /// <summary>TRTC 回调基类，部分版本 DLL 仍会回调，需提供完整事件表。</summary>
    internal class TrtcCloudCallbackNoOp : ITRTCCloudCallback
    {
        /// <summary>
        /// Every member is virtual with an empty body rather than abstract, so a subclass can
        /// override one event and compile while the rest stay as no-ops; removing a member here
        /// would leave the interface unimplemented.
        /// </summary>
        public virtual void onError(TXLiteAVError errCode, string errMsg, IntPtr arg) { }
        public virtual void onWarning(TXLiteAVWarning warningCode, string warningMsg, IntPtr arg) { }
        public virtual void onEnterRoom(int result) { }
        public virtual void onExitRoom(int reason) { }
        public virtual void onSwitchRole(TXLiteAVError errCode, string errMsg) { }
        public virtual void onSwitchRoom(TXLiteAVError errCode, string errMsg) { }
        public virtual void onConnectOtherRoom(string userId, TXLiteAVError errCode, string errMsg) { }
        public virtual void onDisconnectOtherRoom(TXLiteAVError errCode, string errMsg) { }
        public virtual void onRemoteUserEnterRoom(string userId) { }
        public virtual void onRemoteUserLeaveRoom(string userId, int reason) { }
        public virtual void onUserVideoAvailable(string userId, bool available) { }
        public virtual void onUserSubStreamAvailable(string userId, bool available) { }
        public virtual void onUserAudioAvailable(string userId, bool available) { }
        public virtual void onFirstVideoFrame(string userId, TRTCVideoStreamType streamType, int width, int height) { }
        public virtual void onFirstAudioFrame(string userId) { }
        public virtual void onSendFirstLocalVideoFrame(TRTCVideoStreamType streamType) { }
        public virtual void onSendFirstLocalAudioFrame() { }
        /// <summary>
        /// The array arguments here and in onUserVoiceVolume arrive with separate count arguments,
        /// so an override that reads them has both an array length and a count to reconcile.
        /// </summary>
        public virtual void onNetworkQuality(TRTCQualityInfo localQuality, TRTCQualityInfo[] remoteQuality, uint remoteQualityCount) { }
        public virtual void onStatistics(TRTCStatistics statis) { }
        public virtual void onSpeedTestResult(TRTCSpeedTestResult result) { }
        public virtual void onConnectionLost() { }
        public virtual void onTryToReconnect() { }
        public virtual void onConnectionRecovery() { }
        public virtual void onCameraDidReady() { }
        public virtual void onMicDidReady() { }
        public virtual void onAudioRouteChanged(TRTCAudioRoute newRoute, TRTCAudioRoute oldRoute) { }
        public virtual void onUserVoiceVolume(TRTCVolumeInfo[] userVolumes, uint userVolumesCount, uint totalVolume) { }
        public virtual void onDeviceChange(string deviceId, TRTCDeviceType type, TRTCDeviceState state) { }
        public virtual void onAudioDeviceCaptureVolumeChanged(int volume, bool muted) { }
        public virtual void onAudioDevicePlayoutVolumeChanged(int volume, bool muted) { }
        public virtual void onTestMicVolume(int volume) { }
        public virtual void onTestSpeakerVolume(int volume) { }
        /// <summary>
        /// Overrides of the custom command and SEI message callbacks receive the raw payload bytes
        /// plus a separate size; this base class reads neither.
        /// </summary>
        public virtual void onRecvCustomCmdMsg(string userId, int cmdID, int seq, byte[] message, int messageSize) { }
        public virtual void onMissCustomCmdMsg(string userId, int cmdID, int errCode, int missed) { }
        public virtual void onRecvSEIMsg(string userId, byte[] message, uint msgSize) { }
        public virtual void onStartPublishing(int errCode, string errMsg) { }
        public virtual void onStopPublishing(int errCode, string errMsg) { }
        public virtual void onSetMixTranscodingConfig(int errCode, string errMsg) { }
        public virtual void onStartPublishMediaStream(string taskID, int code, string message, string extraInfo) { }
        public virtual void onUpdatePublishMediaStream(string taskID, int code, string message, string extraInfo) { }
        public virtual void onStopPublishMediaStream(string taskID, int code, string message, string extraInfo) { }
        public virtual void onCdnStreamStateChanged(string cdnURL, int status, int code, string message, string extraInfo) { }
        /// <summary>
        /// The screen capture lifecycle callbacks pass an integer reason code that this class
        /// ignores, leaving any interpretation to overriding classes.
        /// </summary>
        public virtual void onScreenCaptureStarted() { }
        public virtual void onScreenCapturePaused(int reason) { }
        public virtual void onScreenCaptureResumed(int reason) { }
        public virtual void onScreenCaptureStoped(int reason) { }
        /// <summary>
        /// Snapshot results carry raw pixel bytes with their dimensions and pixel format; with this
        /// empty body, a snapshot delivered to a callback that doesn't override it produces no
        /// observable result.
        /// </summary>
        public virtual void onSnapshotComplete(string userId, TRTCVideoStreamType type, byte[] data, uint length, uint width, uint height, TRTCVideoPixelFormat format) { }
    }
}
