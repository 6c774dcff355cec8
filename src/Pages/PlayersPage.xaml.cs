/*
 * Loads public players from the portal API, ranks them and shows them as cards; tapping a card
 * opens that player's page. Each navigation to the page reads the base URL from saved settings and
 * requests up to 100 players. UI updates after the request are queued onto the dispatcher captured
 * at construction. A failure hides the list, shows the empty text and reports the error. While the
 * page is loaded, a language change re-raises Strings so bindings refresh.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class PlayersPage : Page, System.ComponentModel.INotifyPropertyChanged
{
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();

    public PlayersPage()
    {
        InitializeComponent();
        // Subscribing only while loaded limits language notifications to an on-screen page and
        // releases the handler on unload.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    internal LocalizedStrings Strings => Loc.Strings;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        // Raising the event for Strings makes bindings re-read Loc.Strings in the new language.
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Strings)));
    }

    private async Task LoadAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        try
        {
            var s = AppState.SettingsService.Load();
            var players = await _api.GetPublicPlayersAsync(s.JalvavoApiBaseUrl, 100);
            _dispatcherQueue.TryEnqueue(() =>
            {
                // A null result becomes an empty list. Players sort by rating, then ADR, then MVP,
                // all descending; two players rated 1.2 rank by ADR, so 90 comes before 80.
                var cards = (players ?? [])
                    .OrderByDescending(p => p.Rating)
                    .ThenByDescending(p => p.Adr)
                    .ThenByDescending(p => p.Mvp)
                    .Select(p => PortalPlayerPresenter.ToCard(p, s.JalvavoApiBaseUrl))
                    .ToList();
                PlayerRepeater.ItemsSource = cards;
                EmptyText.Visibility = cards.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                PlayerRepeater.Visibility = cards.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            });
        }
        catch (Exception exception)
        {
            AppLog.Error("加载选手列表失败。", exception);
            _dispatcherQueue.TryEnqueue(() =>
            {
                EmptyText.Visibility = Visibility.Visible;
                PlayerRepeater.Visibility = Visibility.Collapsed;
                AppState.ShowStatus(exception.Message, InfoBarSeverity.Error);
            });
        }
        finally
        {
            // The finally block runs on success and on failure. Its work is queued after the
            // earlier UI update, so the spinner hides after the list or the error is shown.
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }

    private void PlayerCard_Tapped(object sender, TappedRoutedEventArgs e)
    {
        // The card control supplies its item's id; any other element falls back to its Tag. Blank
        // ids do nothing.
        var playerId = sender is Controls.PlayerCardControl ecc
            ? ecc.Item?.PlayerId
            : (sender as FrameworkElement)?.Tag as string;
        if (!string.IsNullOrWhiteSpace(playerId))
            AppNavigation.NavigateToPlayer(playerId);
    }
}
