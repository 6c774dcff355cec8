/*
 * Builds a snapshot of the local Steam account and fills in its display name and avatar. Detect
 * reads the install path and active login account, and FromLoginResult builds a snapshot after a
 * login; each takes the stored persona name and avatar URL from the history account. EnrichAsync
 * may change the persona name and avatar URL in place using the public community profile XML.
 * EnsureAvatarOnUiThread then sets a BitmapImage from the local avatar cache, the history account,
 * or the avatar URL, in that order. Running EnrichAsync first lets a fetched URL serve as the last
 * fallback.
 */
using System.IO;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Xml.Linq;
using Microsoft.UI.Xaml.Media.Imaging;
using OpenSteam.Models;

namespace OpenSteam.Services;

/// <summary>
/// Mutable snapshot of one local account; a bare instance has every flag false and every value
/// null.
/// </summary>
internal sealed class SteamLocalSession
{
    public bool HasLocalAccount { get; set; }
    public bool IsSteamRunning { get; set; }
    public bool IsLoggedIn { get; set; }
    public string? AccountName { get; set; }
    public string? SteamId { get; set; }
    public string? PersonaName { get; set; }
    public string? AvatarUrl { get; set; }
    public BitmapImage? AvatarImage { get; set; }
}

internal sealed class SteamLocalSessionService
{
    /// <summary>
    /// Shared static client whose 4-second timeout bounds the profile request; a timeout is caught
    /// below and gives null.
    /// </summary>
    private static readonly HttpClient SharedHttp = new()
    {
        Timeout = TimeSpan.FromSeconds(4),
    };

    private readonly SteamConfigService _config = new();

    public SteamLocalSession Detect()
    {
        try
        {
            // Without an install path, return a session with every flag false.
            if (SteamPathCoordinator.TryResolveInstallPath() is null)
            {
                return new SteamLocalSession
                {
                    HasLocalAccount = false,
                    IsSteamRunning = false,
                    IsLoggedIn = false,
                };
            }

            var paths = SteamPathCoordinator.ResolvePathsOrThrow();
            var loginUser = _config.TryGetActiveLoginAccount(paths);

            // A missing login account or a blank SteamId also counts as no local account.
            if (loginUser is null || string.IsNullOrWhiteSpace(loginUser.SteamId))
            {
                return new SteamLocalSession
                {
                    HasLocalAccount = false,
                    IsSteamRunning = false,
                    IsLoggedIn = false,
                };
            }

            var isSteamRunning = SteamProcessService.IsSteamRunning();
            var historyAccount = AppState.FindHistoryAccount(loginUser.SteamId);

            // IsLoggedIn just mirrors whether the Steam process runs. Persona falls back from
            // config to history to account name, e.g. blank config persona and history "Alice"
            // gives "Alice".
            return new SteamLocalSession
            {
                HasLocalAccount = true,
                IsSteamRunning = isSteamRunning,
                IsLoggedIn = isSteamRunning,
                AccountName = loginUser.AccountName,
                SteamId = loginUser.SteamId,
                PersonaName = FirstNonEmpty(loginUser.PersonaName, historyAccount?.PersonaName, loginUser.AccountName),
                AvatarUrl = historyAccount?.AvatarUrl,
                AvatarImage = null,
            };
        }
        catch (Exception exception)
        {
            AppLog.Warn($"检测本机 Steam 登录状态失败：{exception.GetType().Name}: {exception.Message}");
            // Any failure yields a default session, which matches the no-account result above.
            return new SteamLocalSession();
        }
    }

    /// <summary>
    /// Unlike Detect, IsLoggedIn is always true here, whatever the process state.
    /// </summary>
    public SteamLocalSession FromLoginResult(string accountName, string steamId)
    {
        var historyAccount = AppState.FindHistoryAccount(steamId);

        return new SteamLocalSession
        {
            HasLocalAccount = true,
            IsSteamRunning = SteamProcessService.IsSteamRunning(),
            IsLoggedIn = true,
            AccountName = accountName,
            SteamId = steamId,
            PersonaName = FirstNonEmpty(historyAccount?.PersonaName, accountName),
            AvatarUrl = historyAccount?.AvatarUrl,
            AvatarImage = null,
        };
    }

    public async Task EnrichAsync(SteamLocalSession session, CancellationToken cancellationToken = default)
    {
        if (!session.HasLocalAccount || string.IsNullOrWhiteSpace(session.SteamId))
        {
            return;
        }

        // The persona counts as a placeholder when blank or equal to the account name ignoring
        // case, e.g. "bob" vs "Bob".
        var personaLooksLikeAccount = string.IsNullOrWhiteSpace(session.PersonaName)
            || string.Equals(session.PersonaName, session.AccountName, StringComparison.OrdinalIgnoreCase);

        // The network call is skipped only when both a real persona and an image exist; AvatarUrl
        // plays no part in this check.
        if (!personaLooksLikeAccount && session.AvatarImage is not null)
        {
            return;
        }

        // Null here covers network, status and parse failures, leaving the session unchanged.
        var profile = await TryGetSteamProfileAsync(session.SteamId, cancellationToken);
        if (profile is null)
        {
            return;
        }

        var (profilePersonaName, avatarUrl) = profile.Value;
        if (!string.IsNullOrWhiteSpace(profilePersonaName))
        {
            // A real persona already on the session is kept; only a placeholder is replaced.
            if (personaLooksLikeAccount || string.IsNullOrWhiteSpace(session.PersonaName))
            {
                session.PersonaName = profilePersonaName;
            }
        }

        if (!string.IsNullOrWhiteSpace(avatarUrl))
        {
            // The avatar URL is replaced whenever the profile has one, even if the persona was
            // kept.
            session.AvatarUrl = avatarUrl;
        }
    }

