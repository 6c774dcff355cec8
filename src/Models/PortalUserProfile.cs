/*
 * JSON shapes for a portal login reply and for a captcha challenge. The login reply carries a
 * token, a device token and the user's profile, which holds Steam, team and student-verification
 * fields. The captcha data holds the challenge's images and their sizes. The file also holds a
 * source-generated serializer context for LanguagePack. That context uses Web defaults, which let
 * LanguagePack's unattributed properties match camelCase keys case-insensitively.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

internal sealed class PortalUserProfile
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("nickname")]
    public string? Nickname { get; set; }

    [JsonPropertyName("avatar")]
    public string? Avatar { get; set; }

    [JsonPropertyName("steamId")]
    public string? SteamId { get; set; }

    [JsonPropertyName("steamAvatar")]
    public string? SteamAvatar { get; set; }

    /// <summary>
    /// Team id is a string here, while the match ban and pick types hold team ids as long?, so
    /// comparing the two needs a conversion.
    /// </summary>
    [JsonPropertyName("teamId")]
    public string? TeamId { get; set; }

    [JsonPropertyName("position")]
    public string? Position { get; set; }

    /// <summary>
    /// Missing booleans read as false, so an absent isCaptain or studentVerified means not captain
    /// or not verified.
    /// </summary>
    [JsonPropertyName("isCaptain")]
    public bool IsCaptain { get; set; }

    [JsonPropertyName("studentStatus")]
    public string? StudentStatus { get; set; }

    [JsonPropertyName("studentExpireAt")]
    public string? StudentExpireAt { get; set; }

    [JsonPropertyName("studentRejectReason")]
    public string? StudentRejectReason { get; set; }

    [JsonPropertyName("studentVerified")]
    public bool StudentVerified { get; set; }
}

internal sealed class PortalLoginResponse
{
    [JsonPropertyName("token")]
    public string? Token { get; set; }

    [JsonPropertyName("user")]
    public PortalUserProfile? User { get; set; }

    [JsonPropertyName("deviceToken")]
    public string? DeviceToken { get; set; }
}

/// <summary>
/// LanguagePack JSON 序列化上下文（AOT 兼容）
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(LanguagePack))]
internal sealed partial class LanguagePackJsonContext : JsonSerializerContext
{
}

internal sealed class CaptchaGenData
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("backgroundImage")]
    public string? BackgroundImage { get; set; }

    [JsonPropertyName("templateImage")]
    public string? TemplateImage { get; set; }

    /// <summary>
    /// Image sizes read as 0 when the JSON omits them.
    /// </summary>
    [JsonPropertyName("backgroundImageWidth")]
    public int BackgroundImageWidth { get; set; }

    [JsonPropertyName("backgroundImageHeight")]
    public int BackgroundImageHeight { get; set; }

    [JsonPropertyName("templateImageWidth")]
    public int TemplateImageWidth { get; set; }

    [JsonPropertyName("templateImageHeight")]
    public int TemplateImageHeight { get; set; }
}
