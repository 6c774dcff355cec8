/*
 * Wraps a portal's REST API. Each public method turns its arguments into a path, an optional query
 * string and an optional JSON body, then passes them to a few private helpers that send the
 * request on one shared HttpClient. A non-success HTTP status throws with the status number and
 * the raw body. Otherwise the body is read as an envelope: its integer "code" must be 200, its
 * "msg" gives the error text, and its "data" holds the payload. Calls that need a signed-in user
 * send the portal access token as a Bearer header, and callers pass the base URL on every call.
 * The two upload methods and GetMatchBpAsync build their requests by hand, because the uploads
 * read fields beside "data" and GetMatchBpAsync returns null for an empty payload.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// JALVAVO 门户 API 客户端。
/// </summary>
internal sealed class JalvavoPortalApiClient
{
    /// <summary>
    /// Static, so every instance and every call shares one client, built once with a 20-second
    /// span. The methods below dispose their own requests and responses but never this client.
    /// </summary>
    private static readonly HttpClient SharedHttp = DirectHttp.Create(TimeSpan.FromSeconds(20));

    /// <summary>
    /// POST with no body and no token; the captcha type is fixed in the query string, and the
    /// envelope's data comes back as CaptchaGenData.
    /// </summary>
    public Task<CaptchaGenData> GenerateSliderCaptchaAsync(string apiBaseUrl, CancellationToken cancellationToken = default)
        => PostAsync<CaptchaGenData>(apiBaseUrl, "/api/v1/auth/captcha/gen?type=SLIDER", null, null, cancellationToken);

    public Task SendSmsAsync(
        string apiBaseUrl,
        string phone,
        SmsCaptchaPayload? captcha = null,
        CancellationToken cancellationToken = default)
    {
        // When captcha is null, both captcha fields in the body are null, so one request shape
        // covers sends with and without a solved captcha.
        var body = new SmsSendRequestBody
        {
            Phone = phone,
            CaptchaId = captcha?.CaptchaId,
            Captcha = captcha?.Captcha
        };
        // Void POST: the envelope's code is checked and data is ignored, so a success reply with
        // no data still completes normally.
        return PostVoidAsync(apiBaseUrl, "/api/v1/auth/sms/send", body, null, cancellationToken);
    }

    public Task<PortalLoginResponse> LoginAsync(
        string apiBaseUrl,
        string phone,
        string code,
        CancellationToken cancellationToken = default)
    {
        // Sent without an Authorization header because the token argument is null. A reply whose
        // data is missing or null throws "响应数据为空" instead of returning null.
        return PostAsync<PortalLoginResponse>(
            apiBaseUrl,
            "/api/v1/auth/login",
            new PortalLoginRequestBody { Phone = phone, Code = code },
            null,
            cancellationToken);
    }

    public Task<SteamLoginBeginDto> BeginSteamLoginAsync(string apiBaseUrl, CancellationToken cancellationToken = default)
    {
        // Public GET with no token; the envelope's data is deserialized as SteamLoginBeginDto.
        return GetAsync<SteamLoginBeginDto>(apiBaseUrl, "/api/v1/auth/steam/begin", null, cancellationToken);
    }

    public Task<SteamLoginPollDto> PollSteamLoginAsync(string apiBaseUrl, string ticket, CancellationToken cancellationToken = default)
    {
        // The ticket goes through Uri.EscapeDataString so that characters such as '+' or '&'
        // cannot split the query string; for example "a+b&c" is sent as "a%2Bb%26c".
        return GetAsync<SteamLoginPollDto>(
            apiBaseUrl,
            $"/api/v1/auth/steam/poll?ticket={Uri.EscapeDataString(ticket)}",
            null,
            cancellationToken);
    }

    public Task<PortalLoginResponse> QuickSteamLoginAsync(
        string apiBaseUrl,
        string steamId,
        string deviceToken,
        CancellationToken cancellationToken = default)
    {
        // Both identifiers travel in the JSON body, not the URL, and no bearer header is sent.
        return PostAsync<PortalLoginResponse>(
            apiBaseUrl,
            "/api/v1/auth/steam/quick",
            new SteamQuickLoginRequestBody { SteamId = steamId, DeviceToken = deviceToken },
            null,
            cancellationToken);
    }

    /// <summary>检测 Steam 设备绑定。</summary>
    public Task<SteamDeviceLoginDto> BeginSteamDeviceLoginAsync(
        string apiBaseUrl,
        string steamId,
        string? deviceId,
        CancellationToken cancellationToken = default)
    {
        // deviceId may be null and is passed into the body unchanged; SendAsync serializes this
        // body through its SteamDeviceBeginRequestBody case.
        return PostAsync<SteamDeviceLoginDto>(
            apiBaseUrl,
            "/api/v1/auth/steam/device/begin",
            new SteamDeviceBeginRequestBody { SteamId = steamId, DeviceId = deviceId },
            null,
            cancellationToken);
    }

    /// <summary>用手机号与验证码确认 Steam 设备登录。</summary>
    public Task<SteamDeviceLoginDto> ConfirmSteamDeviceLoginAsync(
        string apiBaseUrl,
        string steamId,
        string? deviceId,
        string phone,
        string code,
        CancellationToken cancellationToken = default)
    {
        // Sends the same SteamId and DeviceId as the begin call plus the phone and SMS code. Both
        // calls return SteamDeviceLoginDto from the envelope's data.
        return PostAsync<SteamDeviceLoginDto>(
            apiBaseUrl,
            "/api/v1/auth/steam/device/confirm",
            new SteamDeviceConfirmRequestBody
            {
                SteamId = steamId,
                DeviceId = deviceId,
                Phone = phone,
                Code = code
            },
            null,
            cancellationToken);
    }

    public Task<PortalUserProfile> GetProfileAsync(string apiBaseUrl, string portalAccessToken, CancellationToken cancellationToken = default)
    {
        // If the token is null or blank, GetAsync leaves out the Authorization header instead of
        // throwing, and the request is sent unauthenticated.
        return GetAsync<PortalUserProfile>(apiBaseUrl, "/api/v1/me", portalAccessToken, cancellationToken);
    }

    public Task LogoutAsync(string apiBaseUrl, string portalAccessToken, CancellationToken cancellationToken = default)
    {
        // POST with a null body: no Content is attached, and only the envelope code decides
        // success.
        return PostVoidAsync(apiBaseUrl, "/api/v1/auth/logout", null, portalAccessToken, cancellationToken);
    }

    public Task<PortalUserProfile> BindPhoneAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string phone,
        string code,
        CancellationToken cancellationToken = default)
    {
        // Returns the profile from the envelope's data after binding, so the caller can refresh
        // its copy without a separate GetProfileAsync call.
        return PostAsync<PortalUserProfile>(
            apiBaseUrl,
            "/api/v1/me/phone/bind",
            new BindPhoneRequestBody { Phone = phone, Code = code },
            portalAccessToken,
            cancellationToken);
    }

    public Task<PortalBootstrap> GetBootstrapAsync(
        string apiBaseUrl,
        CancellationToken cancellationToken = default)
    {
        // Public GET with no token, deserialized as PortalBootstrap through the source-generated
        // context.
        return GetAsync<PortalBootstrap>(
            apiBaseUrl,
            "/api/v1/public/bootstrap",
            null,
            cancellationToken);
    }

    public Task<List<PortalMatchSummary>> GetMyMatchesAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // The list is deserialized from data. A null or missing data field throws in
        // DeserializeData rather than giving an empty list.
        return GetAsync<List<PortalMatchSummary>>(apiBaseUrl, "/api/v1/me/matches", portalAccessToken, cancellationToken);
    }

    public async Task<PortalMatchSummary?> GetMyMatchAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string matchId,
        CancellationToken cancellationToken = default)
    {
        // Fetches the user's whole match list and filters it locally, so each lookup costs one
        // full list request.
        var matches = await GetMyMatchesAsync(apiBaseUrl, portalAccessToken, cancellationToken);
        // Ids are compared ordinally and ignore case, so "AB12" matches "ab12". The first match
        // wins if several share an id, and the result is null when none match.
        return matches.FirstOrDefault(match => string.Equals(match.Id, matchId, StringComparison.OrdinalIgnoreCase));
    }

    public Task<PortalTeamDetail> GetPublicTeamAsync(
        string apiBaseUrl,
        string teamId,
        CancellationToken cancellationToken = default)
    {
        // teamId is put into the path as given, so it is expected to be a plain path segment.
        return GetAsync<PortalTeamDetail>(apiBaseUrl, $"/api/v1/public/teams/{teamId}", null, cancellationToken);
    }

    public Task<List<PortalTeamStanding>> ListPublicTeamsAsync(
        string apiBaseUrl,
        CancellationToken cancellationToken = default)
    {
        // Public GET with no token and no paging parameters; the list in data is returned as
        // deserialized.
        return GetAsync<List<PortalTeamStanding>>(apiBaseUrl, "/api/v1/public/teams", null, cancellationToken);
    }

    public Task<PortalTeamDetail> GetManagedTeamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        CancellationToken cancellationToken = default)
    {
        // Same path shape as the public team read but without the "/public" prefix, and it carries
        // the token.
        return GetAsync<PortalTeamDetail>(apiBaseUrl, $"/api/v1/teams/{teamId}", portalAccessToken, cancellationToken);
    }

    public Task<PortalTeamDetail> CreateTeamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        PortalCreateTeamRequestBody request,
        CancellationToken cancellationToken = default)
    {
        // The caller-built request is serialized by the PortalCreateTeamRequestBody case in
        // SendAsync.
        return PostAsync<PortalTeamDetail>(apiBaseUrl, "/api/v1/teams", request, portalAccessToken, cancellationToken);
    }

    public Task<PortalTeamDetail> UpdateTeamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        PortalUpdateTeamRequestBody request,
        CancellationToken cancellationToken = default)
    {
        // PUT through SendAsync; the updated team detail is read from the envelope's data.
        return PutAsync<PortalTeamDetail>(apiBaseUrl, $"/api/v1/teams/{teamId}", request, portalAccessToken, cancellationToken);
    }

    public Task KickMemberAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        string playerId,
        CancellationToken cancellationToken = default)
    {
        // DELETE with no body; only the envelope code is checked, and both ids go into the path as
        // given.
        return DeleteVoidAsync(apiBaseUrl, $"/api/v1/teams/{teamId}/members/{playerId}", portalAccessToken, cancellationToken);
    }

    public Task TransferCaptainAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        string playerId,
        CancellationToken cancellationToken = default)
    {
        // The new captain's player id travels in the JSON body, while the team id is part of the
        // path.
        return PostVoidAsync(
            apiBaseUrl,
            $"/api/v1/teams/{teamId}/transfer-captain",
            new PortalTransferCaptainRequestBody { PlayerId = playerId },
            portalAccessToken,
            cancellationToken);
    }

    public Task<PortalTeamDetail> UpdateMemberRoleAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        string playerId,
        string memberRole,
        CancellationToken cancellationToken = default)
    {
        // PUT whose body holds only the role string; the reply is the team detail after the
        // change.
        return PutAsync<PortalTeamDetail>(
            apiBaseUrl,
            $"/api/v1/teams/{teamId}/members/{playerId}/role",
            new PortalUpdateMemberRoleRequestBody { MemberRole = memberRole },
            portalAccessToken,
            cancellationToken);
    }

    public Task DissolveTeamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        CancellationToken cancellationToken = default)
    {
        // DELETE of the whole team resource; like KickMemberAsync it returns nothing beyond
        // success or an exception.
        return DeleteVoidAsync(apiBaseUrl, $"/api/v1/teams/{teamId}", portalAccessToken, cancellationToken);
    }

    public async Task<string> UploadImageAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string filePath,
        CancellationToken cancellationToken = default)
    {
        // Both arguments are checked before any file or network access, so a blank path or base
        // URL throws ArgumentException at once.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        var baseUrl = apiBaseUrl.TrimEnd('/');

        using var content = new MultipartFormDataContent();
        // File.OpenRead throws for a missing or unreadable file before any request is sent. The
        // stream stays open until the method returns, which covers the whole send.
        await using var stream = File.OpenRead(filePath);
        var fileContent = new StreamContent(stream);
        var fileName = Path.GetFileName(filePath);
        // The part's Content-Type comes only from the file extension, not from the file's bytes.
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(GuessImageContentType(fileName));
        // The server receives the file under the form field name "file", with the original file
        // name and without its directory.
        content.Add(fileContent, "file", fileName);

        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/api/v1/upload/image")
        {
            Content = content
        };
        // The token is optional here, unlike in UploadStudentVerifyDocumentAsync; a blank token
        // sends the upload with no Authorization header.
        if (!string.IsNullOrWhiteSpace(portalAccessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", portalAccessToken.Trim());
        }

        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            // The raw response body is included in the message so that server error text reaches
            // the caller.
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{body}");
        }

        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        // A reply whose "code" property is missing or not 200 is treated as a failure even when
        // the HTTP status was a success.
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            // Uses the server's "msg" when present, otherwise the fixed "图片上传失败" text.
            throw new InvalidOperationException(msg ?? "图片上传失败");
        }

        // The URL is read from a top-level "url" property, not from "data", and it must be a JSON
        // string; a number or object is rejected.
        if (!root.TryGetProperty("url", out var urlEl) || urlEl.ValueKind != JsonValueKind.String)
        {
            throw new InvalidOperationException("图片上传失败");
        }

        // GetString on an element already checked to be a string yields the stored URL text.
        return urlEl.GetString() ?? throw new InvalidOperationException("图片上传失败");
    }

    public Task<PortalTeamDetail> JoinTeamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string teamId,
        string? password,
        CancellationToken cancellationToken = default)
    {
        // password may be null and is sent in the body as is; the reply is the team detail after
        // joining.
        return PostAsync<PortalTeamDetail>(
            apiBaseUrl,
            $"/api/v1/teams/{teamId}/join",
            new PortalJoinTeamRequestBody { Password = password },
            portalAccessToken,
            cancellationToken);
    }

    public Task<PortalVerifyInviteResult> VerifyTeamInviteAsync(
        string apiBaseUrl,
        string teamId,
        string? password,
        CancellationToken cancellationToken = default)
    {
        // Public call with no token: the team id and password are checked without a signed-in
        // user.
        return PostAsync<PortalVerifyInviteResult>(
            apiBaseUrl,
            $"/api/v1/public/teams/{teamId}/verify-invite",
            new PortalVerifyInviteRequestBody { Password = password },
            null,
            cancellationToken);
    }

    public Task<StudentVerifyStatus> GetStudentVerifyStatusAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // GET and SubmitStudentVerifyAsync share this path; both return StudentVerifyStatus from
        // data.
        return GetAsync<StudentVerifyStatus>(
            apiBaseUrl,
            "/api/v1/me/student-verify",
            portalAccessToken,
            cancellationToken);
    }

    public Task<StudentVerifyStatus> SubmitStudentVerifyAsync(
        string apiBaseUrl,
        string portalAccessToken,
        StudentVerifySubmitRequestBody request,
        CancellationToken cancellationToken = default)
    {
        // POST of the caller-built request, serialized by the StudentVerifySubmitRequestBody case
        // in SendAsync.
        return PostAsync<StudentVerifyStatus>(
            apiBaseUrl,
            "/api/v1/me/student-verify",
            request,
            portalAccessToken,
            cancellationToken);
    }

    public async Task<string> UploadStudentVerifyDocumentAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string filePath,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);
        var baseUrl = apiBaseUrl.TrimEnd('/');

        using var content = new MultipartFormDataContent();
        await using var stream = File.OpenRead(filePath);
        var fileContent = new StreamContent(stream);
        var fileName = Path.GetFileName(filePath);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(GuessImageContentType(fileName));
        content.Add(fileContent, "file", fileName);

        // Same multipart layout as UploadImageAsync, including field "file" and an extension-based
        // content type, but posted to the student document endpoint.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/api/v1/me/student-verify/documents")
        {
            Content = content
        };
        // The Authorization header is always set here, and Trim on a null token throws
        // NullReferenceException before anything is sent.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", portalAccessToken.Trim());

        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{body}");
        }

        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            // The fallback text is "未知错误", not the image-upload message.
            throw new InvalidOperationException(msg ?? "未知错误");
        }

        // The result is a top-level "storageKey" string rather than a URL, and a missing or
        // non-string value is treated as a failed upload.
        if (!root.TryGetProperty("storageKey", out var key) || key.ValueKind != JsonValueKind.String)
        {
            throw new InvalidOperationException("证件上传失败");
        }

        return key.GetString() ?? throw new InvalidOperationException("证件上传失败");
    }

    /// <summary>
    /// Maps an extension to a MIME type for the upload parts; all three callers use it.
    /// </summary>
    private static string GuessImageContentType(string fileName)
    {
        // The extension is lower-cased first, so "photo.PNG" gives "image/png". ".jpg", ".bmp",
        // and names with no extension (where GetExtension returns "") all fall to "image/jpeg".
        return Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            _ => "image/jpeg"
        };
    }

    public Task<PortalMatchSummary?> GetPublicMatchAsync(
        string apiBaseUrl,
        string matchId,
        CancellationToken cancellationToken = default)
    {
        // Although the return type is nullable, GetAsync throws when data is missing or null, so
        // this task does not complete with null from that case.
        return GetAsync<PortalMatchSummary>(apiBaseUrl, $"/api/v1/public/matches/{matchId}", null, cancellationToken);
    }

    public Task<PortalTournamentDetail?> GetPublicTournamentAsync(
        string apiBaseUrl,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Public tournament detail. As with GetPublicMatchAsync, an empty data field raises an
        // exception rather than producing null.
        return GetAsync<PortalTournamentDetail>(apiBaseUrl, $"/api/v1/public/tournaments/{tournamentId}", null, cancellationToken);
    }

    public Task<List<PortalMatchPlayerStat>> GetMatchPlayerStatsAsync(
        string apiBaseUrl,
        string matchId,
        CancellationToken cancellationToken = default)
    {
        // Per-player statistics for one match, returned as the list inside data.
        return GetAsync<List<PortalMatchPlayerStat>>(apiBaseUrl, $"/api/v1/public/matches/{matchId}/match-stats", null, cancellationToken);
    }

    public Task<List<PortalMatchMapStat>> GetMatchMapStatsAsync(
        string apiBaseUrl,
        string matchId,
        CancellationToken cancellationToken = default)
    {
        // Per-map statistics for the same match id, with the same public, token-free access.
        return GetAsync<List<PortalMatchMapStat>>(apiBaseUrl, $"/api/v1/public/matches/{matchId}/map-stats", null, cancellationToken);
    }

    public Task<PortalMatchAwardsBundle?> GetMatchAwardsAsync(
        string apiBaseUrl,
        string matchId,
        CancellationToken cancellationToken = default)
    {
        // Award bundle for a match; a missing data field throws in DeserializeData.
        return GetAsync<PortalMatchAwardsBundle>(apiBaseUrl, $"/api/v1/public/matches/{matchId}/awards", null, cancellationToken);
    }

    public Task<List<PortalAward>> GetTournamentAwardsAsync(
        string apiBaseUrl,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Tournament-level award list, read from data like the other public list calls.
        return GetAsync<List<PortalAward>>(apiBaseUrl, $"/api/v1/public/tournaments/{tournamentId}/awards", null, cancellationToken);
    }

    public Task<List<PortalNewsArticle>> ListArticlesAsync(
        string apiBaseUrl,
        CancellationToken cancellationToken = default)
    {
        // Full article list with no paging or filter parameters.
        return GetAsync<List<PortalNewsArticle>>(apiBaseUrl, "/api/v1/public/articles", null, cancellationToken);
    }

    public Task<PortalNewsArticle?> GetArticleAsync(
        string apiBaseUrl,
        string articleId,
        CancellationToken cancellationToken = default)
    {
        // Single article by id; the id goes into the path unescaped.
        return GetAsync<PortalNewsArticle>(apiBaseUrl, $"/api/v1/public/articles/{articleId}", null, cancellationToken);
    }

    public Task<List<PortalMeRegistration>> GetMyRegistrationsAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // Token-bound list of the user's registrations; a blank token means no Authorization
        // header.
        return GetAsync<List<PortalMeRegistration>>(apiBaseUrl, "/api/v1/me/registrations", portalAccessToken, cancellationToken);
    }

    public Task<List<PortalMeNotification>> GetMyNotificationsAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // Token-bound notification list, deserialized as a list of PortalMeNotification.
        return GetAsync<List<PortalMeNotification>>(apiBaseUrl, "/api/v1/me/notifications", portalAccessToken, cancellationToken);
    }

    public Task<List<PortalMeReward>> GetMyRewardsAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // Token-bound reward list, following the same envelope rules as the other "/me" reads.
        return GetAsync<List<PortalMeReward>>(apiBaseUrl, "/api/v1/me/rewards", portalAccessToken, cancellationToken);
    }

    public Task<PortalUserProfile> UpdateProfileAsync(
        string apiBaseUrl,
        string portalAccessToken,
        PortalUpdateProfileRequestBody request,
        CancellationToken cancellationToken = default)
    {
        // PUT to the same "/api/v1/me" path that GetProfileAsync reads, and it returns the updated
        // profile.
        return PutAsync<PortalUserProfile>(apiBaseUrl, "/api/v1/me", request, portalAccessToken, cancellationToken);
    }

    public Task<PortalMeRegistration?> GetTournamentRegistrationAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Uses GetNullableAsync, so a reply with missing or null data gives null instead of
        // throwing. HTTP and envelope errors still throw.
        return GetNullableAsync<PortalMeRegistration>(
            apiBaseUrl,
            $"/api/v1/tournaments/{tournamentId}/registration",
            portalAccessToken,
            cancellationToken);
    }

    public Task<PortalRegistrationSubmitResult> SubmitTournamentRegistrationAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // POST with no body, so no Content is attached; the result is read from data.
        return PostAsync<PortalRegistrationSubmitResult>(
            apiBaseUrl,
            $"/api/v1/tournaments/{tournamentId}/register",
            null,
            portalAccessToken,
            cancellationToken);
    }

    public Task<PortalPlayerProfile?> GetPublicPlayerAsync(
        string apiBaseUrl,
        string playerId,
        CancellationToken cancellationToken = default)
    {
        // Public player profile by id, read through GetAsync.
        return GetAsync<PortalPlayerProfile>(apiBaseUrl, $"/api/v1/public/players/{playerId}", null, cancellationToken);
    }

    public Task<List<PortalSeasonPlayerStat>> GetPublicPlayersAsync(
        string apiBaseUrl,
        int limit = 24,
        CancellationToken cancellationToken = default)
    {
        // The limit is clamped to 1..100 before it goes into the query, so 0 becomes 1, 500
        // becomes 100, and the default is 24.
        return GetAsync<List<PortalSeasonPlayerStat>>(
            apiBaseUrl,
            $"/api/v1/public/players?limit={Math.Clamp(limit, 1, 100)}",
            null,
            cancellationToken);
    }

    public Task<List<PortalTeamStanding>> GetStandingsAsync(
        string apiBaseUrl,
        string tournamentId,
        string? stageId = null,
        CancellationToken cancellationToken = default)
    {
        // A null or blank stageId leaves out the query entirely. Otherwise it is escaped, so "s 1"
        // becomes "?stageId=s%201".
        var path = string.IsNullOrWhiteSpace(stageId)
            ? $"/api/v1/public/standings/{tournamentId}"
            : $"/api/v1/public/standings/{tournamentId}?stageId={Uri.EscapeDataString(stageId)}";
        return GetAsync<List<PortalTeamStanding>>(apiBaseUrl, path, null, cancellationToken);
    }

    public Task<List<PortalSeasonPlayerStat>> GetTournamentPlayerStatsAsync(
        string apiBaseUrl,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Player statistics for a tournament, with no filter or limit parameters.
        return GetAsync<List<PortalSeasonPlayerStat>>(
            apiBaseUrl,
            $"/api/v1/public/player-stats/{tournamentId}",
            null,
            cancellationToken);
    }

    public Task<List<PortalMapStatLeader>> GetMapStatsAsync(
        string apiBaseUrl,
        string tournamentId,
        string? stageId = null,
        string? mapCode = null,
        string sort = "kills",
        int limit = 50,
        CancellationToken cancellationToken = default)
    {
        // sort and limit always lead the query in this order. With the defaults the query starts
        // "sort=kills&limit=50", and a limit of 0 is sent as "limit=1".
        var query = new List<string>
        {
            "sort=" + Uri.EscapeDataString(sort),
            $"limit={Math.Clamp(limit, 1, 100)}"
        };
        // Optional filters are added only when non-blank, and each value is escaped.
        if (!string.IsNullOrWhiteSpace(stageId))
        {
            query.Add("stageId=" + Uri.EscapeDataString(stageId));
        }
        if (!string.IsNullOrWhiteSpace(mapCode))
        {
            query.Add("mapCode=" + Uri.EscapeDataString(mapCode));
        }

        // Example: tournament "7" with mapCode "m1" and no stage gives
        // "/api/v1/public/map-stats/7?sort=kills&limit=50&mapCode=m1".
        return GetAsync<List<PortalMapStatLeader>>(
            apiBaseUrl,
            $"/api/v1/public/map-stats/{tournamentId}?{string.Join('&', query)}",
            null,
            cancellationToken);
    }

    public Task<List<PortalMapOption>> GetMapStatsMapsAsync(
        string apiBaseUrl,
        string tournamentId,
        string? stageId = null,
        CancellationToken cancellationToken = default)
    {
        // Lists the selectable maps for a tournament, optionally narrowed by stage.
        var path = $"/api/v1/public/map-stats/{tournamentId}/maps";
        if (!string.IsNullOrWhiteSpace(stageId))
        {
            // The query is appended only for a non-blank stageId, so the bare path is requested
            // otherwise.
            path += "?stageId=" + Uri.EscapeDataString(stageId);
        }

        return GetAsync<List<PortalMapOption>>(apiBaseUrl, path, null, cancellationToken);
    }

    public Task<List<PortalMatchSummary>> ListPublicMatchesAsync(
        string apiBaseUrl,
        string? tournamentId = null,
        string? stageId = null,
        string? status = null,
        int limit = 100,
        CancellationToken cancellationToken = default)
    {
        // limit is always present and clamped to 1..200, a wider range than the 1..100 used by the
        // player and map-stat calls; 1000 is sent as 200.
        var query = new List<string> { $"limit={Math.Clamp(limit, 1, 200)}" };
        // Each optional filter is added only when non-blank and is escaped, so empty strings
        // behave like null.
        if (!string.IsNullOrWhiteSpace(tournamentId))
        {
            query.Add("tournamentId=" + Uri.EscapeDataString(tournamentId));
        }
        if (!string.IsNullOrWhiteSpace(stageId))
        {
            query.Add("stageId=" + Uri.EscapeDataString(stageId));
        }
        if (!string.IsNullOrWhiteSpace(status))
        {
            query.Add("status=" + Uri.EscapeDataString(status));
        }

        // Example: status "live" with the default limit and no other filters gives
        // "/api/v1/public/matches?limit=100&status=live".
        return GetAsync<List<PortalMatchSummary>>(
            apiBaseUrl,
            $"/api/v1/public/matches?{string.Join('&', query)}",
            null,
            cancellationToken);
    }

    public Task<List<PortalBracketRound>> GetBracketAsync(
        string apiBaseUrl,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Bracket rounds for a tournament, returned as the list in data.
        return GetAsync<List<PortalBracketRound>>(
            apiBaseUrl,
            $"/api/v1/public/bracket/{tournamentId}",
            null,
            cancellationToken);
    }

    public Task<List<PortalTeamStanding>> GetStageTeamsAsync(
        string apiBaseUrl,
        string tournamentId,
        string stageId,
        CancellationToken cancellationToken = default)
    {
        // Both ids go into the path as given, with no escaping.
        return GetAsync<List<PortalTeamStanding>>(
            apiBaseUrl,
            $"/api/v1/public/tournaments/{tournamentId}/stages/{stageId}/teams",
            null,
            cancellationToken);
    }

    public Task<PortalPrizeBundle?> GetPrizeBundleAsync(
        string apiBaseUrl,
        string tournamentId,
        CancellationToken cancellationToken = default)
    {
        // Prize bundle by tournament id; a missing data field throws rather than returning null.
        return GetAsync<PortalPrizeBundle>(apiBaseUrl, $"/api/v1/public/prize/{tournamentId}", null, cancellationToken);
    }

    /// <summary>拉取 TRTC 房间凭据（门户 token）。</summary>
    public async Task<TrtcCredentials?> FetchTrtcCredentialsAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        CancellationToken cancellationToken = default)
    {
        // matchId is a long here, so the path segment is its decimal form. An empty data field
        // throws inside GetAsync rather than producing null.
        return await GetAsync<TrtcCredentials>(
            apiBaseUrl,
            $"/api/v1/matches/{matchId}/trtc/credentials",
            portalAccessToken,
            cancellationToken);
    }

    /// <summary>上报摄像头心跳（门户 token）。</summary>
    public Task PostCameraHeartbeatAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        CancellationToken cancellationToken = default)
    {
        // One POST with no body per call; this method does not repeat or schedule itself.
        return PostVoidAsync(
            apiBaseUrl,
            $"/api/v1/matches/{matchId}/camera/heartbeat",
            null,
            portalAccessToken,
            cancellationToken);
    }

    /// <summary>上报客户端完整性探针结果。</summary>
    public Task PostIntegrityProbeAsync(
        string apiBaseUrl,
        string portalAccessToken,
        IntegrityProbeReportBody body,
        CancellationToken cancellationToken = default)
    {
        // The report body is serialized by the IntegrityProbeReportBody case in SendAsync, and
        // only the envelope code is checked on the reply.
        return PostVoidAsync(
            apiBaseUrl,
            "/api/v1/me/integrity/probe",
            body,
            portalAccessToken,
            cancellationToken);
    }

    /// <summary>下载服务端配置的完整性探针特征。</summary>
    public Task<IntegrityProbeSignatureBundle> GetIntegrityProbeSignaturesAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // Token-bound GET; the signature bundle is deserialized from data, and an empty payload
        // throws.
        return GetAsync<IntegrityProbeSignatureBundle>(
            apiBaseUrl,
            "/api/v1/me/integrity/probe-signatures",
            portalAccessToken,
            cancellationToken);
    }

    public Task UnbindSteamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        CancellationToken cancellationToken = default)
    {
        // Void POST with no body; success is decided only by the HTTP status and the envelope
        // code.
        return PostVoidAsync(apiBaseUrl, "/api/v1/me/steam/unbind", null, portalAccessToken, cancellationToken);
    }

    public Task BindSteamAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string steamId,
        CancellationToken cancellationToken = default)
    {
        // The Steam id goes in the JSON body via the SteamBindRequestBody case in SendAsync.
        return PostVoidAsync(
            apiBaseUrl,
            "/api/v1/me/steam/bind",
            new SteamBindRequestBody { SteamId = steamId },
            portalAccessToken,
            cancellationToken);
    }

    public Task<SteamIdentityVerifyResult> VerifySteamIdentityAsync(
        string apiBaseUrl,
        string portalAccessToken,
        string phone,
        string steamId,
        CancellationToken cancellationToken = default)
    {
        // Sends both the phone and the Steam id and returns the verification result from data.
        return PostAsync<SteamIdentityVerifyResult>(
            apiBaseUrl,
            "/api/v1/me/steam/verify-identity",
            new SteamIdentityVerifyRequestBody { Phone = phone, SteamId = steamId },
            portalAccessToken,
            cancellationToken);
    }

    public Task<MatchPrepareVerifyResult> VerifyMatchPrepareAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        string? phone,
        CancellationToken cancellationToken = default)
    {
        // phone may be null; matchId travels in the body here rather than in the path.
        return PostAsync<MatchPrepareVerifyResult>(
            apiBaseUrl,
            "/api/v1/matches/prepare/verify",
            new MatchPrepareVerifyRequestBody { MatchId = matchId, Phone = phone },
            portalAccessToken,
            cancellationToken);
    }

    public Task<MatchConnectInfo> GetMatchConnectAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        CancellationToken cancellationToken = default)
    {
        // Token-bound GET of the connection info for one match, read from data.
        return GetAsync<MatchConnectInfo>(
            apiBaseUrl,
            $"/api/v1/matches/{matchId}/connect",
            portalAccessToken,
            cancellationToken);
    }

    public async Task<MatchBpState?> GetMatchBpAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        CancellationToken cancellationToken = default)
    {
        // Unlike GetAsync, this method returns null when data is empty, so it parses the envelope
        // itself.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/api/v1/matches/{matchId}/bp");
        // The token is always applied and trimmed, so a null token throws NullReferenceException
        // before the request is sent.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", portalAccessToken.Trim());
        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{body}");
        }

        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        // Same envelope rule as DeserializeData: a missing or non-200 code throws with msg or
        // "未知错误".
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            throw new InvalidOperationException(msg ?? "未知错误");
        }

        // A missing or null data field yields null rather than an exception.
        if (!root.TryGetProperty("data", out var data) || data.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        // Deserializes with the typed MatchBpState metadata directly instead of looking the type
        // up at run time.
        return JsonSerializer.Deserialize(
                   data.GetRawText(),
                   PortalApiJsonContext.Default.MatchBpState)
               ?? throw new InvalidOperationException("响应数据解析失败");
    }

    public Task<MatchBpState> UpdateMatchBpPresenceAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        bool connected,
        CancellationToken cancellationToken = default)
    {
        // Posts only the connected flag and returns the state the server sends back.
        return PostAsync<MatchBpState>(
            apiBaseUrl,
            $"/api/v1/matches/{matchId}/bp/presence",
            new MatchBpPresenceRequestBody { Connected = connected },
            portalAccessToken,
            cancellationToken);
    }

    public Task<MatchBpState> SubmitMatchBpActionAsync(
        string apiBaseUrl,
        string portalAccessToken,
        long matchId,
        MatchBpActionRequestBody action,
        CancellationToken cancellationToken = default)
    {
        // Posts the caller-built action and returns the resulting state from data.
        return PostAsync<MatchBpState>(
            apiBaseUrl,
            $"/api/v1/matches/{matchId}/bp/action",
            action,
            portalAccessToken,
            cancellationToken);
    }

    /// <summary>
    /// Shared GET path for most reads: build the URL, add an optional Bearer header, fail on a
    /// non-success status, then pass the body to DeserializeData.
    /// </summary>
    private static async Task<T> GetAsync<T>(
        string apiBaseUrl,
        string path,
        string? token,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        // Plain concatenation, so every path passed in starts with "/" and the base has no
        // trailing slash.
        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + path);
        // Blank tokens are skipped rather than rejected, which lets public and signed-in reads
        // share this helper.
        if (!string.IsNullOrWhiteSpace(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
        }

        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{body}");
        }

        return DeserializeData<T>(body);
    }

    /// <summary>
    /// The class constraint lets the method return null for an empty payload.
    /// </summary>
    private static async Task<T?> GetNullableAsync<T>(
        string apiBaseUrl,
        string path,
        string? token,
        CancellationToken cancellationToken)
        where T : class
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + path);
        if (!string.IsNullOrWhiteSpace(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
        }

        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{body}");
        }

        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            throw new InvalidOperationException(msg ?? "未知错误");
        }

        if (!root.TryGetProperty("data", out var data) || data.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        // The "as T" cast also gives null if the deserialized object is not a T.
        return JsonSerializer.Deserialize(data.GetRawText(), typeof(T), PortalApiJsonContext.Default) as T;
    }

    private static Task<T> PostAsync<T>(
        string apiBaseUrl,
        string path,
        object? body,
        string? token,
        CancellationToken cancellationToken)
    {
        // POST that expects a payload in data; any failure throws.
        return SendAsync<T>(apiBaseUrl, path, HttpMethod.Post, body, token, cancellationToken);
    }

    private static Task<T> PutAsync<T>(
        string apiBaseUrl,
        string path,
        object? body,
        string? token,
        CancellationToken cancellationToken)
    {
        // PUT counterpart of PostAsync with the same envelope and data rules.
        return SendAsync<T>(apiBaseUrl, path, HttpMethod.Put, body, token, cancellationToken);
    }

    private static Task PostVoidAsync(
        string apiBaseUrl,
        string path,
        object? body,
        string? token,
        CancellationToken cancellationToken)
    {
        // object? is typeof(object) at run time, so SendAsync takes its envelope-only branch and
        // never reads data.
        return SendAsync<object?>(apiBaseUrl, path, HttpMethod.Post, body, token, cancellationToken);
    }

    private static Task DeleteVoidAsync(
        string apiBaseUrl,
        string path,
        string? token,
        CancellationToken cancellationToken)
    {
        // DELETE never carries a body, so SendAsync attaches no Content.
        return SendAsync<object?>(apiBaseUrl, path, HttpMethod.Delete, null, token, cancellationToken);
    }

    /// <summary>
    /// Central sender for POST, PUT and DELETE: builds the request, serializes the body, checks the
    /// status, then either checks only the envelope or deserializes data.
    /// </summary>
    private static async Task<T> SendAsync<T>(
        string apiBaseUrl,
        string path,
        HttpMethod method,
        object? body,
        string? token,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(method, baseUrl + path);
        if (!string.IsNullOrWhiteSpace(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.Trim());
        }

        // A null body leaves Content unset, so no Content-Type header is sent.
        if (body is not null)
        {
            // Each listed request type is serialized with its metadata from PortalApiJsonContext.
            // Any other type falls through to the reflection-based JsonSerializer.Serialize.
            var json = body switch
            {
                SmsSendRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SmsSendRequestBody),
                PortalLoginRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalLoginRequestBody),
                BindPhoneRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.BindPhoneRequestBody),
                SteamQuickLoginRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamQuickLoginRequestBody),
                SteamDeviceBeginRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamDeviceBeginRequestBody),
                SteamDeviceConfirmRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamDeviceConfirmRequestBody),
                SteamLoginCompleteRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamLoginCompleteRequestBody),
                SteamIdentityVerifyRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamIdentityVerifyRequestBody),
                SteamBindRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.SteamBindRequestBody),
                MatchPrepareVerifyRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.MatchPrepareVerifyRequestBody),
                IntegrityProbeReportBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.IntegrityProbeReportBody),
                MatchBpActionRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.MatchBpActionRequestBody),
                MatchBpPresenceRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.MatchBpPresenceRequestBody),
                PortalUpdateProfileRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalUpdateProfileRequestBody),
                PortalCreateTeamRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalCreateTeamRequestBody),
                PortalUpdateTeamRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalUpdateTeamRequestBody),
                PortalJoinTeamRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalJoinTeamRequestBody),
                PortalVerifyInviteRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalVerifyInviteRequestBody),
                PortalTransferCaptainRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalTransferCaptainRequestBody),
                PortalUpdateMemberRoleRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.PortalUpdateMemberRoleRequestBody),
                StudentVerifySubmitRequestBody r => JsonSerializer.Serialize(r, PortalApiJsonContext.Default.StudentVerifySubmitRequestBody),
                _ => JsonSerializer.Serialize(body)
            };
            // The JSON string is sent as UTF-8 with the media type "application/json".
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }

        using var response = await SharedHttp.SendAsync(request, cancellationToken);
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"请求失败（HTTP {(int)response.StatusCode}）：{responseBody}");
        }

        // Used by PostVoidAsync and DeleteVoidAsync: the reply must still be a success envelope,
        // but data is ignored and null is returned.
        if (typeof(T) == typeof(object))
        {
            EnsureSuccessEnvelope(responseBody);
            return default!;
        }

        return DeserializeData<T>(responseBody);
    }

    /// <summary>
    /// Parses the envelope and returns data as T. For example {"code":200,"data":[...]} returns the
    /// list, while {"code":403,"msg":"x"} throws "x".
    /// </summary>
    private static T DeserializeData<T>(string body)
    {
        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        // A missing "code" property counts as failure, and the message falls back to "未知错误" when
        // "msg" is absent.
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            throw new InvalidOperationException(msg ?? "未知错误");
        }

        if (!root.TryGetProperty("data", out var data) || data.ValueKind == JsonValueKind.Null ||
            data.ValueKind == JsonValueKind.Undefined)
        {
            // Only an object type parameter accepts an empty payload; every other type throws
            // "响应数据为空".
            if (typeof(T) == typeof(object))
            {
                return default!;
            }

            throw new InvalidOperationException("响应数据为空");
        }

        // Resolves T through PortalApiJsonContext, so a T that the context does not know cannot be
        // deserialized.
        var parsed = JsonSerializer.Deserialize(data.GetRawText(), typeof(T), PortalApiJsonContext.Default);
        if (parsed is null)
        {
            // A data value that deserializes to null is reported as a parse failure, not returned.
            throw new InvalidOperationException("响应数据解析失败");
        }

        return (T)parsed;
    }

    /// <summary>
    /// Checks the envelope only, for calls whose reply carries no payload of interest; it throws
    /// with msg or "未知错误" just as DeserializeData does.
    /// </summary>
    private static void EnsureSuccessEnvelope(string body)
    {
        using var doc = JsonDocument.Parse(body);
        var root = doc.RootElement;
        if (!root.TryGetProperty("code", out var codeEl) || codeEl.GetInt32() != 200)
        {
            var msg = root.TryGetProperty("msg", out var msgEl) ? msgEl.GetString() : null;
            throw new InvalidOperationException(msg ?? "未知错误");
        }
    }
}
