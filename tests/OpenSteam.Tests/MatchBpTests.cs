using System.IO;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using OpenSteam.Models;
using OpenSteam.Services;
using PortalStub;
using Xunit;

namespace OpenSteam.Tests;

// Map ban/pick of the upcoming BO3 match 1008 (NOVA, team 11, as A against CYW, team 13, as B) on the
// portal stand-in, through the calls MatchBpPage makes, signed in as both captains (Aster and Frost),
// with a BpStompClient subscribed as the page's. The app log goes to a temp data folder.
public sealed class MatchBpTests : IAsyncLifetime
{
    private const long MatchId = 1008;
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "opensteam-tests-" + Guid.NewGuid().ToString("N"));
    private readonly JalvavoPortalApiClient _api = new();
    private readonly BpStompClient _stomp = new();
    private readonly Channel<MatchBpState> _pushed = Channel.CreateUnbounded<MatchBpState>();
    private readonly Channel<bool> _connection = Channel.CreateUnbounded<bool>();
    private WebApplication _portal = null!;
    private string _base = "", _tokenA = "", _tokenB = "";

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, _dataDir);
        OpenSteamPaths.Release();
        _portal = PortalStubServer.Build();
        await _portal.StartAsync();
        _base = _portal.BaseUrl();
        _tokenA = await SignInAsync("13800000001");
        _tokenB = await SignInAsync("13800000006");
        _stomp.StateReceived += s => _pushed.Writer.TryWrite(s);
        _stomp.ConnectionChanged += c => _connection.Writer.TryWrite(c);
        _stomp.Start(_base, MatchId, _tokenA);
        await SubscribedAsync();
    }

    /// <summary>The client reports itself connected once SUBSCRIBE is sent; the stand-in gets a moment to read it.</summary>
    private async Task SubscribedAsync(int seconds = 5)
    {
        Assert.True(await Next(_connection, seconds));
        await Task.Delay(200);
    }

    public async Task DisposeAsync()
    {
        _stomp.Stop();
        await _portal.DisposeAsync();
        OpenSteamPaths.Release();
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, null);
        try { Directory.Delete(_dataDir, recursive: true); } catch (IOException) { }
    }

    private async Task<string> SignInAsync(string phone)
    {
        var captcha = await _api.GenerateSliderCaptchaAsync(_base);
        var left = _portal.State().CaptchaPieceX(captcha.Id!)!.Value;
        await _api.SendSmsAsync(_base, phone, new SmsCaptchaPayload { CaptchaId = captcha.Id!, Captcha = new CaptchaTrackPayload { Left = left } });
        return (await _api.LoginAsync(_base, phone, _portal.State().LastSmsCode(phone)!)).Token!;
    }

    private static async Task<T> Next<T>(Channel<T> channel, int seconds = 5)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        return await channel.Reader.ReadAsync(timeout.Token);
    }

    /// <summary>Both captains open the page: presence on, as StartStomp reports it; the second one starts the ban/pick.</summary>
    private async Task<MatchBpState> BothCaptainsInAsync()
    {
        await _api.UpdateMatchBpPresenceAsync(_base, _tokenA, MatchId, connected: true);
        var state = await _api.UpdateMatchBpPresenceAsync(_base, _tokenB, MatchId, connected: true);
        Assert.Equal("waiting", (await Next(_pushed)).Status);
        Assert.Equal("running", (await Next(_pushed)).Status);
        Assert.Equal("running", state.Status); // what the page binds before its subscription is up
        return state;
    }

    private Task<MatchBpState> Act(string token, MatchBpState state, string? map = null, string? side = null) =>
        _api.SubmitMatchBpActionAsync(_base, token, MatchId,
            new MatchBpActionRequestBody { Type = state.CurrentStep!.Type, MapCode = map, Side = side, Version = state.Version });

    [Fact]
    public async Task WholeBo3Sequence_EachStepPushedToSubscriber()
    {
        var state = await _api.GetMatchBpAsync(_base, _tokenA, MatchId);
        Assert.Equal(("waiting", "bo3", 5), (state!.Status, state.SeriesBo, state.MapPool.Count));

        state = await BothCaptainsInAsync();
        var steps = new List<string>();
        while (state.Status == "running")
        {
            var step = state.CurrentStep!;
            steps.Add(step.Type + " " + step.ActorSide);
            state = await Act(step.ActorSide == "A" ? _tokenA : _tokenB, state,
                map: step.Type == "side" ? null : step.LegalMaps[0], side: step.Type == "side" ? "CT" : null);
            var pushed = await Next(_pushed);
            Assert.Equal((state.Version, state.Status, state.StepIndex), (pushed.Version, pushed.Status, pushed.StepIndex));
        }

        Assert.Equal(["ban A", "ban B", "pick A", "side B", "pick B", "side A"], steps);
        Assert.Equal("completed", state.Status);
        Assert.Equal(["de_mirage", "de_inferno"], state.Banned);
        Assert.Empty(state.Remaining);
        // Each picker's opponent took CT; the decider's sides go to a knife round.
        Assert.Equal(
            [("de_nuke", 11L, "T", null), ("de_ancient", 13L, "CT", null), ("de_dust2", (long?)null, null, "knife")],
            state.Picked.Select(p => (p.MapCode, p.PickTeamId, p.TeamASide, p.SideMode)));
    }

    [Fact]
    public async Task OutOfTurnAndIllegalMap_Refused_StateUnchanged()
    {
        var state = await BothCaptainsInAsync();
        var outOfTurn = await Assert.ThrowsAsync<InvalidOperationException>(() => Act(_tokenB, state, map: "de_nuke"));
        Assert.Contains("轮到", outOfTurn.Message);

        state = await Act(_tokenA, state, map: "de_nuke");
        foreach (var map in new[] { "de_nuke", "de_anubis" }) // already banned; not in this tournament's pool
            await Assert.ThrowsAsync<InvalidOperationException>(() => Act(_tokenB, state, map: map));

        var now = await _api.GetMatchBpAsync(_base, _tokenA, MatchId);
        Assert.Equal((state.Version, 1, "B"), (now!.Version, now.StepIndex, now.CurrentStep!.ActorSide));
        Assert.Equal(["de_nuke"], now.Banned);
    }

    [Fact]
    public async Task DroppedSocket_ClientReconnectsAndReceivesAgain()
    {
        Assert.Equal(1, _portal.State().DropBpSockets(MatchId.ToString()));
        Assert.False(await Next(_connection));
        // The client waits 3 s before it dials again.
        await SubscribedAsync(seconds: 10);

        await BothCaptainsInAsync();
    }
}
