using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using OpenSteam.Services.Integrity;
using PortalStub;
using Xunit;

namespace OpenSteam.Tests;

// Camera streaming for my match and the integrity probe against the portal stand-in, signed in as
// Aster (user 101, team 11, which plays match 1008). Settings go through AppState.SettingsService, as
// the coordinators read them, in a temp data folder.
public sealed class TrtcIntegrityTests : IAsyncLifetime
{
    private const string Phone = "13800000001", UserId = "101";
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "opensteam-tests-" + Guid.NewGuid().ToString("N"));
    private readonly JalvavoPortalApiClient _api = new();
    private WebApplication _portal = null!;
    private string _base = "", _token = "";

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, _dataDir);
        Environment.SetEnvironmentVariable(OpenSteamEnvironmentDefaults.ApiBaseUrlVariable, null);
        OpenSteamPaths.Release();
        _portal = PortalStubServer.Build();
        await _portal.StartAsync();
        _base = _portal.BaseUrl();

        var captcha = await _api.GenerateSliderCaptchaAsync(_base);
        var left = _portal.State().CaptchaPieceX(captcha.Id!)!.Value;
        await _api.SendSmsAsync(_base, Phone, new SmsCaptchaPayload { CaptchaId = captcha.Id!, Captcha = new CaptchaTrackPayload { Left = left } });
        _token = (await _api.LoginAsync(_base, Phone, _portal.State().LastSmsCode(Phone)!)).Token!;
        EditSettings(s => (s.JalvavoApiBaseUrl, s.JalvavoPortalToken, s.JalvavoMatchId, s.IntegrityProbeEnabled) = (_base, _token, 1008, true));
    }

    public async Task DisposeAsync()
    {
        await _portal.DisposeAsync();
        OpenSteamPaths.Release();
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, null);
        try { Directory.Delete(_dataDir, recursive: true); } catch (IOException) { }
    }

    private static void EditSettings(Action<AppSettings> edit)
    {
        var settings = AppState.SettingsService.Load();
        edit(settings);
        AppState.SettingsService.Save(settings);
    }

    [Fact]
    public async Task Camera_CredentialsFetchedAndHeartbeatSent_ForMyMatch()
    {
        // The calls TrtcStreamCoordinator makes for JalvavoMatchId; past them it needs the preview
        // window and the native SDK, which this machine lacks.
        var credentials = await _api.FetchTrtcCredentialsAsync(_base, _token, 1008);
        await _api.PostCameraHeartbeatAsync(_base, _token, 1008);

        Assert.True(credentials!.SdkAppId > 0);
        Assert.False(string.IsNullOrWhiteSpace(credentials.RoomId));
        Assert.False(string.IsNullOrWhiteSpace(credentials.UserId));
        Assert.False(string.IsNullOrWhiteSpace(credentials.UserSig));
        Assert.Equal([UserId], _portal.State().CameraHeartbeats("1008"));
    }

    [Theory]
    [InlineData("api", "Trtc_Error_ApiBaseUrlRequired")]
    [InlineData("token", "Trtc_Error_PortalTokenRequired")]
    [InlineData("match", "Trtc_Error_MatchIdRequired")]
    public async Task CameraStart_WithoutApiAddressTokenOrMatch_FailsBeforeAnyCall(string missing, string messageKey)
    {
        EditSettings(s =>
        {
            if (missing == "api") s.JalvavoApiBaseUrl = "";
            if (missing == "token") s.JalvavoPortalToken = "";
            if (missing == "match") s.JalvavoMatchId = 0;
        });

        // StartAsync's first step; StartAsync itself can't be compiled here, as it goes on to the WPF
        // preview window, and this host has no WPF.
        var coordinator = new TrtcStreamCoordinator();
        var fetch = typeof(TrtcStreamCoordinator).GetMethod("FetchCredentialsAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            (Task<TrtcCredentials>)fetch.Invoke(coordinator, [AppState.SettingsService.Load(), CancellationToken.None])!);

        Assert.Equal(Loc.T(messageKey), e.Message);
    }

    [Fact]
    public async Task IntegrityProbe_PostsReportWithMatchId()
    {
        var reports = await ReportOnceAsync(new IntegrityProbeCoordinator(), 1);

        Assert.Equal(1008L, reports[0].GetProperty("matchId").GetInt64());
        Assert.StartsWith("v", reports[0].GetProperty("clientVersion").GetString());
        // Off Windows the collector skips WMI and window titles; the caption falls back to the OS version.
        Assert.False(string.IsNullOrEmpty(reports[0].GetProperty("osCaption").GetString()));
    }

    [Fact]
    public async Task IntegrityProbe_UsesServerSetsAfterOneGoodFetch_BuiltInListsBefore()
    {
        // This test host's own process name is on the server's list only, so a hit on it shows
        // which lists the collector used.
        var self = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();
        var probe = new IntegrityProbeCoordinator();
        static List<string?> Hits(JsonElement r) => r.GetProperty("processHits").EnumerateArray().Select(x => x.GetString()).ToList();

        _portal.State().ProbeSignatures = null;
        var before = await ReportOnceAsync(probe, 1);
        _portal.State().ProbeSignatures = new ProbeSignatures { Version = 4, ProcessBlacklist = [self] };
        var good = await ReportOnceAsync(probe, 2);
        _portal.State().ProbeSignatures = null;
        EditSettings(s => s.JalvavoMatchId = 0);
        var afterFailedFetch = await ReportOnceAsync(probe, 3);

        Assert.DoesNotContain(self, Hits(before[0]));
        Assert.Contains(self, Hits(good[1]));
        Assert.Contains("BLACKLIST_PROC", good[1].GetProperty("hitFlags").EnumerateArray().Select(x => x.GetString()));
        // The last good sets stay in use when a later fetch fails; no match id once it is unset.
        Assert.Contains(self, Hits(afterFailedFetch[2]));
        Assert.False(afterFailedFetch[2].TryGetProperty("matchId", out var id) && id.ValueKind != JsonValueKind.Null);
    }

    // A portal that leaves the signature fetch or the report unanswered past the client's timeout:
    // a timed-out fetch leaves the lists as they were and the report still goes out; a timed-out
    // report counts as failed. Neither ends the loop as Stop does.
    [Theory]
    [InlineData("GET", "Ok")]
    [InlineData("POST", "Failed")]
    public async Task IntegrityProbe_TimedOutRequest_DoesNotEndTheLoop(string unansweredMethod, string status)
    {
        await using var portal = WebApplication.Create();
        portal.Urls.Add("http://127.0.0.1:0");
        portal.Run(async ctx =>
        {
            if (ctx.Request.Method == unansweredMethod) await Task.Delay(Timeout.Infinite, ctx.RequestAborted);
            await ctx.Response.WriteAsJsonAsync(new { code = 200 });
        });
        await portal.StartAsync();
        EditSettings(s => s.JalvavoApiBaseUrl = portal.BaseUrl());
        var probe = new IntegrityProbeCoordinator();

        probe.Start();
        for (var i = 0; i < 600 && probe.LastStatus == "Idle"; i++)
            await Task.Delay(100);
        var reached = probe.LastStatus;
        probe.Stop();

        Assert.Equal(status, reached);
    }

    /// <summary>Starts the probe loop, whose first report goes out at once, and stops it once the stand-in holds it.</summary>
    private async Task<List<JsonElement>> ReportOnceAsync(IntegrityProbeCoordinator probe, int count)
    {
        probe.Start();
        try
        {
            for (var i = 0; i < 200 && _portal.State().ProbeReportsOf(UserId).Count < count; i++)
                await Task.Delay(50);
            return _portal.State().ProbeReportsOf(UserId);
        }
        finally
        {
            probe.Stop();
        }
    }
}
