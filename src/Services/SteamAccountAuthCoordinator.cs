/*
 * Turns each way of getting a Steam refresh token into a local sign-in: QR scan, account and
 * password, a saved history account, or the account the local Steam install reports. Each path
 * ends in SignInAsync. SignInAsync hands the token to AppState.LoginService, saves the account
 * into the history with the SteamID that sign-in returned, and reloads the history around that
 * SteamID. History and detected-account logins first check the saved token online, so a refused
 * token throws before Steam is touched.
 */
using Microsoft.UI.Xaml;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// 本机 Steam 上号流程：扫码 / 账密 / 历史账号 / 检测到的本机账号拿到刷新令牌后，交 SteamLoginService
/// 让本机 Steam 客户端登录，并把账号记进历史。
/// </summary>
internal sealed class SteamAccountAuthCoordinator
{
    public async Task<LoginResult> LoginWithQrAsync(
        bool launchCs2, Func<QrAuthSession, CancellationToken, Task> onSession,
        IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // The QR service's result is passed straight on; any exception it throws skips both the
        // sign-in and the history save.
        var auth = await AppState.QrAuthService.WaitForLoginAsync(onSession, progress, cancellationToken);
        return await SignInAsync(auth, launchCs2, progress, cancellationToken);
    }

    /// <summary>A Steam Guard code that Steam asks for and the box left empty is asked for in a dialog.</summary>
    public async Task<LoginResult> LoginWithCredentialsAsync(
        string accountName, string password, string? guardCode, bool launchCs2, XamlRoot? xamlRoot,
        IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // The callback gets the code type Steam asks for. Type 2 (email) picks the email wording
        // and any other type picks the device wording. The dialog's answer goes back to the auth
        // service.
        var auth = await AppState.CredentialsAuthService.LoginAsync(accountName, password, guardCode,
            (codeType, ct) => DialogService.PromptAsync(
                Loc.T("Creds_Guard_Dialog_Title"),
                Loc.T(codeType == 2 ? "Creds_Guard_Dialog_Email" : "Creds_Guard_Dialog_Device"),
                Loc.T("Creds_Field_Guard_Placeholder"), xamlRoot: xamlRoot, cancellationToken: ct),
            progress, cancellationToken);
        return await SignInAsync(auth, launchCs2, progress, cancellationToken);
    }

    /// <summary>The saved token is checked online first; a refused one signs nothing in.</summary>
    public async Task<LoginResult> LoginWithHistoryAccountAsync(
        SteamAccountHistoryItem account, bool launchCs2, IProgress<string>? progress, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(account.RefreshToken))
        {
            throw new InvalidOperationException(Loc.T("SteamLogin_Error_NoToken"));
        }

        progress?.Report(Loc.T("SteamLogin_Progress_Validating"));
        // Validation runs before SignInAsync stops Steam or writes any file, so a refused token
        // leaves the local client as it was.
        var validation = await AppState.TokenOnlineValidationService.ValidateAsync(account.RefreshToken, cancellationToken);
        if (!validation.IsValid)
        {
            throw new InvalidOperationException(validation.Message);
        }

        // The history's persona name and avatar are passed so the re-saved entry keeps them; the
        // QR and credentials paths save null for both.
        return await SignInAsync(new CredentialsAuthResult(account.RefreshToken, account.AccountName, account.SteamId),
            launchCs2, progress, cancellationToken, account.PersonaName, account.AvatarUrl);
    }

    /// <summary>The detected local account signs in with the token saved for it in the history.</summary>
    public Task<LoginResult> QuickLoginDetectedAccountAsync(
        SteamLocalSession session, bool launchCs2, IProgress<string>? progress, CancellationToken cancellationToken) =>
        LoginWithHistoryAccountAsync(
            AppState.FindHistoryAccount(session.SteamId) ?? throw new InvalidOperationException(Loc.T("SteamLogin_Error_NoToken")),
            launchCs2, progress, cancellationToken);

    public Task LogoutAsync(IProgress<string>? progress, CancellationToken cancellationToken) =>
        AppState.LoginService.LogoutAsync(progress, cancellationToken);

    private static async Task<LoginResult> SignInAsync(
        CredentialsAuthResult auth, bool launchCs2, IProgress<string>? progress, CancellationToken cancellationToken,
        string? personaName = null, string? avatarUrl = null)
    {
        // The SteamID saved to the history comes from this result, which is the token's own claim,
        // not auth.SteamId.
        var result = await AppState.LoginService.SignInAsync(auth.AccountName, auth.RefreshToken, personaName, launchCs2, progress, cancellationToken);
        AppState.AccountHistoryService.Save(new SteamAccountHistoryItem
        {
            AccountName = auth.AccountName,
            SteamId = result.SteamId,
            PersonaName = personaName,
            AvatarUrl = avatarUrl,
            RefreshToken = auth.RefreshToken,
            LastLoginAt = DateTimeOffset.Now,
        });
        // Reloading after the save lets the history reflect the new or updated entry, with the
        // signed-in SteamID passed along.
        AppState.ReloadHistory(result.SteamId);
        return result;
    }
}
