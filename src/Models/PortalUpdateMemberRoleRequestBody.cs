/*
 * Request body holding one memberRole string, written to JSON under that camelCase key.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>队长调整他人成员类型（仅 normal / substitute）请求体。</summary>
internal sealed class PortalUpdateMemberRoleRequestBody
{
    [JsonPropertyName("memberRole")]
    public string? MemberRole { get; set; }
}
