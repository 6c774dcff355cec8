using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// Slider captcha answer; width and height fields describe the rendered images, and the track
/// points are timed between start and stop.
/// </summary>
internal sealed class CaptchaTrackPayload
{
    [JsonPropertyName("bgImageWidth")] public int BgImageWidth { get; set; }
    [JsonPropertyName("bgImageHeight")] public int BgImageHeight { get; set; }
    [JsonPropertyName("templateImageWidth")] public int TemplateImageWidth { get; set; }
    [JsonPropertyName("templateImageHeight")] public int TemplateImageHeight { get; set; }
    [JsonPropertyName("startTime")] public long StartTime { get; set; }
    [JsonPropertyName("stopTime")] public long StopTime { get; set; }
    [JsonPropertyName("left")] public int Left { get; set; }
    [JsonPropertyName("top")] public int Top { get; set; }
    /// <summary>
    /// Null-forgiving default: the serializer writes null unless the caller assigns a list before
    /// sending.
    /// </summary>
    [JsonPropertyName("trackList")] public List<CaptchaTrackPoint> TrackList { get; set; } = null!;
}

/// <summary>
/// No JSON names here, so this holds the captcha id next to its track rather than matching a wire
/// field.
/// </summary>
internal sealed class SmsCaptchaPayload
{
    public string CaptchaId { get; init; } = "";
    public CaptchaTrackPayload Captcha { get; init; } = new CaptchaTrackPayload();
}

internal sealed class SteamLoginCompleteRequestBody
{
    [JsonPropertyName("ticket")] public string Ticket { get; set; } = "";
    [JsonPropertyName("returnParamStr")] public string ReturnParamStr { get; set; } = "";
}

internal sealed class SteamBindRequestBody
{
    [JsonPropertyName("steamId")] public string SteamId { get; set; } = "";
}
