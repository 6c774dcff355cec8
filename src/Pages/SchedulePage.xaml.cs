/*
 * Shows a tournament's matches from the portal API either as a calendar grouped by day or as a
 * bracket of round columns. Navigation starts InitAsync, which reads the API base URL from
 * settings, fetches bootstrap data for team logos and the tournament list, binds the season chips,
 * and loads the preferred or first tournament through LoadSeasonAsync. LoadSeasonAsync fetches up
 * to 100 public matches, caches them in _rawMatches, binds the calendar and, when the bracket view
 * is active, calls LoadBracketAsync, which pairs the bracket rounds with those matches and builds
 * the bracket controls in code. The _loadToken counter shared by both loaders lets results from a
 * superseded season load be dropped. Control updates after awaits are queued on the dispatcher
 * captured at construction, and tapping a calendar card or bracket slot navigates to that match.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using OpenSteam.Controls;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace OpenSteam.Pages;

public sealed partial class SchedulePage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Matches a trailing numbered suffix together with the whitespace around it;
    /// NormalizeRoundTitle strips it so rounds whose titles differ only in that number share one
    /// bracket column.
    /// </summary>
    private static readonly Regex RoundSuffixRegex = new(@"\s*第\d+场\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Captured when the page is constructed, so it is the UI thread's queue; the TryEnqueue calls
    /// below use it to reach controls after an await or from an API callback.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();

    /// <summary>
    /// Set by InitAsync from settings before any API call; every later request and every logo URL
    /// resolution reads it.
    /// </summary>
    private string _apiBaseUrl = "";
    /// <summary>
    /// Team id to logo lookup, used when a match carries no logo of its own; InitAsync replaces it
    /// wholesale from the bootstrap teams.
    /// </summary>
    private Dictionary<string, string> _teamLogos = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Tournament whose matches are currently shown; set at the start of LoadSeasonAsync and read
    /// when switching to the bracket tab or opening the tournament page.
    /// </summary>
    private string? _selectedTournamentId;
    /// <summary>
    /// Holds the selected tab's Tag, "calendar" or "bracket"; ApplyViewVisibility shows the panel
    /// matching it.
    /// </summary>
    private string _view = "calendar";
    private bool _suppressViewChange;
    /// <summary>
    /// Generation counter for season loads. LoadSeasonAsync increments it and LoadBracketAsync
    /// copies it, so a result arriving after the counter has moved on is discarded. Example:
    /// choosing season X (token 1) and then Y (token 2) before X answers means X's response sees 1
    /// != 2 and returns without binding.
    /// </summary>
    private int _loadToken;
    /// <summary>
    /// Matches from the last completed season load, reused by LoadBracketAsync so opening the
    /// bracket does not refetch them.
    /// </summary>
    private List<PortalMatchSummary> _rawMatches = [];

    public SchedulePage()
    {
        InitializeComponent();
        // Each Loaded subscription is paired with a removal on Unloaded, so handlers do not pile
        // up on the language event across repeated navigation.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Current localized string set; OnLanguageChanged raises PropertyChanged for this name so
    /// bindings reading it pick up the new language.
    /// </summary>
    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// async void because it overrides a framework callback; InitAsync handles failures inside its
    /// own try block. A string parameter is the tournament id to preselect; anything else becomes
    /// null and the first tournament is chosen.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await InitAsync(e.Parameter as string);
    }

    private void OnLanguageChanged()
    {
        // Queued on the page's dispatcher so PropertyChanged is raised on the UI thread, whichever
        // thread raised the language event.
        _dispatcherQueue.TryEnqueue(() => PropertyChanged?.Invoke(this, new(nameof(Strings))));
    }

    /// <summary>
    /// Loads the tournament list and then the selected season. The ring is shown directly here,
    /// which requires starting on the UI thread, and it is hidden in finally only after the awaited
    /// season load has finished or failed.
    /// </summary>
    private async Task InitAsync(string? preferredTournamentId)
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;

        try
        {
            var settings = AppState.SettingsService.Load();
            _apiBaseUrl = settings.JalvavoApiBaseUrl;

            // The bootstrap response supplies both the logo map and the tournament list; a failure
            // here lands in the catch, which shows the empty calendar message and an error status.
            var bootstrap = await _api.GetBootstrapAsync(_apiBaseUrl);
            _teamLogos = PortalMatchPresenter.TeamLogoMap(bootstrap.Teams);

            // Tournaments with blank ids are dropped because the id serves both as the chip key
            // and as the API argument. The title falls back from name to season to a localized
            // unknown label.
            var options = (bootstrap.Tournaments ?? [])
                .Where(t => !string.IsNullOrWhiteSpace(t.Id))
                .Select(t => new SeasonOption
                {
                    Id = t.Id,
                    Title = PortalMatchPresenter.FirstNonEmpty(t.Name, t.Season) ?? Loc.T("Home_Tournament_Unknown")
                })
                .ToList();

            // Case-insensitive match on the requested id; if it is absent or not found, the first
            // tournament wins, and with no tournaments at all selected is null.
            var selected = options.FirstOrDefault(o =>
                string.Equals(o.Id, preferredTournamentId, StringComparison.OrdinalIgnoreCase))
                ?? options.FirstOrDefault();

            _dispatcherQueue.TryEnqueue(() =>
            {
                // The chip callback first reveals the tournament link and then loads the chosen
                // season; the token in LoadSeasonAsync makes rapid successive taps settle on the
                // last one.
                ArenaChipBar.BindSeasons(
                    SeasonChipPanel,
                    options.Select(o => (o.Id, o.Title)),
                    selected?.Id,
                    async id =>
                    {
                        _dispatcherQueue.TryEnqueue(() => OpenTournamentLink.Visibility = Visibility.Visible);
                        await LoadSeasonAsync(id);
                    });
                // The link is hidden only when nothing is selected, since OpenTournament_Click
                // needs a tournament id.
                OpenTournamentLink.Visibility = selected is null ? Visibility.Collapsed : Visibility.Visible;
                ApplyViewVisibility();
            });

            // No tournaments: both views are cleared and LoadSeasonAsync is not called.
            if (selected is null)
            {
                _dispatcherQueue.TryEnqueue(() =>
                {
                    DayGroupList.ItemsSource = null;
                    CalendarEmptyText.Visibility = Visibility.Visible;
                    ClearBracket();
                });
                return;
            }

            // Awaited so the finally below runs only after the season load has completed.
            await LoadSeasonAsync(selected.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error("加载赛程失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                CalendarEmptyText.Visibility = Visibility.Visible;
                // The exception message is surfaced through the app-wide status bar as an error.
                AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
            });
        }
        finally
        {
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }

    /// <summary>
    /// Handler for the view tabs; a missing Tag falls back to "calendar". Calendar data stays bound
    /// from the last season load, so only the bracket needs loading here, and it is reloaded each
    /// time the bracket tab is chosen while a tournament is selected.
    /// </summary>
    private async void ViewTabBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        if (_suppressViewChange)
        {
            return;
        }

        _view = (ViewTabBar.SelectedItem as FrameworkElement)?.Tag as string ?? "calendar";
        // The panel switch runs through ArenaScrollAnchor.Preserve with the tab bar as its
        // reference element.
        ArenaScrollAnchor.Preserve(ViewTabBar, ApplyViewVisibility);

        if (_view == "bracket" && !string.IsNullOrWhiteSpace(_selectedTournamentId))
        {
            await LoadBracketAsync(_selectedTournamentId!);
        }
    }

    /// <summary>
    /// Loads one tournament's matches, binds the calendar, then loads or clears the bracket
    /// depending on the active view. It changes controls directly before the first await, so it
    /// must be called on the UI thread.
    /// </summary>
    private async Task LoadSeasonAsync(string tournamentId)
    {
        // Taking a new token before awaiting marks every earlier in-flight load as stale.
        var token = ++_loadToken;
        _selectedTournamentId = tournamentId;
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        CalendarEmptyText.Visibility = Visibility.Collapsed;

        try
        {
            // At most 100 matches are requested; a null response becomes an empty list, which
            // produces the empty calendar message.
            var matches = await _api.ListPublicMatchesAsync(_apiBaseUrl, tournamentId, limit: 100) ?? [];
            if (token != _loadToken)
            {
                return;
            }

            // Cached before the bracket step so LoadBracketAsync reuses these matches instead of
            // fetching them again.
            _rawMatches = matches;
            BindCalendar(matches);

            if (_view == "bracket")
            {
                await LoadBracketAsync(tournamentId);
            }
            else
            {
                ClearBracket();
            }
        }
        catch (Exception ex)
        {
            // A stale load's error is ignored entirely so it cannot blank the views of the newer
            // selection.
            if (token != _loadToken)
            {
                return;
            }

            AppLog.Error("加载赛季对局失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                DayGroupList.ItemsSource = null;
                CalendarEmptyText.Visibility = Visibility.Visible;
                ClearBracket();
            });
        }
        finally
        {
            // Only the current load hides the ring; a superseded one leaves that to the load that
            // replaced it.
            if (token == _loadToken)
            {
                _dispatcherQueue.TryEnqueue(() =>
                {
                    LoadingRing.IsActive = false;
                    LoadingRing.Visibility = Visibility.Collapsed;
                });
            }
        }
    }

    /// <summary>
    /// Builds the calendar day groups. Matches with a parseable start time are sorted newest first
    /// and grouped by date; GroupBy keeps first-appearance order, so days also run newest first, as
    /// do the matches within each day. Example: day D2 at 18:00 and 12:00 plus day D1 at 20:00 give
    /// D2 [18:00, 12:00], then D1 [20:00].
    /// </summary>
    private void BindCalendar(IReadOnlyList<PortalMatchSummary> matches)
    {
        var timed = matches
            .Select(m => (match: m, time: PortalMatchPresenter.ParseTime(m.StartTime)))
            .Where(x => x.time.HasValue)
            .OrderByDescending(x => x.time)
            .ToList();

        var groups = timed
            .GroupBy(x => x.time!.Value.Date)
            .Select(g => new ScheduleDayGroup
            {
                DayLabel = g.Key.ToString("yyyy/MM/dd"),
                Matches = g.Select(x => PortalMatchPresenter.ToCard(x.match, _apiBaseUrl, _teamLogos, true, true)).ToList()
            })
            .ToList();

        // Matches whose start time does not parse are collected separately and appended as a final
        // group under the localized time-to-be-decided label, so they still appear.
        var noTime = matches
            .Where(m => !PortalMatchPresenter.ParseTime(m.StartTime).HasValue)
            .Select(m => PortalMatchPresenter.ToCard(m, _apiBaseUrl, _teamLogos, true, true))
            .ToList();
        if (noTime.Count > 0)
        {
            groups.Add(new ScheduleDayGroup
            {
                DayLabel = Loc.T("Home_Time_Tbd"),
                Matches = noTime
            });
        }

        // Groups are built on the calling thread and only the binding is queued, after
        // ArenaScrollAnchor.StabilizeHeight runs on the calendar panel. The empty message shows
        // only when there is neither a dated nor an undated group.
        _dispatcherQueue.TryEnqueue(() =>
        {
            ArenaScrollAnchor.StabilizeHeight(CalendarPanel);
            DayGroupList.ItemsSource = groups;
            CalendarEmptyText.Visibility = groups.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        });
    }

    /// <summary>
    /// Fetches the bracket rounds and the match summaries they refer to, then builds the bracket on
    /// the UI thread. It copies the current token without incrementing it, so a season change
    /// during the fetch discards this result.
    /// </summary>
    private async Task LoadBracketAsync(string tournamentId)
    {
        var token = _loadToken;
        try
        {
            var bracketTask = _api.GetBracketAsync(_apiBaseUrl, tournamentId);
            // Cached matches are reused when present; with an empty cache they are fetched again
            // alongside the bracket.
            var matchesTask = _rawMatches.Count > 0
                ? Task.FromResult(_rawMatches)
                : _api.ListPublicMatchesAsync(_apiBaseUrl, tournamentId, limit: 100);
            // Both requests run concurrently; if either faults, WhenAll rethrows and the catch
            // clears the bracket. Reading Result afterwards does not block because both tasks have
            // completed.
            await Task.WhenAll(bracketTask, matchesTask);

            var rounds = bracketTask.Result ?? [];
            // Indexes matches by id, case-insensitively, for lookup from bracket slots; blank ids
            // are dropped, and for duplicate ids the first occurrence is kept.
            var matches = (matchesTask.Result ?? [])
                .Where(m => !string.IsNullOrWhiteSpace(m.Id))
                .GroupBy(m => m.Id!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            if (token != _loadToken)
            {
                return;
            }

            _dispatcherQueue.TryEnqueue(() => BindBracket(rounds, matches));
        }
        catch (Exception ex)
        {
            if (token != _loadToken)
            {
                return;
            }

            // Bracket failures are only logged as warnings and leave the empty bracket message;
            // the calendar is unaffected.
            AppLog.Warn("加载赛程对阵失败：" + ex.Message);
            _dispatcherQueue.TryEnqueue(ClearBracket);
        }
    }

    /// <summary>
    /// Rebuilds the bracket from scratch: existing columns are removed, rounds are merged into
    /// columns by GroupBracketColumns, and one column control is added per merged column, in order.
    /// </summary>
    private void BindBracket(
        IReadOnlyList<PortalBracketRound> rounds,
        IReadOnlyDictionary<string, PortalMatchSummary> matches)
    {
        BracketHost.Children.Clear();

        if (rounds.Count == 0)
        {
            BracketEmptyText.Visibility = Visibility.Visible;
            BracketScroll.Visibility = Visibility.Collapsed;
            return;
        }

        var columns = GroupBracketColumns(rounds);
        foreach (var column in columns)
        {
            BracketHost.Children.Add(CreateBracketRoundColumn(column, matches));
        }

        BracketEmptyText.Visibility = Visibility.Collapsed;
        BracketScroll.Visibility = Visibility.Visible;
        // Queued at low priority so it runs after the new columns have been added; UpdateLayout
        // refreshes ScrollableWidth, and scrolling to that offset brings the rightmost,
        // last-listed columns into view.
        BracketScroll.DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            BracketScroll.UpdateLayout();
            BracketScroll.ChangeView(BracketScroll.ScrollableWidth, null, null, disableAnimation: true);
        });
    }

    /// <summary>
    /// Empty bracket state, used when nothing is selected, when the calendar view is active after a
    /// season load, or when a load fails.
    /// </summary>
    private void ClearBracket()
    {
        BracketHost.Children.Clear();
        BracketEmptyText.Visibility = Visibility.Visible;
        BracketScroll.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Merges rounds into display columns. The key combines stage order, stage id and normalized
    /// title, so rounds whose titles differ only by the numbered suffix share a column. Columns
    /// keep the order in which each key first appears, and a later round with an existing key
    /// appends its match ids to that column even when other columns came in between. Blank match
    /// ids are skipped.
    /// </summary>
    private static List<BracketColumn> GroupBracketColumns(IReadOnlyList<PortalBracketRound> rounds)
    {
        var columns = new List<BracketColumn>();
        foreach (var round in rounds)
        {
            var normalizedTitle = NormalizeRoundTitle(round.Title);
            var key = $"{round.StageOrder}|{round.StageId}|{normalizedTitle}";
            var column = columns.LastOrDefault(c => c.Key == key);
            if (column is null)
            {
                column = new BracketColumn
                {
                    Key = key,
                    StageName = round.StageName,
                    Title = normalizedTitle
                };
                columns.Add(column);
            }

            foreach (var rawId in round.MatchIds ?? [])
            {
                if (!string.IsNullOrWhiteSpace(rawId))
                {
                    column.MatchIds.Add(rawId);
                }
            }
        }

        return columns;
    }

    /// <summary>
    /// Returns an empty string for null or blank input; otherwise it trims, removes the suffix
    /// matched by RoundSuffixRegex, and trims again, so a title followed by that suffix with any
    /// number reduces to the bare title.
    /// </summary>
    private static string NormalizeRoundTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return "";
        }

        return RoundSuffixRegex.Replace(title.Trim(), "").Trim();
    }

    /// <summary>
    /// Builds one column: an uppercase heading over a vertical stack of match slots. The heading is
    /// "stage · title" when both are non-empty, otherwise whichever is non-empty, otherwise the
    /// localized default round label.
    /// </summary>
    private Border CreateBracketRoundColumn(BracketColumn column, IReadOnlyDictionary<string, PortalMatchSummary> matches)
    {
        var panel = new StackPanel
        {
            Spacing = 12,
            Width = 248
        };

        var heading = column.StageName is { Length: > 0 } stageName && column.Title is { Length: > 0 } title
            ? $"{stageName} · {title}"
            : PortalMatchPresenter.FirstNonEmpty(column.Title, column.StageName) ?? Loc.T("Detail_Bracket_Round");

        panel.Children.Add(new TextBlock
        {
            Text = heading.ToUpperInvariant(),
            FontSize = 12,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            CharacterSpacing = 80,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(153, 154, 163, 178)),
            Margin = new Thickness(2, 0, 0, 4),
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        var matchesPanel = new StackPanel { Spacing = 14, VerticalAlignment = VerticalAlignment.Center };
        // One-based position within this column, shown as "#n" when the match has no round name of
        // its own.
        var ordinal = 0;
        foreach (var rawId in column.MatchIds)
        {
            // An id missing from the dictionary leaves match null, and a placeholder slot is still
            // drawn so the column keeps one slot per id.
            matches.TryGetValue(rawId, out var match);
            matchesPanel.Children.Add(CreateBracketMatchSlot(rawId, match, ++ordinal));
        }

        panel.Children.Add(matchesPanel);

        return new Border { Child = panel };
    }

    /// <summary>
    /// Builds the card for one bracket match. A null match renders as an upcoming placeholder with
    /// no winner, a 0:0 score and the localized TBD label for both teams. Winner is compared
    /// against "A" and "B"; any other value, including null, marks neither team.
    /// </summary>
    private Border CreateBracketMatchSlot(string matchId, PortalMatchSummary? match, int ordinal)
    {
        var winner = match is null ? null : PortalMatchPresenter.ResolveWinnerSide(match);
        var (scoreA, scoreB) = match is null ? (0, 0) : PortalMatchPresenter.ResolveScore(match);
        var status = match?.Status ?? "upcoming";
        // Status checks ignore case; only a finished or live match shows numeric scores, any other
        // status shows "VS".
        var done = string.Equals(status, "finished", StringComparison.OrdinalIgnoreCase);
        var live = string.Equals(status, "live", StringComparison.OrdinalIgnoreCase);
        var tagA = PortalMatchPresenter.FirstNonEmpty(match?.TeamATag, match?.TeamAName) ?? Loc.T("Home_Team_Tbd");
        var tagB = PortalMatchPresenter.FirstNonEmpty(match?.TeamBTag, match?.TeamBName) ?? Loc.T("Home_Team_Tbd");
        var logoA = PortalMatchPresenter.CreateTeamLogo(_apiBaseUrl, match?.TeamALogo, match?.TeamAId, _teamLogos);
        var logoB = PortalMatchPresenter.CreateTeamLogo(_apiBaseUrl, match?.TeamBLogo, match?.TeamBId, _teamLogos);

        var body = new StackPanel { Spacing = 8 };

        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.Children.Add(new TextBlock
        {
            Text = PortalMatchPresenter.FirstNonEmpty(match?.Round, $"#{ordinal}") ?? $"#{ordinal}",
            FontSize = 11,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(153, 154, 163, 178)),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        });

        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        statusPanel.Children.Add(CreateBracketStatusChip(status));
        // The clock text is added only when the match has a non-blank start time.
        var startClock = PortalMatchPresenter.FormatClock(match?.StartTime);
        if (!string.IsNullOrWhiteSpace(match?.StartTime))
        {
            statusPanel.Children.Add(new TextBlock
            {
                Text = startClock,
                FontFamily = new FontFamily("Consolas"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(136, 255, 255, 255)),
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        Grid.SetColumn(statusPanel, 1);
        header.Children.Add(statusPanel);
        body.Children.Add(header);

        body.Children.Add(CreateBracketScoreBanner(scoreA, scoreB, winner, done || live));
        body.Children.Add(CreateBracketTeamRow(tagA, logoA, winner == "A", winner == "B"));
        body.Children.Add(CreateBracketTeamRow(tagB, logoB, winner == "B", winner == "A"));

        // The border reflects state in priority order: finished with a known winner, then live,
        // then neutral; a finished match without a winner gets the neutral border.
        var slot = new Border
        {
            Child = body,
            Width = 236,
            Padding = new Thickness(12, 11, 12, 11),
            CornerRadius = new CornerRadius(12),
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(242, 18, 32, 48)),
            BorderThickness = new Thickness(1),
            BorderBrush = done && winner is not null
                ? new SolidColorBrush(Windows.UI.Color.FromArgb(64, 62, 207, 142))
                : live
                    ? new SolidColorBrush(Windows.UI.Color.FromArgb(85, 255, 77, 90))
                    : new SolidColorBrush(Windows.UI.Color.FromArgb(34, 255, 255, 255)),
            Tag = matchId
        };
        // The match id kept in Tag is what BracketMatch_Tapped navigates to; placeholder slots
        // keep their raw id as well, so tapping them still navigates.
        slot.Tapped += BracketMatch_Tapped;
        ArenaInteractionFeedback.Attach(slot, slot);
        return slot;
    }

    /// <summary>
    /// Builds the pill-shaped status chip: the dot and the label both use StatusColor, the
    /// background reuses that color's RGB at low alpha so the chip takes the status tint, and the
    /// very large corner radius rounds both ends fully.
    /// </summary>
    private static Border CreateBracketStatusChip(string? status)
    {
        var color = PortalMatchPresenter.StatusColor(status);
        var inner = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5
        };
        inner.Children.Add(new Ellipse
        {
            Width = 5,
            Height = 5,
            Fill = new SolidColorBrush(color),
            VerticalAlignment = VerticalAlignment.Center
        });
        inner.Children.Add(new TextBlock
        {
            Text = PortalMatchPresenter.StatusText(status),
            FontSize = 10,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(color),
            VerticalAlignment = VerticalAlignment.Center
        });

        return new Border
        {
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(34, color.R, color.G, color.B)),
            CornerRadius = new CornerRadius(999),
            Padding = new Thickness(8, 2, 8, 2),
            Child = inner
        };
    }

    /// <summary>
    /// When showScore is false the banner holds only "VS". Otherwise both scores are shown; the
    /// winner's number takes the accent color, the other side is faded, and with no winner both
    /// stay bright.
    /// </summary>
    private static FrameworkElement CreateBracketScoreBanner(int scoreA, int scoreB, string? winner, bool showScore)
    {
        var banner = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(12, 255, 255, 255)),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 6, 10, 6)
        };

        if (!showScore)
        {
            banner.Child = new TextBlock
            {
                Text = "VS",
                FontSize = 13,
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                CharacterSpacing = 120,
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(102, 255, 255, 255))
            };
            return banner;
        }

        var scorePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        scorePanel.Children.Add(new TextBlock
        {
            Text = scoreA.ToString(),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 20,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(winner == "A"
                ? Windows.UI.Color.FromArgb(255, 62, 207, 142)
                : winner == "B"
                    ? Windows.UI.Color.FromArgb(85, 255, 255, 255)
                    : Windows.UI.Color.FromArgb(230, 255, 255, 255))
        });
        scorePanel.Children.Add(new TextBlock
        {
            Text = ":",
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(85, 255, 255, 255))
        });
        scorePanel.Children.Add(new TextBlock
        {
            Text = scoreB.ToString(),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 20,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(winner == "B"
                ? Windows.UI.Color.FromArgb(255, 62, 207, 142)
                : winner == "A"
                    ? Windows.UI.Color.FromArgb(85, 255, 255, 255)
                    : Windows.UI.Color.FromArgb(230, 255, 255, 255))
        });
        banner.Child = scorePanel;
        return banner;
    }

    /// <summary>
    /// Builds one team line: the logo, or the TeamInitial text when there is none, then the name,
    /// then a victory badge in the third column for the winner. The winner also gets a ring around
    /// the logo, an accent name, a tinted background and a left accent edge; the loser is dimmed to
    /// 45% opacity. With neither flag set the row is plain and fully opaque.
    /// </summary>
    private static Border CreateBracketTeamRow(string tag, BitmapImage? logo, bool isWinner, bool isLoser)
    {
        var row = new Grid
        {
            ColumnSpacing = 10,
            Padding = new Thickness(10, 8, 10, 8)
        };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var logoHost = new Grid { Width = 28, Height = 28 };
        if (logo is not null)
        {
            logoHost.Children.Add(new Image { Source = logo, Stretch = Stretch.UniformToFill });
        }
        else
        {
            logoHost.Children.Add(new TextBlock
            {
                Text = PortalMatchPresenter.TeamInitial(tag, null),
                FontSize = 11,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 61, 214, 198))
            });
        }

        var logoBorder = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(64, 0, 0, 0)),
            BorderThickness = isWinner ? new Thickness(2) : new Thickness(0),
            BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(153, 62, 207, 142)),
            Child = logoHost
        };
        row.Children.Add(logoBorder);

        var tagText = new TextBlock
        {
            Text = tag,
            FontSize = 14,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            CharacterSpacing = 20,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = new SolidColorBrush(isWinner
                ? Windows.UI.Color.FromArgb(255, 62, 207, 142)
                : Windows.UI.Color.FromArgb(242, 255, 255, 255))
        };
        Grid.SetColumn(tagText, 1);
        row.Children.Add(tagText);

        if (isWinner)
        {
            var badge = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Windows.UI.Color.FromArgb(51, 62, 207, 142)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(7, 2, 7, 2),
                Child = new TextBlock
                {
                    Text = Loc.T("Detail_Bracket_Victory"),
                    FontSize = 10,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    CharacterSpacing = 40,
                    Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 62, 207, 142))
                }
            };
            Grid.SetColumn(badge, 2);
            row.Children.Add(badge);
        }

        return new Border
        {
            Child = row,
            Opacity = isLoser ? 0.45 : 1,
            Background = new SolidColorBrush(isWinner
                ? Windows.UI.Color.FromArgb(26, 62, 207, 142)
                : Windows.UI.Color.FromArgb(14, 255, 255, 255)),
            BorderThickness = isWinner ? new Thickness(2, 0, 0, 0) : new Thickness(0),
            BorderBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(191, 62, 207, 142)),
            CornerRadius = new CornerRadius(10)
        };
    }

    /// <summary>
    /// A _view value other than the two known ones collapses both panels.
    /// </summary>
    private void ApplyViewVisibility()
    {
        CalendarPanel.Visibility = _view == "calendar" ? Visibility.Visible : Visibility.Collapsed;
        BracketPanel.Visibility = _view == "bracket" ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Calendar cards navigate by the id stored in their Tag; an element without a string Tag, or
    /// with a blank one, is ignored.
    /// </summary>
    private void ScheduleMatchCard_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string matchId } && !string.IsNullOrWhiteSpace(matchId))
        {
            AppNavigation.NavigateToMatch(matchId);
        }
    }

    /// <summary>
    /// Same rule for bracket slots, whose Tag is set in CreateBracketMatchSlot.
    /// </summary>
    private void BracketMatch_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string matchId } && !string.IsNullOrWhiteSpace(matchId))
        {
            AppNavigation.NavigateToMatch(matchId);
        }
    }

    /// <summary>
    /// Does nothing until a season has been loaded, since only LoadSeasonAsync sets
    /// _selectedTournamentId.
    /// </summary>
    private void OpenTournament_Click(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(_selectedTournamentId))
        {
            AppNavigation.NavigateToTournament(_selectedTournamentId);
        }
    }

    /// <summary>
    /// Chip data built in InitAsync: Id is the tournament id used for API calls, Title its display
    /// name.
    /// </summary>
    private sealed class SeasonOption
    {
        public string Id { get; init; } = "";
        public string Title { get; init; } = "";
    }

    /// <summary>
    /// One merged bracket column. Key is the grouping key from GroupBracketColumns; MatchIds
    /// collects ids from every round sharing that key, in round order, duplicates included.
    /// </summary>
    private sealed class BracketColumn
    {
        public string Key { get; init; } = "";
        public string? StageName { get; init; }
        public string Title { get; init; } = "";
        public List<string> MatchIds { get; } = [];
    }
}
