// Portal stand-in for tests and dev runs: sign-in (/api/v1/auth/...): slider captcha made here, SMS codes
// written to the console and kept in PortalState, phone login, Steam device login and quick login, logout.
using System.Text.RegularExpressions;

namespace PortalStub;

public sealed record TrackPoint(int X, int Y, long T, string? Type);
public sealed record CaptchaTrack(int Left, List<TrackPoint>? TrackList);
public sealed record SmsBody(string? Phone, string? CaptchaId, CaptchaTrack? Captcha);
public sealed record PhoneCodeBody(string? Phone, string? Code);
public sealed record SteamDeviceBody(string? SteamId, string? DeviceId, string? Phone, string? Code);
public sealed record SteamQuickBody(string? SteamId, string? DeviceToken);

public static partial class AuthEndpoints
{
    private const int CaptchaW = 320, CaptchaH = 160, Piece = 44, Tolerance = 6;

    public static void MapAuthEndpoints(this IEndpointRouteBuilder api, PortalState s)
    {
        var a = api.MapGroup("/auth");

        // Background with a dimmed hole, and a full-height strip holding the piece at the strip's left edge:
        // the slider must carry the piece right by the hole's x.
        a.MapPost("/captcha/gen", () =>
        {
            var (x, y) = (Random.Shared.Next(90, CaptchaW - Piece - 8), Random.Shared.Next(10, CaptchaH - Piece - 10));
            var seed = (uint)Random.Shared.Next();
            bool In(int px, int py) => px >= x && px < x + Piece && py >= y && py < y + Piece;
            bool Edge(int px, int py) => In(px, py) && (px < x + 2 || px >= x + Piece - 2 || py < y + 2 || py >= y + Piece - 2);
            uint Dim(uint c) => (c >> 1 & 0x7F7F7F00) | 0xFF;
            var bg = Png.Encode(CaptchaW, CaptchaH, (px, py) =>
                Edge(px, py) ? 0xFFFFFFC0 : In(px, py) ? Dim(Png.Shade(seed, px, py, CaptchaW, CaptchaH)) : Png.Shade(seed, px, py, CaptchaW, CaptchaH));
            var piece = Png.Encode(Piece, CaptchaH, (px, py) =>
                Edge(px + x, py) ? 0xFFFFFFFF : In(px + x, py) ? Png.Shade(seed, px + x, py, CaptchaW, CaptchaH) : 0);
            var id = PortalState.Secret();
            s.Captchas[id] = (x, DateTime.UtcNow.AddMinutes(2));
            return Env.Ok(new
            {
                id, type = "SLIDER",
                backgroundImage = "data:image/png;base64," + Convert.ToBase64String(bg),
                templateImage = "data:image/png;base64," + Convert.ToBase64String(piece),
                backgroundImageWidth = CaptchaW, backgroundImageHeight = CaptchaH, templateImageWidth = Piece, templateImageHeight = CaptchaH
            });
        });

        a.MapPost("/sms/send", (SmsBody b) =>
        {
            var phone = CheckPhone(b.Phone);
            if (string.IsNullOrWhiteSpace(b.CaptchaId) || !s.Captchas.Remove(b.CaptchaId, out var c))
                throw new PortalError(400, "请先完成滑块验证");
            if (c.Until < DateTime.UtcNow) throw new PortalError(400, "滑块验证已过期，请刷新");
            // The track's last point is where the piece was let go; a captcha serves one try.
            var x = b.Captcha?.TrackList?.LastOrDefault()?.X ?? b.Captcha?.Left ?? -1;
            if (Math.Abs(x - c.X) > Tolerance) throw new PortalError(400, "滑块验证未通过，请重试");
            var code = PortalState.Digits(6);
            s.Sms[phone] = (code, DateTime.UtcNow.AddMinutes(5));
            Console.WriteLine($"[portal-stub] SMS code for {phone}: {code}");
            return Env.Ok();
        });

        a.MapPost("/login", (PhoneCodeBody b) =>
        {
            var phone = CheckPhone(b.Phone);
            s.UseSms(phone, b.Code);
            var u = s.Users.FirstOrDefault(x => x.Phone == phone) ?? s.AddUser(phone);
            return Env.Ok(s.LoginResult(u));
        });

        a.MapPost("/steam/quick", (SteamQuickBody b) =>
        {
            var u = b.DeviceToken is { } t && s.DeviceTokens.TryGetValue(t, out var sid) && sid == b.SteamId
                ? s.Users.FirstOrDefault(x => x.SteamId == sid) : null;
            return Env.Ok(s.LoginResult(u ?? throw new PortalError(401, "设备凭据无效，请重新登录")));
        });

        a.MapPost("/steam/device/begin", (SteamDeviceBody b) =>
        {
            var steamId = CheckSteamId(b.SteamId);
            var u = s.Users.FirstOrDefault(x => x.SteamId == steamId);
            if (u != null && b.DeviceId != null && s.TrustedDevices.Contains((steamId, b.DeviceId)))
                return Env.Ok(new { status = "trusted", token = s.IssueToken(u), user = s.Profile(u), deviceToken = s.IssueDeviceToken(steamId), maskedPhone = Mask(u.Phone) });
            return Env.Ok(new { status = "sms_required", token = (string?)null, user = (object?)null, deviceToken = (string?)null, maskedPhone = Mask(u?.Phone) });
        });

        // The SMS code proves the phone; the Steam account joins the phone's user (or a new one) and the device is trusted.
        a.MapPost("/steam/device/confirm", (SteamDeviceBody b) =>
        {
            var steamId = CheckSteamId(b.SteamId);
            var phone = CheckPhone(b.Phone);
            var bySteam = s.Users.FirstOrDefault(x => x.SteamId == steamId);
            var byPhone = s.Users.FirstOrDefault(x => x.Phone == phone);
            if (bySteam?.Phone is { } bound && bound != phone) throw new PortalError(400, "手机号与该 Steam 账号绑定的手机号不一致");
            if (bySteam == null && byPhone?.SteamId is { } other && other != steamId) throw new PortalError(409, "该手机号已绑定其他 Steam 账号");
            s.UseSms(phone, b.Code);
            var u = bySteam ?? byPhone ?? s.AddUser(phone);
            u.Phone ??= phone;
            u.SteamId = steamId;
            if (!string.IsNullOrWhiteSpace(b.DeviceId)) s.TrustedDevices.Add((steamId, b.DeviceId));
            return Env.Ok(new { status = "trusted", token = s.IssueToken(u), user = s.Profile(u), deviceToken = s.IssueDeviceToken(steamId), maskedPhone = Mask(u.Phone) });
        });

        a.MapPost("/logout", (HttpContext ctx) =>
        {
            s.Me(ctx);
            s.Tokens.Remove(PortalState.Bearer(ctx));
            return Env.Ok();
        });
    }

