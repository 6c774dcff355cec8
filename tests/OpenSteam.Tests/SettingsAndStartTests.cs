/*
 * Tests how SettingsService stores settings.json: what a first load writes, which stored values it
 * keeps, repairs or fills on load, whether it writes the file back, and that saved values survive
 * a reload. Every test runs against a new temporary folder named through OPENSTEAM_DATA_DIR. The
 * constructor and Dispose bracket each test: they set and clear the variables and call
 * OpenSteamPaths.Release. Other tests check that OpenSteamEnvironmentDefaults fills only a blank
 * API base URL. The last checks that SingleInstance passes a second launch to the first holder's
 * callback and can be acquired again after release.
 */
using System;
using System.IO;
using System.Threading;
using OpenSteam.Services;
using Xunit;

namespace OpenSteam.Tests;

// Settings storage, the repairs made on load, the environment defaults and the single-instance
// hand-over. Each test gets its own data folder through OPENSTEAM_DATA_DIR; the environment is
// process-wide, so the tests of this class run one after another.
public sealed class SettingsAndStartTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, so each test instance gets a folder of
    /// its own.
    /// </summary>
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "opensteam-tests-" + Guid.NewGuid().ToString("N"));

    public SettingsAndStartTests()
    {
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, _dataDir);
        // Clearing the variable keeps a value left by the machine or another test from being
        // applied by Load, which reads it.
        Environment.SetEnvironmentVariable(OpenSteamEnvironmentDefaults.ApiBaseUrlVariable, null);
        OpenSteamPaths.Release();
    }

    public void Dispose()
    {
        OpenSteamPaths.Release();
        Environment.SetEnvironmentVariable(OpenSteamPaths.DataDirectoryVariable, null);
        Environment.SetEnvironmentVariable(OpenSteamEnvironmentDefaults.ApiBaseUrlVariable, null);
        // Only IOException is swallowed, so a folder still in use does not fail the test, while
        // other errors still surface.
        try { Directory.Delete(_dataDir, recursive: true); } catch (IOException) { }
    }

    private string SettingsFile => Path.Combine(_dataDir, "settings.json");

    [Fact]
    public void FirstLoad_WritesDefaultsWithDeviceId_AndSaveRoundTrips()
    {
        var service = new SettingsService();
        // The data folder follows the environment variable set in the constructor.
        Assert.Equal(_dataDir, service.AppFolderPath);

        var settings = service.Load();
        Assert.Equal("Ask", settings.CloseAction);
        Assert.True(settings.IntegrityProbeEnabled);
        Assert.Equal("ob", settings.DirectorWatchPath);
        Assert.Matches("^[0-9a-f]{32}$", settings.JalvavoDeviceId);
        // A new device id must survive a restart, so the first load already writes the file.
        Assert.True(File.Exists(SettingsFile));

        settings.CloseAction = "Minimize";
        settings.IntegrityProbeEnabled = false;
        settings.JalvavoApiBaseUrl = "http://127.0.0.1:5000";
        settings.TrtcVideoQuality = "Uhd";
        // Loadout entries are unsigned, which is why the reload compares with 7u.
        settings.Loadout.T[2] = 7;
        service.Save(settings);

        var reloaded = new SettingsService().Load();
        Assert.Equal("Minimize", reloaded.CloseAction);
        Assert.False(reloaded.IntegrityProbeEnabled);
        Assert.Equal("http://127.0.0.1:5000", reloaded.JalvavoApiBaseUrl);
        Assert.Equal("Uhd", reloaded.TrtcVideoQuality);
        Assert.Equal(7u, reloaded.Loadout.T[2]);
        Assert.Equal(settings.JalvavoDeviceId, reloaded.JalvavoDeviceId);
        // After saving, no .tmp files may be left behind in the folder.
        Assert.Empty(Directory.GetFiles(_dataDir, "*.tmp"));
    }

    [Fact]
    public void Load_RepairsNullsBlanksAndUnknownValues_AndPersistsThem()
    {
        Directory.CreateDirectory(_dataDir);
        File.WriteAllText(SettingsFile, """
            {
              "Groups": null,
              "Loadout": { "T": null, "Ct": null },
              "DirectorGsiUri": "  ",
              "DirectorGsiToken": "",
              "DirectorHudViewerToken": null,
              "DirectorGsiReadonlyToken": "",
              "JalvavoDeviceId": "",
              "DirectorWatchPath": "bogus",
              "DirectorAutoInjectEnabled": false,
              "DirectorFollowAutoInjectMigrated": false
            }
            """);

        var settings = new SettingsService().Load();

        Assert.NotNull(settings.Groups);
        Assert.NotNull(settings.Loadout.T);
        Assert.NotNull(settings.Loadout.Ct);
        // Blank or null endpoint and token values are replaced by the built-in demo defaults.
        Assert.Equal("http://127.0.0.1:3100/api/gsi", settings.DirectorGsiUri);
        Assert.Equal("jalvavo-gsi-demo", settings.DirectorGsiToken);
        Assert.Equal("jalvavo-view-demo", settings.DirectorHudViewerToken);
        Assert.Equal("jalvavo-bp-hud-readonly", settings.DirectorGsiReadonlyToken);
        Assert.Matches("^[0-9a-f]{32}$", settings.JalvavoDeviceId);
        // An unknown watch path such as "bogus" is reset to "ob".
        Assert.Equal("ob", settings.DirectorWatchPath);
        // The one-time migration switches auto-inject on and marks itself done.
        Assert.True(settings.DirectorAutoInjectEnabled);
        Assert.True(settings.DirectorFollowAutoInjectMigrated);

        // A second load keeps the same device id, which shows the repairs were written back to the
        // file.
        var reloaded = new SettingsService().Load();
        Assert.Equal(settings.JalvavoDeviceId, reloaded.JalvavoDeviceId);
        Assert.True(reloaded.DirectorFollowAutoInjectMigrated);
    }

    [Fact]
    public void Load_AfterMigration_KeepsUserChoices()
    {
        Directory.CreateDirectory(_dataDir);
        File.WriteAllText(SettingsFile, """
            { "JalvavoDeviceId": "abc", "DirectorWatchPath": "gsi",
              "DirectorAutoInjectEnabled": false, "DirectorFollowAutoInjectMigrated": true }
            """);
        // The raw text is kept so the file can be compared byte for byte after loading.
        var before = File.ReadAllText(SettingsFile);

        var settings = new SettingsService().Load();

        // A short id like "abc" is kept; only a blank id is replaced.
        Assert.Equal("abc", settings.JalvavoDeviceId);
        Assert.Equal("gsi", settings.DirectorWatchPath);
        // With the migration already marked done, the user's choice to keep auto-inject off
        // stands.
        Assert.False(settings.DirectorAutoInjectEnabled);
        // Nothing new to keep, so the file is left as it was.
        Assert.Equal(before, File.ReadAllText(SettingsFile));
    }

    [Fact]
    public void Load_UnreadableFile_FallsBackToDefaults()
    {
        Directory.CreateDirectory(_dataDir);
        File.WriteAllText(SettingsFile, "{ not json");

        var settings = new SettingsService().Load();

        // Malformed JSON yields the plain defaults, such as the dark theme and Hd video quality.
        Assert.Equal("Dark", settings.Theme);
        Assert.Equal("Hd", settings.TrtcVideoQuality);
        Assert.Matches("^[0-9a-f]{32}$", settings.JalvavoDeviceId);
    }

    [Fact]
    public void EnvironmentDefaults_FillOnlyABlankApiBaseUrl()
    {
        // The surrounding spaces are trimmed before the value is used.
        Environment.SetEnvironmentVariable(OpenSteamEnvironmentDefaults.ApiBaseUrlVariable, " http://127.0.0.1:8080 ");

        // A value of only whitespace counts as blank and is filled in.
        var blank = new AppSettings { JalvavoApiBaseUrl = "  " };
        OpenSteamEnvironmentDefaults.Apply(blank);
        Assert.Equal("http://127.0.0.1:8080", blank.JalvavoApiBaseUrl);

        var set = new AppSettings { JalvavoApiBaseUrl = "http://127.0.0.1:9000" };
        OpenSteamEnvironmentDefaults.Apply(set);
        Assert.Equal("http://127.0.0.1:9000", set.JalvavoApiBaseUrl);

        // Loading applies it too.
        Assert.Equal("http://127.0.0.1:8080", new SettingsService().Load().JalvavoApiBaseUrl);

        Environment.SetEnvironmentVariable(OpenSteamEnvironmentDefaults.ApiBaseUrlVariable, null);
        var untouched = new AppSettings();
        OpenSteamEnvironmentDefaults.Apply(untouched);
        // Without the variable, the default null is left as it is.
        Assert.Null(untouched.JalvavoApiBaseUrl);
    }

    [Fact]
    public void SingleInstance_SecondLaunchHandsOverToTheFirst()
    {
        using var handedOver = new ManualResetEventSlim();
        var secondCalled = false;

        // The callback given by the first holder is the one that runs when a later launch hands
        // over.
        Assert.True(SingleInstance.TryAcquire(handedOver.Set));
        try
        {
            // The second launch fails to acquire and its own callback never runs. The wait allows
            // for the hand-over arriving on another thread after TryAcquire returns.
            Assert.False(SingleInstance.TryAcquire(() => secondCalled = true));
            Assert.True(handedOver.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(secondCalled);
        }
        finally
        {
            // Release sits in finally so that a failed assertion still frees the instance for the
            // check below and for later tests.
            SingleInstance.Release();
        }

        // Once released, the next launch is the first one again.
        Assert.True(SingleInstance.TryAcquire(() => { }));
        SingleInstance.Release();
    }
}
