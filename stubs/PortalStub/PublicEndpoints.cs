// Portal stand-in for tests and dev runs: the public browsing endpoints (/api/v1/public/...), each answer
// computed from PortalState; also the JSON shapes (matches, teams, players) the other groups reuse.
using System.Globalization;

namespace PortalStub;

public static class PublicEndpoints
{
    public static void MapPublicEndpoints(this IEndpointRouteBuilder api, PortalState s)
    {
        var p = api.MapGroup("/public");

        p.MapGet("/bootstrap", () => Env.Ok(new
        {
            tournaments = s.Tournaments.Select(s.TournamentSummary),
            teams = s.TeamTable(),
            matches = s.Matches.OrderBy(m => m.StartTime).Select(s.MatchJson),
            banners = s.Banners,
            // A channel is live while any match is.
            liveLinks = s.LiveLinks.Select(l => new { l.Title, l.Platform, l.Url, status = s.Matches.Any(m => m.Status == "live") ? "live" : "offline" })
        }));

        p.MapGet("/tournaments/{id}", (string id) => Env.Ok(s.TournamentDetail(s.Tour(id))));
        p.MapGet("/tournaments/{id}/awards", (string id) =>
        {
            var t = s.Tour(id);
            return Env.Ok(s.SeasonMvp(t) is { } mvp
                ? new[] { s.Award("season_mvp", mvp.User, mvp.Agg, t.Id, null, null) }
                : []);
        });
        p.MapGet("/tournaments/{id}/stages/{stageId}/teams", (string id, string stageId) =>
            Env.Ok(s.Standings(s.Matches.Where(m => m.TournamentId == s.Tour(id).Id && m.StageId == stageId))));

        p.MapGet("/matches", (int? limit, string? tournamentId, string? stageId, string? status) => Env.Ok(s.Matches
            .Where(m => (tournamentId == null || m.TournamentId == tournamentId) && (stageId == null || m.StageId == stageId)
                        && (status == null || m.Status == status))
            .OrderBy(m => m.StartTime).Take(Math.Clamp(limit ?? 100, 1, 200)).Select(s.MatchJson)));
        p.MapGet("/matches/{id}", (string id) => Env.Ok(s.MatchJson(s.MatchById(id))));
        // The whole match, one row per player: the summed counts and the rating as text (ratingValue).
        p.MapGet("/matches/{id}/match-stats", (string id) => Env.Ok(s.Lines(m => m == s.MatchById(id))
            .GroupBy(l => l.PlayerId).Select(g => (u: s.UserById(g.Key)!, a: new Agg(g))).Select(x => new
            {
                x.u.SteamId, x.u.Nickname, elimination = x.a.K, headshot = x.a.S[4], damage = x.a.Dmg,
                ratingValue = x.a.Rating.ToString("0.00", CultureInfo.InvariantCulture)
            })));
        // One row per player and map.
        p.MapGet("/matches/{id}/map-stats", (string id) => Env.Ok(s.Lines(m => m == s.MatchById(id))
            .Select(l => s.StatRow(s.UserById(l.PlayerId)!, new Agg([l]), l.Map.Map, l.Match.Maps.IndexOf(l.Map)))));
        p.MapGet("/matches/{id}/awards", (string id) =>
        {
            var m = s.MatchById(id);
            object[] Best(IEnumerable<Line> lines, string code, string? map) =>
                lines.GroupBy(l => l.PlayerId).Select(g => (u: s.UserById(g.Key)!, a: new Agg(g))).OrderByDescending(x => x.a.Rating)
                    .Take(1).Select(x => s.Award(code, x.u, x.a, m.TournamentId, m.Id, map)).ToArray();
            var lines = s.Lines(x => x == m).ToList();
            return Env.Ok(new
            {
                matchAwards = PortalState.Finished(m) ? Best(lines, "match_mvp", null) : [],
                mapAwards = lines.GroupBy(l => l.Map.Map).ToDictionary(g => g.Key, g => Best(g, "map_mvp", g.Key))
            });
        });

        p.MapGet("/standings/{id}", (string id, string? stageId) =>
            Env.Ok(s.Standings(s.Matches.Where(m => m.TournamentId == s.Tour(id).Id && (stageId == null || m.StageId == stageId)))));
        p.MapGet("/player-stats/{id}", (string id) =>
            Env.Ok(s.PlayerTable(m => m.TournamentId == s.Tour(id).Id).OrderByDescending(r => r.Agg.Rating).Select(r => s.StatRow(r.User, r.Agg, null, r.Mvp))));
        p.MapGet("/players", (int? limit) =>
            Env.Ok(s.PlayerTable().OrderByDescending(r => r.Agg.Rating).Take(Math.Clamp(limit ?? 24, 1, 100)).Select(r => s.StatRow(r.User, r.Agg, null, r.Mvp))));
        p.MapGet("/players/{id}", (string id) => Env.Ok(s.PlayerProfile(s.UserById(id) ?? throw new PortalError(404, "选手不存在"))));

        p.MapGet("/map-stats/{id}/maps", (string id, string? stageId) =>
        {
            var t = s.Tour(id);
            return Env.Ok(s.Lines(m => m.TournamentId == t.Id && (stageId == null || m.StageId == stageId))
                .Select(l => l.Map.Map).Distinct().OrderBy(c => t.MapPool.IndexOf(c) is var i && i < 0 ? int.MaxValue : i)
                .Select(c => new { id = c, code = c, name = s.MapName(c), displayName = s.MapName(c) }));
        });
        p.MapGet("/map-stats/{id}", (string id, string? sort, int? limit, string? stageId, string? mapCode) =>
        {
            var t = s.Tour(id);
            var rows = s.Lines(m => m.TournamentId == t.Id && (stageId == null || m.StageId == stageId))
                .Where(l => mapCode == null || l.Map.Map == mapCode)
                .GroupBy(l => (l.PlayerId, l.Map.Map)).Select(g => (key: g.Key, a: new Agg(g)));
            rows = sort switch
            {
                "kd" => rows.OrderByDescending(r => r.a.Kd),
                "damage" => rows.OrderByDescending(r => r.a.Dmg),
                _ => rows.OrderByDescending(r => r.a.K)
            };
            return Env.Ok(rows.Take(Math.Clamp(limit ?? 50, 1, 100)).Select(r =>
            {
                var u = s.UserById(r.key.PlayerId)!;
                var team = s.TeamOrNull(u.TeamId);
                return new
                {
                    id = $"{u.Id}-{r.key.Map}", playerId = u.Id, u.Nickname, u.Avatar, teamId = team?.Id, teamName = team?.Name, teamLogo = team?.Logo,
                    mapCode = r.key.Map, mapName = s.MapName(r.key.Map), kills = r.a.K, deaths = r.a.D, kd = Math.Round(r.a.Kd, 2),
                    damage = r.a.Dmg, clutchWins = r.a.Clutches, mapsPlayed = r.a.Maps
                };
            }));
        });

        // Rounds of each stage, in stage order, from the stage's matches grouped by their round.
        p.MapGet("/bracket/{id}", (string id) => Env.Ok(s.Tour(id).Stages.OrderBy(st => st.Order).SelectMany(st => s.Matches
            .Where(m => m.TournamentId == id && m.StageId == st.Id).OrderBy(m => m.StartTime).GroupBy(m => m.Round)
            .Select(g => new { title = g.Key, stageId = st.Id, stageName = st.Name, stageOrder = st.Order, matchIds = g.Select(m => m.Id) }))));

        p.MapGet("/prize/{id}", (string id) =>
        {
            var t = s.Tour(id);
            var winners = s.Winners(x => x == t).ToList();
            decimal Sum(Func<Tier, decimal> f, bool? paid) => paid == null ? t.Tiers.Sum(f) : winners.Where(w => w.Paid == paid).Sum(w => f(w.Tier));
            return Env.Ok(new
            {
                summary = new
                {
                    cashTotal = Sum(PortalState.Cash, null), skinTotal = Sum(PortalState.Skin, null),
                    paidCash = Sum(PortalState.Cash, true), pendingCash = Sum(PortalState.Cash, false),
                    paidSkin = Sum(PortalState.Skin, true), pendingSkin = Sum(PortalState.Skin, false)
                },
                disclaimer = t.Disclaimer,
                tiers = t.Tiers.OrderBy(x => x.SortOrder).Select(x => new
                {
                    id = $"{t.Id}-{x.SortOrder}", x.Place, x.SortOrder, type = x.Rewards.FirstOrDefault()?.Type,
                    amount = PortalState.Cash(x) > 0 ? PortalState.Cash(x).ToString("0") : null,
                    spec = string.Join(" + ", x.Rewards.Where(r => r.Type != "cash").Select(r => r.Name)), x.Condition, x.Rewards
                }),
                winners = winners.Select(w => new
                {
                    id = $"{t.Id}-{w.Tier.SortOrder}", w.TeamId, teamName = s.TeamOrNull(w.TeamId)?.Name, place = w.Tier.Place,
                    reward = PortalState.RewardText(w.Tier), status = w.Paid ? "paid" : "pending"
                })
            });
        });

        p.MapGet("/teams", () => Env.Ok(s.TeamTable()));
        p.MapGet("/teams/{id}", (string id) => Env.Ok(s.TeamDetail(s.LiveTeam(id), false)));

        p.MapGet("/articles", () => Env.Ok(s.Articles.OrderByDescending(a => a.Pinned).ThenByDescending(a => a.PublishedAt)));
        p.MapGet("/articles/{id}", (string id) => Env.Ok(s.Articles.FirstOrDefault(a => a.Id == id) ?? throw new PortalError(404, "文章不存在")));
    }

