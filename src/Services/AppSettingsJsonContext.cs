using System.Text.Json.Serialization;

namespace OpenSteam.Services;

// Source-generated System.Text.Json metadata for settings.json; property names stay as declared
// on AppSettings, and the file is indented so it can be read and edited by hand.
[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
internal sealed partial class AppSettingsJsonContext : JsonSerializerContext
{
}
