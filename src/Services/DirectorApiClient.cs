/*
 * Calls the director's internal HTTP API with a GET to the trimmed base URL plus a fixed path, a
 * Bearer token and one shared no-proxy HttpClient. Network and parse failures come back as a
 * DirectorApiResult with Error status rather than being thrown, while cancellation is rethrown.
 * The JSON endpoints pass the body through ClassifyEnvelope, which reads the envelope's code and
 * msg and picks a status. On Success they parse the body again to deserialize its data element.
 * DownloadDemoAsync skips the envelope, judges the raw HTTP status and returns the demo bytes with
 * a file name taken from Content-Disposition.
 */
using OpenSteam.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace OpenSteam.Services;

/// <summary>
/// Client for the director's internal match API.
/// </summary>
internal sealed class DirectorApiClient
{
    /// <summary>
    /// Static, so all instances share one connection pool; it never uses a proxy and allows up to
    /// 15 minutes for each request.
    /// </summary>
    private static readonly HttpClient SharedHttp = DirectHttp.Create(TimeSpan.FromMinutes(15));

    /// <summary>Authenticated ping against the director API.</summary>
    public async Task<DirectorApiResult<object?>> ProbeAuthAsync(
        string apiBaseUrl, string directorToken, CancellationToken cancellationToken = default)
    {
        // Argument checks stay outside try, so a blank base URL or token throws instead of
        // becoming an Error result.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(directorToken);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + "/api/v1/internal/director/ping");
        // The token is trimmed so surrounding whitespace does not end up in the Authorization
        // header.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", directorToken.Trim());
        try
        {
            using var response = await SharedHttp.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            // Only the envelope status matters here and no data is read, so Success means the
            // server accepted the token and answered with code 200.
            var status = ClassifyEnvelope(body, (int)response.StatusCode, out var message);
            return new DirectorApiResult<object?> { Status = status, Message = message };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers can tell it apart from failures; every other
            // exception becomes an Error result carrying the exception message.
            throw;
        }
        catch (Exception ex)
        {
            return new DirectorApiResult<object?> { Status = DirectorApiStatus.Error, Message = ex.Message };
        }
    }

    public async Task<DirectorApiResult<DirectorObConnectView>> GetObConnectAsync(
        string apiBaseUrl, string directorToken, long matchId,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(directorToken);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        var url = $"/api/v1/internal/matches/{matchId}/ob-connect";

        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", directorToken.Trim());

        try
        {
            using var response = await SharedHttp.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            var status = ClassifyEnvelope(body, (int)response.StatusCode, out var message);
            if (status != DirectorApiStatus.Success)
            {
                return new DirectorApiResult<DirectorObConnectView> { Status = status, Message = message };
            }

            // The body is parsed a second time to reach data; ClassifyEnvelope has already
            // confirmed it is valid JSON.
            using var doc = JsonDocument.Parse(body);
            // A missing or null data field counts as NotFound, using the server's msg when there
            // is one.
            if (!doc.RootElement.TryGetProperty("data", out var data) || data.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
            {
                return new DirectorApiResult<DirectorObConnectView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = message ?? "响应数据为空",
                };
            }

            // Deserializes only the data element, using the type info from DirectorApiJsonContext.
            var view = JsonSerializer.Deserialize(data.GetRawText(), DirectorApiJsonContext.Default.DirectorObConnectView);
            if (view == null)
            {
                return new DirectorApiResult<DirectorObConnectView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = "ob connect empty",
                };
            }

            var endpoint = view.Address?.Trim();
            if (string.IsNullOrWhiteSpace(endpoint) &&
                !string.IsNullOrWhiteSpace(view.Host) && view.Port is > 0)
            {
                endpoint = view.Host.Trim() + ":" + view.Port.Value;
                view.Address = endpoint;
            }

            // A view is usable with either an endpoint or a connect command; with neither, it is
            // reported as NotFound rather than Success.
            if (string.IsNullOrWhiteSpace(endpoint) && string.IsNullOrWhiteSpace(view.ConnectCommand))
            {
                return new DirectorApiResult<DirectorObConnectView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = "connect not configured",
                };
            }

