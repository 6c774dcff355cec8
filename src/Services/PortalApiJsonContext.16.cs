/*
 * Declares a System.Text.Json serializer context whose body is produced by the source generator
 * for the models listed below. At build time the generator fills in this partial class with
 * JsonTypeInfo metadata for each listed type and for the types reachable through their properties.
 * That metadata is exposed through a static Default instance. Callers pass it to JsonSerializer or
 * to the System.Net.Http.Json extensions, so serialization does not rely on runtime reflection.
 * All of these payloads share the one options set fixed by the attribute, which keeps naming and
 * number handling the same across every request body, response model and collection here.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using OpenSteam.Models;

using System.Text.Json.Serialization.Metadata;
using Microsoft.UI.Dispatching;

namespace OpenSteam.Services
{
    // JsonSerializerDefaults.Web writes property names in camelCase, matches names
    // case-insensitively when reading, and accepts numbers sent as JSON strings. Changing it
    // changes the wire format of every type below at once. Each entry becomes a property on
    // Default named after its type, so List<PortalPlayerSummary> is reached as
    // Default.ListPortalPlayerSummary and Dictionary<string, string> as
    // Default.DictionaryStringString. A type with no generated metadata here cannot be serialized
    // through this context, so any new payload type must be added to this list. The class stays
    // partial because the generator supplies its members.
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
    internal sealed partial class PortalApiJsonContext : JsonSerializerContext;
}
