/*
 * Declares a compile-time System.Text.Json serializer context whose metadata the source generator
 * builds for the login, Steam account, team, tournament, match BP, statistics, prize, news,
 * personal-center, student verification and bracket payload types. Each JsonSerializable attribute
 * tells the generator to emit type info for that type, and for types reachable through its
 * properties, into the generated half of this partial class. Callers hand the context or one of
 * its generated per-type properties to JsonSerializer, so these types are read and written from
 * prebuilt metadata rather than by runtime reflection. A payload type that is neither listed nor
 * reachable from a listed type has no metadata here, so a new request or response shape needs its
 * own attribute. Closed generic shapes such as List<T> or Dictionary<string, T> are registered
 * separately when they are serialized as top-level values.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using OpenSteam.Models;

namespace OpenSteam.Services;

// JsonSerializerDefaults.Web makes every registered type use camelCase property names when
// writing, match property names without regard to case when reading, and accept numbers written as
// JSON strings. For example, a C# property UserId is written as userId, and an incoming "USERID"
// or "userid" still binds to it. A type that needs different names must set them on its own
// properties, because these options apply to the whole context. The class must stay partial and
// derive from JsonSerializerContext, because the generator supplies its constructors, the static
// Default instance and one JsonTypeInfo property per registered type.
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]

// Auth
[JsonSerializable(typeof(PortalLoginResponse))]
[JsonSerializable(typeof(PortalUserProfile))]
[JsonSerializable(typeof(CaptchaGenData))]
[JsonSerializable(typeof(SmsSendRequestBody))]
[JsonSerializable(typeof(PortalLoginRequestBody))]

// Steam 授权 / 扫码 / 设备确认 / 绑定手机
[JsonSerializable(typeof(SteamLoginBeginDto))]
[JsonSerializable(typeof(SteamLoginCompleteRequestBody))]
[JsonSerializable(typeof(SteamLoginPollDto))]
[JsonSerializable(typeof(SteamQuickLoginRequestBody))]
[JsonSerializable(typeof(SteamDeviceBeginRequestBody))]
[JsonSerializable(typeof(SteamDeviceConfirmRequestBody))]
[JsonSerializable(typeof(SteamDeviceLoginDto))]
[JsonSerializable(typeof(BindPhoneRequestBody))]

// Team detail
[JsonSerializable(typeof(PortalTeamDetail))]
[JsonSerializable(typeof(PortalPlayerSummary))]

// Tournament detail
[JsonSerializable(typeof(PortalTournamentDetail))]
[JsonSerializable(typeof(PortalTournamentStageSummary))]
[JsonSerializable(typeof(List<PortalPlayerSummary>))]
[JsonSerializable(typeof(List<PortalTournamentStageSummary>))]

// Bootstrap (home page)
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

// 选手绑定 / 比赛身份校验
[JsonSerializable(typeof(SteamIdentityVerifyRequestBody))]
[JsonSerializable(typeof(SteamBindRequestBody))]
[JsonSerializable(typeof(SteamIdentityVerifyResult))]
[JsonSerializable(typeof(MatchPrepareVerifyRequestBody))]
[JsonSerializable(typeof(MatchPrepareVerifyResult))]
// 环境完整性探针 + 签名
[JsonSerializable(typeof(IntegrityProbeReportBody))]
[JsonSerializable(typeof(IntegrityProbeSignatureBundle))]
[JsonSerializable(typeof(Dictionary<string, string>))]
[JsonSerializable(typeof(MatchConnectInfo))]

// BP 系统
[JsonSerializable(typeof(MatchBpState))]
[JsonSerializable(typeof(MatchBpPresence))]
[JsonSerializable(typeof(MatchBpCurrentStep))]
[JsonSerializable(typeof(MatchBpPickedMap))]
[JsonSerializable(typeof(List<MatchBpPickedMap>))]
[JsonSerializable(typeof(MatchBpActionRequestBody))]
[JsonSerializable(typeof(MatchBpPresenceRequestBody))]
[JsonSerializable(typeof(MatchBpWsEnvelope))]

// 选手赛后明细 / 赛季统计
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
// 赛事奖池
[JsonSerializable(typeof(PortalPrizeBundle))]
[JsonSerializable(typeof(PortalPrizePoolSummary))]
[JsonSerializable(typeof(PortalPrizeTier))]
[JsonSerializable(typeof(List<PortalPrizeTier>))]
[JsonSerializable(typeof(PortalPrizeTierReward))]
[JsonSerializable(typeof(List<PortalPrizeTierReward>))]
[JsonSerializable(typeof(PortalPrizeWinner))]
[JsonSerializable(typeof(List<PortalPrizeWinner>))]

// 资讯
[JsonSerializable(typeof(PortalNewsArticle))]
[JsonSerializable(typeof(List<PortalNewsArticle>))]

// 个人中心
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

// 学生认证
[JsonSerializable(typeof(StudentVerifyStatus))]
[JsonSerializable(typeof(StudentVerifySubmitRequestBody))]

// 赛事对阵图 / 地图数据查询
[JsonSerializable(typeof(PortalBracketRound))]
[JsonSerializable(typeof(List<PortalBracketRound>))]
[JsonSerializable(typeof(PortalMapStatLeader))]
[JsonSerializable(typeof(List<PortalMapStatLeader>))]
[JsonSerializable(typeof(PortalMapOption))]
[JsonSerializable(typeof(List<PortalMapOption>))]
    internal sealed partial class PortalApiJsonContext : JsonSerializerContext
    {
    }
