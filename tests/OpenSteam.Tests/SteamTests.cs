using System.IO;
using System.Text;
using Microsoft.AspNetCore.Builder;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using SteamStub;
using Xunit;

namespace OpenSteam.Tests;

// The local Steam account jobs through SteamAccountAuthCoordinator and SteamLocalSessionService as
// MySteamPage, PortalAuthPage and HistoryPage call them, against the Steam web API stand-in (SteamWebApiBaseUrl)
// and a temp folder laid out as a Steam install (SteamInstallPath). The stand-in's accounts: aster_cs (no
// Steam Guard), blink_cs (e-mailed code), haze_cs (authenticator code).
public sealed class SteamTests : IAsyncLifetime
{
    /// <summary>
    /// OtherId appears only in the vdf written below; blink_cs's id is written out in the
    /// e-mailed-code test.
    /// </summary>
    private const string AsterId = "76561198000000001", HazeId = "76561198000000003", OtherId = "76561198000000042";
    /// <summary>
    /// The Guid suffix keeps the install and data folders of separate test instances apart.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "opensteam-steam-" + Guid.NewGuid().ToString("N"));
    private readonly SteamAccountAuthCoordinator _auth = new();
    /// <summary>
    /// Assigned in InitializeAsync before any test body runs.
    /// </summary>
    private WebApplication _stub = null!;

