using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

public class PortalLoginRequestBody
{
    [JsonPropertyName("username")]
    public string Username { get; set; } = "";

    [JsonPropertyName("password")]
    public string Password { get; set; } = "";

    [JsonPropertyName("clientExtra")]
    public PortalLoginClientExtra? ClientExtra { get; set; }

    [JsonPropertyName("phone")]
    public string Phone { get; set; } = "";

    [JsonPropertyName("code")]
    public string Code { get; set; } = "";
}

/// <summary>
/// Every member is nullable, so fields left unset stay null and are written as JSON null rather
/// than dropped.
/// </summary>
public class PortalLoginClientExtra
{
    [JsonPropertyName("baseUrl")]
    public string? BaseUrl { get; set; }

    [JsonPropertyName("captchaGeetestChallenge")]
    public string? CaptchaGeetestChallenge { get; set; }

    /// <summary>
    /// A nullable bool keeps "not sent" apart from an explicit false.
    /// </summary>
    [JsonPropertyName("loginLogicV2")]
    public bool? LoginLogicV2 { get; set; }
}

// Built copy: PortalUserProfile.cs (its DeviceToken is read); this one stays unbuilt.
#if DUPLICATE_MODELS
public class PortalLoginResponse
{
    /// <summary>
    /// Non-nullable, so a response without "success" reads as false.
    /// </summary>
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    /// <summary>
    /// Null means the server did not send the flag; callers must treat null and false alike unless
    /// they need the difference.
    /// </summary>
    [JsonPropertyName("requireSmsVerification")]
    public bool? RequireSmsVerification { get; set; }

    [JsonPropertyName("smsPhoneMask")]
    public string? SmsPhoneMask { get; set; }

    [JsonPropertyName("requireCaptchaRetry")]
    public bool? RequireCaptchaRetry { get; set; }

    [JsonPropertyName("accessToken")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("refreshToken")]
    public string? RefreshToken { get; set; }
}
#endif
