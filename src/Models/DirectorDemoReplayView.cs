/*
 * Maps a JSON demo replay description onto nested views, where one match holds a list of maps and
 * each map holds a list of round entries. System.Text.Json binds the camelCase property names
 * through JsonPropertyName. Most members are nullable, so absent fields read as null.
 */
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

internal sealed class DirectorDemoReplayView
{
    [JsonPropertyName("matchId")]
    public long? MatchId { get; set; }

    [JsonPropertyName("demoRecordMode")]
    public string? DemoRecordMode { get; set; }

    [JsonPropertyName("maps")]
    public List<DirectorDemoMapView>? Maps { get; set; }
}

internal sealed class DirectorDemoMapView
{
    [JsonPropertyName("mapIndex")]
    public int? MapIndex { get; set; }

    [JsonPropertyName("mapName")]
    public string? MapName { get; set; }

    [JsonPropertyName("scoreA")]
    public int? ScoreA { get; set; }

    [JsonPropertyName("scoreB")]
    public int? ScoreB { get; set; }

    /// <summary>
    /// A plain bool, so an absent field reads as false and cannot be told apart from an explicit
    /// false.
    /// </summary>
    [JsonPropertyName("hasWholeDemo")]
    public bool HasWholeDemo { get; set; }

    [JsonPropertyName("roundCount")]
    public int? RoundCount { get; set; }

    [JsonPropertyName("rounds")]
    public List<DirectorDemoRoundView>? Rounds { get; set; }
}

internal sealed class DirectorDemoRoundView
{
    /// <summary>"whole" marks the whole-map demo entry; any other value is a single round.</summary>
    [JsonPropertyName("kind")]
    public string? Kind { get; set; }

    [JsonPropertyName("roundId")]
    public long? RoundId { get; set; }

    [JsonPropertyName("roundNumber")]
    public int? RoundNumber { get; set; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [JsonPropertyName("fileSize")]
    public long? FileSize { get; set; }

    /// <summary>Chip text, set by the page on every bind; not part of the JSON.</summary>
    [JsonIgnore]
    public string DisplayLabel { get; set; } = "";
}
