// Portal stand-in for tests and dev runs: map ban/pick of an upcoming match (/api/v1/matches/{id}/bp...) in the
// order of its stage's format, and the STOMP endpoint /ws pushing each new state to subscribers of /topic/bp.{matchId}.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace PortalStub;

public sealed record BpActionBody(string? Type, string? MapCode, string? Side, int? Version);
public sealed record BpPresenceBody(bool Connected);
/// <summary>One step of the order: ban, pick, side or decider, and the team (A or B) that acts; the decider is the server's.</summary>
public sealed record BpStep(string Type, string? Actor);
/// <summary>A map to be played: the picking team (null for the decider) and team A's side once chosen.</summary>
public sealed record BpPick(string Map, string? TeamId, string? TeamASide);

public sealed class BpState(string id, Match match, string bo, List<string> pool)
{
    public string Id { get; } = id; public Match Match { get; } = match; public string Bo { get; } = bo;
    public List<string> Pool { get; } = pool; public List<BpStep> Steps { get; } = BpEndpoints.Order(bo, pool.Count);
    public int StepIndex, Version; public bool Started, PresentA, PresentB;
    public List<string> Banned { get; } = []; public List<BpPick> Picked { get; } = [];
    public string Status => !Started ? "waiting" : StepIndex < Steps.Count ? "running" : "completed";
    public List<string> Remaining => Pool.Except(Banned).Except(Picked.Select(p => p.Map)).ToList();
}

/// <summary>A STOMP connection; sends one frame per WebSocket message, one at a time.</summary>
public sealed class BpSocket(WebSocket ws)
{
    private readonly SemaphoreSlim _send = new(1, 1);
    public WebSocket Ws { get; } = ws;

    public async Task Send(string frame, CancellationToken ct = default)
    {
        await _send.WaitAsync(ct);
        try { await Ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, ct); }
        finally { _send.Release(); }
    }

    /// <summary>The next frame up to its NUL (a bare newline is a heart-beat); null when the socket closes.</summary>
    public async Task<string?> Read(CancellationToken ct)
    {
        using var ms = new MemoryStream();
        var buf = new byte[8192];
        while (true)
        {
            var r = await Ws.ReceiveAsync(buf, ct);
            if (r.MessageType == WebSocketMessageType.Close) return null;
            ms.Write(buf, 0, r.Count);
            if (r.EndOfMessage) return Encoding.UTF8.GetString(ms.ToArray()).Split('\0')[0];
        }
    }
}

public sealed record BpSubscription(BpSocket Socket, string MatchId, string Id);

public sealed partial class PortalState
{
    internal readonly Dictionary<string, BpState> BpStates = [];          // match id -> ban/pick
    internal readonly List<BpSubscription> BpSubscriptions = [];         // locked when used
    private int _bpMessageId;

    /// <summary>Aborts the STOMP sockets subscribed to a match's ban/pick (as a dropped network would); returns how many.</summary>
    public int DropBpSockets(string matchId)
    {
        List<BpSocket> sockets;
        lock (BpSubscriptions) sockets = BpSubscriptions.Where(x => x.MatchId == matchId).Select(x => x.Socket).Distinct().ToList();
        foreach (var socket in sockets) socket.Ws.Abort();
        return sockets.Count;
    }

    private async Task<string?> UserOfToken(string token)
    {
        await _gate.WaitAsync();
        try { return Tokens.GetValueOrDefault(token); }
        finally { _gate.Release(); }
    }