    // ---------- shapes shared by every group ----------
    internal static Match MatchById(this PortalState s, string id) => s.Matches.FirstOrDefault(m => m.Id == id) ?? throw new PortalError(404, "比赛不存在");

    internal static object TournamentSummary(this PortalState s, Tournament t) => new
    {
        t.Id, code = t.Id, t.Name, t.Season, t.Status, t.Format, t.Cover, t.RegEnd, t.StartDate, t.EndDate,
        prizePoolCash = t.Tiers.Sum(PortalState.Cash), prizePoolSkin = t.Tiers.Sum(PortalState.Skin), stageCount = t.Stages.Count
    };

    internal static object TournamentDetail(this PortalState s, Tournament t) => new
    {
        t.Id, code = t.Id, t.Name, t.Season, t.Status, t.Format, t.Cover, t.RegEnd, t.StartDate, t.EndDate,
        prizePoolCash = t.Tiers.Sum(PortalState.Cash), prizePoolSkin = t.Tiers.Sum(PortalState.Skin), stageCount = t.Stages.Count,
        t.Description, t.RegistrationHtml, t.RulesHtml, mapPool = t.MapPool.Select(s.MapName),
        currentStageId = t.Stages.FirstOrDefault(st => st.Status == "ongoing")?.Id,
        stages = t.Stages.OrderBy(st => st.Order).Select(st => new
        {
            st.Id, st.Name, st.Order, st.Status, formatLabel = st.Format, formatType = st.Type,
            teamCount = s.Matches.Where(m => m.StageId == st.Id).SelectMany(m => new[] { m.TeamA, m.TeamB }).Distinct().Count()
        })
    };

