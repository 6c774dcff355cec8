/*
 * Models for the portal's startup data: one PortalBootstrap response holding tournament, team,
 * match, banner and live-channel lists, plus the rounds that group matches into a bracket by match
 * id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// Each list starts empty, so a key missing from the JSON gives an empty list instead of null.
/// </summary>
internal sealed class PortalBootstrap
{
	[JsonPropertyName("tournaments")]
	public List<PortalTournamentSummary> Tournaments { get; set; } = [];

	[JsonPropertyName("teams")]
	public List<PortalTeamStanding> Teams { get; set; } = [];

	[JsonPropertyName("matches")]
	public List<PortalMatchSummary> Matches { get; set; } = [];

	[JsonPropertyName("banners")]
	public List<PortalBanner> Banners { get; set; } = [];

	[JsonPropertyName("liveLinks")]
	public List<PortalLiveChannel> LiveLinks { get; set; } = [];
}

/// <summary>
/// StageOrder is nullable, so a round without an order has none instead of zero. MatchIds refers to
/// matches by id rather than holding them, and starts empty.
/// </summary>
internal sealed class PortalBracketRound
{
	[JsonPropertyName("title")] public string? Title { get; set; }

	[JsonPropertyName("stageId")] public string? StageId { get; set; }

	[JsonPropertyName("stageName")] public string? StageName { get; set; }

	[JsonPropertyName("stageOrder")] public int? StageOrder { get; set; }

	[JsonPropertyName("matchIds")] public List<string> MatchIds { get; set; } = [];
}
