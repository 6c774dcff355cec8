/*
 * Shows the tournaments fetched from the portal and filters them with status chips. Each
 * navigation to the page reloads the bootstrap data into _tournaments. ApplyFilter then builds
 * cards from that list, using the selected chip key and the stored API base URL, so chip and
 * language changes rerun it without fetching again. The chips are built on the first load and
 * rebuilt with translated labels on language change, keeping the previous selection. Tapping a
 * card opens that tournament by its id.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Controls;
using OpenSteam.Models;
using OpenSteam.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace OpenSteam.Pages
{
    public sealed partial class TournamentsPage : Page, INotifyPropertyChanged
    {
        private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
        private readonly JalvavoPortalApiClient _api = new();
        private string _apiBaseUrl = "";
        private List<PortalTournamentSummary> _tournaments = [];
        private bool _suppressFilter;

        public TournamentsPage()
        {
            InitializeComponent();
            // Subscribing on Loaded and removing on Unloaded keeps the handler attached only while
            // the page is loaded.
            Loaded += (_, _) => Localization.Loc.LanguageChanged += OnLanguageChanged;
            Unloaded += (_, _) => Localization.Loc.LanguageChanged -= OnLanguageChanged;
            Loaded += (_, _) =>
            {
                // Chips are bound only while the panel is empty, and the flag makes the selection
                // callback skip ApplyFilter during that bind.
                if (ArenaChipBar.Count(FilterChipPanel) == 0)
                {
                    _suppressFilter = true;
                    BindFilterChips();
                    _suppressFilter = false;
                }
            };
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        internal Localization.LocalizedStrings Strings => Localization.Loc.Strings;

        /// <summary>
        /// Must stay async void to override; LoadAsync catches its own exceptions.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            await LoadAsync();
        }

        private void OnLanguageChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
            BindFilterChips();
            ApplyFilter();
        }

        private void BindFilterChips()
        {
            // The current key is read first so a rebind keeps the user's choice; with no selection
            // it falls back to "all".
            var selected = ArenaChipBar.GetSelectedKey(FilterChipPanel) ?? "all";
            ArenaChipBar.BindOptions(FilterChipPanel, [
                ("all", Localization.Loc.T("Home_Filter_All")),
                ("registration", Localization.Loc.T("Home_Filter_Registration")),
                ("ongoing", Localization.Loc.T("Home_Filter_Ongoing")),
                ("finished", Localization.Loc.T("Home_Filter_Finished"))], selected, _ =>
            {
                if (!_suppressFilter) ApplyFilter();
            });
        }

        private async Task LoadAsync()
        {
            LoadingRing.IsActive = true;
            LoadingRing.Visibility = Visibility.Visible;
            try
            {
                var settings = AppState.SettingsService.Load();
                _apiBaseUrl = settings.JalvavoApiBaseUrl;
                var bootstrap = await _api.GetBootstrapAsync(_apiBaseUrl);
                // A null list becomes empty, and entries with a blank Id are dropped because
                // tapping a card needs an id to navigate.
                _tournaments = (bootstrap.Tournaments ?? [])
                    .Where(t => !string.IsNullOrWhiteSpace(t.Id))
                    .ToList();
                ArenaScrollAnchor.ResetStabilizedHeight(TournamentListHost);
                ApplyFilter();
            }
            catch (Exception ex)
            {
                AppLog.Error("加载赛事中心失败。", ex);
                _dispatcherQueue.TryEnqueue(() =>
                    AppState.ShowStatus(ex.Message, InfoBarSeverity.Error));
            }
            finally
            {
                // Runs on success and on failure, so the loading ring is always hidden after a
                // load attempt.
                _dispatcherQueue.TryEnqueue(() =>
                {
                    LoadingRing.IsActive = false;
                    LoadingRing.Visibility = Visibility.Collapsed;
                });
            }
        }

        private void ApplyFilter()
        {
            var filter = ArenaChipBar.GetSelectedKey(FilterChipPanel) ?? "all";
            // Any key other than "all" is matched case-insensitively against Status, so a status
            // of "Ongoing" passes the "ongoing" chip.
            var source = filter == "all"
                ? _tournaments
                : _tournaments.Where(t => string.Equals(t.Status, filter, StringComparison.OrdinalIgnoreCase)).ToList();
            var cards = source
                .Select(t => PortalTournamentPresenter.ToCard(t, _apiBaseUrl))
                .ToList();
            ArenaScrollAnchor.StabilizeHeight(TournamentListHost);
            TournamentRepeater.ItemsSource = cards;
            // An empty result shows the empty text and hides the repeater.
            EmptyText.Visibility = cards.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            TournamentRepeater.Visibility = cards.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TournamentCard_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The id comes from a card control's Item, or else from a string Tag on any other
            // element; a blank id is ignored.
            var id = sender is TournamentCardControl control
                ? control.Item?.Id
                : sender is FrameworkElement { Tag: string tag } ? tag : null;
            if (!string.IsNullOrWhiteSpace(id))
                AppNavigation.NavigateToTournament(id);
        }
    }
}
