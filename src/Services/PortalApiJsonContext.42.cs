/*
 * Registers every request body, response model and collection shape used against the portal API
 * with the System.Text.Json source generator, which fills in this partial class at compile time
 * with serialization metadata for each listed type. Callers pass the generated metadata, such as
 * the Default instance's typed properties, to JsonSerializer instead of relying on runtime
 * reflection. The grouped comments map each block of types to a section of the API. A type that
 * callers serialize or deserialize directly must appear here as its own root, including closed
 * generic collections like List<T> or Dictionary<string, List<PortalAward>>.
 */
using OpenSteam.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Services
{
    // The Web defaults give camelCase property names, case-insensitive property matching on read,
    // and numbers accepted when quoted as strings, so model property names in PascalCase still
    // line up with the portal's JSON. Each JsonSerializable attribute adds one generated metadata
    // property to the context, named after the type, so List<PortalAward> appears as
    // ListPortalAward. Types that are only reachable through properties of a listed type also get
    // metadata. Asking this context for a type that is neither listed nor reachable fails at
    // runtime, so a new model or collection shape needs its own attribute line before it can be
    // sent or parsed.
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
    // 详情页相关响应（B.3.1–B.3.3）
    [JsonSerializable(typeof(PortalTeamDetail))]
    [JsonSerializable(typeof(PortalPlayerSummary))]
    [JsonSerializable(typeof(PortalTournamentDetail))]
    [JsonSerializable(typeof(PortalTournamentStageSummary))]
    [JsonSerializable(typeof(List<PortalPlayerSummary>))]
    [JsonSerializable(typeof(List<PortalTournamentStageSummary>))]
    // 首页 bootstrap 响应（B.3.4）
    [JsonSerializable(typeof(PortalBootstrap))]
    [JsonSerializable(typeof(PortalBanner))]
    [JsonSerializable(typeof(PortalLiveChannel))]
    [JsonSerializable(typeof(List<PortalLiveChannel>))]
    [JsonSerializable(typeof(PortalTournamentSummary))]
    [JsonSerializable(typeof(PortalMatchSummary))]
    [JsonSerializable(typeof(List<PortalMatchSummary>))]
    // Stage-2 数据 / 直播视角（B.3.5）
    [JsonSerializable(typeof(PortalMatchMapSummary))]
    [JsonSerializable(typeof(List<PortalMatchMapSummary>))]
    [JsonSerializable(typeof(List<string>))]
    [JsonSerializable(typeof(PortalMatchLiveScore))]
    [JsonSerializable(typeof(PortalTeamStanding))]
    // 腾讯云 TRTC（B.3.8）
    [JsonSerializable(typeof(TrtcCredentials))]
    // Steam 身份绑定（B.3.9）
    [JsonSerializable(typeof(SteamIdentityVerifyRequestBody))]
    [JsonSerializable(typeof(SteamBindRequestBody))]
    [JsonSerializable(typeof(SteamIdentityVerifyResult))]
    // 比赛准入校验（B.3.10）
    [JsonSerializable(typeof(MatchPrepareVerifyRequestBody))]
    [JsonSerializable(typeof(MatchPrepareVerifyResult))]
    // 比赛机反作弊上报（B.3.11 / B.3.12）
    [JsonSerializable(typeof(IntegrityProbeReportBody))]
    [JsonSerializable(typeof(IntegrityProbeSignatureBundle))]
    [JsonSerializable(typeof(Dictionary<string, string>))]
    // BP 状态同步（B.3.15）
    [JsonSerializable(typeof(MatchConnectInfo))]
    [JsonSerializable(typeof(MatchBpState))]
    [JsonSerializable(typeof(MatchBpPresence))]
    [JsonSerializable(typeof(MatchBpCurrentStep))]
    [JsonSerializable(typeof(MatchBpPickedMap))]
    [JsonSerializable(typeof(List<MatchBpPickedMap>))]
    [JsonSerializable(typeof(MatchBpActionRequestBody))]
    [JsonSerializable(typeof(MatchBpPresenceRequestBody))]
    [JsonSerializable(typeof(MatchBpWsEnvelope))]
    // 赛后数据 / 奖项 / 玩家详情（B.3.16–B.3.18）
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
    // 奖金分配（B.3.3）
    [JsonSerializable(typeof(PortalPrizeBundle))]
    [JsonSerializable(typeof(PortalPrizePoolSummary))]
    [JsonSerializable(typeof(PortalPrizeTier))]
    [JsonSerializable(typeof(List<PortalPrizeTier>))]
    [JsonSerializable(typeof(PortalPrizeTierReward))]
    [JsonSerializable(typeof(List<PortalPrizeTierReward>))]
    [JsonSerializable(typeof(PortalPrizeWinner))]
    [JsonSerializable(typeof(List<PortalPrizeWinner>))]
    // 新闻（B.3.5）
    [JsonSerializable(typeof(PortalNewsArticle))]
    [JsonSerializable(typeof(List<PortalNewsArticle>))]
    // 我（B.3.6）
    [JsonSerializable(typeof(PortalMeRegistration))]
    [JsonSerializable(typeof(List<PortalMeRegistration>))]
    [JsonSerializable(typeof(PortalMeNotification))]
    [JsonSerializable(typeof(List<PortalMeNotification>))]
    [JsonSerializable(typeof(PortalMeReward))]
    [JsonSerializable(typeof(List<PortalMeReward>))]
    [JsonSerializable(typeof(PortalUpdateProfileRequestBody))]
    // 报名提交（B.3.6）
    [JsonSerializable(typeof(PortalRegistrationSubmitResult))]
    // 战队与邀请（B.3.7）
    [JsonSerializable(typeof(PortalCreateTeamRequestBody))]
    [JsonSerializable(typeof(PortalUpdateTeamRequestBody))]
    [JsonSerializable(typeof(PortalJoinTeamRequestBody))]
    [JsonSerializable(typeof(PortalVerifyInviteRequestBody))]
    [JsonSerializable(typeof(PortalVerifyInviteResult))]
    [JsonSerializable(typeof(PortalTransferCaptainRequestBody))]
    [JsonSerializable(typeof(PortalUpdateMemberRoleRequestBody))]
    // 学生验证（B.3.13 / B.3.14）
    [JsonSerializable(typeof(StudentVerifyStatus))]
    [JsonSerializable(typeof(StudentVerifySubmitRequestBody))]
    // 淘汰赛括图（B.3.4）
    [JsonSerializable(typeof(PortalBracketRound))]
    [JsonSerializable(typeof(List<PortalBracketRound>))]
    // 地图统计排行（B.3.16 详情页）
    [JsonSerializable(typeof(PortalMapStatLeader))]
    [JsonSerializable(typeof(List<PortalMapStatLeader>))]
    // Pick/Ban 地图列表
    [JsonSerializable(typeof(PortalMapOption))]
    [JsonSerializable(typeof(List<PortalMapOption>))]
    internal sealed partial class PortalApiJsonContext : JsonSerializerContext
    {
    }
}
