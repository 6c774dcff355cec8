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

    /// <summary>
    /// Calls a web API method with a protobuf request in input_protobuf_encoded (the query for GET, the form for
    /// POST). The x-eresult header decides the result, not the HTTP status; only when it is absent or
    /// unparsable does a non-2xx status count as failure (-1). Network failures throw HttpRequestException.
    /// </summary>
    public static async Task<(int EResult, string? ErrorMessage, byte[] Body)> CallProtobufAsync(
        string url, byte[] request, bool useGet, CancellationToken cancellationToken)
    {
        var encoded = Convert.ToBase64String(request);
        using var response = useGet
            ? await GetAsync(url + "?input_protobuf_encoded=" + Uri.EscapeDataString(encoded), cancellationToken)
            : await PostFormAsync(url, [new("input_protobuf_encoded", encoded)], cancellationToken);
        var eresult = response.Headers.TryGetValues("x-eresult", out var values) && int.TryParse(values.FirstOrDefault(), out var parsed)
            ? parsed
            : response.IsSuccessStatusCode ? 1 : -1;
        var message = response.Headers.TryGetValues("x-error_message", out var messages) ? messages.FirstOrDefault() : null;
        return (eresult, message, await response.Content.ReadAsByteArrayAsync(cancellationToken));
    }

    public static string FormatNetworkError(HttpRequestException ex) =>
        ex.InnerException is SocketException socket
            ? Loc.Tf("Steam_Error_Network_Format", socket.Message)
            : Loc.Tf("Steam_Error_Network_Format", ex.Message);

    private static string Redirect(string url) =>
        url.StartsWith(DefaultBaseUrl, StringComparison.OrdinalIgnoreCase) ? BaseUrl + url[DefaultBaseUrl.Length..] : url;
}
