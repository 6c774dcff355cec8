/*
 * Shows a tournament's prize pool. On navigation the page reads settings and fetches the portal
 * bootstrap to build season chips. It picks the tournament matching the navigation parameter, or
 * else the first one, and fetches that tournament's prize bundle. Picking another chip reruns
 * LoadPrizeAsync, and a counter field makes superseded loads drop their results. The bundle
 * becomes summary text, tier rows and winner rows, and the selected tab decides which list and
 * which empty message are visible.
 */
using System.ComponentModel;
using System.Globalization;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class PrizePoolPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured when the page is constructed, so it is the UI thread's queue; control updates after
    /// awaits are posted through it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();

    /// <summary>
    /// Incremented by each LoadPrizeAsync call; a load whose captured value no longer equals it has
    /// been superseded and leaves the UI alone.
    /// </summary>
    private int _loadToken;
    /// <summary>
    /// Set from settings in InitAsync and reused by LoadPrizeAsync, so chip-triggered loads use the
    /// same base URL as the initial load.
    /// </summary>
    private string _apiBaseUrl = "";

    public PrizePoolPage()
    {
        InitializeComponent();
        // Subscribing on Loaded and removing on Unloaded keeps the static event from holding this
        // page after it leaves the visual tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// Kept async void because it is an override; InitAsync catches its own exceptions.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The navigation parameter is used only if it is a string; anything else becomes null, and
        // the first tournament is chosen.
        await InitAsync(e.Parameter as string);
    }

    private void OnLanguageChanged()
    {
        _dispatcherQueue.TryEnqueue(() =>
        {
            // Raising a change for Strings makes bindings re-read every localized string at once.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
        });
    }

    private async Task InitAsync(string? preferredTournamentId)
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        try
        {
            var settings = AppState.SettingsService.Load();
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            var bootstrap = await _api.GetBootstrapAsync(_apiBaseUrl);
            // Tournaments with blank ids are dropped because the id keys both the chips and the
            // prize request. The title falls back from name to season to a localized placeholder.
            var options = (bootstrap.Tournaments ?? [])
                .Where(t => !string.IsNullOrWhiteSpace(t.Id))
                .Select(t => new SeasonOption
                {
                    Id = t.Id,
                    Title = PortalMatchPresenter.FirstNonEmpty(t.Name, t.Season) ?? Loc.T("Home_Tournament_Unknown")
                })
                .ToList();

            // The id match ignores case, so parameter "S1" selects an option with Id "s1". With no
            // match or a null parameter the first option is used; with no options, selected is
            // null.
            var selected = options.FirstOrDefault(o => string.Equals(o.Id, preferredTournamentId, StringComparison.OrdinalIgnoreCase))
                ?? options.FirstOrDefault();

            _dispatcherQueue.TryEnqueue(() =>
            {
                // LoadPrizeAsync is passed as the chip callback, so choosing another season
                // reloads through the same token-guarded path.
                ArenaChipBar.BindSeasons(
                    SeasonChipPanel,
                    options.Select(o => (o.Id, o.Title)),
                    selected?.Id,
                    LoadPrizeAsync);
            });

            if (selected == null)
            {
                _dispatcherQueue.TryEnqueue(() =>
                {
                    SummaryCard.Visibility = Visibility.Collapsed;
                    EmptyText.Text = Loc.T("Data_Empty_Season");
                    EmptyText.Visibility = Visibility.Visible;
                });
                return;
            }

            // Awaited so the finally below hides the ring only after this load ends;
            // LoadPrizeAsync handles its own failures.
            await LoadPrizeAsync(selected.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error("加载奖金池失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                EmptyText.Text = Loc.T("Prize_Load_Failed");
                EmptyText.Visibility = Visibility.Visible;
                AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
            });
        }
        finally
        {
            // Runs on every exit path, including the early return for an empty season list.
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }

    private async Task LoadPrizeAsync(string tournamentId)
    {
        // Selecting chip A and then B quickly gives tokens 1 and 2. When A's request returns, 1 !=
        // 2, so its bundle, its error and its ring-hiding are all skipped.
        var token = ++_loadToken;
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        EmptyText.Visibility = Visibility.Collapsed;
        try
        {
            var bundle = await _api.GetPrizeBundleAsync(_apiBaseUrl, tournamentId);
            // Checked after the await because another load may have started while this request was
            // in flight.
            if (token != _loadToken)
                return;

            _dispatcherQueue.TryEnqueue(() => BindBundle(bundle));
        }
        catch (Exception ex)
        {
            if (token != _loadToken)
                return;

            AppLog.Error("加载赛季奖金失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                SummaryCard.Visibility = Visibility.Collapsed;
                TiersList.ItemsSource = null;
                WinnersList.ItemsSource = null;
                EmptyText.Text = Loc.T("Prize_Load_Failed");
                EmptyText.Visibility = Visibility.Visible;
            });
        }
        finally
        {
            // Only the latest load hides the ring, so a stale load that finishes first leaves the
            // spinner up for the pending one.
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

    private void BindBundle(PortalPrizeBundle bundle)
    {
        var summary = bundle.Summary;
        if (summary != null)
        {
            // N0 with the invariant culture adds thousands separators and drops decimals, so 12500
            // shows as "12,500".
            CashTotalText.Text = Loc.Tf("Prize_Cash_Format",
                summary.CashTotal.ToString("N0", CultureInfo.InvariantCulture));
            SkinTotalText.Text = Loc.Tf("Prize_Skin_Format",
                summary.SkinTotal.ToString("N0", CultureInfo.InvariantCulture));
            SummaryCard.Visibility = Visibility.Visible;
        }
        else
        {
            SummaryCard.Visibility = Visibility.Collapsed;
        }

        // Tiers without a sort order go last via int.MaxValue. Ties are broken by ordinal
        // comparison of Place, so "10" sorts before "2".
        var tiers = (bundle.Tiers ?? [])
            .OrderBy(t => t.SortOrder ?? int.MaxValue)
            .ThenBy(t => t.Place, StringComparer.Ordinal)
            .Select(t => new PrizeTierRowItem
            {
                Place = t.Place ?? Loc.T("Prize_Place_Unknown"),
                Amount = FormatTierAmount(t),
                Detail = FormatTierDetail(t)
            })
            .ToList();

        var winners = (bundle.Winners ?? [])
            .Select(w => new PrizeWinnerRowItem
            {
                TeamId = w.TeamId,
                Place = w.Place ?? Loc.T("Prize_Place_Unknown"),
                Reward = w.Reward ?? "-",
                StatusText = WinnerStatusText(w.Status)
            })
            .ToList();

        TiersList.ItemsSource = tiers;
        WinnersList.ItemsSource = winners;

        if (!string.IsNullOrWhiteSpace(bundle.Disclaimer))
        {
            DisclaimerText.Text = bundle.Disclaimer.Trim();
            DisclaimerText.Visibility = Visibility.Visible;
        }
        else
        {
            DisclaimerText.Visibility = Visibility.Collapsed;
        }

        // Called last because it counts the item sources just assigned to decide which empty
        // message to show.
        ApplyTabVisibility();
    }

    /// <summary>
    /// Tries these in order: the joined reward list, a cash-formatted amount for cash tiers, amount
    /// and spec joined by a space, and finally "-".
    /// </summary>
    private static string FormatTierAmount(PortalPrizeTier tier)
    {
        var fromRewards = FormatRewards(tier.Rewards);
        if (!string.IsNullOrWhiteSpace(fromRewards))
            return fromRewards;

        if (string.Equals(tier.Type, "cash", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(tier.Amount))
        {
            return Loc.Tf("Prize_Cash_Format", tier.Amount.Trim());
        }

        var primary = string.Join(" ", new[] { tier.Amount, tier.Spec }.Where(s => !string.IsNullOrWhiteSpace(s)));
        if (!string.IsNullOrWhiteSpace(primary))
            return primary;

        return "-";
    }

    /// <summary>
    /// A present condition wins. When rewards exist the spec is left out of the detail, since it
    /// may already appear in the amount column.
    /// </summary>
    private static string FormatTierDetail(PortalPrizeTier tier)
    {
        if (!string.IsNullOrWhiteSpace(tier.Condition))
            return tier.Condition.Trim();

        if (tier.Rewards is { Count: > 0 })
            return "";

        return tier.Spec?.Trim() ?? "";
    }

    private static string? FormatRewards(IReadOnlyList<PortalPrizeTierReward>? rewards)
    {
        if (rewards is not { Count: > 0 })
            return null;

        var parts = rewards
            .Select(FormatReward)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToList();

        // Blank reward texts are dropped. If none remain the result is null, so FormatTierAmount
        // falls through to the tier's own fields.
        return parts.Count > 0 ? string.Join(" · ", parts) : null;
    }

    private static string? FormatReward(PortalPrizeTierReward reward)
    {
        // Trimmed and lowercased so that " Cash " matches "cash".
        var type = reward.Type?.Trim().ToLowerInvariant();
        // A suffix appears only for quantities above one: 3 gives " × 3", while 1 or null gives
        // nothing.
        var qty = reward.Quantity is > 1 ? $" × {reward.Quantity}" : "";

        // Unknown types fall back to the first non-blank of name, cash amount and item value, and
        // yield null if all are blank.
        return type switch
        {
            "cash" => Loc.Tf("Prize_Cash_Format", FormatMoneyAmount(reward.CashAmount)),
            "skin" => FormatNamedReward("Prize_Reward_Skin_Format", reward.Name, qty),
            "merch" => FormatNamedReward("Prize_Reward_Merch_Format", reward.Name, qty),
            _ => FirstNonEmpty(reward.Name, reward.CashAmount, reward.ItemValue)
        };
    }

    private static string FormatNamedReward(string stringKey, string? name, string qtySuffix)
    {
        var title = string.IsNullOrWhiteSpace(name) ? "-" : name.Trim();
        return Loc.Tf(stringKey, title) + qtySuffix;
    }

    /// <summary>
    /// Blank input becomes "0". Parsable numbers are reformatted, so "1500.75" becomes "1,501".
    /// Unparsable text is trimmed and shown as is.
    /// </summary>
    private static string FormatMoneyAmount(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "0";

        if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var n))
            return n.ToString("N0", CultureInfo.InvariantCulture);

        return value.Trim();
    }

    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    /// <summary>
    /// Matching is case-sensitive; any other status is shown raw, and null shows as empty.
    /// </summary>
    private static string WinnerStatusText(string? status) => status switch
    {
        "paid" => Loc.T("Prize_Status_Paid"),
        "pending" => Loc.T("Prize_Status_Pending"),
        _ => status ?? ""
    };

    private void ApplyTabVisibility()
    {
        // With no selected item, or no string Tag on it, the tiers tab is assumed.
        var tab = (TabBar.SelectedItem as FrameworkElement)?.Tag as string ?? "tiers";
        var showTiers = tab == "tiers";
        TiersList.Visibility = showTiers ? Visibility.Visible : Visibility.Collapsed;
        WinnersList.Visibility = showTiers ? Visibility.Collapsed : Visibility.Visible;

        // Counts are read through ICollection because ItemsSource is untyped; an unset source
        // counts as zero.
        var tierCount = (TiersList.ItemsSource as System.Collections.ICollection)?.Count ?? 0;
        var winnerCount = (WinnersList.ItemsSource as System.Collections.ICollection)?.Count ?? 0;

        if (showTiers && tierCount == 0)
        {
            EmptyText.Text = Loc.T("Prize_Empty_Tiers");
            EmptyText.Visibility = Visibility.Visible;
        }
        else if (!showTiers && winnerCount == 0)
        {
            EmptyText.Text = Loc.T("Prize_Empty_Winners");
            EmptyText.Visibility = Visibility.Visible;
        }
        else
        {
            EmptyText.Visibility = Visibility.Collapsed;
        }
    }

    private void TabBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args) =>
        ArenaScrollAnchor.Preserve(TabBar, ApplyTabVisibility);

    private void WinnersList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Rows without a team id do nothing when clicked.
        if (e.ClickedItem is PrizeWinnerRowItem winner && !string.IsNullOrWhiteSpace(winner.TeamId))
            AppNavigation.NavigateToTeam(winner.TeamId!);
    }

    /// <summary>
    /// Holds only the id and display title needed to build the chips and find the selected
    /// tournament.
    /// </summary>
    private sealed class SeasonOption
    {
        public string Id { get; init; } = "";
        public string Title { get; init; } = "";
    }
}
