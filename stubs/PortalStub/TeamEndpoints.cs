// Portal stand-in for tests and dev runs: teams (create, manage, invite and join), tournament registration
// and image upload, with the captain-only, roster and closed-registration rules answered as error envelopes.
namespace PortalStub;

public sealed record TeamBody(string? Name, string? Tag, string? Logo, string? Contact);
public sealed record PasswordBody(string? Password);
public sealed record PlayerBody(string? PlayerId);
public sealed record RoleBody(string? MemberRole);

public static class TeamEndpoints
{
    private const int MaxMains = 5, MaxSubs = 2;

    public static void MapTeamEndpoints(this IEndpointRouteBuilder api, PortalState s)
    {
        api.MapPost("/upload/image", async (HttpContext ctx) =>
        {
            var file = await ReadImage(ctx.Request);
            var name = PortalState.Secret(8) + file.Ext;
            s.Uploads[name] = (file.Bytes, file.ContentType);
            return Env.Json(new { code = 200, msg = "success", url = "/uploads/" + name });
        });

        api.MapPost("/teams", (HttpContext ctx, TeamBody b) =>
        {
            var u = s.Me(ctx);
            if (u.TeamId != null) throw new PortalError(409, "你已在战队中");
            NeedSteamAndPhone(u);
            var t = new Team { Id = s.NewId(), InvitePassword = PortalState.Digits(6) };
            s.Apply(t, b);
            s.Teams.Add(t);
            (u.TeamId, u.Role) = (t.Id, "captain");
            return Env.Ok(s.TeamDetail(t, true));
        });
        api.MapGet("/teams/{id}", (HttpContext ctx, string id) => Env.Ok(s.TeamDetail(s.Captained(ctx, id).Team, true)));
        api.MapPut("/teams/{id}", (HttpContext ctx, string id, TeamBody b) =>
        {
            var t = s.Captained(ctx, id).Team;
            s.Apply(t, b);
            return Env.Ok(s.TeamDetail(t, true));
        });
        api.MapDelete("/teams/{id}", (HttpContext ctx, string id) =>
        {
            var t = s.Captained(ctx, id).Team;
            // Kept for the match history; gone from lists, members freed, open registrations withdrawn.
            t.Dissolved = true;
            foreach (var m in s.Members(t.Id).ToList()) (m.TeamId, m.Role) = (null, null);
            s.Registrations.RemoveAll(r => r.TeamId == t.Id && r.Status == "pending");
            return Env.Ok();
        });
        api.MapDelete("/teams/{id}/members/{playerId}", (HttpContext ctx, string id, string playerId) =>
        {
            var (t, me) = s.Captained(ctx, id);
            var m = s.Member(t, playerId);
            if (m == me) throw new PortalError(400, "不能移出自己");
            (m.TeamId, m.Role) = (null, null);
            return Env.Ok();
        });
        api.MapPost("/teams/{id}/transfer-captain", (HttpContext ctx, string id, PlayerBody b) =>
        {
            var (t, me) = s.Captained(ctx, id);
            var m = s.Member(t, b.PlayerId);
            if (m == me) throw new PortalError(400, "你已是队长");
            (m.Role, me.Role) = ("captain", "player");
            return Env.Ok();
        });
        api.MapPut("/teams/{id}/members/{playerId}/role", (HttpContext ctx, string id, string playerId, RoleBody b) =>
        {
            var t = s.Captained(ctx, id).Team;
            var m = s.Member(t, playerId);
            if (m.Role == "captain") throw new PortalError(400, "不能修改队长的身份");
            if (b.MemberRole is not ("player" or "sub")) throw new PortalError(400, "成员类型只能是首发或替补");
            if (m.Role != b.MemberRole && b.MemberRole == "player" && s.Members(t.Id).Count(x => x.Role == "player") >= MaxMains)
                throw new PortalError(400, "首发人数已满");
            if (m.Role != b.MemberRole && b.MemberRole == "sub" && s.Members(t.Id).Count(x => x.Role == "sub") >= MaxSubs)
                throw new PortalError(400, "替补人数已满");
            m.Role = b.MemberRole;
            return Env.Ok(s.TeamDetail(t, true));
        });

        api.MapPost("/public/teams/{id}/verify-invite", (string id, PasswordBody b) =>
            Env.Ok(new { valid = b.Password?.Trim() == s.LiveTeam(id).InvitePassword }));
        api.MapPost("/teams/{id}/join", (HttpContext ctx, string id, PasswordBody b) =>
        {
            var u = s.Me(ctx);
            var t = s.LiveTeam(id);
            if (u.TeamId == t.Id) return Env.Ok(s.TeamDetail(t, false));
            if (u.TeamId != null) throw new PortalError(409, "你已在其他战队中");
            NeedSteamAndPhone(u);
            if (b.Password?.Trim() != t.InvitePassword) throw new PortalError(400, "邀请口令错误");
            u.Role = s.Members(t.Id).Count(x => x.Role == "player") < MaxMains ? "player"
                : s.Members(t.Id).Count(x => x.Role == "sub") < MaxSubs ? "sub" : throw new PortalError(409, "战队人数已满");
            u.TeamId = t.Id;
            return Env.Ok(s.TeamDetail(t, false));
        });

        api.MapGet("/tournaments/{id}/registration", (HttpContext ctx, string id) =>
        {
            var u = s.Me(ctx);
            var r = s.Registrations.FirstOrDefault(x => x.TournamentId == s.Tour(id).Id && u.TeamId != null && x.TeamId == u.TeamId);
            return Env.Ok(r == null ? null : s.RegistrationJson(r));
        });
        api.MapPost("/tournaments/{id}/register", (HttpContext ctx, string id) =>
        {
            var u = s.Me(ctx);
            var t = s.Tour(id);
            if (u.TeamId == null) throw new PortalError(400, "请先创建或加入战队");
            if (u.Role != "captain") throw new PortalError(403, "仅队长可以报名");
            if (u.SteamId == null) throw new PortalError(400, "请先绑定 Steam 账号");
            if (u.Phone == null) throw new PortalError(400, "请先绑定手机号");
            if (!IsOpen(t)) throw new PortalError(400, "报名未开放或已截止");
            var r = s.Registrations.FirstOrDefault(x => x.TournamentId == t.Id && x.TeamId == u.TeamId);
            if (r?.Status is "pending" or "approved") throw new PortalError(409, "已报名，请勿重复提交");
            if (r == null) s.Registrations.Add(r = new Registration { Id = s.NewId(), TournamentId = t.Id, TeamId = u.TeamId });
            (r.Status, r.RejectReason, r.SubmittedAt) = ("pending", null, PortalState.Now);
            return Env.Ok(new { success = true, message = "报名已提交，等待审核", registration = s.RegistrationJson(r) });
        });
    }

