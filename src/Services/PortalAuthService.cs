/*
 * Manages the portal login session: it keeps the current user in memory and persists the token,
 * phone, nickname and device credentials through AppState.SettingsService, with each network step
 * delegated to the API client. Each public method loads settings again at its start and saves them
 * after making changes. The SMS-code, Steam device-trust and Steam OpenID login paths all finish
 * in ApplySession, which stores the token and profile, saves once and then raises Authenticated.
 * LogoutAsync clears the session and raises LoggedOut. TryRestoreSessionAsync checks a stored
 * token by fetching the profile.
 */
using System.Diagnostics;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal sealed class PortalAuthService
{
    /// <summary>
    /// Each service instance creates and owns its own API client.
    /// </summary>
    private readonly JalvavoPortalApiClient _api = new();
    /// <summary>
    /// Null until a restore or login succeeds. Failed restores and logout set it back to null.
    /// </summary>
    private PortalUserProfile? _currentUser;

    /// <summary>
    /// Raised only after the settings are saved, so handlers see the persisted state. Handlers run
    /// on the calling thread.
    /// </summary>
    public event Action? Authenticated;
    public event Action? LoggedOut;

    public PortalUserProfile? CurrentUser => _currentUser;

    /// <summary>
    /// Reads settings on every access and only checks that a non-blank token is stored. The token
    /// is not validated, so this can be true while CurrentUser is still null, for example before a
    /// restore.
    /// </summary>
    public bool IsAuthenticated => !string.IsNullOrWhiteSpace(AppState.SettingsService.Load().JalvavoPortalToken);

    public async Task<bool> TryRestoreSessionAsync(CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        // The token is trimmed before use, so surrounding whitespace in stored settings is
        // ignored.
        var token = settings.JalvavoPortalToken?.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            _currentUser = null;
            return false;
        }

        try
        {
            var profile = await _api.GetProfileAsync(settings.JalvavoApiBaseUrl, token, cancellationToken);
            _currentUser = profile;
            // Refreshes the stored phone and nickname from the server's copy of the profile.
            SaveProfileToSettings(settings, profile);
            AppState.SettingsService.Save(settings);
            return true;
        }
        catch (Exception ex)
        {
            AppLog.Error("恢复 Portal 登录会话失败。", ex);
            // A network error, timeout or cancellation keeps the stored token for the next start.
            // Any other failed profile fetch clears the stored token and user fields, so a stale or
            // rejected token is not retried at the next start.
            if (ex is not (OperationCanceledException or HttpRequestException { StatusCode: null }))
            {
                ClearSession(settings);
                AppState.SettingsService.Save(settings);
            }

            _currentUser = null;
            return false;
        }
    }

    /// <summary>
    /// Passes straight through to the API client and changes no session state.
    /// </summary>
    public async Task<CaptchaGenData> GenerateSliderCaptchaAsync(CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        return await _api.GenerateSliderCaptchaAsync(settings.JalvavoApiBaseUrl, cancellationToken);
    }

    /// <summary>
    /// Sends an SMS code. The captcha payload is optional and is forwarded as given.
    /// </summary>
    public async Task SendSmsCodeAsync(string phone, SmsCaptchaPayload? captcha = null, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        await _api.SendSmsAsync(settings.JalvavoApiBaseUrl, phone, captcha, cancellationToken);
    }

    public async Task<PortalUserProfile> LoginAsync(string phone, string code, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        var result = await _api.LoginAsync(settings.JalvavoApiBaseUrl, phone, code, cancellationToken);
        // A response without a token counts as a failed login and nothing is saved.
        if (string.IsNullOrWhiteSpace(result.Token))
            throw new InvalidOperationException(Loc.T("PortalAuth_Error_LoginFailed"));

        // When the server returns no user, a minimal profile holding only the phone number is
        // stored instead, so the stored nickname becomes whatever that profile holds.
        return ApplySession(settings, result.Token.Trim(), result.User ?? new PortalUserProfile { Phone = phone }, result.DeviceToken);
    }

    public async Task<SteamDeviceLoginDto> BeginSteamDeviceLoginAsync(string steamId, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(steamId))
            throw new InvalidOperationException(Loc.T("PortalAuth_Steam_Error_NoAccount"));

        var settings = AppState.SettingsService.Load();
        // This may save settings before the request is made, because a new device id is persisted
        // right away.
        EnsureDeviceId(settings);

        progress?.Report(Loc.T("PortalAuth_SteamDevice_Status_Checking"));
        var result = await _api.BeginSteamDeviceLoginAsync(
            settings.JalvavoApiBaseUrl,
            steamId.Trim(),
            settings.JalvavoDeviceId,
            cancellationToken);

        // Only a "trusted" status with a token (case-insensitive) completes the login here. Any
        // other result is returned with the session untouched, and the caller decides the next
        // step from Status.
        if (string.Equals(result.Status, "trusted", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(result.Token))
        {
            // Fetches the profile only when the response lacks a user. No device token is passed,
            // so any stored Steam device credential stays as it is.
            var profile = result.User ?? await _api.GetProfileAsync(settings.JalvavoApiBaseUrl, result.Token.Trim(), cancellationToken);
            ApplySession(settings, result.Token.Trim(), profile);
            return result;
        }

        return result;
    }

    public async Task<PortalUserProfile> ConfirmSteamDeviceLoginAsync(string steamId, string phone, string code, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        EnsureDeviceId(settings);
        var result = await _api.ConfirmSteamDeviceLoginAsync(
            settings.JalvavoApiBaseUrl,
            steamId.Trim(),
            settings.JalvavoDeviceId,
            phone.Trim(),
            code.Trim(),
            cancellationToken);

        // Any status other than "trusted", or a missing token, is treated as a failed login.
        if (!string.Equals(result.Status, "trusted", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(result.Token))
            throw new InvalidOperationException(Loc.T("PortalAuth_Error_LoginFailed"));

        var profile = result.User ?? await _api.GetProfileAsync(settings.JalvavoApiBaseUrl, result.Token.Trim(), cancellationToken);
        return ApplySession(settings, result.Token.Trim(), profile);
    }

    public async Task<PortalUserProfile> LoginWithSteamOpenIdAsync(IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        var begin = await _api.BeginSteamLoginAsync(settings.JalvavoApiBaseUrl, cancellationToken);
        // Both the ticket (used for polling) and the URL (opened in the browser) are required.
        if (string.IsNullOrWhiteSpace(begin.Ticket) || string.IsNullOrWhiteSpace(begin.Url))
            throw new InvalidOperationException(Loc.T("PortalAuth_SteamOpenId_Error_BeginFailed"));

        progress?.Report(Loc.T("PortalAuth_SteamOpenId_Status_OpenBrowser"));
        try
        {
            // UseShellExecute hands the URL to the system's default handler. Any failure is
            // rethrown with a localized message that wraps the original exception.
            Process.Start(new ProcessStartInfo
            {
                FileName = begin.Url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(Loc.Tf("PortalAuth_SteamOpenId_Error_OpenBrowser_Format", ex.Message), ex);
        }

        progress?.Report(Loc.T("PortalAuth_SteamOpenId_Status_Waiting"));
        // Polls every 1.5 seconds for up to 3 minutes, roughly 120 polls, and waits before the
        // first poll. The deadline is checked only before each wait, so the last poll can finish a
        // little after 3 minutes.
        var deadline = DateTimeOffset.UtcNow.AddMinutes(3);
        while (DateTimeOffset.UtcNow < deadline)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(1500, cancellationToken);
            var poll = await _api.PollSteamLoginAsync(settings.JalvavoApiBaseUrl, begin.Ticket, cancellationToken);
            // The status is trimmed and lower-cased before matching. A null or unknown status ends
            // the login with the server's message, or a localized default when the message is
            // blank.
            switch (poll.Status?.Trim().ToLowerInvariant())
            {
                case "pending":
                    continue;
                case "done":
                    if (string.IsNullOrWhiteSpace(poll.Token))
                        throw new InvalidOperationException(Loc.T("PortalAuth_Error_LoginFailed"));

                    // The token is set on the loaded settings object but is saved only through
                    // ApplySession. If the profile fetch throws, nothing is persisted.
                    settings.JalvavoPortalToken = poll.Token.Trim();
                    var profile = await _api.GetProfileAsync(settings.JalvavoApiBaseUrl, settings.JalvavoPortalToken, cancellationToken);
                    return ApplySession(settings, settings.JalvavoPortalToken, profile, poll.DeviceToken);
                default:
                    throw new InvalidOperationException(string.IsNullOrWhiteSpace(poll.Message)
                        ? Loc.T("PortalAuth_SteamOpenId_Error_Failed")
                        : poll.Message);
            }
        }

        throw new TimeoutException(Loc.T("PortalAuth_SteamOpenId_Error_Timeout"));
    }

    public async Task<PortalUserProfile> BindPhoneAsync(string phone, string code, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        // This throws only when no token is stored at all. A whitespace-only token becomes an
        // empty string and is still sent.
        var token = settings.JalvavoPortalToken?.Trim()
            ?? throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));

        // The server returns the updated profile, which replaces the current user and is
        // persisted.
        var profile = await _api.BindPhoneAsync(settings.JalvavoApiBaseUrl, token, phone, code, cancellationToken);
        _currentUser = profile;
        SaveProfileToSettings(settings, profile);
        AppState.SettingsService.Save(settings);
        return profile;
    }

    /// <summary>
    /// Unlike TryRestoreSessionAsync, failures propagate to the caller and the stored session is
    /// left as it is.
    /// </summary>
    public async Task<PortalUserProfile> RefreshProfileAsync(CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim()
            ?? throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));

        var profile = await _api.GetProfileAsync(settings.JalvavoApiBaseUrl, token, cancellationToken);
        _currentUser = profile;
        SaveProfileToSettings(settings, profile);
        AppState.SettingsService.Save(settings);
        return profile;
    }

    public async Task<PortalUserProfile> UpdatePositionAsync(string position, CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim()
            ?? throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));

        var profile = await _api.UpdateProfileAsync(
            settings.JalvavoApiBaseUrl,
            token,
            new PortalUpdateProfileRequestBody { Position = position ?? "" },
            cancellationToken);
        _currentUser = profile;
        SaveProfileToSettings(settings, profile);
        AppState.SettingsService.Save(settings);
        return profile;
    }

    public async Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim();
        // The server logout is attempted only when a token exists. Any failure, cancellation
        // included, is logged and swallowed, so the local logout always goes ahead.
        if (!string.IsNullOrWhiteSpace(token))
        {
            try
            {
                await _api.LogoutAsync(settings.JalvavoApiBaseUrl, token, cancellationToken);
            }
            catch (Exception ex)
            {
                AppLog.Error("Portal 退出登录请求失败。", ex);
            }
        }

        // Clears only the token, phone and nickname. The device id and the Steam device credential
        // stay stored.
        ClearSession(settings);
        AppState.SettingsService.Save(settings);
        _currentUser = null;
        LoggedOut?.Invoke();
    }

    /// <summary>
    /// Sets the token, the current user, the profile fields and any device credential in that
    /// order, saves once, and then raises Authenticated. Returns the profile it was given.
    /// </summary>
    private PortalUserProfile ApplySession(AppSettings settings, string token, PortalUserProfile profile, string? deviceToken = null)
    {
        settings.JalvavoPortalToken = token;
        _currentUser = profile;
        SaveProfileToSettings(settings, _currentUser);
        // A device token is stored only when it is non-blank and the profile has a Steam id, and
        // both values are trimmed.
        if (!string.IsNullOrWhiteSpace(deviceToken) && !string.IsNullOrWhiteSpace(profile.SteamId))
        {
            settings.JalvavoSteamDeviceToken = deviceToken.Trim();
            settings.JalvavoSteamDeviceSteamId = profile.SteamId.Trim();
        }
        AppState.SettingsService.Save(settings);
        Authenticated?.Invoke();
        return _currentUser;
    }

    private static void SaveProfileToSettings(AppSettings settings, PortalUserProfile profile)
    {
        // Only the phone and nickname from the profile are persisted.
        settings.JalvavoPortalPhone = profile.Phone;
        settings.JalvavoPortalNickname = profile.Nickname;
    }

    private static void ClearSession(AppSettings settings)
    {
        settings.JalvavoPortalToken = null;
        settings.JalvavoPortalPhone = null;
        settings.JalvavoPortalNickname = null;
    }

    private static void ClearSteamDeviceCredential(AppSettings settings)
    {
        settings.JalvavoSteamDeviceToken = null;
        settings.JalvavoSteamDeviceSteamId = null;
    }

    /// <summary>
    /// Generates a 32-character hex GUID without hyphens once and saves it immediately. Later calls
    /// reuse the same id even if the request that follows fails.
    /// </summary>
    private static void EnsureDeviceId(AppSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.JalvavoDeviceId))
            return;

        settings.JalvavoDeviceId = Guid.NewGuid().ToString("N");
        AppState.SettingsService.Save(settings);
    }
}
