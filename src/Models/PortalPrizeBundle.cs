/*
 * Deserialization target for a prizes payload that maps camelCase JSON keys onto a summary, a
 * disclaimer, and tier and winner lists.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>门户 prizes 接口的解析模型（内部）。</summary>
internal sealed class PortalPrizeBundle
{
    [JsonPropertyName("summary")]
    public PortalPrizePoolSummary? Summary { get; set; }

    [JsonPropertyName("disclaimer")]
    public string? Disclaimer { get; set; }

    /// <summary>
    /// Both lists start empty, so a payload without these keys still yields empty collections.
    /// </summary>
    [JsonPropertyName("tiers")]
    public List<PortalPrizeTier> Tiers { get; set; } = new();

    [JsonPropertyName("winners")]
    public List<PortalPrizeWinner> Winners { get; set; } = new();
}
