/*
 * Runs the portal's public read calls through JalvavoPortalApiClient against an in-process stub
 * server, page by page, then checks what the presenters and PortalHtml make of the answers.
 * PortalFixture builds and starts one stub, which the whole test class shares. Each test reads the
 * stub's base URL from the fixture. Most tests fetch data and compare counts, order and fields
 * with what the stub serves, and feed summaries through the Card and Strip helpers to build
 * display cards. The last tests cover media URL resolution, filter and sort parameters, and how
 * empty answers, refusals, HTTP errors and unreachable hosts surface to callers.
 */
using System.Globalization;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using PortalStub;
using Xunit;

namespace OpenSteam.Tests;

/// <summary>The portal stand-in, started once for the browsing tests (they only read).</summary>
public sealed class PortalFixture : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates this fixture once for the class, calls InitializeAsync before the first test
    /// and DisposeAsync after the last, so the app is built here but only serves requests once
    /// StartAsync has run.
    /// </summary>
    public WebApplication App { get; } = PortalStubServer.Build();
    public string Url => App.BaseUrl();
    public Task InitializeAsync() => App.StartAsync();
    public async Task DisposeAsync() => await App.DisposeAsync();
}

// The public browsing jobs through JalvavoPortalApiClient and the presenters, as each page's load calls them,
// against the stand-in; then the rules they rest on. BitmapImage needs the WinUI runtime, which this machine
// lacks: cards are built from answers with their media fields cleared, and the media URLs are checked apart.
public sealed class PortalBrowsingTests(PortalFixture portal) : IClassFixture<PortalFixture>
{
    /// <summary>
    /// xUnit constructs this class anew for every test, so each test gets its own client while all
    /// of them share the one stub server.
    /// </summary>
    private readonly JalvavoPortalApiClient _api = new();
    private string Url => portal.Url;

    /// <summary>
    /// Builds a card the way the pages do, with the flags passed by name onto ToCard's positional
    /// parameters and an empty base URL, since no logo is left to resolve.
    /// </summary>
    private static MatchCardItem Card(PortalMatchSummary m, bool compact = false, bool clockOnly = false, bool myTag = false, bool pastTone = false)
    {
        // Clears the logos on the caller's object itself, not a copy, so later uses of the same
        // summary in a test also see them cleared.
        m.TeamALogo = m.TeamBLogo = null;
        return PortalMatchPresenter.ToCard(m, "", null, compact, clockOnly, myTag, pastTone);
    }

    [Fact]
    public async Task Home_Dashboard()
    {
        var boot = await _api.GetBootstrapAsync(Url);
        Assert.Equal(["/tournaments/2", "/news/2"], boot.Banners.Select(b => b.Link));
        // Single also asserts that the bootstrap holds exactly one live match.
        var live = boot.Matches.Where(m => m.Status == "live").Select(m => Card(m, compact: false)).Single();
        Assert.Equal("1 : 0", live.Score);                                      // maps won, from liveScore
        Assert.Equal(Loc.T("Home_Match_Live"), live.StatusText);

        // Schedule: upcoming first, then the newest finished, four cards; finished ones in the muted tone.
        var schedule = boot.Matches.Where(m => m.Status is "upcoming" or "preparing").OrderBy(m => m.StartTime)
            .Concat(boot.Matches.Where(m => m.Status == "finished").OrderByDescending(m => m.StartTime))
            .Take(4).Select(m => Card(m, pastTone: true)).ToList();
        // Upcoming and preparing matches sort by ascending start, finished ones by descending
        // start; 1008 is the only upcoming one, so the three newest finished matches fill the rest
        // of the four.
        Assert.Equal(["1008", "1006", "1005", "1004"], schedule.Select(c => c.Id));
        // With pastTone every card, the upcoming 1008 included, carries the neutral colour that
        // StatusColor returns for null.
        Assert.All(schedule, c => Assert.Equal(PortalMatchPresenter.StatusColor(null), c.StatusColor));
        // schedule[1] is match 1006, the final that side A won 2 : 1 (see
        // MatchDetail_MapsStatsAwards).
        Assert.Equal("A", schedule[1].WinnerSide);
        // Elsewhere a finished card keeps its own tone; My matches puts its tag before the round.
        var final = boot.Matches.Single(m => m.Id == "1006");
        Assert.Equal(PortalMatchPresenter.StatusColor("finished"), Card(final).StatusColor);
        Assert.Equal($"{Loc.T("MyMatches_Title")} · 决赛", Card(final, myTag: true).Round);

        var registration = boot.Tournaments.Single(t => t.Status == "registration");
        // The cover is blanked for the same reason the match logos are: no image can be built on
        // this machine.
        registration.Cover = "";
        var tournamentCard = PortalTournamentPresenter.ToCard(registration, Url);
        // Title and id come from the card, while the prize total is summed from the raw
        // tournament: cash plus skin makes 11600.
        Assert.Equal(("2", "JALVAVO 夏季公开赛", 11600d), (tournamentCard.Id, tournamentCard.Title, registration.PrizePoolCash + registration.PrizePoolSkin));
        // The leader is ranked by points, with wins breaking ties, the same order the home page
        // uses for its top team.
        Assert.Equal("NOVA", boot.Teams.OrderByDescending(t => t.Points).ThenByDescending(t => t.Wins).First().Tag);

        var players = await _api.GetPublicPlayersAsync(Url, limit: 8);
        Assert.Equal(8, players.Count);
        var card = PortalPlayerPresenter.ToCard(Strip(players[0]), Url);
        // Two decimals in the invariant culture, so a rating of 1.2 reads "1.20" whatever the
        // machine's locale.
        Assert.Equal(players[0].Rating.ToString("0.00", CultureInfo.InvariantCulture), card.RatingText);
        Assert.StartsWith(players[0].TeamTag + " · ", card.Meta);
    }

