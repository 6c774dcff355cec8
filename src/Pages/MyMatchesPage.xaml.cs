/*
 * Shows the signed-in user's portal matches as a filterable list of cards. Loading first asks the
 * portal for the user's own matches; if that call throws, it falls back to the public bootstrap
 * schedule filtered to the user's team. Team logos come from a separate bootstrap call. The fields
 * are assigned together on the UI dispatcher, and then ApplyFilter rebuilds the list. ApplyFilter
 * also runs when a status chip changes or the UI language changes.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class MyMatchesPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured on the constructing (UI) thread so that work resumed after awaits and
    /// language-change callbacks can marshal back to it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();
    /// <summary>
    /// True only while the chips are first bound in OnLoaded, so a selection callback raised then
    /// does not filter before any data exists.
    /// </summary>
    private bool _suppressFilter;
    private List<PortalMatchSummary> _matches = new();
    /// <summary>
    /// Case-insensitive so logo lookups match team ids regardless of casing.
    /// </summary>
    private Dictionary<string, string> _teamLogos = new(StringComparer.OrdinalIgnoreCase);
    private string _apiBaseUrl = "";

    public MyMatchesPage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// Raised by Loc, possibly off the UI thread. It refreshes the bound Strings, rebuilds the chip
    /// labels and re-filters so card text picks up the new language.
    /// </summary>
    private void OnLanguageChanged()
    {
        _dispatcherQueue.TryEnqueue(() =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
            BindStatusFilterChips();
            ApplyFilter();
        });
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps a single subscription if Loaded fires more than once for
        // the same page instance.
        Loc.LanguageChanged -= OnLanguageChanged;
        Loc.LanguageChanged += OnLanguageChanged;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
        _suppressFilter = true;
        BindStatusFilterChips();
        _suppressFilter = false;
        await LoadAsync();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        Loc.LanguageChanged -= OnLanguageChanged;
    }

    private void BindStatusFilterChips()
    {
        // Keeps the user's current chip across rebinds; on the first bind nothing is selected yet,
        // so "all" is used.
        var selected = ArenaChipBar.GetSelectedKey(StatusFilterChipPanel) ?? "all";
        ArenaChipBar.BindOptions(
            StatusFilterChipPanel,
            new[]
            {
                ("all", Loc.T("Home_Filter_All")),
                ("upcoming", Loc.T("Home_Match_Upcoming")),
                ("preparing", Loc.T("Home_Match_Preparing")),
                ("live", Loc.T("Home_Match_Live")),
                ("finished", Loc.T("Home_Match_Finished"))
            },
            selected,
            _ =>
            {
                if (!_suppressFilter)
                    ApplyFilter();
            });
    }

    private async Task LoadAsync()
    {
        try
        {
            var settings = AppState.SettingsService.Load();
            var apiBaseUrl = settings.JalvavoApiBaseUrl;
            // A null token throws here, and the outer catch shows the message as an error status.
            var token = settings.JalvavoPortalToken?.Trim()
                ?? throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));

            List<PortalMatchSummary> matches;
            try
            {
                matches = await _api.GetMyMatchesAsync(apiBaseUrl, token);
                matches ??= new List<PortalMatchSummary>();
            }
            catch (Exception ex)
            {
                AppLog.Warn("加载我的对局失败，改用公开赛程筛选：" + ex.Message);
                // Any failure inside the fallback escapes to the outer catch, so the page then
                // shows an error instead of an empty list.
                matches = await LoadMatchesFallbackAsync(settings);
            }

            Dictionary<string, string> teamLogos;
            // Logo failure is not fatal; cards are built with an empty logo map.
            try
            {
                var bootstrap = await _api.GetBootstrapAsync(apiBaseUrl);
                teamLogos = PortalMatchPresenter.TeamLogoMap(bootstrap.Teams);
            }
            catch (Exception ex)
            {
                AppLog.Warn("加载战队 Logo 失败：" + ex.Message);
                teamLogos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            // All three fields are assigned in one UI-thread callback, so ApplyFilter never sees
            // matches paired with a stale base URL or logo map.
            _dispatcherQueue.TryEnqueue(() =>
            {
                _apiBaseUrl = apiBaseUrl;
                _matches = matches;
                _teamLogos = teamLogos;
                ArenaScrollAnchor.ResetStabilizedHeight(MatchListHost);
                ApplyFilter();
            });
        }
        catch (Exception ex)
        {
            AppLog.Error("加载我的对局失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
                AppState.ShowStatus(ex.Message, Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error));
        }
    }

    private async Task<List<PortalMatchSummary>> LoadMatchesFallbackAsync(AppSettings settings)
    {
        // Uses the cached profile when present and only refreshes from the server otherwise.
        var profile = AppState.PortalAuthService.CurrentUser
            ?? await AppState.PortalAuthService.RefreshProfileAsync();
        // A user without a team has no matches in the fallback.
        if (string.IsNullOrWhiteSpace(profile.TeamId))
            return new List<PortalMatchSummary>();

        var bootstrap = await _api.GetBootstrapAsync(settings.JalvavoApiBaseUrl);
        return bootstrap.Matches
            .Where(match =>
                string.Equals(match.TeamAId, profile.TeamId, StringComparison.OrdinalIgnoreCase)
                || string.Equals(match.TeamBId, profile.TeamId, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    /// <summary>
    /// Groups the visible matches in the order live, preparing, upcoming, finished, then any other
    /// status. The first three groups sort by ascending start time, with unparsable times last via
    /// MaxValue. Finished sorts newest first, with unparsable times last via MinValue. For example,
    /// with "all" selected, live 10:00, upcoming 09:00, finished 08:00 and finished 11:00 give
    /// live, upcoming, finished 11:00, finished 08:00.
    /// </summary>
    private void ApplyFilter()
    {
        var status = ArenaChipBar.GetSelectedKey(StatusFilterChipPanel) ?? "all";
        var visibleMatches = _matches
            .Where(match => status == "all" || string.Equals(match.Status, status, StringComparison.OrdinalIgnoreCase))
            .ToList();

        var live = visibleMatches.Where(match => string.Equals(match.Status, "live", StringComparison.OrdinalIgnoreCase))
            .OrderBy(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MaxValue);
        var preparing = visibleMatches.Where(match => string.Equals(match.Status, "preparing", StringComparison.OrdinalIgnoreCase))
            .OrderBy(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MaxValue);
        var upcoming = visibleMatches.Where(match => string.Equals(match.Status, "upcoming", StringComparison.OrdinalIgnoreCase))
            .OrderBy(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MaxValue);
        var finished = visibleMatches.Where(match => string.Equals(match.Status, "finished", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(match => PortalMatchPresenter.ParseTime(match.StartTime) ?? DateTime.MinValue);
        // Keeps unknown statuses in their original order; this group can be non-empty only when
        // "all" is selected.
        var other = visibleMatches.Where(match =>
            !string.Equals(match.Status, "live", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(match.Status, "preparing", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(match.Status, "upcoming", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(match.Status, "finished", StringComparison.OrdinalIgnoreCase));

        var items = live.Concat(preparing).Concat(upcoming).Concat(finished).Concat(other)
            .Select(match => PortalMatchPresenter.ToCard(match, _apiBaseUrl, _teamLogos))
            .ToList();

        // Stabilizes the host height before ItemsSource is swapped.
        ArenaScrollAnchor.StabilizeHeight(MatchListHost);
        MatchList.ItemsSource = items;
        ArenaScrollAnchor.ApplyListEmptyState(MatchList, EmptyText, items.Count > 0);
    }

    private void MatchList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Cards with a blank Id are ignored rather than navigated.
        if (e.ClickedItem is MatchCardItem card && !string.IsNullOrWhiteSpace(card.Id))
            AppNavigation.NavigateToMatch(card.Id);
    }
}
