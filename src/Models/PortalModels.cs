using System.Collections.Generic;

namespace OpenSteam.Models;

// Classes under #if DUPLICATE_MODELS stand again, with the members the code reads, in their own
// files (DataDrivenAppModals.cs, MatchBpDtos.cs, PortalBootstrapModels.cs, PortalUserProfile.cs, ...);
// those copies are built, these stay unbuilt.

/// <summary>
/// Envelope shared by portal responses. Data is nullable because a failed call may carry only Code
/// and Message. A closed form such as PortalApiResponse&lt;PortalBootstrap&gt; is not listed in
/// PortalApiJsonContext, so it must be registered there before it can go through that context.
/// </summary>
public class PortalApiResponse<T>
{
    public int Code { get; set; }
    public string? Message { get; set; }
    public T? Data { get; set; }
}

#if DUPLICATE_MODELS
/// <summary>
/// Both members are nullable, so callers must check Token and User before use rather than rely on
/// an empty-string default.
/// </summary>
public class PortalLoginResponse
{
    public string? Token { get; set; }
    public PortalUserProfile? User { get; set; }
}

/// <summary>
/// Every list starts empty, so a section the server leaves out comes back as an empty list rather
/// than null. An explicit JSON null still overwrites the default with null.
/// </summary>
public class PortalBootstrap
{
    public List<PortalTournamentSummary> Tournaments { get; set; } = [];
    public List<PortalTeamStanding> Teams { get; set; } = [];
    public List<PortalMatchSummary> Matches { get; set; } = [];
    public List<PortalBanner> Banners { get; set; } = [];
    /// <summary>
    /// Named LiveLinks in C#, so the JSON key is "liveLinks", not "liveChannels". Renaming the
    /// property changes the wire name.
    /// </summary>
    public List<PortalLiveChannel> LiveLinks { get; set; } = [];
}
#endif