    /// <summary>CONNECT (bearer token, heart-beats), SUBSCRIBE / UNSUBSCRIBE /topic/bp.{matchId}, DISCONNECT.</summary>
    internal async Task ServeStomp(WebSocket ws, CancellationToken aborted)
    {
        var socket = new BpSocket(ws);
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(aborted);
        string? user = null;
        try
        {
            while (await socket.Read(cts.Token) is { } frame)
            {
                if (frame.Trim('\r', '\n').Length == 0) continue;
                var lines = frame.Replace("\r\n", "\n").Split("\n\n", 2)[0].Split('\n');
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var l in lines.Skip(1))
                    if (l.IndexOf(':') is > 0 and var i) h.TryAdd(l[..i].Trim(), l[(i + 1)..].Trim());
                var command = lines[0].Trim();
                if (command is "CONNECT" or "STOMP")
                {
                    var auth = h.GetValueOrDefault("Authorization") ?? "";
                    user = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? await UserOfToken(auth[7..].Trim()) : null;
                    if (user == null) { await socket.Send("ERROR\nmessage:未登录或登录已过期\n\n\0"); break; }
                    // The client's "cx,cy": it sends every cx ms and wants to hear from us every cy ms.
                    var hb = (h.GetValueOrDefault("heart-beat") ?? "0,0").Split(',');
                    int cx = hb.Length > 1 && int.TryParse(hb[0], out var a) ? a : 0, cy = hb.Length > 1 && int.TryParse(hb[1], out var b) ? b : 0;
                    await socket.Send($"CONNECTED\nversion:1.2\nheart-beat:{cy},{cx}\n\n\0");
                    if (cy > 0) _ = Beat(socket, cy, cts.Token);
                }
                else if (user == null) { await socket.Send("ERROR\nmessage:请先 CONNECT\n\n\0"); break; }
                else if (command == "SUBSCRIBE")
                {
                    var dest = h.GetValueOrDefault("destination") ?? "";
                    if (!dest.StartsWith("/topic/bp.", StringComparison.Ordinal)) { await socket.Send($"ERROR\nmessage:未知的订阅地址 {dest}\n\n\0"); break; }
                    lock (BpSubscriptions) BpSubscriptions.Add(new(socket, dest["/topic/bp.".Length..], h.GetValueOrDefault("id") ?? ""));
                }
                else if (command == "UNSUBSCRIBE")
                {
                    lock (BpSubscriptions) BpSubscriptions.RemoveAll(x => x.Socket == socket && x.Id == h.GetValueOrDefault("id"));
                }
                else if (command == "DISCONNECT") break;
            }
            if (ws.State == WebSocketState.Open) await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException) { }
        finally
        {
            cts.Cancel();
            lock (BpSubscriptions) BpSubscriptions.RemoveAll(x => x.Socket == socket);
        }
    }

    private static async Task Beat(BpSocket socket, int ms, CancellationToken ct)
    {
        try { while (true) { await Task.Delay(ms, ct); await socket.Send("\n", ct); } }
        catch { } // the connection ended
    }

    /// <summary>Sends the state to the match's subscribers, in the order the changes were made (callers hold the gate).</summary>
    internal async Task PushBp(BpState bp)
    {
        var body = JsonSerializer.Serialize(new { @event = "bp_state", data = this.BpJson(bp) }, Env.Options);
        List<BpSubscription> subs;
        lock (BpSubscriptions) subs = BpSubscriptions.Where(x => x.MatchId == bp.Match.Id).ToList();
        foreach (var sub in subs)
        {
            var frame = $"MESSAGE\ndestination:/topic/bp.{bp.Match.Id}\nsubscription:{sub.Id}\nmessage-id:{++_bpMessageId}\ncontent-type:application/json\n\n{body}\0";
            try { await sub.Socket.Send(frame); } catch { } // a dropped socket; its reader removes it
        }
    }
}

public static class BpEndpoints
{
    private static readonly string[] Sides = ["CT", "T"];

