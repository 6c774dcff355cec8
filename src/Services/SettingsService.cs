/*
 * Loads and saves the application settings as JSON in settings.json under the OpenSteam root
 * folder. Load reads the file and falls back to fresh defaults when the file is absent, holds JSON
 * null, or cannot be read or parsed. ApplyLoadedSettings then repairs missing values, and the
 * result is written straight back when a device id had to be created or the auto-inject migration
 * ran. Save and that write-back both go through PersistUnlocked, which writes a temporary file and
 * swaps it in. Each load and save passes the settings' language to Loc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using OpenSteam.Localization;
using OpenSteam.Models;

namespace OpenSteam.Services;

internal sealed class SettingsService
{
    private const string SettingsFileName = "settings.json";
    private readonly string _settingsFilePath;
    /// <summary>
    /// Serializes Load and Save on this instance; PersistUnlocked takes no lock itself, so its
    /// callers must already hold this one.
    /// </summary>
    private readonly object _gate = new();

    public SettingsService()
    {
        // Runs first because Root is read on the next line.
        OpenSteamPaths.EnsureInitialized();
        AppFolderPath = OpenSteamPaths.Root;
        _settingsFilePath = Path.Combine(AppFolderPath, SettingsFileName);
    }

    public string AppFolderPath { get; }

    public AppSettings Load()
    {
        lock (_gate)
        {
            AppSettings settings;
            try
            {
                if (File.Exists(_settingsFilePath))
                {
                    var json = File.ReadAllText(_settingsFilePath);
                    // A file containing only JSON null deserializes to null, and the ?? turns that
                    // into defaults; malformed JSON throws and is handled by the catch below.
                    settings = JsonSerializer.Deserialize(json, AppSettingsJsonContext.Default.AppSettings)
                        ?? new AppSettings();
                }
                else
                {
                    settings = new AppSettings();
                }
            }
            catch (Exception ex)
            {
                // Fresh defaults carry no device id, so the write-back below then overwrites the
                // unreadable file with these defaults.
                AppLog.Error("读取应用设置失败，按默认设置处理。", ex);
                settings = new AppSettings();
            }

            // Both flags are taken before ApplyLoadedSettings fills the id and sets the migration
            // flag; checked afterwards, they would never trigger a save.
            var hadDeviceId = !string.IsNullOrWhiteSpace(settings.JalvavoDeviceId);
            var migratedAutoInject = !settings.DirectorFollowAutoInjectMigrated;
            var applied = ApplyLoadedSettings(settings);
            if (!hadDeviceId || migratedAutoInject)
                PersistUnlocked(applied);
            // The saved language reaches Loc with the first load; Loc raises nothing while it is unchanged.
            Loc.SetLanguage(applied.Language);
            return applied;
        }
    }

    /// <summary>
    /// Mutates and returns the same instance, restoring values that an explicit JSON null or blank
    /// string left empty, since those bypass the property initializers.
    /// </summary>
    private static AppSettings ApplyLoadedSettings(AppSettings settings)
    {
        settings.Groups ??= new();
        settings.Loadout ??= CsLoadoutPreset.Default();
        settings.Loadout.T ??= new System.Collections.Generic.Dictionary<uint, uint>();
        settings.Loadout.Ct ??= new System.Collections.Generic.Dictionary<uint, uint>();
        if (string.IsNullOrWhiteSpace(settings.DirectorGsiUri))
        {
            settings.DirectorGsiUri = "http://127.0.0.1:3100/api/gsi";
        }

        if (string.IsNullOrWhiteSpace(settings.DirectorGsiToken))
        {
            settings.DirectorGsiToken = "jalvavo-gsi-demo";
        }

        if (string.IsNullOrWhiteSpace(settings.DirectorHudViewerToken))
        {
            settings.DirectorHudViewerToken = "jalvavo-view-demo";
        }

        if (string.IsNullOrWhiteSpace(settings.DirectorGsiReadonlyToken))
        {
            settings.DirectorGsiReadonlyToken = "jalvavo-bp-hud-readonly";
        }

        if (string.IsNullOrWhiteSpace(settings.JalvavoDeviceId))
        {
            // The "N" format gives 32 hex digits without hyphens; once saved, the same id is
            // reused on later loads.
            settings.JalvavoDeviceId = Guid.NewGuid().ToString("N");
        }

        // Runs after the blanks above are filled, so it sees the defaulted values.
        OpenSteamEnvironmentDefaults.Apply(settings);

        // Forces auto-inject on once for files saved while the flag was false; the flag is then
        // saved as true, so a later user choice is kept.
        if (!settings.DirectorFollowAutoInjectMigrated)
        {
            settings.DirectorAutoInjectEnabled = true;
            settings.DirectorFollowAutoInjectMigrated = true;
        }

        // The match is exact and case-sensitive, so values such as "Replay", "HL" or "" all become
        // "ob".
        if (string.IsNullOrWhiteSpace(settings.DirectorWatchPath) ||
            (settings.DirectorWatchPath is not ("ob" or "replay" or "gsi" or "hl")))
        {
            settings.DirectorWatchPath = "ob";
        }

        return settings;
    }

    public void Save(AppSettings settings)
    {
        lock (_gate)
        {
            PersistUnlocked(settings);
        }

        // Runs outside the lock and even when persisting failed, because PersistUnlocked logs
        // errors instead of throwing.
        Loc.SetLanguage(settings.Language);
    }

    private void PersistUnlocked(AppSettings settings)
    {
        // The temp file sits beside the target, so the Replace or Move below stays inside one
        // directory; the random part keeps leftover temp files from colliding.
        var tempPath = _settingsFilePath + "." + Path.GetRandomFileName() + ".tmp";
        try
        {
            Directory.CreateDirectory(AppFolderPath);
            var json = JsonSerializer.Serialize(settings, AppSettingsJsonContext.Default.AppSettings);
            File.WriteAllText(tempPath, json);
            if (File.Exists(_settingsFilePath))
            {
                // Passing null as the backup path means no backup copy is kept; true tells Replace
                // to ignore metadata merge errors.
                File.Replace(tempPath, _settingsFilePath, null, true);
            }
            else
            {
                // File.Replace needs an existing destination, so the first save moves the temp
                // file into place instead.
                File.Move(tempPath, _settingsFilePath);
            }
        }
        catch (Exception ex)
        {
            // Callers get no exception and cannot tell that the save failed; deleting the temp
            // file is best-effort, and its errors are ignored.
            AppLog.Error("保存应用设置失败。", ex);
            try
            {
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
            catch (Exception)
            {
            }
        }
    }
}

/// <summary>
/// Property initializers supply defaults only for keys missing from the JSON; an explicit null
/// overrides them, which is why ApplyLoadedSettings repairs several fields.
/// </summary>
internal sealed class AppSettings
{
    public string Language { get; set; }

    public string Theme { get; set; } = "Dark";

    public string SteamInstallPath { get; set; }

    /// <summary>Steam's web API (sign-in, token checks); another address points Steam calls at another server.</summary>
    public string SteamWebApiBaseUrl { get; set; } = SteamApiHttp.DefaultBaseUrl;

    public string CloseAction { get; set; } = "Ask";

    public bool IntegrityProbeEnabled { get; set; } = true;
    public string CameraDeviceId { get; set; }
    public string TrtcVideoQuality { get; set; } = "Hd";
    public string CommunityServerAddress { get; set; }
    public string CommunityServerPassword { get; set; }

    public string JalvavoApiBaseUrl { get; set; }

    public string JalvavoPortalToken { get; set; }

    public string JalvavoDeviceId { get; set; }

    public string JalvavoSteamDeviceToken { get; set; }

    public string JalvavoSteamDeviceSteamId { get; set; }

    public string JalvavoPortalPhone { get; set; }

    public string JalvavoPortalNickname { get; set; }

    public long JalvavoMatchId { get; set; }

    public string DirectorToken { get; set; }

    public bool DirectorUnlocked { get; set; }

    public long? DirectorMatchId { get; set; }

    public string DirectorLastSeenToken { get; set; }

    public string DirectorLastSeenConnect { get; set; }

    public int DirectorPollIntervalSec { get; set; } = 5;

    public string DirectorWatchPath { get; set; } = "ob";

    public bool DirectorAutoInjectEnabled { get; set; } = true;

    public bool DirectorConsoleInjectEnabled { get; set; } = true;

    /// <summary>
    /// False in files written before the migration; the first Load sets it true and saves it.
    /// </summary>
    public bool DirectorFollowAutoInjectMigrated { get; set; }

    public bool DirectorScancodeBindsMigrated { get; set; }

    public bool DirectorConsoleInjectMigrated { get; set; }

    public bool DirectorConsoleInjectForceV5 { get; set; }

    public bool DirectorConsoleInjectForceV6 { get; set; }

    public string DirectorBpWsToken { get; set; }

    public string DirectorHudTrtcToken { get; set; }

    public string DirectorGsiUri { get; set; } = "http://127.0.0.1:3100/api/gsi";

    public string DirectorGsiToken { get; set; } = "jalvavo-gsi-demo";

    public string DirectorHudViewerToken { get; set; } = "jalvavo-view-demo";

    public string DirectorGsiReadonlyToken { get; set; } = "jalvavo-bp-hud-readonly";

    public bool DirectorStopOverlayOnExit { get; set; } = true;

    public CsLoadoutPreset Loadout { get; set; } = CsLoadoutPreset.Default();

    public List<AccountGroup> Groups { get; set; } = [];
}
