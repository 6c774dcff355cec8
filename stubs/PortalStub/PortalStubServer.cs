// Portal stand-in for tests and dev runs: builds the ASP.NET Core host, the {code, msg, data} envelope
// and the media files. Each endpoint group lives in its own file as an extension method on the /api/v1 group.
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PortalStub;

public static class PortalStubServer
{
    /// <summary>
    /// Builds the stand-in on a loopback URL (port 0 picks a free port; read it from app.Urls after StartAsync).
    /// seedPath defaults to seed.json beside the assembly. The /internal endpoints answer only directorToken
    /// (none without it).
    /// </summary>
    public static WebApplication Build(string url = "http://127.0.0.1:0", string? seedPath = null, string? directorToken = null)
    {
        var uri = new Uri(url);
        if (!IPAddress.TryParse(uri.Host, out var ip) || !IPAddress.IsLoopback(ip))
            throw new ArgumentException("The portal stand-in binds to 127.0.0.1 only.", nameof(url));

        var state = PortalState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() => state.Origin = app.Urls.First());

        app.MapGet("/media/{name}", (string name) => Results.File(Png.ForName(name), "image/png"));
        app.MapGet("/uploads/{name}", (string name) =>
            state.Uploads.TryGetValue(name, out var f) ? Results.File(f.Bytes, f.ContentType) : Results.NotFound());

        var api = app.MapGroup("/api/v1").AddEndpointFilter(state.Serialize);
        api.MapPublicEndpoints(state);
        api.MapAuthEndpoints(state);
        api.MapMeEndpoints(state);
        api.MapTeamEndpoints(state);
        api.MapDirectorEndpoints(state, directorToken);
        app.MapBpEndpoints(api, state);
        api.MapTrtcIntegrityEndpoints(state);
        return app;
    }

    /// <summary>The state of a built stand-in, for tests (e.g. State(app).LastSmsCode(phone)).</summary>
    public static PortalState State(this WebApplication app) => app.Services.GetRequiredService<PortalState>();

    /// <summary>The base URL the app's JalvavoApiBaseUrl should take; valid after StartAsync.</summary>
    public static string BaseUrl(this WebApplication app) => app.Urls.First();
}

/// <summary>The portal's answer: HTTP 200 with code 200 on success, or another code and msg on a refusal.</summary>
public static class Env
{
    // Serialized at once, so lazy answers are computed inside the request's turn on the state.
    public static IResult Ok(object? data = null) => Json(new { code = 200, msg = "success", data });
    public static IResult Fail(int code, string msg) => Json(new { code, msg });
    public static IResult Json(object body) => Results.Text(JsonSerializer.Serialize(body, Options), "application/json");
    // Nulls are left out, so the client's defaults apply to anything the stand-in doesn't know.
    internal static readonly JsonSerializerOptions Options = new(JsonSerializerOptions.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}

/// <summary>A refusal thrown anywhere in a handler; the /api/v1 filter turns it into the error envelope.</summary>
public sealed class PortalError(int code, string msg) : Exception(msg)
{
    public int Code { get; } = code;
}