    /// <summary>/api/v1 ban/pick on the api group, STOMP on /ws of the app.</summary>
    public static void MapBpEndpoints(this WebApplication app, IEndpointRouteBuilder api, PortalState s)
    {
        api.MapGet("/matches/{id}/bp", (HttpContext ctx, string id) =>
        {
            s.Me(ctx);
            return Env.Ok(s.BpOrNull(id) is { } bp ? s.BpJson(bp) : null);
        });

        api.MapPost("/matches/{id}/bp/presence", async (HttpContext ctx, string id, BpPresenceBody b) =>
        {
            var bp = s.Bp(id);
            var side = SideOf(s.Me(ctx), bp.Match);
            if (side != null && (side == "A" ? bp.PresentA : bp.PresentB) != b.Connected)
            {
                if (side == "A") bp.PresentA = b.Connected; else bp.PresentB = b.Connected;
                // Ban/pick starts once both captains are in; a captain leaving later doesn't stop it.
                bp.Started |= bp.PresentA && bp.PresentB;
                await s.PushBp(bp);
            }
            return Env.Ok(s.BpJson(bp));
        });

        api.MapPost("/matches/{id}/bp/action", async (HttpContext ctx, string id, BpActionBody b) =>
        {
            var bp = s.Bp(id);
            var side = SideOf(s.Me(ctx), bp.Match) ?? throw new PortalError(403, "只有本场比赛的队长可以操作 BP");
            if (bp.Status != "running") throw new PortalError(409, bp.Status == "waiting" ? "等待双方队长进入" : "BP 已结束");
            var step = bp.Steps[bp.StepIndex];
            if (step.Actor != side) throw new PortalError(403, "还没轮到你方操作");
            if (b.Version is { } v && v != bp.Version) throw new PortalError(409, "BP 状态已更新，请刷新后重试");
            if (!string.Equals(b.Type, step.Type, StringComparison.OrdinalIgnoreCase)) throw new PortalError(400, "当前步骤不是该操作");
            var teamId = side == "A" ? bp.Match.TeamA : bp.Match.TeamB;
            if (step.Type == "side")
            {
                var chosen = Sides.FirstOrDefault(x => string.Equals(x, b.Side?.Trim(), StringComparison.OrdinalIgnoreCase))
                             ?? throw new PortalError(400, "阵营只能是 CT 或 T");
                // The team that didn't pick the last map chooses its side there; the state tells team A's.
                bp.Picked[^1] = bp.Picked[^1] with { TeamASide = side == "A" ? chosen : Sides.Single(x => x != chosen) };
            }
            else
            {
                var map = bp.Remaining.FirstOrDefault(x => string.Equals(x, b.MapCode?.Trim(), StringComparison.OrdinalIgnoreCase))
                          ?? throw new PortalError(400, "该地图不在可选图池中");
                if (step.Type == "ban") bp.Banned.Add(map); else bp.Picked.Add(new(map, teamId, null));
            }
            bp.StepIndex++;
            // The decider is the map left over, its sides by knife round.
            if (bp.Status == "running" && bp.Steps[bp.StepIndex].Type == "decider")
            {
                bp.Picked.Add(new(bp.Remaining.Single(), null, null));
                bp.StepIndex++;
            }
            bp.Version++;
            await s.PushBp(bp);
            return Env.Ok(s.BpJson(bp));
        });

        app.UseWebSockets();
        app.Map("/ws", async ctx =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            await s.ServeStomp(ws, ctx.RequestAborted);
        });
    }

    /// <summary>
    /// bo1/bo3/bo5 play 1/3/5 maps of the pool: two bans (A, B), then picks alternating from A, each followed by the
    /// other team's side choice, then the rest of the bans alternating, and the decider.
    /// </summary>
    internal static List<BpStep> Order(string bo, int pool)
    {
        var plays = bo switch { "bo5" => 5, "bo3" => 3, _ => 1 };
        var bans = Math.Max(pool - plays, 0);
        var steps = new List<BpStep>();
        var (banned, picked) = (0, 0);
        for (; banned < Math.Min(2, bans); banned++) steps.Add(new("ban", banned % 2 == 0 ? "A" : "B"));
        for (; picked < plays - 1; picked++)
        {
            steps.Add(new("pick", picked % 2 == 0 ? "A" : "B"));
            steps.Add(new("side", picked % 2 == 0 ? "B" : "A"));
        }
        for (; banned < bans; banned++) steps.Add(new("ban", banned % 2 == 0 ? "A" : "B"));
        steps.Add(new("decider", null));
        return steps;
    }

    /// <summary>Only an upcoming match has a ban/pick; it starts on first use, from the tournament's map pool.</summary>
    internal static BpState? BpOrNull(this PortalState s, string id)
    {
        if (s.BpStates.TryGetValue(id, out var bp)) return bp;
        var m = s.MatchById(id);
        if (m.Status != "upcoming") return null;
        var t = s.Tour(m.TournamentId);
        var bo = (t.Stages.FirstOrDefault(x => x.Id == m.StageId)?.Format ?? "BO1").ToLowerInvariant();
        return s.BpStates[id] = new BpState(s.NewId(), m, bo, [.. t.MapPool]);
    }

    internal static BpState Bp(this PortalState s, string id) => s.BpOrNull(id) ?? throw new PortalError(404, "本场比赛没有 BP");

    private static string? SideOf(User u, Match m) =>
        u.Role != "captain" ? null : u.TeamId == m.TeamA ? "A" : u.TeamId == m.TeamB ? "B" : null;

    internal static object BpJson(this PortalState s, BpState bp)
    {
        var m = bp.Match;
        var (ta, tb) = (s.TeamOrNull(m.TeamA), s.TeamOrNull(m.TeamB));
        var step = bp.Status == "running" ? bp.Steps[bp.StepIndex] : null;
        var remaining = bp.Remaining;
        return new
        {
            bpId = long.Parse(bp.Id), matchId = long.Parse(m.Id), seriesBo = bp.Bo, firstSide = "A", status = bp.Status,
            stepIndex = bp.StepIndex, version = bp.Version, presence = new { teamA = bp.PresentA, teamB = bp.PresentB },
            currentStep = step == null ? null : new
            {
                index = bp.StepIndex, type = step.Type, actorSide = step.Actor,
                legalMaps = step.Type is "ban" or "pick" ? remaining : [], legalSides = step.Type == "side" ? Sides : []
            },
            teamAId = long.Parse(m.TeamA), teamBId = long.Parse(m.TeamB), teamAName = ta?.Name, teamBName = tb?.Name,
            teamATag = ta?.Tag, teamBTag = tb?.Tag, mapPool = bp.Pool, remaining, banned = bp.Banned,
            picked = bp.Picked.Select(p => new
            {
                mapCode = p.Map, pickTeamId = p.TeamId == null ? (long?)null : long.Parse(p.TeamId), teamASide = p.TeamASide,
                sideMode = p.TeamId == null ? "knife" : null
            })
        };
    }
}