    /// <summary>
    /// Blanks the avatar in place (empty, not null) and returns the same object so it can be passed
    /// straight to ToCard.
    /// </summary>
    private static PortalSeasonPlayerStat Strip(PortalSeasonPlayerStat p) { p.Avatar = ""; return p; }

    [Fact]
    public async Task Tournaments_ListAndDetail()
    {
        var boot = await _api.GetBootstrapAsync(Url);
        Assert.Equal(["1"], boot.Tournaments.Where(t => t.Status == "finished").Select(t => t.Id));

        // The null-forgiving operator only silences the compiler; a null answer would fail at the
        // first property read below.
        var t = (await _api.GetPublicTournamentAsync(Url, "1"))!;
        Assert.Equal(["21", "22"], t.Stages.Select(s => s.Id));
        Assert.Equal(5, t.MapPool.Count);
        Assert.Contains("小组赛 BO1，决赛 BO3。", PortalHtml.ToPlainText(t.RulesHtml));
        // Single fails unless exactly one award carries the season_mvp code.
        var mvp = (await _api.GetTournamentAwardsAsync(Url, "1")).Single(a => a.AwardCode == "season_mvp");
        Assert.False(string.IsNullOrEmpty(mvp.Nickname) || string.IsNullOrEmpty(mvp.PlayerId));

        // Positional arguments: tournament 1, stage 22, no third filter, at most 80 matches.
        var stageMatches = await _api.ListPublicMatchesAsync(Url, "1", "22", null, 80);
        Assert.Equal(["1005", "1006"], stageMatches.Select(m => m.Id));
        Assert.True(Card(stageMatches[1], compact: true).IsCompact);
        var teams = await _api.GetStageTeamsAsync(Url, "1", "22");
        Assert.Equal(4, teams.Count);
        Assert.Equal(6, teams.Sum(x => x.Points));                              // two matches, 3 points each
    }

    [Fact]
    public async Task Schedule_CalendarAndBracket()
    {
        // The limit of 100 is above the six matches the tournament has, so none are cut off.
        var matches = await _api.ListPublicMatchesAsync(Url, "1", limit: 100);
        Assert.Equal(6, matches.Count);
        // The positional flags set compact and clockOnly, which leave only the hour and minute of
        // the parsed start time in TimeText.
        Assert.Equal(PortalMatchPresenter.ParseTime(matches[0].StartTime)!.Value.ToString("HH:mm"), Card(matches[0], true, true).TimeText);

        var rounds = await _api.GetBracketAsync(Url, "1");
        Assert.Equal(["第1轮", "第2轮", "季军赛", "决赛"], rounds.Select(r => r.Title));
        // Rounds without a stage order would count as 0 here; the two rounds of each stage share
        // one order.
        Assert.Equal([1, 1, 2, 2], rounds.Select(r => r.StageOrder ?? 0));
        // Every match the bracket refers to must be among the tournament's own matches.
        Assert.All(rounds.SelectMany(r => r.MatchIds), id => Assert.Contains(matches, m => m.Id == id));
    }

