/*
 * Fetches one bootstrap payload from the portal API on every navigation to the page and turns it
 * into two lists: streaming channels that have a URL, and live matches ordered newest start first.
 * The lists are built after the await and then applied through the dispatcher queue, which also
 * toggles the empty-state texts. If loading fails, those texts are shown along with the error
 * message. The loading ring is hidden in every case. Clicking a channel opens its http or https
 * URL externally, and clicking a match navigates to it by id. The wrap grid filler reads the
 * column count set during loading through a callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class LivePage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured when the page is constructed, so later UI updates after awaits are queued to that
    /// creating thread.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcherQueue =
        Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();

    private readonly JalvavoPortalApiClient _api = new();
    private bool _liveWrapAttached;
    /// <summary>
    /// The filler reads this lazily through the lambda passed at attach time, so LoadAsync can
    /// change it without re-attaching.
    /// </summary>
    private int _liveColumns = 2;

    public LivePage()
    {
        InitializeComponent();
        // Subscribing on Loaded and removing on Unloaded stops the static language event from
        // keeping the page alive once it leaves the visual tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
        EnsureLiveWrapAttached();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
    }

    private void EnsureLiveWrapAttached()
    {
        // Ensures the filler is attached only once, so repeated calls cannot stack handlers on the
        // list.
        if (_liveWrapAttached)
            return;

        _liveWrapAttached = true;
        ArenaWrapGridFiller.Attach(LiveMatchList, () => _liveColumns);
    }

    private async System.Threading.Tasks.Task LoadAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        try
        {
            var settings = AppState.SettingsService.Load();
            var baseUrl = settings.JalvavoApiBaseUrl;
            var bootstrap = await _api.GetBootstrapAsync(baseUrl);
            var logos = PortalMatchPresenter.TeamLogoMap(bootstrap.Teams);

            var channels = (bootstrap.LiveLinks ?? new List<PortalLiveChannel>())
                .Where(c => !string.IsNullOrWhiteSpace(c.Url))
                .Select(c =>
                {
                    // The status is compared case-insensitively, and any other value, including
                    // null, is treated as offline.
                    var live = string.Equals(c.Status, "live", StringComparison.OrdinalIgnoreCase);
                    return new LiveChannelItem
                    {
                        Title = PortalMatchPresenter.FirstNonEmpty(c.Title, c.Platform)
                                ?? Loc.T("Live_Channel_Untitled"),
                        Platform = c.Platform ?? "",
                        StatusText = live ? Loc.T("Live_Status_Live") : Loc.T("Live_Status_Offline"),
                        StatusColor = live
                            ? Windows.UI.Color.FromArgb(255, 255, 77, 90)
                            : Windows.UI.Color.FromArgb(179, 255, 255, 255),
                        Url = c.Url,
                        Hint = Loc.Tf("Live_Channel_Hint_Format", c.Platform ?? ""),
                    };
                })
                .ToList();

            var allLive = (bootstrap.Matches ?? new List<PortalMatchSummary>())
                .Where(m => string.Equals(m.Status, "live", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(m => PortalMatchPresenter.ParseTime(m.StartTime) ?? DateTime.MinValue)
                .ToList();

            // For example, 5 live matches produce dense cards in 3 columns, while 4 matches give
            // normal cards in 2 columns.
            var dense = allLive.Count >= 5;
            _liveColumns = dense ? 3 : 2;
            var liveMatches = allLive.Select(m => PortalMatchPresenter.ToCard(m, baseUrl, logos, dense))
                .ToList();

            _dispatcherQueue.TryEnqueue(() =>
            {
                ChannelList.ItemsSource = channels;
                ChannelEmptyText.Visibility = channels.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                ChannelList.Visibility = channels.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

                LiveMatchList.ItemsSource = liveMatches;
                MatchEmptyText.Visibility = liveMatches.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                LiveMatchList.Visibility = liveMatches.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                // Reapplies the grid layout after the items source changes, using the column count
                // just set above.
                ArenaWrapGridFiller.Apply(LiveMatchList, _liveColumns);
            });
        }
        catch (Exception ex)
        {
            AppLog.Error("加载直播入口失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                // The list ItemsSource values are left untouched here, so items from an earlier
                // successful load stay in place beside the empty texts.
                ChannelEmptyText.Visibility = Visibility.Visible;
                MatchEmptyText.Visibility = Visibility.Visible;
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

    private void ChannelList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not LiveChannelItem ch || string.IsNullOrWhiteSpace(ch.Url))
            return;
        // Only absolute http or https URLs are launched, and anything else is ignored without a
        // message.
        if (!Uri.TryCreate(ch.Url.Trim(), UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return;
        try
        {
            // UseShellExecute hands the URL to the operating system's default handler instead of
            // treating it as an executable path.
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
        }
    }

    private void LiveMatchList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicks on cards without an id are ignored.
        if (e.ClickedItem is MatchCardItem m && !string.IsNullOrWhiteSpace(m.Id))
            AppNavigation.NavigateToMatch(m.Id);
    }
}
