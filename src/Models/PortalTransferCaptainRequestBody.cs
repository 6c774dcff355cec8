/*
 * Request body that serializes as a single playerId field naming the new captain.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>转让队长请求体。</summary>
internal sealed class PortalTransferCaptainRequestBody
{
    [JsonPropertyName("playerId")]
    public string? PlayerId { get; set; }
}