    [Fact]
    public async Task DataCentre_StandingsPlayersMapsMvp()
    {
        var t = (await _api.GetPublicTournamentAsync(Url, "1"))!;
        Assert.Equal("", t.CurrentStageId);                                     // none ongoing: the page takes the last finished
        var standings = await _api.GetStandingsAsync(Url, "1", "21");
        // Points sort descending; NOVA won both its group matches for 6.
        Assert.Equal([("NOVA", 6), ("BLZ", 3), ("DRF", 3), ("CYW", 0)], standings.Select(s => (s.Tag, s.Points)));

        var players = await _api.GetTournamentPlayerStatsAsync(Url, "1");
        Assert.Equal(8, players.Count);
        Assert.Equal(6, players.Sum(p => p.Mvp));                               // one MVP per finished match
        // Single here also shows that tournament 1 has no award other than the season MVP.
        var mvp = (await _api.GetTournamentAwardsAsync(Url, "1")).Single();
        // The season MVP is the player with the highest rating in the tournament stats.
        Assert.Equal(players.OrderByDescending(p => p.Rating).First().Id, mvp.PlayerId);

        var maps = await _api.GetMapStatsMapsAsync(Url, "1");
        Assert.Equal(["de_mirage", "de_inferno", "de_nuke", "de_ancient", "de_anubis"], maps.Select(m => m.Code));
        // Positional: no further filters, sort by kills, at most 50 rows.
        var leaders = await _api.GetMapStatsAsync(Url, "1", null, null, "kills", 50);
        Assert.Equal(maps.Single(m => m.Code == leaders[0].MapCode).Name, leaders[0].MapName);
        // Sorting by kills puts the row with the most kills first.
        Assert.Equal(leaders.Max(l => l.Kills), leaders[0].Kills);
    }

    [Fact]
    public async Task PrizePool()
    {
        var bundle = (await _api.GetPrizeBundleAsync(Url, "1"))!;
        // Of the 7000 in cash, 5000 has been paid out, which matches only the champion's prize
        // showing as paid below.
        Assert.Equal((7000d, 300d, 5000d), (bundle.Summary!.CashTotal, bundle.Summary.SkinTotal, bundle.Summary.PaidCash));
        Assert.Equal([1, 2, 3], bundle.Tiers.Select(t => t.SortOrder ?? 0));
        Assert.Equal(["cash", "merch"], bundle.Tiers[0].Rewards.Select(r => r.Type));
        // CashAmount comes back as text, while the merch quantity is a number.
        Assert.Equal(("5000", 5), (bundle.Tiers[0].Rewards[0].CashAmount, bundle.Tiers[0].Rewards[1].Quantity));
        Assert.Equal([("11", "冠军", "paid"), ("12", "亚军", "pending"), ("13", "季军", "pending")],
            bundle.Winners.Select(w => (w.TeamId, w.Place, w.Status)));
        Assert.False(string.IsNullOrWhiteSpace(bundle.Disclaimer));
    }

    [Fact]
    public async Task Live_ChannelsAndMatches()
    {
        var boot = await _api.GetBootstrapAsync(Url);
        Assert.Equal([("bilibili", "live"), ("douyin", "live")], boot.LiveLinks.Select(c => (c.Platform, c.Status)));
        Assert.All(boot.LiveLinks, c => Assert.StartsWith("https://", c.Url));
        // The live page shows the same single live match that the status filter returns in
        // Filters_NarrowTheLists.
        Assert.Equal(["1007"], boot.Matches.Where(m => m.Status == "live").Select(m => Card(m).Id));
    }

    [Fact]
    public async Task News_ListAndArticle()
    {
        var articles = await _api.ListArticlesAsync(Url);
        // Descending on a bool puts pinned articles first, then the newest by parsed publish time.
        Assert.Equal(["1", "3", "2"], articles.OrderByDescending(a => a.Pinned).ThenByDescending(a => PortalMatchPresenter.ParseTime(a.PublishedAt)).Select(a => a.Id));
        Assert.Equal(Loc.T("News_Category_Notice"), PortalHtml.CategoryLabel(articles[0].Category));

        var article = (await _api.GetArticleAsync(Url, "1"))!;
        // The expected text shows block breaks coming out as newlines once the markup is stripped.
        Assert.Equal("夏季公开赛现已开放报名。\n\n队长提交报名\n须绑定 Steam 与手机号", PortalHtml.ToPlainText(article.Content));
        Assert.Contains(article.Content!, PortalHtml.WrapArticleDocument(article.Content, Url));
    }

