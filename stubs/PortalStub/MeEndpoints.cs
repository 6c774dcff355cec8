// Portal stand-in for tests and dev runs: the signed-in user's endpoints (/api/v1/me...): profile, phone and
// Steam binding, my matches, registrations, notifications, rewards, and student verification with its uploads.
namespace PortalStub;

public sealed record PositionBody(string? Position);
public sealed record SteamBindBody(string? SteamId);
public sealed record StudentBody(string? IdCardImageKey, string? StudentCardImageKey, string? EducationLevel, string? SchoolName, string? StudentNo);

public static class MeEndpoints
{
    public static void MapMeEndpoints(this IEndpointRouteBuilder api, PortalState s)
    {
        var me = api.MapGroup("/me");

        me.MapGet("", (HttpContext ctx) => Env.Ok(s.Profile(s.Me(ctx))));
        me.MapPut("", (HttpContext ctx, PositionBody b) =>
        {
            var u = s.Me(ctx);
            u.Position = string.IsNullOrWhiteSpace(b.Position) ? null : b.Position.Trim();
            return Env.Ok(s.Profile(u));
        });

        me.MapPost("/phone/bind", (HttpContext ctx, PhoneCodeBody b) =>
        {
            var u = s.Me(ctx);
            var phone = AuthEndpoints.CheckPhone(b.Phone);
            if (s.Users.Any(x => x.Phone == phone && x != u)) throw new PortalError(409, "该手机号已绑定其他账号");
            s.UseSms(phone, b.Code);
            u.Phone = phone;
            return Env.Ok(s.Profile(u));
        });

        me.MapPost("/steam/bind", (HttpContext ctx, SteamBindBody b) =>
        {
            var u = s.Me(ctx);
            var steamId = AuthEndpoints.CheckSteamId(b.SteamId);
            if (u.SteamId != null && u.SteamId != steamId) throw new PortalError(409, "请先解绑当前 Steam 账号");
            if (s.Users.Any(x => x.SteamId == steamId && x != u)) throw new PortalError(409, "该 Steam 账号已绑定其他用户");
            u.SteamId = steamId;
            return Env.Ok();
        });
        me.MapPost("/steam/unbind", (HttpContext ctx) =>
        {
            var u = s.Me(ctx);
            if (u.SteamId != null) s.TrustedDevices.RemoveWhere(d => d.SteamId == u.SteamId);
            u.SteamId = null;
            return Env.Ok();
        });

        me.MapGet("/matches", (HttpContext ctx) => s.Me(ctx).TeamId is { } team
            ? Env.Ok(s.Matches.Where(m => m.TeamA == team || m.TeamB == team).OrderBy(m => m.StartTime).Select(s.MatchJson))
            : Env.Ok(Array.Empty<object>()));
        me.MapGet("/registrations", (HttpContext ctx) =>
            Env.Ok(s.Registrations.Where(r => r.TeamId == s.Me(ctx).TeamId).OrderByDescending(r => r.SubmittedAt).Select(s.RegistrationJson)));

        // Notices of my team's registrations and prizes.
        me.MapGet("/notifications", (HttpContext ctx) =>
        {
            var team = s.TeamOrNull(s.Me(ctx).TeamId);
            if (team == null) return Env.Ok(Array.Empty<object>());
            var regs = s.Registrations.Where(r => r.TeamId == team.Id).Select(r => (r.Id, t: s.Tour(r.TournamentId),
                title: r.Status switch { "approved" => "报名审核通过", "rejected" => "报名未通过审核", _ => "报名已提交，等待审核" },
                content: r.Status == "rejected" ? $"{team.Name} · 原因：{r.RejectReason}" : team.Name, time: r.SubmittedAt));
            var prizes = s.Winners().Where(w => w.TeamId == team.Id).Select(w => ($"prize-{w.T.Id}-{w.Tier.SortOrder}", t: w.T,
                title: $"恭喜获得{w.Tier.Place}", content: $"{team.Name} · {PortalState.RewardText(w.Tier)}", time: w.T.EndDate));
            return Env.Ok(regs.Concat(prizes).OrderByDescending(n => n.time).Select(n => new
            {
                id = n.Item1, teamId = team.Id, tournamentId = n.t.Id, tournamentName = n.t.Name, teamName = team.Name, teamLogoUrl = team.Logo,
                n.title, n.content, n.time
            }));
        });
        me.MapGet("/rewards", (HttpContext ctx) =>
        {
            var teamId = s.Me(ctx).TeamId;
            return Env.Ok(s.Winners().Where(w => teamId != null && w.TeamId == teamId).Select(w => new
            {
                winnerId = $"{w.T.Id}-{w.Tier.SortOrder}", title = $"{w.T.Name} · {w.Tier.Place}", detail = PortalState.RewardText(w.Tier),
                status = w.Paid ? "paid" : "pending", time = w.T.EndDate, tierName = w.Tier.Place, rankPosition = w.Tier.SortOrder.ToString(), teamId
            }));
        });

        me.MapGet("/student-verify", (HttpContext ctx) => Env.Ok(StudentJson(s.Me(ctx))));
        me.MapPost("/student-verify", (HttpContext ctx, StudentBody b) =>
        {
            var u = s.Me(ctx);
            if (u.StudentStatus is "pending") throw new PortalError(409, "认证审核中，请勿重复提交");
            if (u.StudentStatus is "approved") throw new PortalError(409, "已通过学生认证");
            bool Mine(string? key) => key != null && s.StudentDocs.TryGetValue(key, out var owner) && owner == u.Id;
            if (!Mine(b.IdCardImageKey) || !Mine(b.StudentCardImageKey)) throw new PortalError(400, "请先上传身份证和学生证照片");
            if (string.IsNullOrWhiteSpace(b.SchoolName) || string.IsNullOrWhiteSpace(b.StudentNo)) throw new PortalError(400, "请填写学校和学号");
            (u.StudentStatus, u.SchoolName, u.StudentNo, u.EducationLevel) = ("pending", b.SchoolName.Trim(), b.StudentNo.Trim(), b.EducationLevel?.Trim());
            (u.StudentSubmitTime, u.StudentRejectReason) = (PortalState.Now, null);
            return Env.Ok(StudentJson(u));
        });
        me.MapPost("/student-verify/documents", async (HttpContext ctx) =>
        {
            var u = s.Me(ctx);
            var file = await TeamEndpoints.ReadImage(ctx.Request);
            var key = "student/" + PortalState.Secret(8);
            s.StudentDocs[key] = u.Id;
            s.Uploads[key.Replace('/', '-')] = (file.Bytes, file.ContentType);
            return Env.Json(new { code = 200, msg = "success", storageKey = key });
        });
    }