    [GeneratedRegex(@"^1\d{10}$")] private static partial Regex PhoneRx();
    [GeneratedRegex(@"^\d{17}$")] private static partial Regex SteamRx();

    internal static string CheckPhone(string? phone) =>
        phone?.Trim() is { } p && PhoneRx().IsMatch(p) ? p : throw new PortalError(400, "手机号格式不正确");
    internal static string CheckSteamId(string? steamId) =>
        steamId?.Trim() is { } v && SteamRx().IsMatch(v) ? v : throw new PortalError(400, "SteamID 格式不正确");
    private static string? Mask(string? phone) => phone is { Length: 11 } ? phone[..3] + "****" + phone[7..] : null;

    /// <summary>Checks and spends the code last sent to the phone.</summary>
    internal static void UseSms(this PortalState s, string phone, string? code)
    {
        if (!s.Sms.TryGetValue(phone, out var sent) || sent.Code != code?.Trim() || sent.Until < DateTime.UtcNow)
            throw new PortalError(400, "验证码错误或已过期");
        s.Sms.Remove(phone);
    }

    internal static User AddUser(this PortalState s, string phone)
    {
        var u = new User { Id = s.NewId(), Phone = phone, Nickname = "玩家" + phone[^4..], Avatar = "/media/avatar-" + phone[^4..] + ".png" };
        s.Users.Add(u);
        return u;
    }

    internal static string IssueDeviceToken(this PortalState s, string steamId)
    {
        var t = PortalState.Secret();
        s.DeviceTokens[t] = steamId;
        return t;
    }

    internal static object LoginResult(this PortalState s, User u) =>
        new { token = s.IssueToken(u), user = s.Profile(u), deviceToken = u.SteamId == null ? null : s.IssueDeviceToken(u.SteamId) };
}
