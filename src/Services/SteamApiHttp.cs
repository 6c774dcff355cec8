using System.Net.Http;
using System.Net.Sockets;
using OpenSteam.Localization;

namespace OpenSteam.Services;

/// <summary>
/// HTTP for Steam's web API. Requests written against the public address go to the one the
/// settings name (SteamWebApiBaseUrl), so a run can point every Steam call at another server.
/// </summary>
internal static class SteamApiHttp
{
    public const string DefaultBaseUrl = "https://api.steampowered.com/";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>The web API address from the settings, ending with a slash.</summary>
    public static string BaseUrl
    {
        get
        {
            var configured = AppState.SettingsService.Load().SteamWebApiBaseUrl;
            return string.IsNullOrWhiteSpace(configured) ? DefaultBaseUrl : configured.Trim().TrimEnd('/') + "/";
        }
    }

    public static Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken) =>
        Http.GetAsync(Redirect(url), cancellationToken);

    public static Task<HttpResponseMessage> PostFormAsync(
        string url, IEnumerable<KeyValuePair<string, string>> form, CancellationToken cancellationToken) =>
        Http.PostAsync(Redirect(url), new FormUrlEncodedContent(form), cancellationToken);

    public static string FormatNetworkError(HttpRequestException ex) =>
        ex.InnerException is SocketException socket
            ? Loc.Tf("Steam_Error_Network_Format", socket.Message)
            : Loc.Tf("Steam_Error_Network_Format", ex.Message);

    private static string Redirect(string url) =>
        url.StartsWith(DefaultBaseUrl, StringComparison.OrdinalIgnoreCase) ? BaseUrl + url[DefaultBaseUrl.Length..] : url;
}