    [Fact]
    public async Task Teams_ListAndDetail()
    {
        var teams = await _api.ListPublicTeamsAsync(Url);
        // Ordering compares ids as strings, which here matches numeric order because all four ids
        // have two digits.
        Assert.Equal(["11", "12", "13", "14"], teams.OrderBy(t => t.Id).Select(t => t.Id));

        var team = await _api.GetPublicTeamAsync(Url, "11");
        Assert.Equal(("NOVA", 3, 0), (team.Tag, team.Wins, team.Losses));
        Assert.Equal(["captain", "player", "sub"], team.Members.Select(m => m.Role));
        var honor = team.Honors.Single();
        Assert.Equal(("2025 S1", "¥5,000 + 定制队服 × 5"), (honor.Season, honor.Reward));
    }

    [Fact]
    public async Task Players_ListAndDetail()
    {
        var players = await _api.GetPublicPlayersAsync(Url, 100);
        Assert.Equal(8, players.Count);                                         // everyone who played a finished map
        Assert.All(players.Select(p => PortalPlayerPresenter.ToCard(Strip(p), Url)), c => Assert.False(string.IsNullOrEmpty(c.PlayerId)));

        var profile = (await _api.GetPublicPlayerAsync(Url, "101"))!;
        Assert.Equal(("NOVA", "11"), (profile.TeamTag, profile.TeamId));
        Assert.Contains(profile.Honors, h => h.Source == "prize" && h.TournamentId == "1");
        // The "K" chip shows the career kills as plain current-culture text.
        Assert.Equal(profile.Kills.ToString(), PlayerProfilePresenter.BuildCareerChips(profile).Single(c => c.Label == "K").Value);
    }

    [Fact]
    public async Task MatchDetail_MapsStatsAwards()
    {
        var match = (await _api.GetPublicMatchAsync(Url, "1006"))!;
        // Card runs twice on the same summary; the second call finds the logos already cleared.
        // The score counts maps won: 13-11 and 13-8 for A, 9-13 for B, so 2 : 1.
        Assert.Equal(("2 : 1", "A"), (Card(match).Score, Card(match).WinnerSide));
        Assert.Equal([("Mirage", "13", "11"), ("Inferno", "9", "13"), ("Nuke", "13", "8")],
            match.Maps.OrderBy(m => m.MapOrder).Select(m => (m.DisplayName, m.HomeScore, m.AwayScore)));

        // The whole match: the rating as text per player; the MVP found by Steam id in the match awards.
        var stats = await _api.GetMatchPlayerStatsAsync(Url, "1006");
        var maps = await _api.GetMatchMapStatsAsync(Url, "1006");
        var awards = (await _api.GetMatchAwardsAsync(Url, "1006"))!;
        Assert.Equal(4, stats.Count);
        // Single fails unless exactly one player's Steam id appears among the match awards.
        var mvp = stats.Single(p => awards.MatchAwards.Any(a => a.SteamId == p.SteamId));
        // RatingValue is already text, formatted like the award score to two decimals in the
        // invariant culture.
        Assert.Equal(awards.MatchAwards[0].Score.ToString("0.00", CultureInfo.InvariantCulture), mvp.RatingValue);

        // Per map: one row per player, keyed by the map code the map awards use.
        Assert.Equal(12, maps.Count);
        Assert.Equal(maps.Select(s => s.MapCode!).Distinct().Order(), awards.MapAwards.Keys.Order());
        // Each map award holds exactly one entry, and that player must have a stats row on the
        // same map.
        Assert.All(awards.MapAwards, kv => Assert.Contains(maps, s => s.MapCode == kv.Key && s.PlayerId == kv.Value.Single().PlayerId));
    }

    [Fact]
    public async Task Filters_NarrowTheLists()
    {
        Assert.Equal(["1007"], (await _api.ListPublicMatchesAsync(Url, status: "live")).Select(m => m.Id));
        Assert.Equal(2, (await _api.ListPublicMatchesAsync(Url, limit: 2)).Count);
        // Stage 24 of tournament 2 has no matches yet, so the answer is an empty list rather than
        // an error.
        Assert.Empty(await _api.ListPublicMatchesAsync(Url, "2", "24"));
        Assert.All(await _api.GetMapStatsAsync(Url, "1", mapCode: "de_mirage"), r => Assert.Equal("de_mirage", r.MapCode));
        // Stage 22 alone drops de_ancient from the five maps of the whole tournament.
        Assert.Equal(["de_mirage", "de_inferno", "de_nuke", "de_anubis"], (await _api.GetMapStatsMapsAsync(Url, "1", "22")).Select(m => m.Code));
        Assert.Equal(2, (await _api.GetStandingsAsync(Url, "1", "22")).Sum(s => s.Wins));
        // One win per finished match: two in stage 22, six across the tournament.
        Assert.Equal(6, (await _api.GetStandingsAsync(Url, "1")).Sum(s => s.Wins));
    }

