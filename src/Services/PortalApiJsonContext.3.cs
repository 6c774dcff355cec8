/*
 * Defines a source-generated System.Text.Json context that holds compile-time serialization
 * metadata for the portal's request bodies, response models and their list and dictionary forms.
 * The JSON source generator completes this partial class. It adds a static Default instance and
 * one JsonTypeInfo property for each registered type, and callers pass these to JsonSerializer
 * instead of relying on reflection. Types reachable through the properties of a registered type
 * get metadata too. A model read or written as a top-level value, however, needs its own
 * JsonSerializable entry, or this context has no metadata to offer for it as a root.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using OpenSteam.Models;

namespace OpenSteam.Services;

// The Web defaults write property names in camelCase, match names case-insensitively when reading,
// and accept numbers written as quoted strings, so a C# property such as TeamName maps to
// "teamName". Generic collections are registered separately so that they can be the root of a
// payload. For example, a JSON array of match summaries can be read as List<PortalMatchSummary>
// through the generated ListPortalMatchSummary property, and an object whose keys each hold an
// award array fits Dictionary<string, List<PortalAward>>. Removing an entry also removes its
// generated property, so callers that use it stop compiling. A new model needs its own entry here
// before it can be serialized as a root through this context.
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(PortalLoginResponse))]
[JsonSerializable(typeof(PortalUserProfile))]
[JsonSerializable(typeof(CaptchaGenData))]
[JsonSerializable(typeof(SmsSendRequestBody))]
[JsonSerializable(typeof(PortalLoginRequestBody))]
[JsonSerializable(typeof(SteamLoginBeginDto))]
[JsonSerializable(typeof(SteamLoginCompleteRequestBody))]
[JsonSerializable(typeof(SteamLoginPollDto))]
[JsonSerializable(typeof(SteamQuickLoginRequestBody))]
[JsonSerializable(typeof(SteamDeviceBeginRequestBody))]
[JsonSerializable(typeof(SteamDeviceConfirmRequestBody))]
[JsonSerializable(typeof(SteamDeviceLoginDto))]
[JsonSerializable(typeof(BindPhoneRequestBody))]
[JsonSerializable(typeof(PortalTeamDetail))]
[JsonSerializable(typeof(PortalPlayerSummary))]
[JsonSerializable(typeof(PortalTournamentDetail))]
[JsonSerializable(typeof(PortalTournamentStageSummary))]
[JsonSerializable(typeof(List<PortalPlayerSummary>))]
[JsonSerializable(typeof(List<PortalTournamentStageSummary>))]
[JsonSerializable(typeof(PortalBootstrap))]
[JsonSerializable(typeof(PortalBanner))]
[JsonSerializable(typeof(PortalLiveChannel))]
[JsonSerializable(typeof(List<PortalLiveChannel>))]
[JsonSerializable(typeof(PortalTournamentSummary))]
[JsonSerializable(typeof(PortalMatchSummary))]
[JsonSerializable(typeof(List<PortalMatchSummary>))]
[JsonSerializable(typeof(PortalMatchMapSummary))]
[JsonSerializable(typeof(List<PortalMatchMapSummary>))]
[JsonSerializable(typeof(List<string>))]
[JsonSerializable(typeof(PortalMatchLiveScore))]
[JsonSerializable(typeof(PortalTeamStanding))]
[JsonSerializable(typeof(TrtcCredentials))]
// Login provider
[JsonSerializable(typeof(SteamIdentityVerifyRequestBody))]
[JsonSerializable(typeof(SteamBindRequestBody))]
[JsonSerializable(typeof(SteamIdentityVerifyResult))]
// Match prepare
[JsonSerializable(typeof(MatchPrepareVerifyRequestBody))]
[JsonSerializable(typeof(MatchPrepareVerifyResult))]
[JsonSerializable(typeof(IntegrityProbeReportBody))]
[JsonSerializable(typeof(IntegrityProbeSignatureBundle))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(MatchConnectInfo))]
// Match BP
[JsonSerializable(typeof(MatchBpState))]
[JsonSerializable(typeof(MatchBpPresence))]
[JsonSerializable(typeof(MatchBpCurrentStep))]
[JsonSerializable(typeof(MatchBpPickedMap))]
[JsonSerializable(typeof(List<MatchBpPickedMap>))]
[JsonSerializable(typeof(MatchBpActionRequestBody))]
[JsonSerializable(typeof(MatchBpPresenceRequestBody))]
[JsonSerializable(typeof(MatchBpWsEnvelope))]
// Match stats / awards
[JsonSerializable(typeof(PortalMatchPlayerStat))]
[JsonSerializable(typeof(List<PortalMatchPlayerStat>))]
[JsonSerializable(typeof(PortalMatchMapStat))]
[JsonSerializable(typeof(List<PortalMatchMapStat>))]
[JsonSerializable(typeof(PortalAward))]
[JsonSerializable(typeof(List<PortalAward>))]
[JsonSerializable(typeof(PortalMatchAwardsBundle))]
[JsonSerializable(typeof(Dictionary<string, List<PortalAward>>))]
// Dossiers / honors / seasonal / prize pool
[JsonSerializable(typeof(PortalPlayerProfile))]
[JsonSerializable(typeof(PortalPlayerHonor))]
[JsonSerializable(typeof(List<PortalPlayerHonor>))]
[JsonSerializable(typeof(PortalTeamHonor))]
[JsonSerializable(typeof(List<PortalTeamHonor>))]
[JsonSerializable(typeof(PortalSeasonPlayerStat))]
[JsonSerializable(typeof(List<PortalSeasonPlayerStat>))]
[JsonSerializable(typeof(List<PortalTeamStanding>))]
[JsonSerializable(typeof(PortalPrizeBundle))]
[JsonSerializable(typeof(PortalPrizePoolSummary))]
[JsonSerializable(typeof(PortalPrizeTier))]
[JsonSerializable(typeof(List<PortalPrizeTier>))]
[JsonSerializable(typeof(PortalPrizeTierReward))]
[JsonSerializable(typeof(List<PortalPrizeTierReward>))]
[JsonSerializable(typeof(PortalPrizeWinner))]
[JsonSerializable(typeof(List<PortalPrizeWinner>))]
// News
[JsonSerializable(typeof(PortalNewsArticle))]
[JsonSerializable(typeof(List<PortalNewsArticle>))]
// Self-service
[JsonSerializable(typeof(PortalMeRegistration))]
[JsonSerializable(typeof(List<PortalMeRegistration>))]
[JsonSerializable(typeof(PortalMeNotification))]
[JsonSerializable(typeof(List<PortalMeNotification>))]
[JsonSerializable(typeof(PortalMeReward))]
[JsonSerializable(typeof(List<PortalMeReward>))]
[JsonSerializable(typeof(PortalUpdateProfileRequestBody))]
[JsonSerializable(typeof(PortalRegistrationSubmitResult))]
[JsonSerializable(typeof(PortalCreateTeamRequestBody))]
[JsonSerializable(typeof(PortalUpdateTeamRequestBody))]
[JsonSerializable(typeof(PortalJoinTeamRequestBody))]
[JsonSerializable(typeof(PortalVerifyInviteRequestBody))]
[JsonSerializable(typeof(PortalVerifyInviteResult))]
[JsonSerializable(typeof(PortalTransferCaptainRequestBody))]
[JsonSerializable(typeof(PortalUpdateMemberRoleRequestBody))]
// Student verification
[JsonSerializable(typeof(StudentVerifyStatus))]
[JsonSerializable(typeof(StudentVerifySubmitRequestBody))]
// Public tournament detail extras
[JsonSerializable(typeof(PortalBracketRound))]
[JsonSerializable(typeof(List<PortalBracketRound>))]
[JsonSerializable(typeof(PortalMapStatLeader))]
[JsonSerializable(typeof(List<PortalMapStatLeader>))]
[JsonSerializable(typeof(PortalMapOption))]
[JsonSerializable(typeof(List<PortalMapOption>))]
internal sealed partial class PortalApiJsonContext : JsonSerializerContext
{
}
