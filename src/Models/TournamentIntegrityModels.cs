/*
 * Two JSON contracts for integrity checks: a report body the client fills with match, system and
 * detection data, and a signature bundle of name lists. The report's process, module and window
 * hit lists line up with the bundle's process, module and window lists. The bundle also carries a
 * general blacklist and whitelist. Every report field is nullable, so a field left unset stays
 * null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenSteam.Models;

/// <summary>
/// MatchId is nullable, so a report need not belong to a match. The four hash fields and OsCaption
/// are opaque strings set by the sender.
/// </summary>
internal sealed class IntegrityProbeReportBody
{
	[JsonPropertyName("matchId")]
	public long? MatchId { get; set; }

	[JsonPropertyName("clientVersion")]
	public string? ClientVersion { get; set; }

	[JsonPropertyName("osCaption")]
	public string? OsCaption { get; set; }

	[JsonPropertyName("boardHash")]
	public string? BoardHash { get; set; }

	[JsonPropertyName("diskHash")]
	public string? DiskHash { get; set; }

	[JsonPropertyName("macHash")]
	public string? MacHash { get; set; }

	[JsonPropertyName("biosHash")]
	public string? BiosHash { get; set; }

	/// <summary>
	/// HitFlags is a general list of flag names, separate from the three per-category hit lists
	/// below.
	/// </summary>
	[JsonPropertyName("hitFlags")]
	public List<string>? HitFlags { get; set; }

	[JsonPropertyName("processHits")]
	public List<string>? ProcessHits { get; set; }

	[JsonPropertyName("moduleHits")]
	public List<string>? ModuleHits { get; set; }

	[JsonPropertyName("windowHits")]
	public List<string>? WindowHits { get; set; }

	/// <summary>
	/// Nullable bools keep "not checked" (null) apart from an explicit false.
	/// </summary>
	[JsonPropertyName("debuggerPresent")]
	public bool? DebuggerPresent { get; set; }

	[JsonPropertyName("vmSuspected")]
	public bool? VmSuspected { get; set; }

	/// <summary>
	/// Snapshot holds free-form string key and value pairs beyond the typed fields.
	/// </summary>
	[JsonPropertyName("snapshot")]
	public Dictionary<string, string>? Snapshot { get; set; }
}

/// <summary>
/// Version is a plain long that identifies the bundle. Each category has a blacklist and a
/// whitelist, any of which may be null when left out of the JSON.
/// </summary>
internal sealed class IntegrityProbeSignatureBundle
{
	[JsonPropertyName("version")]
	public long Version { get; set; }

	[JsonPropertyName("blacklist")]
	public List<string>? Blacklist { get; set; }

	[JsonPropertyName("whitelist")]
	public List<string>? Whitelist { get; set; }

	[JsonPropertyName("processBlacklist")]
	public List<string>? ProcessBlacklist { get; set; }

	[JsonPropertyName("processWhitelist")]
	public List<string>? ProcessWhitelist { get; set; }

	[JsonPropertyName("moduleBlacklist")]
	public List<string>? ModuleBlacklist { get; set; }

	[JsonPropertyName("moduleWhitelist")]
	public List<string>? ModuleWhitelist { get; set; }

	[JsonPropertyName("windowBlacklist")]
	public List<string>? WindowBlacklist { get; set; }

	[JsonPropertyName("windowWhitelist")]
	public List<string>? WindowWhitelist { get; set; }
}
