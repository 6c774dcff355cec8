/*
 * Maps one current-step JSON object onto properties and derives Act, which picks the server's
 * actionKind over action.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>BP 当前步骤；提交使用 <see cref="Act"/>，服务器下发 <see cref="ActionKind"/>。</summary>
public sealed class MatchBpCurrentStep
{
    [JsonPropertyName("action")]
    public string Action { get; set; } = "";

    [JsonPropertyName("actionKind")]
    public string? ActionKind { get; set; }

    [JsonPropertyName("label")]
    public string? Label { get; set; }

    [JsonPropertyName("teamId")]
    public string? TeamId { get; set; }

    [JsonPropertyName("teamName")]
    public string? TeamName { get; set; }

    /// <summary>
    /// Whitespace-only ActionKind counts as absent: {"action":"pick","actionKind":" "} yields
    /// "pick".
    /// </summary>
    public string Act => string.IsNullOrWhiteSpace(ActionKind) ? Action : ActionKind;
}