public class PortalBanner
{
    public string Title { get; set; } = string.Empty;
    public string Subtitle { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
    public bool External { get; set; }
    public string Image { get; set; } = string.Empty;
}

public class PortalLiveChannel
{
    public string Name { get; set; } = string.Empty;
    public string StreamUrl { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
}

/// <summary>
/// Dates such as StartsAt are kept as the server's raw strings. No parsing happens during
/// deserialization, so a malformed value never fails the whole payload.
/// </summary>
public class PortalTournamentSummary
{
    public string Id { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string PrimaryMap { get; set; } = string.Empty;
    public string StartsAt { get; set; } = string.Empty;
    /// <summary>
    /// Under web defaults these int fields also accept numbers sent as JSON strings, such as "10".
    /// </summary>
    public int ChampionPoints { get; set; }
    public int RunnerUpPoints { get; set; }
    public int ThirdPlacePoints { get; set; }
    public int FourthPlacePoints { get; set; }
    public string Season { get; set; } = string.Empty;
    public string Format { get; set; } = string.Empty;
    public string RegEnd { get; set; } = string.Empty;
    public string StartDate { get; set; } = string.Empty;
    public string Cover { get; set; } = string.Empty;
    public double PrizePoolCash { get; set; }
    public double PrizePoolSkin { get; set; }
}

#if DUPLICATE_MODELS
/// <summary>
/// The team names, ids and logo URLs are flattened onto the match, so a list of matches can be
/// shown without a separate team lookup.
/// </summary>
public class PortalMatchSummary
{
    public string Id { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
    public string TournamentName { get; set; } = string.Empty;
    public string Day { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
    public string Stage { get; set; } = string.Empty;
    public string StageType { get; set; } = string.Empty;
    public string StageId { get; set; } = string.Empty;
    public string Phase { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string HomeTeam { get; set; } = string.Empty;
    public string HomeTeamId { get; set; } = string.Empty;
    public string HomeTeamLogoUrl { get; set; } = string.Empty;
    public string AwayTeam { get; set; } = string.Empty;
    public string AwayTeamId { get; set; } = string.Empty;
    public string AwayTeamLogoUrl { get; set; } = string.Empty;
}
#endif

/// <summary>
/// Scores here are strings, unlike the int scores in PortalMatchMapStat. A JSON number sent for
/// HomeScore or AwayScore would fail to read, because number-from-string handling only works in the
/// string-to-number direction.
/// </summary>
public class PortalMatchMapSummary
{
    public string Id { get; set; } = string.Empty;
    public int MapOrder { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string MapImageUrl { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string HomeSide { get; set; } = string.Empty;
    public string AwaySide { get; set; } = string.Empty;
    public string HomeScore { get; set; } = string.Empty;
    public string AwayScore { get; set; } = string.Empty;
    /// <summary>
    /// Null means the server gave no duration, which is distinct from a duration of zero.
    /// </summary>
    public double? DurationSeconds { get; set; }
}

#if DUPLICATE_MODELS
public class PortalMatchLiveScore
{
    public string Status { get; set; } = string.Empty;
    public bool MapIsLive { get; set; }
    public string CurrentSide { get; set; } = string.Empty;
    /// <summary>
    /// Kept in the order the server sends it. Deserialization does not reorder it.
    /// </summary>
    public List<string> SideQueue { get; set; } = [];
    public string CurrentMap { get; set; } = string.Empty;
    public string MapStartedAt { get; set; } = string.Empty;
    public string HomeScore { get; set; } = string.Empty;
    public string AwayScore { get; set; } = string.Empty;
}
#endif

/// <summary>
/// PointDiff is taken as sent and not recomputed here. For example, PointsFor 26 and PointsAgainst
/// 19 would normally arrive with PointDiff 7.
/// </summary>
public class PortalTeamStanding
{
    public int Rank { get; set; }
    public string TeamId { get; set; } = string.Empty;
    public string Stage { get; set; } = string.Empty;
    public string Team { get; set; } = string.Empty;
    public string LogoUrl { get; set; } = string.Empty;
    public int Score { get; set; }
    public int PointsFor { get; set; }
    public int PointsAgainst { get; set; }
    public int PointDiff { get; set; }
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Logo { get; set; } = string.Empty;
    public int Points { get; set; }
    public int Wins { get; set; }
    public int Losses { get; set; }
    public int MapDiff { get; set; }
}

/// <summary>
/// UserId and UserSig are passed through exactly as received. They stay empty strings if the server
/// omits them.
/// </summary>
public class TrtcCredentials
{
    public long SdkAppId { get; set; }
    public string RoomId { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string UserSig { get; set; } = string.Empty;
}

public class SteamIdentityVerifyRequestBody
{
    public string TurnstileToken { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
/// <summary>
/// DeviceId, RequestId and MachineCode also appear in MatchPrepareVerifyRequestBody and
/// MatchConnectInfo. The same values are expected to flow between these bodies.
/// </summary>
public class SteamBindRequestBody
{
    public string DeviceId { get; set; } = string.Empty;
    public string RequestId { get; set; } = string.Empty;
    public string MachineCode { get; set; } = string.Empty;
    public string ClientPublicKey { get; set; } = string.Empty;
}
#endif

public class SteamIdentityVerifyResult
{
    public bool BoundToThisDevice { get; set; }
    public string Status { get; set; } = string.Empty;
}

public class MatchPrepareVerifyRequestBody
{
    public string TurnstileToken { get; set; } = string.Empty;
    public long MatchId { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string RequestId { get; set; } = string.Empty;
    public string MachineCode { get; set; } = string.Empty;
    public string? Phone { get; set; }
}

/// <summary>
/// The SelfCheck flags and reasons come only from the server. SelfCheckReasons is empty, not null,
/// when the key is missing.
/// </summary>
public class MatchPrepareVerifyResult
{
    public bool BoundToThisDevice { get; set; }
    public string Status { get; set; } = string.Empty;
    public bool SelfCheckMissing { get; set; }
    public bool SelfCheckStale { get; set; }
    public List<string> SelfCheckReasons { get; set; } = [];
}

#if DUPLICATE_MODELS
/// <summary>
/// Sizes are strings on the wire, not numbers. A dictionary's keys are written as given, because
/// web defaults camel-case property names only and leave dictionary keys alone.
/// </summary>
public class IntegrityProbeReportBody
{
    public string Kind { get; set; } = string.Empty;
    public string BinaryAlg { get; set; } = string.Empty;
    public string BinarySize { get; set; } = string.Empty;
    public string BinaryHash { get; set; } = string.Empty;
    public string LauncherAlg { get; set; } = string.Empty;
    public string LauncherSize { get; set; } = string.Empty;
    public string LauncherHash { get; set; } = string.Empty;
    public Dictionary<string, string> ModuleHashes { get; set; } = [];
    public IntegrityProbeSignatureBundle? Binary { get; set; }
    public IntegrityProbeSignatureBundle? Launcher { get; set; }
    public string CheckedAt { get; set; } = string.Empty;
}

public class IntegrityProbeSignatureBundle
{
    public string SignPolicy { get; set; } = string.Empty;
    public string AuthenticodeStatus { get; set; } = string.Empty;
    public string AuthenticodeThumbprint { get; set; } = string.Empty;
    /// <summary>
    /// The catalog fields are nullable, while the Authenticode fields default to empty strings.
    /// Absent catalog data therefore serializes as null.
    /// </summary>
    public string? CatalogStatus { get; set; }
    public string? CatalogThumbprint { get; set; }
}
#endif

/// <summary>
/// Carries everything needed to open the match connection. The method fields and VerifyHeaders are
/// server-driven and are not fixed here.
/// </summary>
public class MatchConnectInfo
{
    public string WebsocketUrl { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string ValidateUrl { get; set; } = string.Empty;
    public string VerifyUrl { get; set; } = string.Empty;
    public string ValidateMethod { get; set; } = string.Empty;
    public string VerifyMethod { get; set; } = string.Empty;
    public Dictionary<string, string> VerifyHeaders { get; set; } = [];
    public string MachineCode { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public string IntegrityKeyId { get; set; } = string.Empty;
    public string RequestId { get; set; } = string.Empty;
    public string Nonce { get; set; } = string.Empty;
    public string ClientPublicKey { get; set; } = string.Empty;
}

/// <summary>
/// BP 候选图：服务端绝对 URL（已带与展示一致的 getp30phVersion?v=…）。
/// </summary>
public sealed class MatchBpMapOption
{
    /// <summary>
    /// DisplayName and MapImageUrl come with Id, so the option can be shown without a second
    /// lookup.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string MapImageUrl { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
public class MatchBpState
{
    public string MatchId { get; set; } = string.Empty;
    public bool Started { get; set; }
    public bool Finished { get; set; }
    /// <summary>
    /// Pool holds map ids in the server's order. PoolOptions should line up with it entry by entry.
    /// </summary>
    public List<string> Pool { get; set; } = [];
    /// <summary>若服务端下发且条数与 Pool 一致，则用于展示与搜索；否则从 JSON 在 COS 上推导。</summary>
    public List<MatchBpMapOption> PoolOptions { get; set; } = [];
    /// <summary>
    /// CurrentStep is read together with TotalSteps, for example step 3 of 7. Finished and Started
    /// are separate flags and are not derived from these counts.
    /// </summary>
    public int TotalSteps { get; set; }
    public int CurrentStep { get; set; }
    /// <summary>
    /// Null when no step is active, for example before Started or after Finished.
    /// </summary>
    public string? CurrentSide { get; set; }
    public string? CurrentAction { get; set; }
    public MatchBpPresence? Presence { get; set; }
    public MatchBpCurrentStep? CurrentStepDetail { get; set; }
    public List<MatchBpPickedMap> PickedMaps { get; set; } = [];
}

public class MatchBpPresence
{
    /// <summary>
    /// Both fields are nullable, so "not told" stays distinct from 0 or false.
    /// </summary>
    public int? SuggestedSide { get; set; }
    public bool? ExpectMapForYour { get; set; }
    public int Home { get; set; }
    public int Away { get; set; }
    /// <summary>
    /// Home and Away are counts compared against Quorum. BpReady is still sent by the server rather
    /// than computed from them.
    /// </summary>
    public int Quorum { get; set; }
    public bool BpReady { get; set; }
    public int Spectator { get; set; }
}

public class MatchBpCurrentStep
{
    public int Order { get; set; }
    public string Action { get; set; } = string.Empty;
    /// <summary>
    /// Side is an int here but a string in the match summaries. Values are not interchangeable
    /// without mapping.
    /// </summary>
    public int Side { get; set; }
    /// <summary>
    /// Null while the step's map has not been chosen yet.
    /// </summary>
    public string? Map { get; set; }
}

public class MatchBpPickedMap
{
    public int Order { get; set; }
    public string Action { get; set; } = string.Empty;
    public int Side { get; set; }
    public string Map { get; set; } = string.Empty;
    /// <summary>
    /// Optional localized name. Fall back to Map when it is null.
    /// </summary>
    public string? MapChineseName { get; set; }
}

public class MatchBpActionRequestBody
{
    public string MatchId { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string Map { get; set; } = string.Empty;
}

public class MatchBpPresenceRequestBody
{
    public string MatchId { get; set; } = string.Empty;
}
#endif

/// <summary>
/// MapOrder ties each row to the map with the same MapOrder in PortalMatchMapStat.
/// </summary>
public class PortalMatchPlayerStat
{
    public int MapOrder { get; set; }
    public int Side { get; set; }
    public string SteamId { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public int Honor { get; set; }
    public int Headshot { get; set; }
    public int Elimination { get; set; }
    public int Damage { get; set; }
    /// <summary>
    /// Rating is numeric while RatingValue and RatingLevel are strings. They are independent
    /// fields, so one is not converted into another here.
    /// </summary>
    public int Rating { get; set; }
    public string RatingValue { get; set; } = string.Empty;
    public string RatingLevel { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
public class PortalMatchMapStat
{
    public string Id { get; set; } = string.Empty;
    public string MatchId { get; set; } = string.Empty;
    public int MapOrder { get; set; }
    public string HomeSide { get; set; } = string.Empty;
    public string AwaySide { get; set; } = string.Empty;
    public int HomeScore { get; set; }
    public int AwayScore { get; set; }
    /// <summary>
    /// Non-nullable, unlike PortalMatchMapSummary.DurationSeconds, so a missing value reads as 0.
    /// </summary>
    public double DurationSeconds { get; set; }
    public string Winner { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
    public string Round { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string StartedAt { get; set; } = string.Empty;
    public string EndedAt { get; set; } = string.Empty;
    public List<PortalMatchPlayerStat> PlayerStats { get; set; } = [];
}
#endif

public class PortalAward
{
    public string Id { get; set; } = string.Empty;
    public string MatchId { get; set; } = string.Empty;
    public int MapOrder { get; set; }
    public string Category { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public string AvatarUrl { get; set; } = string.Empty;
    /// <summary>
    /// A double, so fractional scores such as 1.25 are kept.
    /// </summary>
    public double Score { get; set; }
    public string Round { get; set; } = string.Empty;
    public int Rank { get; set; }
    public string MatchStage { get; set; } = string.Empty;
    public string MapName { get; set; } = string.Empty;
    public string InGameName { get; set; } = string.Empty;
    public string CreatedAt { get; set; } = string.Empty;
    public string AwardCode { get; set; } = string.Empty;
    public string PlayerId { get; set; } = string.Empty;
    public string Avatar { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
/// <summary>
/// Awards are split by level. Map-level entries use MapOrder to find their map.
/// </summary>
public class PortalMatchAwardsBundle
{
    public List<PortalAward> MatchLevel { get; set; } = [];
    public List<PortalAward> MapLevel { get; set; } = [];
}

public class PortalPlayerProfile
{
    public string SteamId { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public string AvatarUrl { get; set; } = string.Empty;
    public string InGameName { get; set; } = string.Empty;
    public string GameId { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
    public string TournamentName { get; set; } = string.Empty;
    /// <summary>
    /// All three lists default to empty, so a profile with no honors still binds without null
    /// checks.
    /// </summary>
    public List<PortalPlayerHonor> PlayerAwards { get; set; } = [];
    public List<PortalTeamHonor> TeamRankAwards { get; set; } = [];
    public List<PortalSeasonPlayerStat> SeasonStats { get; set; } = [];
}

public class PortalPlayerHonor
{
    public string Id { get; set; } = string.Empty;
    public string RegistrationId { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public int AwardCount { get; set; }
    public List<PortalAward> Awards { get; set; } = [];
}
#endif

public class PortalTeamHonor
{
    public string Id { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    public int TournamentRank { get; set; }
    /// <summary>
    /// Reuses the notification model, so its shape must match the /me notification payload.
    /// </summary>
    public List<PortalMeNotification> Notifications { get; set; } = [];
}

public class PortalSeasonPlayerStat
{
    public string Id { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string RegistrationId { get; set; } = string.Empty;
    public string Steam64 { get; set; } = string.Empty;
    public string InGameName { get; set; } = string.Empty;
    public int Matches { get; set; }
    /// <summary>
    /// Every average is an int. A fractional value from the server fails to read into these fields
    /// rather than being rounded.
    /// </summary>
    public int AvgRatingScore { get; set; }
    public int AvgHonor { get; set; }
    public int AvgHeadshot { get; set; }
    public int AvgEliminations { get; set; }
    public int AvgDamage { get; set; }
    public int AvgKill { get; set; }
    public int AvgRatingValue { get; set; }
    public int AvgOpenduels { get; set; }
    public string Nickname { get; set; } = string.Empty;
    public string Avatar { get; set; } = string.Empty;
    public string TeamTag { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string Position { get; set; } = string.Empty;
    public double Rating { get; set; }
    public double Adr { get; set; }
    public int Mvp { get; set; }
    public double Impact { get; set; }
    public double Kast { get; set; }
    public double Kpr { get; set; }
    public double Dpr { get; set; }
    public double Apr { get; set; }
    public double Kda { get; set; }
    public int Kills { get; set; }
    public int Deaths { get; set; }
}

#if DUPLICATE_MODELS
public class PortalPrizeBundle
{
    public PortalPrizePoolSummary? PrizePool { get; set; }
    public List<PortalPrizeTier> Tiers { get; set; } = [];
    public List<PortalPrizeTierReward> TierRewards { get; set; } = [];
    public List<PortalPrizeWinner> Winners { get; set; } = [];
}

public class PortalPrizePoolSummary
{
    public string PrizeContent { get; set; } = string.Empty;
    public string ContactInfo { get; set; } = string.Empty;
    public string AdditionalInfo { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string UpdatedAt { get; set; } = string.Empty;
}
#endif

public class PortalPrizeTier
{
    public string Id { get; set; } = string.Empty;
    public string TierName { get; set; } = string.Empty;
    public int TierOrder { get; set; }
    public string RequirementType { get; set; } = string.Empty;
    /// <summary>
    /// Min and max bounds come as sent. Which pair applies depends on RequirementType.
    /// </summary>
    public int MinTeams { get; set; }
    public int MaxTeams { get; set; }
    public int MinMatches { get; set; }
    public int MaxMatches { get; set; }
    public string Description { get; set; } = string.Empty;
    public int? SortOrder { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Amount { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public string Condition { get; set; } = string.Empty;
    public List<PortalPrizeTierReward> Rewards { get; set; } = [];
    public string Place { get; set; } = string.Empty;
}

public class PortalPrizeTierReward
{
    public string Id { get; set; } = string.Empty;
    public string TierId { get; set; } = string.Empty;
    /// <summary>
    /// An int here but a string in PortalPrizeWinner and PortalMeReward, so compare the two only
    /// after converting.
    /// </summary>
    public int RankPosition { get; set; }
    public string RewardContent { get; set; } = string.Empty;
    public string RewardStatus { get; set; } = string.Empty;
    /// <summary>
    /// Decimal keeps amounts exact, for example 0.1 + 0.2 stays 0.3.
    /// </summary>
    public decimal RewardAmount { get; set; }
    public string RewardDetails { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string CashAmount { get; set; } = string.Empty;
    public string ItemValue { get; set; } = string.Empty;
    public int Quantity { get; set; }
}

public class PortalPrizeWinner
{
    public string Id { get; set; } = string.Empty;
    public string RankPosition { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
    public string WinnerReward { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Place { get; set; } = string.Empty;
    public string Reward { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
public class PortalNewsArticle
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string CoverImageUrl { get; set; } = string.Empty;
    /// <summary>
    /// Raw HTML from the server. It is stored unchanged.
    /// </summary>
    public string ContentHtml { get; set; } = string.Empty;
    public string PublishAt { get; set; } = string.Empty;
}
#endif

public class PortalMeRegistration
{
    public string RegistrationId { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
    public string TournamentName { get; set; } = string.Empty;
    public string RegistrationStatus { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    /// <summary>
    /// An int, so a team with no rank comes through as 0 unless the server sends another value.
    /// </summary>
    public int TeamTournamentRank { get; set; }
    public List<PortalSeasonPlayerStat> SeasonStats { get; set; } = [];
    public string Status { get; set; } = string.Empty;
    public string RejectReason { get; set; } = string.Empty;
}

public class PortalMeNotification
{
    public string Id { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
    public string TournamentName { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    public int TournamentRank { get; set; }
    public string NotificationContent { get; set; } = string.Empty;
    public string CreatedAt { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
}

public class PortalMeReward
{
    public string WinnerId { get; set; } = string.Empty;
    public string TierName { get; set; } = string.Empty;
    public string RankPosition { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public decimal RewardAmount { get; set; }
    public string RewardDetails { get; set; } = string.Empty;
    public string UpdatedAt { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public string Time { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
public class PortalUpdateProfileRequestBody
{
    public string Nickname { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    public string DiscordTag { get; set; } = string.Empty;
}
#endif

public class PortalRegistrationSubmitResult
{
    public string RegistrationId { get; set; } = string.Empty;
    public string SubmissionId { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string InviteCode { get; set; } = string.Empty;
    public bool Success { get; set; }
    public string? Message { get; set; }
    public PortalMeRegistration? Registration { get; set; }
}

public class PortalCreateTeamRequestBody
{
    /// <summary>
    /// The deadline is a string passed through as given, with no date parsing on the client.
    /// </summary>
    public string SubmissionDeadline { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string TeamTag { get; set; } = string.Empty;
    public string CaptainSteam64 { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Logo { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
}

public class PortalUpdateTeamRequestBody
{
    public string Name { get; set; } = string.Empty;
    public string TeamTag { get; set; } = string.Empty;
    public string CaptainSteam64 { get; set; } = string.Empty;
    public string LogoPath { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Logo { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
}

#if DUPLICATE_MODELS
public class PortalJoinTeamRequestBody
{
    public string SubmissionDeadline { get; set; } = string.Empty;
    public string InviteCode { get; set; } = string.Empty;
}

public class PortalVerifyInviteRequestBody
{
    public string InviteCode { get; set; } = string.Empty;
    public string TournamentId { get; set; } = string.Empty;
}

public class PortalVerifyInviteResult
{
    public bool Valid { get; set; }
}

public class PortalTransferCaptainRequestBody
{
    public string NewCaptainSteam64 { get; set; } = string.Empty;
}

public class PortalUpdateMemberRoleRequestBody
{
    public string Steam64 { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
}

public class StudentVerifyStatus
{
    public string Status { get; set; } = string.Empty;
    public string School { get; set; } = string.Empty;
    public string PreferredCode { get; set; } = string.Empty;
    public string FallbackCode { get; set; } = string.Empty;
}

public class StudentVerifySubmitRequestBody
{
    public string RealName { get; set; } = string.Empty;
    public string StudentId { get; set; } = string.Empty;
}

public class PortalBracketRound
{
    /// <summary>
    /// Unlike most models, the ids here are ints, so string ids such as "12" are read, but
    /// non-numeric ids fail.
    /// </summary>
    public int TournamentId { get; set; }
    public int RoundNumber { get; set; }
    public int PhaseId { get; set; }
    public int Game { get; set; }
    public int Single { get; set; }
    public int Bracket { get; set; }
    public int VisualType { get; set; }
    public int VisualRound { get; set; }
    /// <summary>
    /// The only nullable field, so callers need a fallback label when Name is null.
    /// </summary>
    public string? Name { get; set; }
}
#endif

public class PortalMapStatLeader
{
    public string Id { get; set; } = string.Empty;
    public int MapOrder { get; set; }
    public string Category { get; set; } = string.Empty;
    public string StatType { get; set; } = string.Empty;
    public string SteamId { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public string PlayerAvatarUrl { get; set; } = string.Empty;
    public string TeamId { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public string TeamLogoUrl { get; set; } = string.Empty;
    /// <summary>
    /// Value is an int, so the leaderboard entries only hold whole numbers.
    /// </summary>
    public int Value { get; set; }
    public string PlayerId { get; set; } = string.Empty;
    public string MapCode { get; set; } = string.Empty;
    public string MapName { get; set; } = string.Empty;
    public string Avatar { get; set; } = string.Empty;
    public int Kills { get; set; }
    public double Kd { get; set; }
    public int ClutchWins { get; set; }
    public int MapsPlayed { get; set; }
}

/// <summary>
/// Same shape as MatchBpMapOption but a separate type with its own registration in the JSON
/// context.
/// </summary>
public class PortalMapOption
{
    public string Id { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string MapImageUrl { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

internal class PortalTeamDetail
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Tag { get; set; } = string.Empty;
    public string Logo { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
    public string InvitePassword { get; set; } = string.Empty;
    public int Wins { get; set; }
    public int Losses { get; set; }
    public int Points { get; set; }
    public List<PortalPlayerSummary> Members { get; set; } = [];
    public List<PortalPlayerHonor> Honors { get; set; } = [];
}

public class PortalPlayerSummary
{
    public string Id { get; set; } = string.Empty;
    public string Nickname { get; set; } = string.Empty;
    public string Avatar { get; set; } = string.Empty;
    public string Position { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
}

public class PortalTournamentDetail
{
    public string Name { get; set; } = string.Empty;
    public string Season { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Cover { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Format { get; set; } = string.Empty;
    public string RegEnd { get; set; } = string.Empty;
    public string StartDate { get; set; } = string.Empty;
    public string EndDate { get; set; } = string.Empty;
    public double PrizePoolCash { get; set; }
    public double PrizePoolSkin { get; set; }
    /// <summary>
    /// Raw HTML from the server, stored unchanged like PortalNewsArticle.ContentHtml.
    /// </summary>
    public string RegistrationHtml { get; set; } = string.Empty;
    public string RulesHtml { get; set; } = string.Empty;
    public List<string> MapPool { get; set; } = [];
    /// <summary>
    /// StageCount is the declared count and may exceed Stages.Count.
    /// </summary>
    public int StageCount { get; set; }
    public string CurrentStageId { get; set; } = string.Empty;
    public List<PortalTournamentStageSummary> Stages { get; set; } = [];
}

public class PortalTournamentStageSummary
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int Order { get; set; }
    public int TeamCount { get; set; }
    public string FormatType { get; set; } = string.Empty;
    public string FormatLabel { get; set; } = string.Empty;
}
