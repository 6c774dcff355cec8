using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// 本机 Steam 客户端（宿主程序，不随本程序构建）：登录账号写进安装目录的 loginusers.vdf（最近登录、自动登录），
/// Windows 上再设 AutoLoginUser 并重启 Steam；退出登录反之；导播进服交给运行中的 CS2 或 steam:// 启动。
/// </summary>
internal sealed class SteamLoginService
{
    private const string SteamRegistryKey = @"HKEY_CURRENT_USER\Software\Valve\Steam";

    public async Task<LoginResult> SignInAsync(
        string accountName, string refreshToken, string? personaName, bool launchCs2,
        IProgress<string>? progress, CancellationToken cancellationToken)
    {
        // The token is decoded locally; an invalid token or one without a SteamID throws with the
        // inspector's status text before Steam is stopped.
        var jwt = AppState.JwtTokenService.Inspect(refreshToken);
        if (!jwt.IsValid || jwt.SteamId is null)
        {
            throw new InvalidOperationException(jwt.Status);
        }

        var paths = SteamPathCoordinator.ResolvePathsOrThrow();
        progress?.Report(Loc.T("SteamLogin_Progress_Writing"));
        // Steam is stopped before the file write, so the account file is rewritten while the
        // client is not running, or after the wait runs out.
        await StopSteamAsync(paths, cancellationToken);
        WriteLoginUser(paths, jwt.SteamId, accountName, personaName);
        if (OperatingSystem.IsWindows())
        {
            Registry.SetValue(SteamRegistryKey, "AutoLoginUser", accountName);
            Registry.SetValue(SteamRegistryKey, "RememberPassword", 1);
        }

        if (File.Exists(paths.SteamExe))
        {
            progress?.Report(Loc.T("SteamLogin_Progress_Starting"));
            // With launchCs2 Steam starts with -applaunch 730, otherwise with no arguments. A
            // missing executable skips the start, but the file and registry have already been
            // written.
            Process.Start(new ProcessStartInfo(paths.SteamExe, launchCs2 ? "-applaunch 730" : "") { UseShellExecute = false })?.Dispose();
        }

        // The returned SteamID is the token's own, which the coordinator then saves into the
        // history.
        return new LoginResult(accountName, jwt.SteamId, jwt.ExpiresAt!.Value);
    }

    public async Task LogoutAsync(IProgress<string>? progress, CancellationToken cancellationToken)
    {
        var paths = SteamPathCoordinator.ResolvePathsOrThrow();
        progress?.Report(Loc.T("SteamLogin_Progress_LoggingOut"));
        await StopSteamAsync(paths, cancellationToken);
        if (File.Exists(paths.LoginUsersFile))
        {
            // Steam then asks for an account at its next start.
            var text = File.ReadAllText(paths.LoginUsersFile)
                .Replace("\"MostRecent\"\t\t\"1\"", "\"MostRecent\"\t\t\"0\"")
                .Replace("\"AllowAutoLogin\"\t\t\"1\"", "\"AllowAutoLogin\"\t\t\"0\"");
            // The replacements match the two-tab layout that WriteLoginUser writes, and they clear
            // the flags on every account in the file, not just one.
            File.WriteAllText(paths.LoginUsersFile, text);
        }

        if (OperatingSystem.IsWindows())
        {
            // Clearing AutoLoginUser pairs with the file change, so Steam has no account to sign
            // in on its own.
            Registry.SetValue(SteamRegistryKey, "AutoLoginUser", "");
        }
    }

    /// <summary>Joins a GOTV relay: typed into the running CS2's console, else CS2 is started with it.</summary>
    public void JoinGotvViaConsole(string address, string? password, IProgress<string>? progress)
    {
        // In the console the password is quoted and chained with a semicolon. For example,
        // host:port with password pw gives password "pw"; connect host:port.
        var command = string.IsNullOrWhiteSpace(password) ? $"connect {address}" : $"password \"{password}\"; connect {address}";
        if (Cs2ConsoleInjectService.IsCs2Running())
        {
            progress?.Report(Loc.Tf("SteamLogin_Progress_Joining_Format", address));
            Cs2ConsoleInjectService.InjectConsoleCommand(command);
            return;
        }

        progress?.Report(Loc.T("SteamLogin_Progress_StartingCs2"));
        var args = string.IsNullOrWhiteSpace(password) ? $"+connect {address}" : $"+password {password} +connect {address}";
        Process.Start(new ProcessStartInfo("steam://run/730//" + Uri.EscapeDataString(args)) { UseShellExecute = true })?.Dispose();
    }

    private static async Task StopSteamAsync(SteamPaths paths, CancellationToken cancellationToken)
    {
        // Nothing is done when Steam isn't running or its executable is missing.
        if (!SteamProcessService.IsSteamRunning() || !File.Exists(paths.SteamExe))
        {
            return;
        }

        Process.Start(new ProcessStartInfo(paths.SteamExe, "-shutdown") { UseShellExecute = false })?.Dispose();
        // Polls every 500 ms for at most 30 tries (15 s). The loop ends early once Steam exits,
        // and the caller carries on either way.
        for (var i = 0; i < 30 && SteamProcessService.IsSteamRunning(); i++)
        {
            await Task.Delay(500, cancellationToken);
        }
    }

    // The account becomes the only MostRecent one, allowed to sign in automatically; others keep their entries.
    private static void WriteLoginUser(SteamPaths paths, string steamId, string accountName, string? personaName)
    {
        // The whole file is rebuilt from this template, so only the fields written by Append
        // survive for each account.
        var builder = new StringBuilder("\"users\"\n{\n");
        void Append(string id, string account, string? persona, bool recent, string? timestamp) =>
            builder.Append($"\t\"{id}\"\n\t{{\n\t\t\"AccountName\"\t\t\"{account}\"\n\t\t\"PersonaName\"\t\t\"{persona ?? account}\"\n" +
                           $"\t\t\"RememberPassword\"\t\t\"1\"\n\t\t\"MostRecent\"\t\t\"{(recent ? 1 : 0)}\"\n" +
                           $"\t\t\"AllowAutoLogin\"\t\t\"{(recent ? 1 : 0)}\"\n\t\t\"Timestamp\"\t\t\"{timestamp ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()}\"\n\t}}\n");
        // Existing accounts are read before the overwrite. Their timestamps are kept, and the
        // signed-in account gets the current Unix time.
        var users = new SteamConfigService().ReadLoginUsers(paths);
        foreach (var user in users.Where(u => u.SteamId != steamId))
        {
            // Every other account is written with MostRecent and AllowAutoLogin set to 0.
            Append(user.SteamId, user.AccountName, user.PersonaName, false, user.Timestamp);
        }

        // The signed-in account goes last. Its persona name falls back to the one already in the
        // file, then to the account name inside Append.
        Append(steamId, accountName, personaName ?? users.FirstOrDefault(u => u.SteamId == steamId)?.PersonaName, true, null);
        // The config directory is created in case the install has none yet.
        Directory.CreateDirectory(paths.ConfigDirectory);
        File.WriteAllText(paths.LoginUsersFile, builder.Append("}\n").ToString());
    }
}