    internal static object MatchJson(this PortalState s, Match m)
    {
        var (ta, tb, t) = (s.TeamOrNull(m.TeamA), s.TeamOrNull(m.TeamB), s.Tour(m.TournamentId));
        var (sa, sb) = PortalState.Score(m);
        var live = m.Maps.FirstOrDefault(x => x.Status == "live");
        return new
        {
            m.Id, m.TournamentId, tournamentName = t.Name, m.Round, m.StageId, stageName = t.Stages.FirstOrDefault(x => x.Id == m.StageId)?.Name,
            m.Status, m.StartTime, teamAId = m.TeamA, teamAName = ta?.Name, teamATag = ta?.Tag, teamALogo = ta?.Logo,
            teamBId = m.TeamB, teamBName = tb?.Name, teamBTag = tb?.Tag, teamBLogo = tb?.Logo,
            scoreA = sa, scoreB = sb, winnerTeamId = PortalState.Winner(m), mapPool = t.MapPool,
            maps = m.Maps.Select((x, i) => new
            {
                id = $"{m.Id}-{i + 1}", mapOrder = i + 1, mapCode = x.Map, displayName = s.MapName(x.Map), x.Status,
                homeScore = x.A.ToString(), awayScore = x.B.ToString()
            }),
            m.LiveBilibili, m.LiveDouyin, m.CameraRequired,
            liveScore = live == null ? null : new
            {
                scoreA = sa, scoreB = sb, mapScoreA = live.A, mapScoreB = live.B, mapName = s.MapName(live.Map), mapNumber = m.Maps.IndexOf(live) + 1
            }
        };
    }

    /// <summary>Every standing team with its record over all matches.</summary>
    internal static List<object> TeamTable(this PortalState s) =>
        s.Standings(s.Matches, s.Teams.Select(t => t.Id), id => s.TeamOrNull(id)?.Dissolved == false);

    internal static object TeamDetail(this PortalState s, Team t, bool withInvite)
    {
        var (w, l) = (s.Matches.Count(m => PortalState.Winner(m) == t.Id), s.Matches.Count(m => PortalState.Finished(m) && PortalState.Winner(m) is { } x && x != t.Id && (m.TeamA == t.Id || m.TeamB == t.Id)));
        return new
        {
            t.Id, t.Name, t.Tag, t.Logo, t.Contact, wins = w, losses = l, points = w * 3,
            members = s.Members(t.Id).OrderBy(u => u.Role == "captain" ? 0 : u.Role == "sub" ? 2 : 1)
                .Select(u => new { u.Id, u.Nickname, u.Avatar, u.Position, u.Role, u.SteamId }),
            honors = s.Winners().Where(x => x.TeamId == t.Id).Select(x => new
            {
                season = x.T.Season, title = $"{x.T.Name} · {x.Tier.Place}", reward = PortalState.RewardText(x.Tier), tournamentId = x.T.Id
            }),
            invitePassword = withInvite ? t.InvitePassword : null
        };
    }