    private string LoginUsers => Path.Combine(_root, "Steam", "config", "loginusers.vdf");
    private SteamState Stub => _stub.State();

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Path.Combine(_root, "Steam", "config"));
        Directory.CreateDirectory(Path.Combine(_root, "data"));
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, Path.Combine(_root, "data"));
        OpenSteamPaths.Release();
        // Two accounts: the older one is the MostRecent the client signs in with, the other was signed in later.
        File.WriteAllText(LoginUsers, $$"""
            "users"
            {
            	"{{OtherId}}"
            	{
            		"AccountName"		"other_cs"
            		"PersonaName"		"Other"
            		"MostRecent"		"0"
            		"Timestamp"		"1700000500"
            	}
            	"{{AsterId}}"
            	{
            		"AccountName"		"aster_cs"
            		"PersonaName"		"Aster"
            		"MostRecent"		"1"
            		"AllowAutoLogin"		"1"
            		"Timestamp"		"1700000000"
            	}
            }
            """);

        _stub = SteamStubServer.Build();
        await _stub.StartAsync();
        var settings = AppState.SettingsService.Load();
        settings.SteamInstallPath = Path.Combine(_root, "Steam");
        settings.SteamWebApiBaseUrl = _stub.BaseUrl();
        AppState.SettingsService.Save(settings);
        // History is reloaded only after the data folder and settings point into the temp root, so
        // the tests that expect a single entry see only accounts they signed in themselves.
        AppState.ReloadHistory();
    }

    public async Task DisposeAsync()
    {
        await _stub.DisposeAsync();
        var settings = AppState.SettingsService.Load();
        settings.SteamWebApiBaseUrl = SteamApiHttp.DefaultBaseUrl;
        AppState.SettingsService.Save(settings);
        OpenSteamPaths.Release();
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, null);
        // A leftover locked file must not fail the test, so an IOException on cleanup is ignored.
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { }
    }

    /// <summary>
    /// Runs without launching CS2, a XAML root or progress reporting, so no UI is needed.
    /// </summary>
    private Task<LoginResult> PasswordAsync(string account, string password, string? code = null) =>
        _auth.LoginWithCredentialsAsync(account, password, code, launchCs2: false, xamlRoot: null, progress: null, CancellationToken.None);

    [Fact]
    public void DetectsTheAccountTheSteamFolderSignsInWith()
    {
        // Aster is chosen because its MostRecent is 1, although Other's Timestamp 1700000500 is
        // later than Aster's 1700000000.
        var session = new SteamLocalSessionService().Detect();
        Assert.True(session.HasLocalAccount);
        Assert.Equal((AsterId, "aster_cs", "Aster"), (session.SteamId, session.AccountName, session.PersonaName));

        // Without a MostRecent account none is active, however new its Timestamp.
        File.WriteAllText(LoginUsers, File.ReadAllText(LoginUsers).Replace("\"MostRecent\"\t\t\"1\"", "\"MostRecent\"\t\t\"0\""));
        // The Replace above matches only the two-tab layout the raw string writes, which is why it
        // turns Aster's flag to 0.
        Assert.False(new SteamLocalSessionService().Detect().HasLocalAccount);

        File.Delete(LoginUsers);
        // A missing loginusers.vdf gives a session without a local account, not an exception.
        Assert.False(new SteamLocalSessionService().Detect().HasLocalAccount);
    }

    [Fact]
    public async Task QrSignInApprovedOnThePhoneSignsTheClientIn()
    {
        var shown = new List<string>();
        // The callback approves the challenge as soon as it is shown, so the poll finds it
        // approved, and Assert.Single checks that no second challenge was shown.
        var result = await _auth.LoginWithQrAsync(false, (session, _) =>
        {
            shown.Add(session.ChallengeUrl);
            Assert.True(Stub.ApproveQr(session.ChallengeUrl, "haze_cs"));
            return Task.CompletedTask;
        }, null, CancellationToken.None);

        Assert.Single(shown);
        Assert.Equal(("haze_cs", HazeId), (result.AccountName, result.SteamId));
        // The client now signs in with haze; the accounts it listed stay as they were, no longer MostRecent.
        var session = new SteamLocalSessionService().Detect();
        Assert.Equal((HazeId, "haze_cs"), (session.SteamId, session.AccountName));
        // Three users: Other and Aster from the file, plus Haze added by the sign-in; users[0]
        // keeps Other's original Timestamp.
        var users = new SteamConfigService().ReadLoginUsers(SteamPathCoordinator.ResolvePathsOrThrow());
        Assert.Equal(3, users.Count);
        Assert.Equal(("Other", "1700000500"), (users[0].PersonaName, users[0].Timestamp));
        Assert.Equal(HazeId, Assert.Single(AppState.HistoryAccounts).SteamId);
    }

    [Fact]
    public async Task PasswordSignInTakesTheSteamGuardCodeAndRefusesAWrongPassword()
    {
        var result = await PasswordAsync("haze_cs", "haze-pass", Stub.DeviceCode("haze_cs"));
        Assert.Equal(HazeId, result.SteamId);
        // The refresh token kept in history is a JWT whose subject is haze's SteamID.
        Assert.Equal(HazeId, AppState.JwtTokenService.Inspect(Assert.Single(AppState.HistoryAccounts).RefreshToken).SteamId);

        var wrongPassword = await Assert.ThrowsAsync<SteamCredentialsAuthException>(() => PasswordAsync("aster_cs", "nope"));
        Assert.Equal(Loc.T("Creds_Error_InvalidPassword"), wrongPassword.Message);
        var wrongCode = await Assert.ThrowsAsync<SteamCredentialsAuthException>(() => PasswordAsync("haze_cs", "haze-pass", "22222"));
        Assert.Equal(Loc.T("Creds_Error_GuardCodeWrong"), wrongCode.Message);
    }

    [Fact]
    public async Task AnEmailedCodeIsAskedForAndNoAnswerCancels()
    {
        var asked = new List<uint>();
        var result = await AppState.CredentialsAuthService.LoginAsync("blink_cs", "blink-pass", null,
            (type, _) => { asked.Add(type); return Task.FromResult(Stub.LastGuardCode("blink_cs")); }, null, CancellationToken.None);
        Assert.Equal([2u], asked);
        Assert.Equal("76561198000000002", result.SteamId);

        // A callback that answers null ends the sign-in as cancelled rather than as a credentials
        // error.
        await Assert.ThrowsAsync<OperationCanceledException>(() => AppState.CredentialsAuthService.LoginAsync(
            "blink_cs", "blink-pass", null, (_, _) => Task.FromResult<string?>(null), null, CancellationToken.None));
    }

    [Fact]
    public async Task ASavedTokenIsCheckedOnlineAndARevokedOneRefused()
    {
        // This sign-in puts Aster in history, so quick login of the detected account has a saved
        // token to check.
        await PasswordAsync("aster_cs", "aster-pass");
        var saved = Assert.Single(AppState.HistoryAccounts);
        var detected = new SteamLocalSessionService().Detect();
        Assert.Equal("Aster", detected.PersonaName); // the name the file held stays
        var result = await _auth.QuickLoginDetectedAccountAsync(detected, false, null, CancellationToken.None);
        Assert.Equal(AsterId, result.SteamId);

        Stub.Revoke(saved.RefreshToken);
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            _auth.LoginWithHistoryAccountAsync(saved, false, null, CancellationToken.None));
        Assert.Equal(Loc.Tf("Token_Error_Refused_Format", 26), refused.Message);
    }

    [Fact]
    public async Task HistoryKeepsTheNewestFirstAndDeletesAndClears()
    {
        await PasswordAsync("aster_cs", "aster-pass");
        await PasswordAsync("haze_cs", "haze-pass", Stub.DeviceCode("haze_cs"));
        await PasswordAsync("aster_cs", "aster-pass");
        // Signing in as Aster a second time moves it to the front without adding a second entry:
        // [Aster, Haze].
        Assert.Equal([AsterId, HazeId], AppState.HistoryAccounts.Select(a => a.SteamId));

        // DeleteAccounts returns how many it removed; index 1 is Haze, so Aster is left.
        Assert.Equal(1, AppState.AccountHistoryService.DeleteAccounts([AppState.HistoryAccounts[1]]));
        Assert.Equal(AsterId, Assert.Single(AppState.AccountHistoryService.Load()).SteamId);
        // ClearAll likewise returns the count it removed, here the single Aster entry.
        Assert.Equal(1, AppState.AccountHistoryService.ClearAll());
        Assert.Empty(AppState.AccountHistoryService.Load());
    }

    [Fact]
    public async Task LogOutLeavesNoAccountToSignInAutomatically()
    {
        // No sign-in runs first, so logout works on the vdf written in InitializeAsync.
        await _auth.LogoutAsync(null, CancellationToken.None);
        var text = File.ReadAllText(LoginUsers);
        // The checks use the exact two-tab key and value layout, the same layout the test file
        // uses.
        Assert.DoesNotContain("\"MostRecent\"\t\t\"1\"", text);
        Assert.DoesNotContain("\"AllowAutoLogin\"\t\t\"1\"", text);
        Assert.False(new SteamLocalSessionService().Detect().HasLocalAccount); // so the sign-in panel shows again
    }

    [Fact]
    public void ProtobufWireRules()
    {
        var bytes = SteamProtoWriter.Build(w =>
        {
            w.WriteInt32(1, -1);
            w.WriteFixed64(2, 76561198000000001);
            w.WriteString(3, "名字");
            w.WriteBool(4, true);
        });
        // Field 1's tag 0x08 is at index 0; -1 is sign-extended to 64 bits, so its varint takes
        // indices 1 to 10, and field 2's tag (2<<3)|1 = 0x11 falls at index 11.
        Assert.Equal(11, Array.IndexOf(bytes, (byte)0x11)); // the negative int32 is a ten-byte varint

        // 0x2D is (5<<3)|5, field 5 with wire type fixed32, followed by its four bytes.
        var reader = new SteamProtoReader([.. bytes, 0x2D, 1, 2, 3, 4]); // then an unknown fixed32 field 5
        var fields = new List<object>();
        while (reader.TryReadTag(out var field, out var wireType))
        {
            fields.Add(field switch
            {
                1 => (int)reader.ReadVarint(wireType),
                2 => reader.ReadFixed64(wireType),
                3 => reader.ReadString(wireType),
                4 => reader.ReadBool(wireType),
                _ => Skipped(reader, wireType),
            });
        }

        // The expected values are compared as boxed objects, so the fixed64 read must yield a
        // ulong, not a long.
        Assert.Equal<object>([-1, 76561198000000001UL, "名字", true, "skipped"], fields);
        // Unknown fields go through Skip, which has to move past the field's bytes so the next
        // TryReadTag lands on a tag.
        static string Skipped(SteamProtoReader r, int wireType) { r.Skip(wireType); return "skipped"; }

        // A field of another wire type than asked, or a message cut short, is refused.
        var mismatch = new SteamProtoReader(bytes);
        mismatch.TryReadTag(out _, out var varintType);
        // The first field is a varint, so reading it as a string throws instead of misparsing it.
        Assert.Throws<InvalidDataException>(() => mismatch.ReadString(varintType));
        // Fourteen bytes keep the tag, the ten varint bytes and the 0x11 tag, which leaves only
        // two of the eight bytes the fixed64 needs.
        var cut = new SteamProtoReader(bytes[..14]);
        cut.TryReadTag(out _, out var t1);
        cut.ReadVarint(t1);
        cut.TryReadTag(out _, out var t2);
        Assert.Throws<InvalidDataException>(() => cut.ReadFixed64(t2));
    }

    [Fact]
    public void JwtRules()
    {
        // The header and signature segments are fixed; only the payload changes, encoded as
        // base64url without padding.
        static string Token(string payload) =>
            $"e30.{Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_')}.sig";
        var jwt = AppState.JwtTokenService;
        // Taken once, so every exp below is an exact offset from the same instant.
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        var valid = jwt.Inspect(Token($$"""{"sub":"{{AsterId}}","exp":{{now + 3600}}}"""));
        Assert.True(valid.IsValid);
        Assert.Equal((AsterId, now + 3600), (valid.SteamId, valid.ExpiresAt!.Value.ToUnixTimeSeconds()));

        var expired = jwt.Inspect(Token($$"""{"sub":"{{AsterId}}","exp":{{now - 1}}}"""));
        // An exp one second in the past is reported as expired, yet the SteamID is still read from
        // sub.
        Assert.Equal((false, Loc.T("Jwt_Status_Expired"), AsterId), (expired.IsValid, expired.Status, expired.SteamId));
        Assert.Equal(Loc.T("Jwt_Status_MissingSteamId"), jwt.Inspect(Token($$"""{"exp":{{now + 3600}}}""")).Status);
        Assert.Equal(Loc.T("Jwt_Status_Malformed"), jwt.Inspect("a.b").Status);
        // "a.b" has too few segments and "a.!!.c" has a payload that is not base64url, so both
        // count as malformed.
        Assert.Equal(Loc.T("Jwt_Status_Malformed"), jwt.Inspect("a.!!.c").Status);
    }
}
