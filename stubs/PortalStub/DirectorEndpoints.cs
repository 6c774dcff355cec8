// Portal stand-in for tests and dev runs: the director's internal endpoints (/api/v1/internal/...), open only to
// the director token given to PortalStubServer.Build (--director-token); the demos and packages they serve are made here.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using ZstdSharp;

namespace PortalStub;

/// <summary>The match's GOTV relay, as the portal stores it.</summary>
public sealed class Gotv { public string Host { get; set; } = ""; public int Port { get; set; } public string? Password { get; set; } }

public static class DirectorEndpoints
{
    private sealed record Demo(string Kind, long? RoundId, int? RoundNumber, string FileName, byte[] Bytes);
    private sealed record Package(long Id, string Version, string FileName, byte[] Zip);

    public static void MapDirectorEndpoints(this IEndpointRouteBuilder api, PortalState s, string? directorToken)
    {
        // Without a token nothing opens; a wrong one is a 401 before any body, as a gateway answers.
        var director = api.MapGroup("/internal").AddEndpointFilter(async (ctx, next) =>
            !string.IsNullOrEmpty(directorToken) && PortalState.Bearer(ctx.HttpContext) == directorToken
                ? await next(ctx)
                : (object?)Results.Json(new { code = 401, msg = "unauthorized" }, statusCode: 401));

        director.MapGet("/director/ping", () => Env.Ok(new { ok = true }));

        director.MapGet("/matches/{id}/ob-connect", (string id) =>
        {
            var m = s.MatchById(id);
            var g = m.Gotv ?? throw new PortalError(404, "该比赛尚未配置观战服务器");
            return Env.Ok(new { host = g.Host, port = g.Port, password = g.Password, matchStatus = m.Status });
        });

        director.MapGet("/matches/{id}/demo-replay", (string id) =>
        {
            var m = s.MatchById(id);
            return Env.Ok(new
            {
                matchId = long.Parse(m.Id, CultureInfo.InvariantCulture),
                demoRecordMode = "round",
                maps = m.Maps.Select((mp, i) =>
                {
                    var demos = Demos(s, m, i);
                    return new
                    {
                        mapIndex = i, mapName = mp.Map, scoreA = mp.A, scoreB = mp.B,
                        hasWholeDemo = demos.Any(d => d.Kind == "whole"), roundCount = demos.Count(d => d.Kind == "round"),
                        rounds = demos.Select(d => new { kind = d.Kind, roundId = d.RoundId, roundNumber = d.RoundNumber, fileName = d.FileName, fileSize = (long)d.Bytes.Length })
                    };
                })
            });
        });

        // Raw bytes: refusals go as HTTP status codes with a text body, not in the envelope.
        director.MapGet("/matches/{id}/demo-download", (string id, string? kind, long? roundId, int? mapIndex) =>
        {
            var m = s.Matches.FirstOrDefault(x => x.Id == id);
            if (m == null) return Results.Text("比赛不存在", statusCode: 404);
            var all = Enumerable.Range(0, m.Maps.Count).Where(i => mapIndex is null || i == mapIndex).SelectMany(i => Demos(s, m, i));
            var demo = kind switch
            {
                "map" when mapIndex is not null => all.FirstOrDefault(d => d.Kind == "whole"),
                "round" when roundId is not null => all.FirstOrDefault(d => d.RoundId == roundId),
                _ => null,
            };
            return demo == null ? Results.Text("Demo 不存在", statusCode: 404) : Results.File(demo.Bytes, "application/zstd", demo.FileName);
        });

        // Packages are built once, so their SHA-256 holds for every download; the zips need no token.
        var overlay = new Package(1, "1.0.0", "jalvavo-overlay-1.0.0.zip", Zip(OverlayFiles));
        var highlights = new Package(2, "1.0.0", "jalvavo-highlights-engine-1.0.0.zip", Zip(HighlightsFiles));
        director.MapGet("/opensteam/overlay-package", () => Env.Ok(PackageJson(overlay)));
        director.MapGet("/opensteam/highlights-package", () => Env.Ok(PackageJson(highlights)));
        api.MapGet("/opensteam/packages/{name}", (string name) =>
            new[] { overlay, highlights }.FirstOrDefault(p => p.FileName == name) is { } p
                ? Results.File(p.Zip, "application/zip", p.FileName)
                : Results.NotFound());
    }

