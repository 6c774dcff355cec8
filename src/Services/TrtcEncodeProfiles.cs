/*
 * Defines two fixed encoding presets: 720p at 1800 kbps and 1080p at 3000 kbps, both at 15 fps. It
 * also maps a stored quality key onto a preset, and a preset onto an SDK resolution.
 */
using trtc;

namespace OpenSteam.Services;

/// <summary>
/// TRTC 编码档。
/// </summary>
internal static class TrtcEncodeProfiles
{
    public static TrtcEncodeProfile Hd { get; } = new(
        Key: "Hd",
        Width: 1280,
        Height: 720,
        Fps: 15,
        BitrateKbps: 1800,
        MinBitrateKbps: 800);

    public static TrtcEncodeProfile Uhd { get; } = new(
        Key: "Uhd",
        Width: 1920,
        Height: 1080,
        Fps: 15,
        BitrateKbps: 3000,
        MinBitrateKbps: 1200);

    public static TrtcEncodeProfile Resolve(string? key)
    {
        // Only "Uhd", in any letter case, selects 1080p. Null, blank or any other key falls back
        // to Hd.
        return string.Equals(key, "Uhd", StringComparison.OrdinalIgnoreCase) ? Uhd : Hd;
    }

    public static TRTCVideoResolution ToResolution(TrtcEncodeProfile profile)
    {
        // Width alone decides the resolution, so a profile 1920 or wider maps to 1080p and
        // anything narrower maps to 720p.
        return profile.Width >= 1920
            ? TRTCVideoResolution.TRTCVideoResolution_1920_1080
            : TRTCVideoResolution.TRTCVideoResolution_1280_720;
    }
}
