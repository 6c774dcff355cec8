/*
 * Builds the home screen from one portal bootstrap fetch: rotating banners, live matches, a short
 * schedule, tournament cards filtered by status chips, and a top-eight standings table, followed
 * by a separate player request. Navigating to the page runs LoadAsync, which awaits the network
 * and then enqueues all binding on the dispatcher queue captured at construction, so controls are
 * only touched through that queue. _bootstrap and _apiBaseUrl cache the last loaded data; every
 * Bind method and ApplyFilter read them, so language changes and chip clicks rebind without
 * refetching. Loaded and Unloaded pair the language subscription with the five-second banner
 * timer, and taps on cards, lists and banners route to app navigation, with banner links mapped to
 * in-app pages before any browser launch.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages
{
    public sealed partial class HomePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from the constructing thread, so every UI update made after an await is posted
        /// back through this queue.
        /// </summary>
        private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        private readonly JalvavoPortalApiClient _api = new();
        /// <summary>
        /// Created from _dispatcherQueue in the constructor, so its ticks run on that queue and can
        /// change BannerFlipView directly.
        /// </summary>
        private readonly DispatcherQueueTimer _bannerTimer;
        /// <summary>
        /// Null until the first successful load; each Bind method falls back to an empty list
        /// through ?? [], so an early call (for example from OnLanguageChanged) shows empty states
        /// instead of throwing.
        /// </summary>
        private PortalBootstrap? _bootstrap;
        /// <summary>
        /// Assigned in the same enqueued callback as _bootstrap, so media URLs are always resolved
        /// against the base URL that produced the current data.
        /// </summary>
        private string _apiBaseUrl = "";
        /// <summary>
        /// Set only around the first chip binding in OnLoaded, so a selection callback raised
        /// during that binding skips ApplyFilter.
        /// </summary>
        private bool _suppressFilter;
        /// <summary>
        /// Read lazily by the callback registered in EnsureLiveWrapAttached; BindLiveMatches
        /// switches it between 2 and 3 before each Apply.
        /// </summary>
        private int _liveColumns = 2;
        /// <summary>
        /// Prevents the wrap filler from being attached again on every BindLiveMatches call.
        /// </summary>
        private bool _liveWrapAttached;


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raising PropertyChanged with this name makes XAML bindings re-read every localized
        /// string at once.
        /// </summary>
        internal LocalizedStrings Strings => Loc.Strings;

        public HomePage()
        {
            InitializeComponent();
            // Subscribing on Loaded and unsubscribing on Unloaded keeps a page that has left the
            // visual tree from reacting to language changes; reloading subscribes again.
            Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
            Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
            // The timer is only started in OnLoaded and stopped in OnUnloaded, so banners rotate
            // only while the page is shown.
            _bannerTimer = _dispatcherQueue.CreateTimer();
            _bannerTimer.Interval = TimeSpan.FromSeconds(5);
            _bannerTimer.Tick += (_, _) => AdvanceBanner();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            BannerFlipView.Tapped += BannerFlipView_Tapped;
        }

        private void OnLanguageChanged()
        {
            // The language event may be raised off the UI thread, so the rebind is queued. Chips
            // are rebuilt before ApplyFilter so the filter reads the selection that
            // BindSeasonFilterChips carried over.
            _dispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
                BindSeasonFilterChips();
                BindLiveMatches();
                ApplyFilter();
            });
        }

        /// <summary>
        /// Tournament data may not exist yet here; the filter is suppressed and LoadAsync calls
        /// ApplyFilter itself once the bootstrap arrives.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            _suppressFilter = true;
            BindSeasonFilterChips();
            _suppressFilter = false;
            _bannerTimer.Start();
        }

        /// <summary>
        /// Loading follows navigation rather than Loaded, so each navigation to the page refetches;
        /// LoadAsync catches its own exceptions, so nothing escapes this async void.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await LoadAsync();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _bannerTimer.Stop();
        }

        private async Task LoadAsync()
        {
            try
            {
                // Settings are read on every load, so a changed base URL takes effect on the next
                // navigation.
                var apiBaseUrl = AppState.SettingsService.Load().JalvavoApiBaseUrl;
                var bootstrap = await _api.GetBootstrapAsync(apiBaseUrl);
                _dispatcherQueue.TryEnqueue(() =>
                {
                    _apiBaseUrl = apiBaseUrl;
                    _bootstrap = bootstrap;
                    // Runs before ApplyFilter, which calls StabilizeHeight on the same host before
                    // swapping the tournament items.
                    ArenaScrollAnchor.ResetStabilizedHeight(TournamentListHost);
                    BindBanners(_apiBaseUrl);
                    BindLiveMatches();
                    BindSchedule();
                    ApplyFilter();
                    BindStandings();
                });
                // Starts once the bootstrap callback has been queued, not once it has run. Player
                // errors are caught inside BindPlayersAsync, so they never reach the catch below
                // or raise the status bar.
                await BindPlayersAsync(apiBaseUrl);
            }
            catch (Exception ex)
            {
                // Covers the settings read and the bootstrap fetch; earlier bindings are left as
                // they were, and the message is shown through the dispatcher queue.
                AppLog.Error("加载首页失败。", ex);
                _dispatcherQueue.TryEnqueue(() => AppState.ShowStatus(ex.Message, InfoBarSeverity.Error));
            }
        }

        private void BindBanners(string apiBaseUrl)
        {
            // One banner item per bootstrap banner, in server order, with its image URL resolved
            // against apiBaseUrl. With no banners the empty placeholder is shown and the flip view
            // collapsed.
            var items = (_bootstrap?.Banners ?? [])
                .Select(banner => new HomeBannerItem
                {
                    Title = banner.Title,
                    Subtitle = banner.Subtitle,
                    Tag = banner.Tag,
                    Link = banner.Link,
                    External = banner.External,
                    Image = PortalMatchPresenter.CreateBannerImage(PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, banner.Image))
                })
                .ToList();
            BannerFlipView.ItemsSource = items;
            BannerEmpty.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            BannerFlipView.Visibility = items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BindStandings()
        {
            // Ranks by points descending, then wins descending, then losses ascending, then team
            // id by ordinal comparison, so ties keep the same order across reloads. Example: A 9
            // pts 3-1 and B 9 pts 3-2 give A rank "1", B rank "2". Only the first eight are kept,
            // and the rank is the 1-based position after sorting.
            var items = (_bootstrap?.Teams ?? [])
                .OrderByDescending(team => team.Points)
                .ThenByDescending(team => team.Wins)
                .ThenBy(team => team.Losses)
                .ThenBy(team => team.Id, StringComparer.Ordinal)
                .Take(8)
                .Select((team, index) => new HomeStandingItem
                {
                    TeamId = team.Id,
                    Rank = (index + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Name = PortalMatchPresenter.FirstNonEmpty(team.Tag, team.Name) ?? Loc.T("Home_Team_Unknown"),
                    Record = Loc.Tf("Home_Standings_Record_Format", team.Wins, team.Losses),
                    Points = team.Points.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Logo = PortalMatchPresenter.CreateImage(PortalMatchPresenter.ResolveMediaUrl(_apiBaseUrl, team.Logo), 96)
                })
                .ToList();
            StandingsList.ItemsSource = items;
            StandingsEmptyText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            StandingsList.Visibility = items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BindLiveMatches()
        {
            // The filler must be attached before ItemsSource changes so it follows the new items.
            EnsureLiveWrapAttached();
            var logos = PortalMatchPresenter.TeamLogoMap(_bootstrap?.Teams);
            var live = (_bootstrap?.Matches ?? [])
                .Where(match => string.Equals(match.Status, "live", StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Layout depends on the live count: 4 matches give 2 columns with normal cards, 5 or
            // more give 3 columns with dense cards.
            var dense = live.Count >= 5;
            _liveColumns = dense ? 3 : 2;
            var cards = live
                .Select(match => PortalMatchPresenter.ToCard(match, _apiBaseUrl, logos, dense))
                .ToList();
            LiveMatchList.ItemsSource = cards;
            // With no live matches the whole section is hidden, whereas the other sections show an
            // empty-state text.
            LiveSection.Visibility = cards.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            // Applied after ItemsSource and _liveColumns are set, so the filler works from the
            // current list and column count.
            ArenaWrapGridFiller.Apply(LiveMatchList, _liveColumns);
        }

        private void EnsureLiveWrapAttached()
        {
            if (_liveWrapAttached)
            {
                return;
            }
            _liveWrapAttached = true;
            ArenaWrapGridFiller.Attach(LiveMatchList, () => _liveColumns);
        }

        private void BindSeasonFilterChips()
        {
            // Keeps the current chip across rebinding, such as after a language change; with no
            // selection it falls back to "all".
            var previous = ArenaChipBar.GetSelectedKey(SeasonFilterChipPanel) ?? "all";
            ArenaChipBar.BindOptions(
                SeasonFilterChipPanel,
                new[]
                {
                    ("all", Loc.T("Home_Filter_All")),
                    ("registration", Loc.T("Home_Filter_Registration")),
                    ("ongoing", Loc.T("Home_Filter_Ongoing")),
                    ("finished", Loc.T("Home_Filter_Finished"))
                },
                previous,
                _ =>
                {
                    // Chip clicks refilter at once from cached data; no fetch happens here.
                    if (!_suppressFilter)
                    {
                        ApplyFilter();
                    }
                });
        }

        private void ApplyFilter()
        {
            // "all" passes every tournament; any other key matches Status case-insensitively, so a
            // status "Ongoing" fits the "ongoing" chip.
            var status = ArenaChipBar.GetSelectedKey(SeasonFilterChipPanel) ?? "all";
            var source = _bootstrap?.Tournaments ?? [];
            var items = (status == "all" ? source : source.Where(item => string.Equals(item.Status, status, StringComparison.OrdinalIgnoreCase)).ToList())
                .Select(item => PortalTournamentPresenter.ToCard(item, _apiBaseUrl))
                .ToList();
            // Called before the items are replaced, paired with the reset done in LoadAsync.
            ArenaScrollAnchor.StabilizeHeight(TournamentListHost);
            TournamentRepeater.ItemsSource = items;
            TournamentEmptyText.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            TournamentRepeater.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BindSchedule()
        {
            var logos = PortalMatchPresenter.TeamLogoMap(_bootstrap?.Teams);
            var matches = _bootstrap?.Matches ?? [];
            // "preparing" counts as upcoming. Upcoming sorts earliest first, with unparsable times
            // pushed last by DateTime.MaxValue; finished sorts newest first, with unparsable times
            // last by DateTime.MinValue.
            var upcoming = matches
                .Where(match => string.Equals(match.Status, "upcoming", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(match.Status, "preparing", StringComparison.OrdinalIgnoreCase))
                .OrderBy(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MaxValue)
                .ToList();
            var finished = matches
                .Where(match => string.Equals(match.Status, "finished", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MinValue)
                .ToList();
            // Upcoming fill the four slots first. Example: 3 upcoming and 5 finished give the 3
            // upcoming plus the newest finished match. pastToneForFinished is passed to every
            // card.
            var cards = upcoming
                .Concat(finished)
                .Take(4)
                .Select(match => PortalMatchPresenter.ToCard(match, _apiBaseUrl, logos, pastToneForFinished: true))
                .ToList();
            ScheduleList.ItemsSource = cards;
            ScheduleEmptyText.Visibility = cards.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            ScheduleList.Visibility = cards.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void MatchList_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Items without an id are ignored, so no navigation happens for them.
            if (e.ClickedItem is MatchCardItem item && !string.IsNullOrWhiteSpace(item.Id))
            {
                AppNavigation.NavigateToMatch(item.Id);
            }
        }

        private void TournamentCard_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The sender is either the card control, read through its Item, or any element
            // carrying the id in its Tag.
            var id = sender is Controls.TournamentCardControl control
                ? control.Item?.Id
                : (sender as FrameworkElement)?.Tag as string;
            if (!string.IsNullOrWhiteSpace(id))
            {
                AppNavigation.NavigateToTournament(id);
            }
        }

        private async Task BindPlayersAsync(string apiBaseUrl)
        {
            try
            {
                // Asks for eight players, then sorts and trims to eight again locally, so the
                // order does not depend on the server.
                var players = await _api.GetPublicPlayersAsync(apiBaseUrl, limit: 8);
                _dispatcherQueue.TryEnqueue(() =>
                {
                    // A null response becomes an empty list; players sort by Rating descending,
                    // then Mvp descending.
                    var top = (players ?? [])
                        .OrderByDescending(p => p.Rating)
                        .ThenByDescending(p => p.Mvp)
                        .Take(8)
                        .Select(p => PortalPlayerPresenter.ToCard(p, apiBaseUrl))
                        .ToList();
                    PlayersRepeater.ItemsSource = top;
                    PlayersEmptyText.Visibility = top.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                    PlayersRepeater.Visibility = top.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                });
            }
            catch (Exception ex)
            {
                // Failure only clears the player list and shows its empty text; no status message
                // is raised.
                AppLog.Warn("加载首页选手失败：" + ex.Message);
                _dispatcherQueue.TryEnqueue(() =>
                {
                    PlayersRepeater.ItemsSource = null;
                    PlayersEmptyText.Visibility = Visibility.Visible;
                    PlayersRepeater.Visibility = Visibility.Collapsed;
                });
            }
        }

        private void PlayersMore_Click(object sender, RoutedEventArgs e)
            => AppNavigation.NavigateToPlayers();

        private void SeasonsMore_Click(object sender, RoutedEventArgs e)
            => AppNavigation.NavigateToTournaments();

        private void PlayerCard_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var id = sender is Controls.PlayerCardControl control
                ? control.Item?.PlayerId
                : (sender as FrameworkElement)?.Tag as string;
            if (!string.IsNullOrWhiteSpace(id))
            {
                AppNavigation.NavigateToPlayer(id);
            }
        }

        private void StandingsList_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is HomeStandingItem item && !string.IsNullOrWhiteSpace(item.TeamId))
            {
                AppNavigation.NavigateToTeam(item.TeamId);
            }
        }

        private void AdvanceBanner()
        {
            // Nothing to rotate with zero or one banner.
            if (BannerFlipView.Items.Count <= 1)
            {
                return;
            }

            // Wraps to the start: with 3 banners, index 2 gives 3, which becomes 0. An unset index
            // of -1 gives 0.
            var next = BannerFlipView.SelectedIndex + 1;
            BannerFlipView.SelectedIndex = next >= BannerFlipView.Items.Count ? 0 : next;
        }

        private void BannerFlipView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Taps are ignored unless the current banner has a non-blank link.
            if (BannerFlipView.SelectedItem is not HomeBannerItem item || string.IsNullOrWhiteSpace(item.Link))
            {
                return;
            }

            // In-app routes win, so even a full http URL whose path names a known section opens
            // inside the app.
            if (TryNavigateInternalLink(item.Link))
            {
                return;
            }

            // Other relative links that TryNavigateInternalLink did not match do nothing.
            if (item.External || item.Link.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Only absolute http or https URIs are launched; an External link with another
                // scheme is dropped.
                if (!Uri.TryCreate(item.Link.Trim(), UriKind.Absolute, out var uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                try
                {
                    // UseShellExecute hands the URL to the system's default handler rather than
                    // starting it as a program.
                    Process.Start(new ProcessStartInfo(uri.AbsoluteUri)
                    {
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    AppLog.Warn("打开 Banner 链接失败：" + ex.Message);
                }
            }
        }

        /// <summary>把 Banner 的站内地址交还给主导航，避免再弹外部浏览器。</summary>
        private static bool TryNavigateInternalLink(string link)
        {
            // For absolute http links the host is discarded and only the path is matched; a link
            // that Uri cannot parse returns false, and the tap handler's TryCreate then rejects it
            // too.
            var text = link.Trim();
            if (text.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    text = new Uri(text).AbsolutePath;
                }
                catch
                {
                    return false;
                }
            }

            // Query, fragment and trailing slashes are removed, so "/teams/42/?tab=1#top" becomes
            // "/teams/42".
            text = text.Split('?', '#')[0].TrimEnd('/');
            // Section routes are exact case-insensitive matches; "/data" and "/stats", and
            // "/prize" and "/prizes", lead to the same page.
            if (string.Equals(text, "/register", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToRegister();
                return true;
            }
            if (string.Equals(text, "/tournaments", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToTournaments();
                return true;
            }
            if (string.Equals(text, "/data", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(text, "/stats", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToDataCenter();
                return true;
            }
            if (string.Equals(text, "/live", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToLive();
                return true;
            }
            if (string.Equals(text, "/teams", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToTeams();
                return true;
            }
            if (string.Equals(text, "/players", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToPlayers();
                return true;
            }
            if (string.Equals(text, "/prize", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(text, "/prizes", StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToPrizePool();
                return true;
            }

            // The id is the rest of the path after the prefix; a blank remainder falls through to
            // the next checks.
            if (text.StartsWith("/tournaments/", StringComparison.OrdinalIgnoreCase))
            {
                var id = text["/tournaments/".Length..];
                if (!string.IsNullOrWhiteSpace(id))
                {
                    AppNavigation.NavigateToTournament(id);
                    return true;
                }
            }
            // Unlike the other detail routes, a team id containing '/' is rejected, so
            // "/teams/5/roster" does not open a team.
            if (text.StartsWith("/teams/", StringComparison.OrdinalIgnoreCase))
            {
                var id = text["/teams/".Length..];
                if (!string.IsNullOrWhiteSpace(id) && !id.Contains('/'))
                {
                    AppNavigation.NavigateToTeam(id);
                    return true;
                }
            }
            if (text.StartsWith("/matches/", StringComparison.OrdinalIgnoreCase))
            {
                var id = text["/matches/".Length..];
                if (!string.IsNullOrWhiteSpace(id))
                {
                    AppNavigation.NavigateToMatch(id);
                    return true;
                }
            }
            if (text.StartsWith("/players/", StringComparison.OrdinalIgnoreCase))
            {
                var id = text["/players/".Length..];
                if (!string.IsNullOrWhiteSpace(id))
                {
                    AppNavigation.NavigateToPlayer(id);
                    return true;
                }
            }
            if (text.StartsWith("/news/", StringComparison.OrdinalIgnoreCase))
            {
                var id = text["/news/".Length..];
                if (!string.IsNullOrWhiteSpace(id))
                {
                    AppNavigation.NavigateToNews(id);
                    return true;
                }
            }

            // Unknown paths return false, and BannerFlipView_Tapped then decides whether to open a
            // browser.
            return false;
        }

        /// <summary>
        /// Known keys map to the same labels as the filter chips, matched case-sensitively unlike
        /// ApplyFilter; any other status is returned unchanged and null becomes "".
        /// </summary>
        private string TournamentStatusText(string status) => status switch
        {
            "registration" => Loc.T("Home_Filter_Registration"),
            "ongoing" => Loc.T("Home_Filter_Ongoing"),
            "finished" => Loc.T("Home_Filter_Finished"),
            _ => status ?? ""
        };

        /// <summary>
        /// Produces "format · time", or only the time when Format is blank; a blank StartDate uses
        /// the localized placeholder text in place of a formatted date.
        /// </summary>
        private string TournamentMeta(PortalTournamentSummary item)
        {
            var format = item.Format ?? "";
            var time = string.IsNullOrWhiteSpace(item.StartDate)
                ? Loc.T("Home_Time_Tbd")
                : Loc.Tf("Home_Tournament_Start_Format", PortalMatchPresenter.FormatTime(item.StartDate));
            return string.IsNullOrWhiteSpace(format) ? time : $"{format} · {time}";
        }
    }
}