    private static object PackageJson(Package p) => new
    {
        packageId = p.Id, version = p.Version, sha256 = Convert.ToHexString(SHA256.HashData(p.Zip)).ToLowerInvariant(),
        downloadUrl = "/api/v1/opensteam/packages/" + p.FileName, fileName = p.FileName, sizeBytes = (long)p.Zip.Length, isCurrent = "true"
    };

    /// <summary>
    /// A map's demos: the whole-map demo once the map is finished, then one per round played so far. Each is a
    /// .dem (Source 2 "PBDEMS2" header, then a line per round) compressed with zstd.
    /// </summary>
    private static List<Demo> Demos(PortalState s, Match m, int mapIndex)
    {
        var mp = m.Maps[mapIndex];
        var rounds = mp.A + mp.B;
        var stem = $"m{m.Id}_{mapIndex}_{mp.Map}";
        string Line(int n) => $"match {m.Id} {m.StartTime} {s.TeamOrNull(m.TeamA)?.Name} vs {s.TeamOrNull(m.TeamB)?.Name} map {mp.Map} round {n}/{rounds}\n";
        byte[] Dem(IEnumerable<int> ns)
        {
            using var c = new Compressor();
            return c.Wrap(Encoding.UTF8.GetBytes("PBDEMS2\0" + string.Concat(ns.Select(Line)))).ToArray();
        }

        var list = new List<Demo>();
        if (mp.Status == "finished")
            list.Add(new Demo("whole", null, null, stem + "_whole.dem.zst", Dem(Enumerable.Range(1, rounds))));
        var matchNo = long.Parse(m.Id, CultureInfo.InvariantCulture);
        for (var n = 1; n <= rounds; n++)
            list.Add(new Demo("round", matchNo * 100_000 + mapIndex * 1000 + n, n, $"{stem}_r{n:00}.dem.zst", Dem([n])));
        return list;
    }

    private static byte[] Zip(IEnumerable<(string Path, string Text)> files)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var (path, text) in files)
            {
                using var w = new StreamWriter(zip.CreateEntry(path).Open(), new UTF8Encoding(false));
                w.Write(text);
            }
        return ms.ToArray();
    }

    // The overlay: the GSI receiver (CS2 posts game state to GSI_PORT with the cfg's token) and the HUD page.
    private static readonly (string, string)[] OverlayFiles =
    [
        ("gsi/dist/main.js", """
            // Overlay stand-in: takes CS2's GSI posts on GSI_PORT and serves the last state to the HUD.
            const http = require('http');
            let last = null;
            http.createServer((req, res) => {
              let body = '';
              req.on('data', c => body += c);
              req.on('end', () => {
                if (req.method === 'POST') {
                  let state = null;
                  try { state = JSON.parse(body); } catch { }
                  const ok = state && state.auth && state.auth.token === process.env.GSI_TOKEN;
                  if (ok) last = state;
                  res.writeHead(ok ? 200 : 401).end();
                } else {
                  res.writeHead(200, { 'Content-Type': 'application/json', 'Access-Control-Allow-Origin': '*' })
                     .end(JSON.stringify({ matchId: process.env.MATCH_ID, state: last }));
                }
              });
            }).listen(Number(process.env.GSI_PORT), () => console.log('gsi listening on ' + process.env.GSI_PORT));
            """),
        ("hud/dist/index.html", """
            <!doctype html>
            <html><head><meta charset="utf-8"><title>JALVAVO HUD</title></head>
            <body><pre id="s">waiting for GSI…</pre></body></html>
            """),
    ];

    // The highlights engine: its scripts only; the recorder (cs2-highlights-maker) is not part of the stand-in.
    private static readonly (string, string)[] HighlightsFiles =
    [
        ("scripts/setup.ps1", """
            # Highlights engine stand-in: no dependencies to install.
            Write-Output "==> setup: nothing to install"
            """),
        ("scripts/run.ps1", """
            # Highlights engine stand-in: needs the demo and cs2-highlights-maker under tools/.
            param([string]$Demo, [string]$Player, [int]$MaxClips, [switch]$KeepFrames, [switch]$JsonOnly)
            if (-not (Test-Path $Demo)) { Write-Error "Demo not found: $Demo"; exit 1 }
            if (-not (Test-Path (Join-Path $PSScriptRoot "../tools/cs2-highlights-maker/pyproject.toml"))) { Write-Error "未安装 cs2-highlights-maker"; exit 1 }
            """),
    ];
}
