// Portal stand-in for tests and dev runs: TRTC room credentials and camera heartbeats for a signed-in player
// of the match, and the integrity probe (signature sets from the seed, reports kept in memory).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PortalStub;

/// <summary>The lists the client's integrity probe checks; seeded under "probeSignatures".</summary>
public sealed class ProbeSignatures
{
    public long Version { get; set; }
    public List<string>? ProcessBlacklist { get; set; } public List<string>? ProcessWhitelist { get; set; }
    public List<string>? ModuleBlacklist { get; set; } public List<string>? ModuleWhitelist { get; set; }
    public List<string>? WindowBlacklist { get; set; } public List<string>? WindowWhitelist { get; set; }
}

public sealed partial class PortalState
{
    public long TrtcSdkAppId { get; set; }
    /// <summary>Null when none are configured: the fetch is then refused.</summary>
    public ProbeSignatures? ProbeSignatures { get; set; }

    internal readonly byte[] TrtcKey = RandomNumberGenerator.GetBytes(32);
    internal readonly List<(string MatchId, string UserId, string At)> Heartbeats = [];
    internal readonly List<(string UserId, JsonElement Body)> ProbeReports = [];

    /// <summary>User ids of the camera heartbeats received for a match, oldest first.</summary>
    public List<string> CameraHeartbeats(string matchId) => Read(() => Heartbeats.Where(h => h.MatchId == matchId).Select(h => h.UserId).ToList());

    /// <summary>The integrity reports a user posted, oldest first.</summary>
    public List<JsonElement> ProbeReportsOf(string userId) => Read(() => ProbeReports.Where(r => r.UserId == userId).Select(r => r.Body).ToList());

    private T Read<T>(Func<T> f)
    {
        _gate.Wait();
        try { return f(); }
        finally { _gate.Release(); }
    }
}

public static class TrtcIntegrityEndpoints
{
    public static void MapTrtcIntegrityEndpoints(this IEndpointRouteBuilder api, PortalState s)
    {
        // One room per match; the user signature is an HMAC over app, room, user and expiry with the stand-in's key.
        api.MapGet("/matches/{id}/trtc/credentials", (HttpContext ctx, string id) =>
        {
            var (u, m) = s.PlayerOf(ctx, id);
            var (roomId, userId) = ("match_" + m.Id, "user_" + u.Id);
            var expire = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
            var mac = HMACSHA256.HashData(s.TrtcKey, Encoding.UTF8.GetBytes($"{s.TrtcSdkAppId}\n{roomId}\n{userId}\n{expire}"));
            return Env.Ok(new { sdkAppId = s.TrtcSdkAppId, roomId, userId, userSig = $"{expire}.{Convert.ToBase64String(mac)}" });
        });
        api.MapPost("/matches/{id}/camera/heartbeat", (HttpContext ctx, string id) =>
        {
            var (u, m) = s.PlayerOf(ctx, id);
            s.Heartbeats.Add((m.Id, u.Id, PortalState.Now));
            return Env.Ok();
        });

        api.MapGet("/me/integrity/probe-signatures", (HttpContext ctx) =>
        {
            s.Me(ctx);
            return Env.Ok(s.ProbeSignatures ?? throw new PortalError(404, "未配置探针特征"));
        });
        api.MapPost("/me/integrity/probe", (HttpContext ctx, JsonElement body) =>
        {
            s.ProbeReports.Add((s.Me(ctx).Id, body.Clone()));
            return Env.Ok();
        });
    }

    private static (User User, Match Match) PlayerOf(this PortalState s, HttpContext ctx, string id)
    {
        var u = s.Me(ctx);
        var m = s.MatchById(id);
        if (u.TeamId == null || (u.TeamId != m.TeamA && u.TeamId != m.TeamB)) throw new PortalError(403, "你不是本场比赛的选手");
        return (u, m);
    }
}
