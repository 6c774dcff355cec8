using Xunit;

// Loc, SettingsService and OpenSteamPaths are process-wide: test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