    /// <summary>Open while the status is "registration", before the deadline and before the start.</summary>
    private static bool IsOpen(Tournament t) =>
        t.Status == "registration" && !(PortalState.Time(t.RegEnd) < DateTime.Now) && !(PortalState.Time(t.StartDate) <= DateTime.Now);

    private static void NeedSteamAndPhone(User u)
    {
        if (u.SteamId == null) throw new PortalError(400, "请先绑定 Steam 账号");
        if (u.Phone == null) throw new PortalError(400, "请先绑定手机号");
    }

    private static (Team Team, User Me) Captained(this PortalState s, HttpContext ctx, string id)
    {
        var u = s.Me(ctx);
        var t = s.LiveTeam(id);
        return u.TeamId == t.Id && u.Role == "captain" ? (t, u) : throw new PortalError(403, "仅队长可以管理战队");
    }

    private static User Member(this PortalState s, Team t, string? playerId) =>
        s.Members(t.Id).FirstOrDefault(x => x.Id == playerId) ?? throw new PortalError(404, "该队员不在战队中");

    private static void Apply(this PortalState s, Team t, TeamBody b)
    {
        var (name, tag) = (b.Name?.Trim() ?? "", b.Tag?.Trim() ?? "");
        if (name.Length == 0 || tag.Length == 0 || string.IsNullOrWhiteSpace(b.Contact)) throw new PortalError(400, "请填写战队名称、简称和联系方式");
        if (tag.Length > 5) throw new PortalError(400, "战队简称最多 5 个字符");
        if (s.Teams.Any(x => x != t && !x.Dissolved && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new PortalError(409, "战队名称已被使用");
        (t.Name, t.Tag, t.Contact) = (name, tag, b.Contact.Trim());
        if (!string.IsNullOrWhiteSpace(b.Logo)) t.Logo = b.Logo.Trim();
    }

    internal static async Task<(byte[] Bytes, string ContentType, string Ext)> ReadImage(HttpRequest req)
    {
        var file = req.HasFormContentType ? (await req.ReadFormAsync()).Files["file"] : null;
        if (file == null || file.Length == 0) throw new PortalError(400, "请选择要上传的文件");
        if (!file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) throw new PortalError(400, "仅支持图片文件");
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        return (ms.ToArray(), file.ContentType, Path.GetExtension(file.FileName).ToLowerInvariant());
    }
}