            return new DirectorApiResult<DirectorObConnectView>
            {
                Status = DirectorApiStatus.Success,
                Data = view,
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return new DirectorApiResult<DirectorObConnectView>
            {
                Status = DirectorApiStatus.Error,
                Message = ex.Message,
            };
        }
    }

    /// <summary>Prepared demo entries without downloading bytes.</summary>
    public async Task<DirectorApiResult<DirectorDemoReplayView>> GetDemoReplayAsync(
        string apiBaseUrl,
        string directorToken,
        long matchId,
        CancellationToken cancellationToken = default)
    {
        // Same request and envelope handling as GetObConnectAsync, but the view is returned as
        // deserialized, with no field checks.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(directorToken);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        var url = $"/api/v1/internal/matches/{matchId}/demo-replay";

        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", directorToken.Trim());

        try
        {
            using var response = await SharedHttp.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            var status = ClassifyEnvelope(body, (int)response.StatusCode, out var message);
            if (status != DirectorApiStatus.Success)
            {
                return new DirectorApiResult<DirectorDemoReplayView> { Status = status, Message = message };
            }

            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("data", out var data) || data.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
            {
                return new DirectorApiResult<DirectorDemoReplayView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = message ?? "响应数据为空",
                };
            }

            var view = JsonSerializer.Deserialize(
                data.GetRawText(),
                DirectorApiJsonContext.Default.DirectorDemoReplayView);
            if (view == null)
            {
                return new DirectorApiResult<DirectorDemoReplayView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = "demo replay empty",
                };
            }

            return new DirectorApiResult<DirectorDemoReplayView>
            {
                Status = DirectorApiStatus.Success,
                Data = view,
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return new DirectorApiResult<DirectorDemoReplayView>
            {
                Status = DirectorApiStatus.Error,
                Message = ex.Message,
            };
        }
    }

    /// <summary>
    /// Downloads a match demo <c>.dem.zst</c>, optionally for a given <paramref name="roundId"/>
    /// and <paramref name="mapIndex"/>.
    /// </summary>
    public async Task<DirectorApiResult<(byte[] Demo, string FileName)>> DownloadDemoAsync(
        string apiBaseUrl,
        string directorToken,
        long matchId,
        string kind,
        long? roundId,
        int? mapIndex,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(directorToken);
        var baseUrl = apiBaseUrl.TrimEnd('/');

        // kind is trimmed and escaped; roundId is sent only when above zero and mapIndex only when
        // zero or more. E.g. kind full, roundId null and mapIndex 0 give ?kind=full&mapIndex=0.
        // Invariant culture keeps the numbers independent of the user's culture.
        var query = new List<string> { "kind=" + Uri.EscapeDataString(kind.Trim()) };
        if (roundId is > 0)
        {
            query.Add("roundId=" + roundId.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (mapIndex is >= 0)
        {
            query.Add("mapIndex=" + mapIndex.Value.ToString(CultureInfo.InvariantCulture));
        }

        var url = $"{baseUrl}/api/v1/internal/matches/{matchId}/demo-download?{string.Join("&", query)}";

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", directorToken.Trim());

        try
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the status is checked
            // before the body is read.
            using var response = await SharedHttp
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // This endpoint is judged by the HTTP status alone, not by a JSON envelope; 401 and
            // 404 map to their own statuses, and a 404 body is passed back as the message text.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return new DirectorApiResult<(byte[], string)>
                {
                    Status = DirectorApiStatus.Unauthorized,
                    Message = "unauthorized",
                };
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                return new DirectorApiResult<(byte[], string)>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = string.IsNullOrWhiteSpace(body) ? "not found" : body,
                };
            }

            // Other non-2xx codes become Error with the body as message, e.g. a 503 with an empty
            // body gives HTTP 503.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                return new DirectorApiResult<(byte[], string)>
                {
                    Status = DirectorApiStatus.Error,
                    Message = string.IsNullOrWhiteSpace(body) ? $"HTTP {(int)response.StatusCode}" : body,
                };
            }

            // The whole demo is buffered in memory, and an empty body is treated as Error.
            var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            if (bytes.Length == 0)
            {
                return new DirectorApiResult<(byte[], string)>
                {
                    Status = DirectorApiStatus.Error,
                    Message = "empty demo",
                };
            }

            // FileNameStar is preferred over FileName; when neither yields a name, match 42 gets
            // match42.dem.zst.
            var disposition = response.Content.Headers.ContentDisposition;
            var rawName = disposition?.FileNameStar ?? disposition?.FileName;
            var fileName = TryParseFileName(rawName) ?? $"match{matchId}.dem.zst";

            return new DirectorApiResult<(byte[], string)>
            {
                Status = DirectorApiStatus.Success,
                Data = (bytes, fileName),
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return new DirectorApiResult<(byte[], string)>
            {
                Status = DirectorApiStatus.Error,
                Message = ex.Message,
            };
        }
    }

    /// <summary>Overlay package metadata.</summary>
    public Task<DirectorApiResult<DirectorOverlayPackageView>> GetOverlayPackageAsync(
        string apiBaseUrl, string directorToken, CancellationToken cancellationToken = default) =>
        GetPackageAsync(apiBaseUrl, directorToken, "/api/v1/internal/opensteam/overlay-package",
            "叠层包解析失败", cancellationToken);

    /// <summary>Highlights engine package metadata.</summary>
    public Task<DirectorApiResult<DirectorOverlayPackageView>> GetHighlightsPackageAsync(
        string apiBaseUrl, string directorToken, CancellationToken cancellationToken = default) =>
        GetPackageAsync(apiBaseUrl, directorToken, "/api/v1/internal/opensteam/highlights-package",
            "集锦引擎包解析失败", cancellationToken);

    /// <summary>共用分发元数据体 + data 解析。</summary>
    private async Task<DirectorApiResult<DirectorOverlayPackageView>> GetPackageAsync(
        string apiBaseUrl, string directorToken, string relativePath, string parseFailMessage,
        CancellationToken cancellationToken)
    {
        // Shared by the overlay and highlights methods, with the same envelope and data handling
        // as the other JSON calls; parseFailMessage is used only when data deserializes to null.
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);
        ArgumentException.ThrowIfNullOrWhiteSpace(directorToken);
        var baseUrl = apiBaseUrl.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Get, baseUrl + relativePath);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", directorToken.Trim());
        try
        {
            using var response = await SharedHttp.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            var status = ClassifyEnvelope(body, (int)response.StatusCode, out var message);
            if (status != DirectorApiStatus.Success)
            {
                return new DirectorApiResult<DirectorOverlayPackageView> { Status = status, Message = message };
            }

            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("data", out var data) || data.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
            {
                return new DirectorApiResult<DirectorOverlayPackageView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = message ?? "响应数据为空",
                };
            }

            var view = JsonSerializer.Deserialize(data.GetRawText(),
                DirectorApiJsonContext.Default.DirectorOverlayPackageView);
            if (view == null)
            {
                return new DirectorApiResult<DirectorOverlayPackageView>
                {
                    Status = DirectorApiStatus.NotFound,
                    Message = parseFailMessage,
                };
            }

            return new DirectorApiResult<DirectorOverlayPackageView>
            {
                Status = DirectorApiStatus.Success,
                Data = view,
            };
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            return new DirectorApiResult<DirectorOverlayPackageView>
            {
                Status = DirectorApiStatus.Error,
                Message = ex.Message,
            };
        }
    }

    /// <summary>
    /// Trims whitespace and quotes, strips a UTF-8'' prefix of 7 characters and percent-decodes the
    /// rest, then keeps only the last path segment, e.g. UTF-8''a%2Fx.dem.zst becomes x.dem.zst.
    /// Returns null when nothing is left.
    /// </summary>
    private static string? TryParseFileName(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var cleaned = raw.Trim().Trim('"');
        if (cleaned.StartsWith("UTF-8''", StringComparison.OrdinalIgnoreCase))
        {
            cleaned = Uri.UnescapeDataString(cleaned[7..]);
        }

        return string.IsNullOrWhiteSpace(cleaned) ? null : Path.GetFileName(cleaned);
    }

    /// <summary>
    /// Maps the HTTP status and JSON envelope to a DirectorApiStatus, checking unauthorized first,
    /// then not found, then any code other than 200.
    /// </summary>
    private static DirectorApiStatus ClassifyEnvelope(string body, int httpStatus, out string? message)
    {
        message = null;
        // An HTTP 401 is decided before the body is parsed, so it is reported even when the body
        // isn't JSON.
        if (httpStatus == (int)HttpStatusCode.Unauthorized)
        {
            message = "unauthorized";
            return DirectorApiStatus.Unauthorized;
        }

        try
        {
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            // The envelope's numeric code is used when present, else the HTTP status: HTTP 200
            // with code 500 and msg x is Error with message x, and HTTP 200 with no code field is
            // Success.
            var code = root.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.Number
                ? c.GetInt32()
                : httpStatus;
            message = root.TryGetProperty("msg", out var m) ? m.GetString() : null;

            // A msg of unauthorized in any letter case also counts as Unauthorized, whatever the
            // code.
            if (code == 401 || string.Equals(message, "unauthorized", StringComparison.OrdinalIgnoreCase))
            {
                return DirectorApiStatus.Unauthorized;
            }

            // An HTTP 404 counts as NotFound even when the envelope says 200.
            if (code == 404 || httpStatus == (int)HttpStatusCode.NotFound)
            {
                return DirectorApiStatus.NotFound;
            }

            if (code != 200)
            {
                // Keeps the server message; without one the code is reported, e.g. code=500.
                message ??= "code=" + code;
                return DirectorApiStatus.Error;
            }

            return DirectorApiStatus.Success;
        }
        catch (JsonException ex)
        {
            // Non-JSON bodies, including an empty one, end here as Error with the parser's message
            // appended.
            message = "响应解析失败: " + ex.Message;
            return DirectorApiStatus.Error;
        }
    }
}