    /// <summary>One player's stat row (season list, match and map stats).</summary>
    internal static object StatRow(this PortalState s, User u, Agg a, string? map, int mvpOrMapIndex)
    {
        var team = s.TeamOrNull(u.TeamId);
        return new
        {
            u.Id, playerId = u.Id, u.Nickname, u.Avatar, teamId = team?.Id, teamName = team?.Name, teamTag = team?.Tag, u.Position,
            mapIndex = map == null ? (int?)null : mvpOrMapIndex, mapCode = map, mapName = map == null ? null : s.MapName(map),
            mapsPlayed = a.Maps, rating = Math.Round(a.Rating, 2), impact = Math.Round(a.Impact, 2), kast = Math.Round(a.Kast, 3),
            adr = Math.Round(a.Adr, 1), kpr = Math.Round(a.Kpr, 2), dpr = Math.Round(a.Dpr, 2), apr = Math.Round(a.Apr, 2),
            kda = Math.Round(a.Kda, 2), kills = a.K, deaths = a.D, mvp = map == null ? mvpOrMapIndex : 0
        };
    }

    internal static object Award(this PortalState s, string code, User u, Agg a, string tournamentId, string? matchId, string? map) => new
    {
        id = $"{code}-{matchId ?? tournamentId}-{map}{u.Id}", awardCode = code, playerId = u.Id, u.SteamId, u.Nickname, u.Avatar,
        teamName = s.TeamOrNull(u.TeamId)?.Name, remark = string.Create(CultureInfo.InvariantCulture, $"Rating {a.Rating:0.00} · {a.Maps} maps"), score = Math.Round(a.Rating, 2),
        tournamentId, matchId, mapCode = map, mapName = map == null ? null : s.MapName(map)
    };

    internal static object PlayerProfile(this PortalState s, User u)
    {
        var row = s.PlayerTable().FirstOrDefault(r => r.User == u);
        var a = row.Agg ?? new Agg([]);
        var team = s.TeamOrNull(u.TeamId);
        double Rate(int v) => Math.Round(v / (double)Math.Max(a.Rounds, 1), 3);
        var honors = s.Tournaments.Where(t => s.SeasonMvp(t)?.User == u)
            .Select(t => new { source = "award", title = "赛季 MVP", season = t.Season, subtitle = t.Name, reward = (string?)null, remark = (string?)string.Create(CultureInfo.InvariantCulture, $"Rating {s.SeasonMvp(t)!.Value.Agg.Rating:0.00}"), tournamentId = t.Id, awardCode = (string?)"season_mvp" })
            .Concat(s.Winners().Where(w => w.TeamId == u.TeamId && u.TeamId != null)
                .Select(w => new { source = "prize", title = w.Tier.Place, season = w.T.Season, subtitle = w.T.Name, reward = (string?)PortalState.RewardText(w.Tier), remark = (string?)null, tournamentId = w.T.Id, awardCode = (string?)null }));
        return new
        {
            u.Id, u.Nickname, u.Avatar, teamId = team?.Id, teamName = team?.Name, teamTag = team?.Tag, role = u.Role, u.Position,
            matchMvp = row.Mvp, totalRounds = a.Rounds, mapsPlayed = a.Maps, rating = Math.Round(a.Rating, 2), adr = Math.Round(a.Adr, 1),
            kast = Math.Round(a.Kast, 3), dpr = Math.Round(a.Dpr, 2), kpr = Math.Round(a.Kpr, 2), kda = Math.Round(a.Kda, 2),
            kills = a.K, deaths = a.D, firstKillRate = Rate(a.S[6]), firstDeathRate = Rate(a.S[7]),
            hsRate = Math.Round(a.S[4] / (double)Math.Max(a.K, 1), 3),
            multi2k = a.S[8], multi3k = a.S[9], multi4k = a.S[10], multiAce = a.S[11], heDamage = a.S[12], molotovDamage = a.S[13],
            clutch1v1Win = a.S[14], clutch1v2Win = a.S[15], clutch1v3Win = a.S[16], clutch1v4Win = a.S[17], clutch1v5Win = a.S[18],
            clutchWins = a.Clutches, honors
        };
    }
}
