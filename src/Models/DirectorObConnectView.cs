using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// OB spectate connect details of a match (ob-connect). Address may be blank when Host and Port
/// are sent instead; the client then fills it in.
/// </summary>
internal sealed class DirectorObConnectView
{
    [JsonPropertyName("address")]
    public string? Address { get; set; }

    [JsonPropertyName("host")]
    public string? Host { get; set; }

    [JsonPropertyName("port")]
    public int? Port { get; set; }

    [JsonPropertyName("password")]
    public string? Password { get; set; }

    [JsonPropertyName("connectCommand")]
    public string? ConnectCommand { get; set; }

    [JsonPropertyName("matchStatus")]
    public string? MatchStatus { get; set; }
}