    public void EnsureAvatarOnUiThread(SteamLocalSession session)
    {
        // An existing image or a blank SteamId leaves the session untouched.
        if (session.AvatarImage is not null || string.IsNullOrWhiteSpace(session.SteamId))
        {
            return;
        }

        var steamInstallPath = SteamPathCoordinator.TryResolveInstallPath();
        if (steamInstallPath is not null)
        {
            // Steam's own avatar cache is tried first.
            session.AvatarImage = TryLoadSteamAvatarCache(steamInstallPath, session.SteamId);
            if (session.AvatarImage is not null)
            {
                return;
            }
        }

        var historyAccount = AppState.FindHistoryAccount(session.SteamId);
        if (historyAccount is not null)
        {
            try
            {
                // Reading the history image may throw; the error is logged and the URL fallback
                // below is still tried.
                session.AvatarImage = historyAccount.AvatarImage;
            }
            catch (Exception exception)
            {
                AppLog.Warn($"历史头像解码失败：{exception.Message}");
            }
        }

        // If still no avatar, create one from URL
        if (session.AvatarImage is null
            && !string.IsNullOrWhiteSpace(session.AvatarUrl)
            && Uri.TryCreate(session.AvatarUrl, UriKind.Absolute, out var avatarUri)
            && (avatarUri.Scheme == Uri.UriSchemeHttp || avatarUri.Scheme == Uri.UriSchemeHttps))
        {
            try
            {
                // Only http and https absolute URLs reach here; the image loads the URL itself, so
                // later download failures are not caught.
                session.AvatarImage = CreateRemoteAvatar(session.AvatarUrl!);
            }
            catch (Exception exception)
            {
                AppLog.Warn($"远程头像创建失败：{exception.Message}");
            }
        }
    }

    private static BitmapImage? TryLoadSteamAvatarCache(string? steamInstallPath, string? steamId)
    {
        if (string.IsNullOrWhiteSpace(steamInstallPath) || string.IsNullOrWhiteSpace(steamId))
        {
            return null;
        }

        // Extensions are tried in this order; the first file that decodes wins, and a failing one
        // is logged before the next is tried.
        foreach (var extension in new[] { ".png", ".jpg", ".jpeg" })
        {
            var path = Path.Combine(steamInstallPath, "config", "avatarcache", $"{steamId.Trim()}{extension}");
            if (!File.Exists(path))
            {
                continue;
            }

            try
            {
                byte[] bytes;
                // FileShare.ReadWrite allows reading while another process holds the file open for
                // writing; the bytes are copied so the handle is closed before decoding.
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    bytes = new byte[fileStream.Length];
                    fileStream.ReadExactly(bytes);
                }

                // Decoding at 160 pixels wide keeps the bitmap small.
                var image = new BitmapImage
                {
                    DecodePixelWidth = 160,
                };

                using var stream = new MemoryStream(bytes);
                image.SetSource(stream.AsRandomAccessStream());
                return image;
            }
            catch (Exception exception)
            {
                AppLog.Warn($"加载本机 Steam 头像失败：{path}，{exception.Message}");
            }
        }

        return null;
    }

    private static BitmapImage CreateRemoteAvatar(string url)
    {
        return new BitmapImage
        {
            DecodePixelWidth = 160,
            UriSource = new Uri(url),
        };
    }

    private static async Task<(string? PersonaName, string? AvatarUrl)?> TryGetSteamProfileAsync(
        string? steamId,
        CancellationToken cancellationToken)
    {
        // Caller cancellation is not caught and reaches the caller; any other failure, including a
        // timeout, a non-success status or malformed XML, is logged and gives null.
        try
        {
            // The ticks parameter makes every request URL distinct. A null steamId throws here and
            // is logged like any other failure.
            var url = $"https://steamcommunity.com/profiles/{Uri.EscapeDataString(steamId!.Trim())}?xml=1&nc={DateTimeOffset.UtcNow.Ticks}";
            using var response = await SharedHttp.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();

            var xml = await response.Content.ReadAsStringAsync(cancellationToken);
            var document = XDocument.Parse(xml);
            var root = document.Root;
            if (root is null)
            {
                return null;
            }

            // avatarFull is preferred over avatarMedium, and the steamID element carries the
            // display name.
            var avatarUrl = root.Element("avatarFull")?.Value ?? root.Element("avatarMedium")?.Value;
            var personaName = root.Element("steamID")?.Value;
            return (personaName, avatarUrl);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            AppLog.Warn($"抓取当前 Steam 资料失败（{steamId}）：{exception.Message}");
            return null;
        }
    }

    private static string? FirstNonEmpty(params string?[] values)
    {
        // Returns null when every value is null or whitespace.
        return values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
    }
}
