using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenSteam.Services;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(HighlightsPackageManifest))]
internal sealed partial class HighlightsPackageJsonContext : JsonSerializerContext
{
}
