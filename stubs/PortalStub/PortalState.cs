// Portal stand-in for tests and dev runs: the in-memory portal state, seeded from seed.json, and the
// sums every answer is computed from (standings, player and map stats, awards, placements, prizes).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace PortalStub;

public sealed class MapInfo { public string Code { get; set; } = ""; public string Name { get; set; } = ""; }
public sealed class Stage { public string Id { get; set; } = ""; public string Name { get; set; } = ""; public int Order { get; set; } public string Status { get; set; } = ""; public string Format { get; set; } = ""; public string Type { get; set; } = ""; }
public sealed class Reward { public string Type { get; set; } = ""; public string? Name { get; set; } public int Quantity { get; set; } = 1; public string? CashAmount { get; set; } public string? ItemValue { get; set; } }
public sealed class Tier { public string Place { get; set; } = ""; public int SortOrder { get; set; } public string? Condition { get; set; } public List<Reward> Rewards { get; set; } = []; }
public sealed class Tournament
{
    public string Id { get; set; } = ""; public string Name { get; set; } = ""; public string Season { get; set; } = "";
    public string Status { get; set; } = ""; public string Format { get; set; } = ""; public string? Cover { get; set; }
    public string RegEnd { get; set; } = ""; public string StartDate { get; set; } = ""; public string EndDate { get; set; } = "";
    public string? Description { get; set; } public string? RegistrationHtml { get; set; } public string? RulesHtml { get; set; }
    public string? Disclaimer { get; set; } public List<string> MapPool { get; set; } = []; public List<int> PaidPlaces { get; set; } = [];
    public List<Stage> Stages { get; set; } = []; public List<Tier> Tiers { get; set; } = [];
}
public sealed class Team
{
    public string Id { get; set; } = ""; public string Name { get; set; } = ""; public string Tag { get; set; } = "";
    public string? Logo { get; set; } public string? Contact { get; set; } public string InvitePassword { get; set; } = "";
    public bool Dissolved { get; set; }
}
public sealed class User
{
    public string Id { get; set; } = ""; public string Nickname { get; set; } = ""; public string? Avatar { get; set; }
    public string? Phone { get; set; } public string? SteamId { get; set; } public string? TeamId { get; set; }
    public string? Role { get; set; } public string? Position { get; set; }
    public string StudentStatus { get; set; } = "none"; public string? SchoolName { get; set; } public string? StudentNo { get; set; }
    public string? EducationLevel { get; set; } public string? StudentSubmitTime { get; set; } public string? StudentExpireAt { get; set; }
    public string? StudentRejectReason { get; set; }
}
public sealed class MatchMap
{
    public string Map { get; set; } = ""; public int A { get; set; } public int B { get; set; } public string Status { get; set; } = "";
    /// <summary>Per player: kills, deaths, assists, damage, headshots, KAST rounds, first kills, first deaths,
    /// 2k, 3k, 4k, aces, HE damage, molotov damage, then 1v1..1v5 clutch wins (trailing zeros may be left out).</summary>
    public Dictionary<string, int[]> Stats { get; set; } = [];
}
public sealed class Match
{
    public string Id { get; set; } = ""; public string TournamentId { get; set; } = ""; public string StageId { get; set; } = "";
    public string Round { get; set; } = ""; public string TeamA { get; set; } = ""; public string TeamB { get; set; } = "";
    public string StartTime { get; set; } = ""; public string Status { get; set; } = "";
    /// <summary>Places this match settles: [winner's, loser's].</summary>
    public int[]? Decides { get; set; }
    public string? LiveBilibili { get; set; } public string? LiveDouyin { get; set; } public bool? CameraRequired { get; set; }
    public List<MatchMap> Maps { get; set; } = [];
    public Gotv? Gotv { get; set; }
}
public sealed class Registration
{
    public string Id { get; set; } = ""; public string TournamentId { get; set; } = ""; public string TeamId { get; set; } = "";
    public string Status { get; set; } = ""; public string? RejectReason { get; set; } public string SubmittedAt { get; set; } = "";
}
public sealed class Article
{
    public string Id { get; set; } = ""; public string Title { get; set; } = ""; public string Category { get; set; } = "";
    public string? Cover { get; set; } public string? Summary { get; set; } public string? Content { get; set; }
    public string PublishedAt { get; set; } = ""; public bool Pinned { get; set; }
}
public sealed class Banner { public string Title { get; set; } = ""; public string? Subtitle { get; set; } public string? Tag { get; set; } public string? Link { get; set; } public bool External { get; set; } public string? Image { get; set; } }
public sealed class LiveLink { public string Title { get; set; } = ""; public string Platform { get; set; } = ""; public string Url { get; set; } = ""; }

