/*
 * Declares plain value-type structs of public fields for transcoding, video frame, layout and
 * watermark settings; they contain no logic, and refer to native memory through nint fields
 * instead of managed arrays.
 */
using System;

namespace trtc
{

    #region trtcCloudDef.h structure extensions

    public struct TranscodingConfig
    {
        public TRTCTranscodingConfigMode mode;
        public uint appId;
        public uint bizId;

        public uint videoWidth;
        public uint videoHeight;
        public uint videoBitrate;
        public uint videoFramerate;
        public uint videoGOP;
        public uint backgroundColor;
        public string backgroundImage;

        public uint audioSampleRate;
        public uint audioBitrate;
        public uint audioChannels;
        public uint audioCodec;

        /// <summary>
        /// The pointer and mixUsersArraySize are set separately, so nothing in this struct keeps
        /// them consistent.
        /// </summary>
        public nint mixUsersArray;
        public uint mixUsersArraySize;

        public string streamId;

        public string videoSeiParams;
    };

    public struct VideoFrame
    {
        public TRTCVideoPixelFormat videoFormat;
        public TRTCVideoBufferType bufferType;
        /// <summary>
        /// Both texture and data are raw nint values, and nothing here ties length to data.
        /// </summary>
        public nint texture;
        public nint data;
        public uint length;
        public uint width;
        public uint height;
        public ulong timestamp;
        public TRTCVideoRotation rotation;
    };

    public struct VideoLayout
    {
        public RECT rect;
        public int zOrder;
        public TRTCVideoFillMode fillMode;
        public uint backgroundColor;

        public string placeHolderImage;

        /// <summary>
        /// Unlike the string fields here, this user reference is a raw nint.
        /// </summary>
        public nint fixedVideoUser;
        public TRTCVideoStreamType fixedVideoStreamType;
    };

    public struct WaterMark
    {
        public string watermarkUrl;
        public RECT rect;
        public int zOrder;
    };

    #endregion
}
