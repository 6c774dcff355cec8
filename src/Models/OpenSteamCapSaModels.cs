/*
 * JSON request and response bodies for the captcha, SMS, phone binding and Steam login calls,
 * mapped to camelCase wire names through JsonPropertyName. Request bodies default their strings to
 * empty, while the response DTOs leave every field nullable because the server may leave any field
 * out. A captcha result travels as a CaptchaTrackPayload, which holds the image sizes, start and
 * stop times, final offset and a list of CaptchaTrackPoint samples. That payload can be wrapped
 * with its id in SmsCaptchaPayload, or attached directly to SmsSendRequestBody. A Steam login runs
 * as a begin call that returns a ticket and URL, then polls until the status reports the token.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// Image sizes let the server relate Left, Top and the track coordinates to the original background
/// and template images.
/// </summary>
internal sealed class CaptchaTrackPayload
{
    [JsonPropertyName("bgImageWidth")] public int BgImageWidth { get; set; }
    [JsonPropertyName("bgImageHeight")] public int BgImageHeight { get; set; }
    [JsonPropertyName("templateImageWidth")] public int TemplateImageWidth { get; set; }
    [JsonPropertyName("templateImageHeight")] public int TemplateImageHeight { get; set; }
    /// <summary>
    /// StartTime and StopTime are longs, wide enough for millisecond timestamps.
    /// </summary>
    [JsonPropertyName("startTime")] public long StartTime { get; set; }
    [JsonPropertyName("stopTime")] public long StopTime { get; set; }
    [JsonPropertyName("left")] public int Left { get; set; }
    [JsonPropertyName("top")] public int Top { get; set; }
    /// <summary>
    /// Starts as null, not as an empty list, so a track list must be assigned before the payload is
    /// serialized or read.
    /// </summary>
    [JsonPropertyName("trackList")] public List<CaptchaTrackPoint> TrackList { get; set; } = null!;
}

/// <summary>
/// It has no JsonPropertyName attributes, so its wire names follow the serializer options in use.
/// Captcha starts as a fresh empty payload rather than null.
/// </summary>
internal sealed class SmsCaptchaPayload
{
    public string CaptchaId { get; init; } = "";
    public CaptchaTrackPayload Captcha { get; init; } = new CaptchaTrackPayload();
}

/// <summary>
/// Completes a browser login by sending back the ticket from SteamLoginBeginDto together with the
/// return parameter string.
/// </summary>
internal sealed class SteamLoginCompleteRequestBody
{
    [JsonPropertyName("ticket")] public string Ticket { get; set; } = "";
    [JsonPropertyName("returnParamStr")] public string ReturnParamStr { get; set; } = "";
}

internal sealed class SteamBindRequestBody
{
    [JsonPropertyName("steamId")] public string SteamId { get; set; } = "";
}

/// <summary>One slider drag sample: X in original image pixels, T in milliseconds since the drag began.</summary>
internal sealed class CaptchaTrackPoint
{
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
    [JsonPropertyName("t")] public long T { get; set; }
    /// <summary>
    /// Type is a free-form string tag for the sample and defaults to empty.
    /// </summary>
    [JsonPropertyName("type")] public string Type { get; set; } = "";
}

/// <summary>
/// CaptchaId and Captcha stay null when no captcha was solved; the server decides whether one is
/// required.
/// </summary>
internal sealed class SmsSendRequestBody
{
    [JsonPropertyName("phone")] public string Phone { get; set; } = "";
    [JsonPropertyName("captchaId")] public string? CaptchaId { get; set; }
    [JsonPropertyName("captcha")] public CaptchaTrackPayload? Captcha { get; set; }
}

internal sealed class BindPhoneRequestBody
{
    /// <summary>
    /// Binds a phone using the code received by SMS.
    /// </summary>
    [JsonPropertyName("phone")] public string Phone { get; set; } = "";
    [JsonPropertyName("code")] public string Code { get; set; } = "";
}

/// <summary>
/// Ticket identifies the pending login in later polls and completion calls, and Url is the page to
/// open in the browser.
/// </summary>
internal sealed class SteamLoginBeginDto
{
    [JsonPropertyName("ticket")] public string? Ticket { get; set; }
    [JsonPropertyName("url")] public string? Url { get; set; }
}

/// <summary>Status is "pending" until the browser login finishes, then "done" with the token.</summary>
internal sealed class SteamLoginPollDto
{
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("token")] public string? Token { get; set; }
    /// <summary>
    /// DeviceToken can later be sent with a SteamId in SteamQuickLoginRequestBody.
    /// </summary>
    [JsonPropertyName("deviceToken")] public string? DeviceToken { get; set; }
    /// <summary>
    /// Message is optional server text.
    /// </summary>
    [JsonPropertyName("message")] public string? Message { get; set; }
}

/// <summary>
/// Logs in again using a SteamId and a device token saved from an earlier login.
/// </summary>
internal sealed class SteamQuickLoginRequestBody
{
    [JsonPropertyName("steamId")] public string SteamId { get; set; } = "";
    [JsonPropertyName("deviceToken")] public string DeviceToken { get; set; } = "";
}

/// <summary>
/// DeviceId is nullable, so a request without one leaves it null.
/// </summary>
internal sealed class SteamDeviceBeginRequestBody
{
    [JsonPropertyName("steamId")] public string SteamId { get; set; } = "";
    [JsonPropertyName("deviceId")] public string? DeviceId { get; set; }
}

/// <summary>
/// Confirms a device login with the SMS code that was sent after SteamDeviceLoginDto returned a
/// non-trusted status.
/// </summary>
internal sealed class SteamDeviceConfirmRequestBody
{
    [JsonPropertyName("steamId")] public string SteamId { get; set; } = "";
    [JsonPropertyName("deviceId")] public string? DeviceId { get; set; }
    [JsonPropertyName("phone")] public string Phone { get; set; } = "";
    [JsonPropertyName("code")] public string Code { get; set; } = "";
}

/// <summary>
/// Status "trusted" comes with Token (and User when the server sends it); otherwise the login
/// continues by SMS to MaskedPhone.
/// </summary>
internal sealed class SteamDeviceLoginDto
{
    [JsonPropertyName("status")] public string? Status { get; set; }
    [JsonPropertyName("token")] public string? Token { get; set; }
    [JsonPropertyName("user")] public PortalUserProfile? User { get; set; }
    [JsonPropertyName("maskedPhone")] public string? MaskedPhone { get; set; }
}