/// <summary>One player's finished map.</summary>
public sealed record Line(Match Match, MatchMap Map, string PlayerId, int[] V);

/// <summary>Summed stat lines and the rates derived from them.</summary>
public sealed class Agg
{
    public int Maps, Rounds;
    public readonly int[] S = new int[19];
    public Agg(IEnumerable<Line> lines)
    {
        foreach (var l in lines)
        {
            Maps++; Rounds += l.Map.A + l.Map.B;
            for (var i = 0; i < l.V.Length && i < S.Length; i++) S[i] += l.V[i];
        }
    }
    private double R => Math.Max(Rounds, 1);
    public int K => S[0]; public int D => S[1]; public int A => S[2]; public int Dmg => S[3];
    public int Clutches => S[14] + S[15] + S[16] + S[17] + S[18];
    public double Kpr => K / R; public double Dpr => D / R; public double Apr => A / R; public double Adr => Dmg / R;
    public double Kast => S[5] / R; public double Kd => K / (double)Math.Max(D, 1); public double Kda => (K + A) / (double)Math.Max(D, 1);
    public double Impact => 2.13 * Kpr + 0.42 * Apr - 0.41;
    public double Rating => Maps == 0 ? 0 : 0.0073 * Kast * 100 + 0.3591 * Kpr - 0.5329 * Dpr + 0.2372 * Impact + 0.0032 * Adr + 0.1587;
}

public sealed partial class PortalState
{
    public List<MapInfo> Maps { get; set; } = [];
    public List<Tournament> Tournaments { get; set; } = [];
    public List<Team> Teams { get; set; } = [];
    public List<User> Users { get; set; } = [];
    public List<Match> Matches { get; set; } = [];
    public List<Registration> Registrations { get; set; } = [];
    public List<Article> Articles { get; set; } = [];
    public List<Banner> Banners { get; set; } = [];
    public List<LiveLink> LiveLinks { get; set; } = [];

    // Sessions, codes and files made while running.
    internal readonly Dictionary<string, string> Tokens = [];                 // token -> user id
    internal readonly Dictionary<string, (string Code, DateTime Until)> Sms = [];
    internal readonly Dictionary<string, (int X, DateTime Until)> Captchas = [];
    internal readonly HashSet<(string SteamId, string DeviceId)> TrustedDevices = [];
    internal readonly Dictionary<string, string> DeviceTokens = [];           // device token -> steam id
    internal readonly Dictionary<string, (byte[] Bytes, string ContentType)> Uploads = [];
    internal readonly Dictionary<string, string> StudentDocs = [];            // storage key -> user id
    private readonly SemaphoreSlim _gate = new(1, 1);
    private int _nextId = 5000;

    public static PortalState Load(string path)
    {
        var s = JsonSerializer.Deserialize<PortalState>(File.ReadAllText(path), JsonSerializerOptions.Web)
                ?? throw new InvalidDataException(path);
        foreach (var t in s.Tournaments) { t.RegEnd = When(t.RegEnd); t.StartDate = When(t.StartDate); t.EndDate = When(t.EndDate); }
        foreach (var m in s.Matches) m.StartTime = When(m.StartTime);
        foreach (var r in s.Registrations) r.SubmittedAt = When(r.SubmittedAt);
        foreach (var a in s.Articles) a.PublishedAt = When(a.PublishedAt);
        return s;
    }

    /// <summary>Seed times are written relative to today, e.g. "d-40 19:00" or "d+3 20:30".</summary>
    private static string When(string v)
    {
        if (!v.StartsWith('d')) return v;
        var sp = v.IndexOf(' ');
        return DateTime.Today.AddDays(int.Parse(v[1..sp], CultureInfo.InvariantCulture)).Add(TimeSpan.Parse(v[(sp + 1)..], CultureInfo.InvariantCulture)).ToString("s");
    }

