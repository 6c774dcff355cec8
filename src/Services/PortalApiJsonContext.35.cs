/*
 * Declares the compile-time System.Text.Json metadata the portal client uses to serialize request
 * bodies and to deserialize responses, WebSocket envelopes and credential payloads. The source
 * generator completes this partial class with type info for each listed type, so these models can
 * be serialized without reflection-based discovery at run time. Callers hand this context, or one
 * of its generated type-info properties, to serializer calls such as the System.Net.Http.Json
 * helpers. A type gets generated metadata only if it is listed here or is reachable through the
 * members of a listed type.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Web.WebView2.Core;
using OpenSteam;
using OpenSteam.Models;

namespace OpenSteam.Services;

// Web defaults write property names in camelCase, ignore case when matching names on read, and
// allow numbers to be read from quoted strings, so model properties map to camelCase JSON keys
// without per-property attributes. Each closed generic, such as List<PortalMatchSummary> or
// Dictionary<string, List<PortalAward>>, is a separate type and needs its own entry when it is the
// top-level type of a call; listing PortalAward does not make List<PortalAward> available as a
// root. When a new request or response model is added, add its attribute here, or a lookup for
// that type through this context finds no metadata.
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
[JsonSerializable(typeof(SteamIdentityVerifyRequestBody))]
[JsonSerializable(typeof(SteamBindRequestBody))]
[JsonSerializable(typeof(SteamIdentityVerifyResult))]
[JsonSerializable(typeof(MatchPrepareVerifyRequestBody))]
[JsonSerializable(typeof(MatchPrepareVerifyResult))]
[JsonSerializable(typeof(IntegrityProbeReportBody))]
[JsonSerializable(typeof(IntegrityProbeSignatureBundle))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(MatchConnectInfo))]
[JsonSerializable(typeof(MatchBpState))]
[JsonSerializable(typeof(MatchBpPresence))]
[JsonSerializable(typeof(MatchBpCurrentStep))]
[JsonSerializable(typeof(MatchBpPickedMap))]
[JsonSerializable(typeof(List<MatchBpPickedMap>))]
[JsonSerializable(typeof(MatchBpActionRequestBody))]
[JsonSerializable(typeof(MatchBpPresenceRequestBody))]
[JsonSerializable(typeof(MatchBpWsEnvelope))]
[JsonSerializable(typeof(PortalMatchPlayerStat))]
[JsonSerializable(typeof(List<PortalMatchPlayerStat>))]
[JsonSerializable(typeof(PortalMatchMapStat))]
[JsonSerializable(typeof(List<PortalMatchMapStat>))]
[JsonSerializable(typeof(PortalAward))]
[JsonSerializable(typeof(List<PortalAward>))]
[JsonSerializable(typeof(PortalMatchAwardsBundle))]
[JsonSerializable(typeof(Dictionary<string, List<PortalAward>>))]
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
[JsonSerializable(typeof(PortalNewsArticle))]
[JsonSerializable(typeof(List<PortalNewsArticle>))]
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
[JsonSerializable(typeof(StudentVerifyStatus))]
[JsonSerializable(typeof(StudentVerifySubmitRequestBody))]
[JsonSerializable(typeof(PortalBracketRound))]
[JsonSerializable(typeof(List<PortalBracketRound>))]
[JsonSerializable(typeof(PortalMapStatLeader))]
[JsonSerializable(typeof(List<PortalMapStatLeader>))]
[JsonSerializable(typeof(PortalMapOption))]
[JsonSerializable(typeof(List<PortalMapOption>))]
internal sealed partial class PortalApiJsonContext : JsonSerializerContext
{
}
