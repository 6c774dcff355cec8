/*
 * Groups JSON models for joining a team, verifying invites and student verification, each mapping
 * C# properties to camelCase keys through JsonPropertyName. The join body and the invite-verify
 * body each carry only a password string, so they serialize identically. StudentVerifyStatus is
 * read from a response and StudentVerifySubmitRequestBody is written out, and the two share the
 * educationLevel, schoolName and studentNo keys.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>加入战队（处理玩家申请）请求体。</summary>
internal sealed class PortalJoinTeamRequestBody
{
    [JsonPropertyName("password")]
    public string? Password { get; set; }
}

/// <summary>队长验证战队口令请求体。</summary>
internal sealed class PortalVerifyInviteRequestBody
{
    [JsonPropertyName("password")]
    public string? Password { get; set; }
}

/// <summary>验证邀请口令接口返回数据。</summary>
internal sealed class PortalVerifyInviteResult
{
    /// <summary>
    /// Stays false when the valid key is absent, because bool defaults to false.
    /// </summary>
    [JsonPropertyName("valid")]
    public bool Valid { get; set; }
}

/// <summary>GET student/verify/status 的 data。</summary>
internal sealed class StudentVerifyStatus
{
    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("educationLevel")]
    public string? EducationLevel { get; set; }

    [JsonPropertyName("schoolName")]
    public string? SchoolName { get; set; }

    [JsonPropertyName("studentNo")]
    public string? StudentNo { get; set; }

    /// <summary>
    /// Times are kept as raw strings, and no date parsing happens here.
    /// </summary>
    [JsonPropertyName("expireAt")]
    public string? ExpireAt { get; set; }

    [JsonPropertyName("rejectReasonCode")]
    public string? RejectReasonCode { get; set; }

    [JsonPropertyName("rejectReason")]
    public string? RejectReason { get; set; }

    [JsonPropertyName("submitTime")]
    public string? SubmitTime { get; set; }

    /// <summary>
    /// A missing key leaves this at 0.
    /// </summary>
    [JsonPropertyName("pendingHintDays")]
    public int PendingHintDays { get; set; }
}

/// <summary>POST student/verify/submit 请求体。</summary>
internal sealed class StudentVerifySubmitRequestBody
{
    /// <summary>
    /// These fields hold key strings that refer to uploaded images, not the image bytes themselves.
    /// </summary>
    [JsonPropertyName("idCardImageKey")]
    public string? IdCardImageKey { get; set; }

    [JsonPropertyName("studentCardImageKey")]
    public string? StudentCardImageKey { get; set; }

    [JsonPropertyName("educationLevel")]
    public string? EducationLevel { get; set; }

    [JsonPropertyName("schoolName")]
    public string? SchoolName { get; set; }

    [JsonPropertyName("studentNo")]
    public string? StudentNo { get; set; }
}