    public static DateTime? Time(string? v) => DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public static string Now => DateTime.Now.ToString("s");

    /// <summary>The SMS code last sent to a phone (also printed to the console); null when none is pending.</summary>
    public string? LastSmsCode(string phone)
    {
        _gate.Wait();
        try { return Sms.TryGetValue(phone, out var s) ? s.Code : null; }
        finally { _gate.Release(); }
    }

    /// <summary>Where the piece of a captcha fits (background pixels from the left); null when unknown or spent.</summary>
    public int? CaptchaPieceX(string captchaId)
    {
        _gate.Wait();
        try { return Captchas.TryGetValue(captchaId, out var c) ? c.X : null; }
        finally { _gate.Release(); }
    }

    /// <summary>Runs one request at a time against the state and turns a PortalError into the error envelope.</summary>
    public async ValueTask<object?> Serialize(EndpointFilterInvocationContext ctx, EndpointFilterDelegate next)
    {
        await _gate.WaitAsync();
        try { return await next(ctx); }
        catch (PortalError e) { return Env.Fail(e.Code, e.Message); }
        finally { _gate.Release(); }
    }

    internal string NewId() => (++_nextId).ToString(CultureInfo.InvariantCulture);
    internal static string Secret(int bytes = 16) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    internal static string Digits(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => RandomNumberGenerator.GetInt32(10)));

    // ---------- look-ups ----------
    internal Tournament Tour(string id) => Tournaments.FirstOrDefault(t => t.Id == id) ?? throw new PortalError(404, "赛事不存在");
    internal Team? TeamOrNull(string? id) => Teams.FirstOrDefault(t => t.Id == id);
    internal Team LiveTeam(string id) => Teams.FirstOrDefault(t => t.Id == id && !t.Dissolved) ?? throw new PortalError(404, "战队不存在");
    internal User? UserById(string? id) => Users.FirstOrDefault(u => u.Id == id);
    internal string MapName(string code) => Maps.FirstOrDefault(m => m.Code == code)?.Name ?? code;
    internal IEnumerable<User> Members(string teamId) => Users.Where(u => u.TeamId == teamId);

    /// <summary>The signed-in user from "Authorization: Bearer {token}".</summary>
    internal User Me(HttpContext ctx) =>
        Tokens.TryGetValue(Bearer(ctx), out var id) && UserById(id) is { } u ? u : throw new PortalError(401, "未登录或登录已过期");

    internal static string Bearer(HttpContext ctx) =>
        ctx.Request.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : "";

    internal string IssueToken(User u) { var t = Secret(); Tokens[t] = u.Id; return t; }

    // ---------- match results ----------
    internal static bool Finished(Match m) => m.Status == "finished";
    internal static (int A, int B) Score(Match m)
    {
        var done = m.Maps.Where(x => x.Status == "finished").ToList();
        return m.Maps.Count == 1 ? (m.Maps[0].A, m.Maps[0].B) : (done.Count(x => x.A > x.B), done.Count(x => x.B > x.A));
    }
    internal static string? Winner(Match m)
    {
        if (!Finished(m)) return null;
        var (a, b) = Score(m);
        return a > b ? m.TeamA : b > a ? m.TeamB : null;
    }

    internal IEnumerable<Line> Lines(Func<Match, bool>? filter = null) =>
        from m in Matches where filter == null || filter(m)
        from mp in m.Maps where mp.Status == "finished"
        from kv in mp.Stats select new Line(m, mp, kv.Key, kv.Value);

    /// <summary>Per player: summed stats; MVP = best rating of a finished match.</summary>
    internal List<(User User, Agg Agg, int Mvp)> PlayerTable(Func<Match, bool>? filter = null)
    {
        var lines = Lines(filter).ToList();
        var mvps = lines.Where(l => Finished(l.Match)).GroupBy(l => l.Match.Id).Select(g => g.GroupBy(l => l.PlayerId).MaxBy(p => new Agg(p).Rating)!.Key).ToList();
        return lines.GroupBy(l => l.PlayerId)
            .Select(g => (UserById(g.Key)!, new Agg(g), mvps.Count(id => id == g.Key)))
            .Where(r => r.Item1 != null).ToList();
    }

    /// <summary>Win 3 points, loss 0; map difference from maps won and lost.</summary>
    internal List<object> Standings(IEnumerable<Match> matches, IEnumerable<string>? also = null, Func<string, bool>? keep = null)
    {
        var rows = new Dictionary<string, int[]>(); // wins, losses, points, map diff, rounds for, rounds against
        foreach (var id in also ?? []) rows.TryAdd(id, new int[6]);
        foreach (var m in matches)
        {
            foreach (var id in new[] { m.TeamA, m.TeamB }) rows.TryAdd(id, new int[6]);
            if (Winner(m) is not { } w) continue;
            var l = w == m.TeamA ? m.TeamB : m.TeamA;
            rows[w][0]++; rows[l][1]++; rows[w][2] += 3;
            foreach (var mp in m.Maps.Where(x => x.Status == "finished"))
            {
                var (ra, rb) = (rows[m.TeamA], rows[m.TeamB]);
                ra[3] += Math.Sign(mp.A - mp.B); rb[3] += Math.Sign(mp.B - mp.A);
                ra[4] += mp.A; ra[5] += mp.B; rb[4] += mp.B; rb[5] += mp.A;
            }
        }
        return rows.Where(r => keep == null || keep(r.Key)).OrderByDescending(r => r.Value[2]).ThenByDescending(r => r.Value[0]).ThenBy(r => r.Value[1])
            .ThenByDescending(r => r.Value[3]).ThenBy(r => r.Key, StringComparer.Ordinal)
            .Select((r, i) =>
            {
                var t = TeamOrNull(r.Key);
                var v = r.Value;
                return (object)new
                {
                    rank = i + 1, id = r.Key, teamId = r.Key, name = t?.Name, tag = t?.Tag, logo = t?.Logo,
                    wins = v[0], losses = v[1], points = v[2], mapDiff = v[3], pointsFor = v[4], pointsAgainst = v[5], pointDiff = v[4] - v[5]
                };
            }).ToList();
    }

    /// <summary>Places settled by finished matches that decide them: place -> team id.</summary>
    internal Dictionary<int, string> Placements(Tournament t)
    {
        var places = new Dictionary<int, string>();
        foreach (var m in Matches.Where(m => m.TournamentId == t.Id && m.Decides is { Length: 2 }))
            if (Winner(m) is { } w)
            {
                places[m.Decides![0]] = w;
                places[m.Decides[1]] = w == m.TeamA ? m.TeamB : m.TeamA;
            }
        return places;
    }

    internal static decimal Cash(Tier t) => t.Rewards.Where(r => r.Type == "cash").Sum(r => Dec(r.CashAmount) * r.Quantity);
    internal static decimal Skin(Tier t) => t.Rewards.Where(r => r.Type == "skin").Sum(r => Dec(r.ItemValue) * r.Quantity);
    internal static decimal Dec(string? v) => decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
    internal static string RewardText(Tier t) => string.Join(" + ", t.Rewards.Select(r =>
        r.Type == "cash" ? "¥" + (Dec(r.CashAmount) * r.Quantity).ToString("N0", CultureInfo.InvariantCulture) : r.Quantity > 1 ? $"{r.Name} × {r.Quantity}" : r.Name));

    /// <summary>Prize winners: the tier of each settled place, paid when the tournament lists the place as paid.</summary>
    internal IEnumerable<(Tournament T, Tier Tier, string TeamId, bool Paid)> Winners(Func<Tournament, bool>? filter = null) =>
        from t in Tournaments where filter == null || filter(t)
        let places = Placements(t)
        from tier in t.Tiers.OrderBy(x => x.SortOrder) where places.ContainsKey(tier.SortOrder)
        select (t, tier, places[tier.SortOrder], t.PaidPlaces.Contains(tier.SortOrder));

    /// <summary>Best rating over at least two maps of the tournament.</summary>
    internal (User User, Agg Agg)? SeasonMvp(Tournament t) =>
        PlayerTable(m => m.TournamentId == t.Id).Where(p => p.Agg.Maps >= 2).OrderByDescending(p => p.Agg.Rating)
            .Select(p => ((User, Agg)?)(p.User, p.Agg)).FirstOrDefault();
}