    [Fact]
    public async Task SortOrders_FollowTheQuery()
    {
        // No sort is given, so the assertion below relies on kills being the default order.
        var kills = await _api.GetMapStatsAsync(Url, "1", limit: 3);
        Assert.Equal(3, kills.Count);
        Assert.Equal(kills.Select(r => r.Kills).OrderDescending(), kills.Select(r => r.Kills));
        var kd = await _api.GetMapStatsAsync(Url, "1", sort: "kd");
        Assert.Equal(kd.Select(r => r.Kd).OrderDescending(), kd.Select(r => r.Kd));
        var players = await _api.GetPublicPlayersAsync(Url);
        Assert.Equal(players.Select(p => p.Rating).OrderDescending(), players.Select(p => p.Rating));
    }

    [Fact]
    public async Task MediaUrls_ResolveAgainstThePortal()
    {
        // A relative path is joined to the base, and the trailing slash on the base does not
        // double.
        Assert.Equal(Url + "/media/team-nova.png", PortalMatchPresenter.ResolveMediaUrl(Url + "/", "media/team-nova.png"));
        // Absolute URLs keep their host and query, but the svg segment still turns into png, even
        // with no dot before it.
        Assert.Equal("https://cdn.example.com/a/png?x=1", PortalMatchPresenter.ResolveMediaUrl(Url, "https://cdn.example.com/a/svg?x=1"));
        Assert.Equal(Url + "/media/logo.png", PortalMatchPresenter.ResolveMediaUrl(Url, "/media/logo.svg"));
        Assert.Equal("data:image/png;base64,AA==", PortalMatchPresenter.ResolveMediaUrl(Url, "data:image/png;base64,AA=="));
        Assert.Null(PortalMatchPresenter.ResolveMediaUrl(Url, " "));

        // Root-relative sources are rooted at the portal, while absolute and protocol-relative
        // ones stay as written.
        var doc = PortalHtml.WrapArticleDocument("<img src=\"/uploads/a.png\"><img src=\"https://x.example/b.png\"><img src=\"//x.example/c.png\">", Url);
        Assert.Contains($"src=\"{Url}/uploads/a.png\"", doc);
        Assert.Contains("src=\"https://x.example/b.png\"", doc);
        Assert.Contains("src=\"//x.example/c.png\"", doc);
        // Empty content is replaced by the localized empty notice, HTML-encoded inside the
        // document.
        Assert.Contains(System.Net.WebUtility.HtmlEncode(Loc.T("News_Content_Empty")), PortalHtml.WrapArticleDocument("", Url));

        // A logo as the bootstrap names it is served by the portal as an image.
        var logo = PortalMatchPresenter.ResolveMediaUrl(Url, (await _api.GetBootstrapAsync(Url)).Teams[0].Logo)!;
        using var http = new HttpClient();
        Assert.Equal("image/png", (await http.GetAsync(logo)).Content.Headers.ContentType!.MediaType);
    }

    [Fact]
    public async Task EmptyAndErrorAnswers()
    {
        // An upcoming match has no stats or awards yet: empty lists, not errors.
        Assert.Empty(await _api.GetMatchPlayerStatsAsync(Url, "1008"));
        Assert.Empty(await _api.GetMatchMapStatsAsync(Url, "1008"));
        var awards = (await _api.GetMatchAwardsAsync(Url, "1008"))!;
        Assert.Empty(awards.MatchAwards);
        Assert.Empty(awards.MapAwards);
        Assert.Empty(await _api.GetStageTeamsAsync(Url, "2", "24"));

        // A refusal in the envelope surfaces the portal's message; a non-200 status its code; no server, the transport error.
        Assert.Equal("选手不存在", (await Assert.ThrowsAsync<InvalidOperationException>(() => _api.GetPublicPlayerAsync(Url, "999"))).Message);
        Assert.Equal("比赛不存在", (await Assert.ThrowsAsync<InvalidOperationException>(() => _api.GetPublicMatchAsync(Url, "42"))).Message);
        // Only the prefix is checked; the message for a non-200 status begins with the status
        // code.
        Assert.StartsWith("请求失败（HTTP 404）", (await Assert.ThrowsAsync<InvalidOperationException>(() => _api.GetBootstrapAsync(Url + "/nowhere"))).Message);
        // The test relies on nothing listening on loopback port 1, so the connection fails before
        // any answer arrives.
        await Assert.ThrowsAsync<HttpRequestException>(() => _api.ListArticlesAsync("http://127.0.0.1:1"));
    }
}
