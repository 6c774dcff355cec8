/*
 * Typed JSON shapes for a map ban and pick session between the client and a server. MatchBpState
 * is the full session snapshot. It arrives either on its own or as the Data of a MatchBpWsEnvelope
 * tagged by an Event string, and it nests presence flags, the current step and the picked maps.
 * MatchBpActionRequestBody and MatchBpPresenceRequestBody are the outgoing request bodies. Every
 * property names its JSON key explicitly, so renaming a C# property leaves the wire format
 * unchanged.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// Series format, sides, status and step type are raw strings with no enum mapping, so unknown
/// server values pass through unchanged, while StepIndex and Version read as 0 when the JSON omits
/// them.
/// </summary>
internal sealed class MatchBpState
{
    [JsonPropertyName("bpId")]
    public long? BpId { get; set; }

    [JsonPropertyName("matchId")]
    public long? MatchId { get; set; }

    [JsonPropertyName("seriesBo")]
    public string? SeriesBo { get; set; }

    [JsonPropertyName("firstSide")]
    public string? FirstSide { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("stepIndex")]
    public int StepIndex { get; set; }

    [JsonPropertyName("version")]
    public int Version { get; set; }

    [JsonPropertyName("presence")]
    public MatchBpPresence? Presence { get; set; }

    [JsonPropertyName("currentStep")]
    public MatchBpCurrentStep? CurrentStep { get; set; }

    /// <summary>
    /// Deadlines stay unparsed strings here and in MatchBpCurrentStep; these types never convert
    /// them to a time.
    /// </summary>
    [JsonPropertyName("deadlineTime")]
    public string? DeadlineTime { get; set; }

    [JsonPropertyName("teamAId")]
    public long? TeamAId { get; set; }

    [JsonPropertyName("teamBId")]
    public long? TeamBId { get; set; }

    [JsonPropertyName("teamAName")]
    public string? TeamAName { get; set; }

    [JsonPropertyName("teamBName")]
    public string? TeamBName { get; set; }

    [JsonPropertyName("teamATag")]
    public string? TeamATag { get; set; }

    [JsonPropertyName("teamBTag")]
    public string? TeamBTag { get; set; }

    /// <summary>
    /// The four list properties start as empty lists, so a snapshot whose JSON omits one of these
    /// keys yields an empty list rather than null.
    /// </summary>
    [JsonPropertyName("mapPool")]
    public List<string> MapPool { get; set; } = new();

    [JsonPropertyName("remaining")]
    public List<string> Remaining { get; set; } = new();

    [JsonPropertyName("banned")]
    public List<string> Banned { get; set; } = new();

    [JsonPropertyName("picked")]
    public List<MatchBpPickedMap> Picked { get; set; } = new();
}

internal sealed class MatchBpPresence
{
    [JsonPropertyName("teamA")]
    public bool TeamA { get; set; }

    [JsonPropertyName("teamB")]
    public bool TeamB { get; set; }
}

internal sealed class MatchBpCurrentStep
{
    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("actorSide")]
    public string? ActorSide { get; set; }

    [JsonPropertyName("deadlineTime")]
    public string? DeadlineTime { get; set; }

    /// <summary>
    /// Legal maps and sides also default to empty lists, so an absent key reads as no legal options
    /// instead of null.
    /// </summary>
    [JsonPropertyName("legalMaps")]
    public List<string> LegalMaps { get; set; } = new();

    [JsonPropertyName("legalSides")]
    public List<string> LegalSides { get; set; } = new();
}

internal sealed class MatchBpPickedMap
{
    [JsonPropertyName("mapCode")]
    public string? MapCode { get; set; }

    [JsonPropertyName("pickTeamId")]
    public long? PickTeamId { get; set; }

    [JsonPropertyName("teamASide")]
    public string? TeamASide { get; set; }

    [JsonPropertyName("sideMode")]
    public string? SideMode { get; set; }
}

internal sealed class MatchBpActionRequestBody
{
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("mapCode")]
    public string? MapCode { get; set; }

    [JsonPropertyName("side")]
    public string? Side { get; set; }

    /// <summary>
    /// Nullable, unlike MatchBpState.Version, so a request can leave the version unset.
    /// </summary>
    [JsonPropertyName("version")]
    public int? Version { get; set; }
}

internal sealed class MatchBpPresenceRequestBody
{
    /// <summary>
    /// Defaults to true, so a body created without setting it reports the client as connected.
    /// </summary>
    [JsonPropertyName("connected")]
    public bool Connected { get; set; } = true;
}

internal sealed class MatchBpWsEnvelope
{
    [JsonPropertyName("event")]
    public string? Event { get; set; }

    [JsonPropertyName("data")]
    public MatchBpState? Data { get; set; }
}
