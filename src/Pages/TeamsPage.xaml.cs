/*
 * Loads the public team list from the portal API at the configured base URL, ranks it and shows it
 * as cards, or shows an empty message when there are none or loading fails. The list reloads on
 * each navigation to the page. While the page is loaded, language changes raise PropertyChanged
 * for Strings so bound text refreshes. Tapping a card opens that team.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.Linq;
using OpenSteam.Controls;
using OpenSteam.Models;
using OpenSteam.Services;
using OpenSteam.Localization;

namespace OpenSteam.Pages;

public sealed partial class TeamsPage : Page, System.ComponentModel.INotifyPropertyChanged
{
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();

    public TeamsPage()
    {
        InitializeComponent();
        // The handler is attached on Loaded and removed on Unloaded, so the page stops reacting to
        // language changes once it leaves the tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Strings)));
    }

    private async Task LoadAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        try
        {
            var settings = AppState.SettingsService.Load();
            // A null result becomes an empty list, which leads to the empty message rather than an
            // error.
            var teams = await _api.ListPublicTeamsAsync(settings.JalvavoApiBaseUrl) ?? [];
            // UI changes are posted to the dispatcher captured when the page was constructed,
            // since code after the await may not run on that thread.
            _dispatcherQueue.TryEnqueue(() =>
            {
                // Ties on points fall to wins: teams with 10 points and 3 or 5 wins list the 5-win
                // team first. Names fall back to the tag, then to a localized unknown label.
                var items = teams.OrderByDescending(t => t.Points).ThenByDescending(t => t.Wins)
                    .Select(t => new TeamListItem
                    {
                        TeamId = t.Id,
                        Name = PortalMatchPresenter.FirstNonEmpty(t.Name, t.Tag) ?? Loc.T("Home_Team_Unknown"),
                        Tag = t.Tag ?? "",
                        Record = Loc.Tf("Teams_RecordPoints_Format", t.Wins, t.Losses, t.Points),
                        Logo = PortalMatchPresenter.CreateImage(PortalMatchPresenter.ResolveMediaUrl(settings.JalvavoApiBaseUrl, t.Logo), 96)
                    })
                    .ToList();
                TeamRepeater.ItemsSource = items;
                EmptyText.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                TeamRepeater.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            });
        }
        catch (Exception ex)
        {
            AppLog.Error("加载战队列表失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                EmptyText.Visibility = Visibility.Visible;
                TeamRepeater.Visibility = Visibility.Collapsed;
                AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
            });
        }
        finally
        {
            // Queued after the success or error callback, so the ring hides only once the list or
            // error state is applied.
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }

    private void TeamCard_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // The id comes from the card's item, or otherwise from a string Tag on any element; blank
        // ids do nothing.
        var teamId = sender is TeamCardControl card ? card.Item?.TeamId : (sender as FrameworkElement)?.Tag as string;
        if (!string.IsNullOrWhiteSpace(teamId))
            AppNavigation.NavigateToTeam(teamId);
    }

    private void CreateTeam_Click(object sender, RoutedEventArgs e) => AppNavigation.NavigateToCreateTeam();
}