    // The profile page opens the avatar as an absolute URL, so a media path gets the stand-in's base URL.
    internal static object Profile(this PortalState s, User u) => new
    {
        u.Id, u.Phone, u.Nickname, avatar = u.Avatar is ['/', ..] a ? s.Origin + a : u.Avatar, u.SteamId, steamAvatar = (string?)null, u.TeamId, u.Position,
        isCaptain = u.Role == "captain" && u.TeamId != null, studentStatus = u.StudentStatus, studentExpireAt = u.StudentExpireAt,
        studentRejectReason = u.StudentRejectReason, studentVerified = u.StudentStatus == "approved"
    };

    internal static object RegistrationJson(this PortalState s, Registration r)
    {
        var (t, team) = (s.Tour(r.TournamentId), s.TeamOrNull(r.TeamId));
        return new
        {
            r.Id, registrationId = r.Id, r.TournamentId, tournamentName = t.Name, r.TeamId, teamName = team?.Name, teamLogoUrl = team?.Logo,
            r.Status, registrationStatus = r.Status, r.RejectReason, r.SubmittedAt
        };
    }

    private static object StudentJson(User u) => new
    {
        status = u.StudentStatus, educationLevel = u.EducationLevel, schoolName = u.SchoolName, studentNo = u.StudentNo,
        expireAt = u.StudentExpireAt, rejectReason = u.StudentRejectReason, submitTime = u.StudentSubmitTime
    };
}
