/*
 * A three-step tournament registration page: step 1 picks a tournament and checks eligibility,
 * step 2 confirms the team roster, and step 3 shows the registration result. LoadAsync reads
 * settings, fetches the bootstrap tournament list, keeps only tournaments in registration, binds
 * them as chips, then loads the registration status and the team before choosing the starting
 * step. The fields _step, _regStatus, _rejectReason, _myTeam and _selectedTournamentId are shared
 * state, and BindStepUi turns them into panel visibility, badges and button text each time it
 * runs. Async status loads capture the tournament id and compare it with _selectedTournamentId
 * after awaiting, so a late reply for an earlier chip cannot overwrite a newer selection.
 */
using System.Collections.Generic;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using System.Linq;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.UI;

namespace OpenSteam.Pages;

public sealed partial class RegisterPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// One client owned by the page serves the bootstrap, registration query, submission and team
    /// lookups.
    /// </summary>
    private readonly JalvavoPortalApiClient _api = new();
    /// <summary>
    /// Captured in the constructor on the UI thread, so OnLanguageChanged can push its work back
    /// onto that thread whatever thread raises the event.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    /// <summary>
    /// Filled by LoadAsync from settings and reused by every later API call on this page.
    /// </summary>
    private string _apiBaseUrl = "";
    /// <summary>
    /// Taken from the navigation parameter; it picks the initial chip only when it matches an
    /// option id exactly.
    /// </summary>
    private string? _preferredTournamentId;
    /// <summary>
    /// The chip currently in effect; async methods compare their captured id with it to drop stale
    /// results.
    /// </summary>
    private string? _selectedTournamentId;
    private List<RegisterTournamentOption> _tournamentOptions = [];
    /// <summary>
    /// Ranges over 1 to 3; BindStepUi shows only the panel with this number and highlights every
    /// badge up to it.
    /// </summary>
    private int _step = 1;
    /// <summary>
    /// Either the server's status string or "none"; "pending", "approved" and "rejected" route the
    /// page to step 3.
    /// </summary>
    private string _regStatus = "none";
    private string? _rejectReason;
    /// <summary>
    /// Stays null when there is no token or team id, or when both team lookups fail.
    /// </summary>
    private PortalTeamDetail? _myTeam;

    public RegisterPage()
    {
        InitializeComponent();
        // The handler is attached to a static event on Loaded and detached on Unloaded, so an
        // unloaded page stops receiving language changes and a reloaded page subscribes again.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
        RefreshStepLabels();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raising PropertyChanged for this name makes bindings on Strings re-read every localized
    /// text.
    /// </summary>
    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Becomes null when the parameter is not a string, which falls back to the first
        // tournament.
        _preferredTournamentId = e.Parameter as string;
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        _dispatcherQueue.TryEnqueue(() =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
            RefreshStepLabels();
            BindStepUi();
        });
    }

    private void RefreshStepLabels()
    {
        Step1Text.Text = Loc.T("Register_Step1");
        Step2Text.Text = Loc.T("Register_Step2");
        Step3Text.Text = Loc.T("Register_Step3");
    }

    /// <summary>
    /// Everything is hidden and the ring shown first; the finally block hides the ring on every
    /// path, including the early return for an empty list.
    /// </summary>
    private async Task LoadAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        EmptyCard.Visibility = Visibility.Collapsed;
        Step1Panel.Visibility = Visibility.Collapsed;
        Step2Panel.Visibility = Visibility.Collapsed;
        Step3Panel.Visibility = Visibility.Collapsed;
        try
        {
            var settings = AppState.SettingsService.Load();
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            var bootstrap = await _api.GetBootstrapAsync(_apiBaseUrl);
            // Keeps tournaments with a non-blank id whose status equals "registration" ignoring
            // case, so "Registration" passes and "ongoing" is dropped; the title falls back from
            // name to season to a localized unknown label.
            var options = (bootstrap.Tournaments ?? [])
                .Where(t => !string.IsNullOrWhiteSpace(t.Id)
                    && string.Equals(t.Status, "registration", StringComparison.OrdinalIgnoreCase))
                .Select(t => new RegisterTournamentOption
                {
                    Id = t.Id!,
                    Title = PortalMatchPresenter.FirstNonEmpty(t.Name, t.Season) ?? Loc.T("Home_Tournament_Unknown"),
                    RegEnd = t.RegEnd,
                    StartDate = t.StartDate,
                    Status = t.Status
                })
                .ToList();

            // With no options left, SetStep runs BindStepUi, which shows EmptyCard and collapses
            // every step panel while _tournamentOptions is empty.
            if (options.Count == 0)
            {
                EmptyCard.Visibility = Visibility.Visible;
                SetStep(1);
                return;
            }

            _tournamentOptions = options;
            var selected = _tournamentOptions.FirstOrDefault(o =>
                string.Equals(o.Id, _preferredTournamentId, StringComparison.Ordinal))
                ?? _tournamentOptions[0];
            // The chip bar reports later selections through OnTournamentChipSelectedAsync.
            ArenaChipBar.BindOptions(
                TournamentChipPanel,
                _tournamentOptions.Select(o => (o.Id, o.Title)),
                selected.Id,
                null,
                async id => await OnTournamentChipSelectedAsync(id));
            _selectedTournamentId = selected.Id;

            // Status loads first because it may refresh the profile when CurrentUser is null, and
            // EnsureTeamLoadedAsync then reads CurrentUser.TeamId from that profile.
            await RefreshRegistrationStatusAsync();
            await EnsureTeamLoadedAsync();
            Step1Panel.Visibility = Visibility.Visible;
            // For example, a "rejected" status opens step 3 with the reject reason and the
            // resubmit button.
            SetStep(_regStatus is "pending" or "approved" or "rejected" ? 3 : 1);
        }
        catch (Exception ex)
        {
            // Any failure in settings, bootstrap or the status and team loads lands here, leaving
            // the step panels collapsed and EmptyCard visible.
            AppLog.Error("加载报名页失败。", ex);
            AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
            EmptyCard.Visibility = Visibility.Visible;
        }
        finally
        {
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private async Task OnTournamentChipSelectedAsync(string? tournamentId)
    {
        await ArenaScrollAnchor.PreserveAsync(TournamentChipPanel, async () =>
        {
            _selectedTournamentId = tournamentId;
            await RefreshRegistrationStatusAsync();
            // If another chip was chosen during the await, that newer call decides the step
            // instead.
            if (!string.Equals(_selectedTournamentId, tournamentId, StringComparison.Ordinal))
                return;
            if (_regStatus is "pending" or "approved" or "rejected")
                SetStep(3);
            else
                SetStep(1);
        });
    }

    /// <summary>
    /// Resolves by the stored id first and by the chip bar's selected key second; returns null when
    /// neither matches an option.
    /// </summary>
    private RegisterTournamentOption? SelectedTournament() =>
        _tournamentOptions.FirstOrDefault(o =>
            string.Equals(o.Id, _selectedTournamentId, StringComparison.OrdinalIgnoreCase))
        ?? _tournamentOptions.FirstOrDefault(o =>
            string.Equals(o.Id, ArenaChipBar.GetSelectedKey(TournamentChipPanel), StringComparison.OrdinalIgnoreCase));

    private async Task RefreshRegistrationStatusAsync()
    {
        // Reset before any await so an earlier tournament's status cannot survive an early return
        // or a failure.
        _regStatus = "none";
        _rejectReason = null;
        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim();
        var tournamentId = _selectedTournamentId;
        // Without a token or a selection the page binds as if no registration exists.
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(tournamentId))
        {
            BindStepUi();
            return;
        }

        try
        {
            // Loading a missing profile here also supplies the team id that EnsureTeamLoadedAsync
            // needs next.
            if (AppState.PortalAuthService.CurrentUser is null)
                await AppState.PortalAuthService.RefreshProfileAsync();
            var registration = await _api.GetTournamentRegistrationAsync(_apiBaseUrl, token, tournamentId);
            // A reply for a tournament that is no longer selected is dropped without binding,
            // since the newer call binds its own result.
            if (!string.Equals(tournamentId, _selectedTournamentId, StringComparison.Ordinal))
                return;
            // A null registration or a blank status both become "none".
            _regStatus = string.IsNullOrWhiteSpace(registration?.Status) ? "none" : registration.Status!;
            _rejectReason = registration?.RejectReason;
        }
        catch (Exception ex)
        {
            AppLog.Warn("加载报名状态失败：" + ex.Message);
            // Only the still-current request resets the status after a failure.
            if (!string.Equals(tournamentId, _selectedTournamentId, StringComparison.Ordinal))
                return;
            _regStatus = "none";
            _rejectReason = null;
        }

        BindStepUi();
    }

    private async Task EnsureTeamLoadedAsync()
    {
        // Cleared first, so a failed or skipped load leaves no earlier team in place.
        _myTeam = null;
        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim();
        var teamId = AppState.PortalAuthService.CurrentUser?.TeamId;
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(teamId))
            return;
        try
        {
            // The token-authorized lookup is tried first; any exception falls back to the public
            // lookup without a token, and if that fails too the error is logged and _myTeam stays
            // null.
            _myTeam = await _api.GetManagedTeamAsync(_apiBaseUrl, token, teamId);
        }
        catch
        {
            try
            {
                _myTeam = await _api.GetPublicTeamAsync(_apiBaseUrl, teamId);
            }
            catch (Exception ex)
            {
                AppLog.Warn("加载战队成员失败：" + ex.Message);
            }
        }
    }

    private async void NextButton_Click(object sender, RoutedEventArgs e)
    {
        // The checks below run in order, and the first one that fails shows its message and stops.
        Step1ErrorText.Visibility = Visibility.Collapsed;
        if (!AppState.PortalAuthService.IsAuthenticated)
        {
            AppState.ShowStatus(Loc.T("Detail_Registration_NeedLogin"), InfoBarSeverity.Warning);
            // Logged-out users get a warning and are sent to the profile page to sign in.
            MainWindow.Instance?.NavigateToProfile();
            return;
        }

        var tournament = SelectedTournament();
        if (tournament is null)
            return;

        var open = IsRegistrationOpen(tournament);
        // A closed tournament still lets an existing pending or approved registration through to
        // view its status; for example, after the registration end an "approved" status reaches
        // step 3 while "rejected" shows the closed error.
        if (!open && _regStatus is not ("pending" or "approved"))
        {
            Step1ErrorText.Text = Loc.T("Register_Error_Closed");
            Step1ErrorText.Visibility = Visibility.Visible;
            return;
        }

        if (_regStatus is "pending" or "approved")
        {
            SetStep(3);
            return;
        }

        var user = AppState.PortalAuthService.CurrentUser;
        // Comparing with true makes both a null user and a null flag fail the captain check.
        if (user?.IsCaptain != true)
        {
            Step1ErrorText.Text = Loc.T("Detail_Registration_CaptainOnly");
            Step1ErrorText.Visibility = Visibility.Visible;
            return;
        }

        if (string.IsNullOrWhiteSpace(user.SteamId))
        {
            // The profile is refreshed once and any failure ignored; the check below reads the
            // refreshed CurrentUser.
            try { await AppState.PortalAuthService.RefreshProfileAsync(); }
            catch { }
        }

        if (string.IsNullOrWhiteSpace(AppState.PortalAuthService.CurrentUser?.SteamId))
        {
            Step1ErrorText.Text = Loc.T("Detail_Registration_NeedSteam");
            Step1ErrorText.Visibility = Visibility.Visible;
            return;
        }

        var phone = AppState.PortalAuthService.CurrentUser?.Phone?.Trim();
        // The trimmed phone must be exactly eleven digits beginning with 1, so a ten-digit value
        // or one with spaces or dashes inside fails.
        if (string.IsNullOrWhiteSpace(phone) || !Regex.IsMatch(phone, @"^1\d{10}$"))
        {
            Step1ErrorText.Text = Loc.T("Detail_Registration_NeedPhone");
            Step1ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The team is reloaded just before step 2 so the confirmed roster is current; a missing
        // team or blank team id redirects to team creation.
        await EnsureTeamLoadedAsync();
        if (_myTeam is null || string.IsNullOrWhiteSpace(_myTeam.Id))
        {
            AppState.ShowStatus(Loc.T("Register_Error_NeedTeam"), InfoBarSeverity.Warning);
            AppNavigation.NavigateToCreateTeam();
            return;
        }

        BindMembers();
        SetStep(2);
    }

    private void BackToStep1_Click(object sender, RoutedEventArgs e) => SetStep(1);

    private void ResubmitButton_Click(object sender, RoutedEventArgs e)
    {
        // When no team is cached the load runs in a discarded task and moves to step 2 only once a
        // team exists.
        if (_myTeam is null)
            _ = EnsureTeamThenStep2Async();
        else
        {
            BindMembers();
            SetStep(2);
        }
    }

    private async Task EnsureTeamThenStep2Async()
    {
        await EnsureTeamLoadedAsync();
        if (_myTeam is null)
        {
            AppNavigation.NavigateToCreateTeam();
            return;
        }
        BindMembers();
        SetStep(2);
    }

    private async void SubmitButton_Click(object sender, RoutedEventArgs e)
    {
        Step2ErrorText.Visibility = Visibility.Collapsed;
        if (string.IsNullOrWhiteSpace(_selectedTournamentId))
            return;

        var tournament = SelectedTournament();
        // Open state is checked again because time passes between steps; when no tournament
        // resolves, the check is skipped and submission continues.
        if (tournament is not null && !IsRegistrationOpen(tournament))
        {
            Step2ErrorText.Text = Loc.T("Register_Error_Closed");
            Step2ErrorText.Visibility = Visibility.Visible;
            return;
        }

        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            Step2ErrorText.Text = Loc.T("Detail_Registration_NeedLogin");
            Step2ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The button stays disabled during the request to block double submission, and the finally
        // block restores it on every path, including the failure return.
        SubmitButton.IsEnabled = false;
        SubmitButtonText.Text = Loc.T("Register_Submitting");
        try
        {
            var result = await _api.SubmitTournamentRegistrationAsync(_apiBaseUrl, token, _selectedTournamentId);
            if (!result.Success)
            {
                Step2ErrorText.Text = result.Message ?? Loc.T("Detail_Registration_Failed");
                Step2ErrorText.Visibility = Visibility.Visible;
                return;
            }

            // A successful reply without a status is treated as "pending".
            _regStatus = string.IsNullOrWhiteSpace(result.Registration?.Status) ? "pending" : result.Registration!.Status!;
            _rejectReason = result.Registration?.RejectReason;
            AppState.ShowStatus(Loc.T("Detail_Registration_Success"), InfoBarSeverity.Success);
            SetStep(3);
        }
        catch (Exception ex)
        {
            Step2ErrorText.Text = ex.Message;
            Step2ErrorText.Visibility = Visibility.Visible;
        }
        finally
        {
            SubmitButton.IsEnabled = true;
            SubmitButtonText.Text = Loc.T("Detail_Registration_Submit");
        }
    }

    private void OpenSchedule_Click(object sender, RoutedEventArgs e)
    {
        AppNavigation.NavigateToSchedule();
    }

    private void OpenProfile_Click(object sender, RoutedEventArgs e)
    {
        MainWindow.Instance?.NavigateToProfile();
    }

    private void BindMembers()
    {
        // The title uses the team name, then the tag, then a localized unknown label.
        TeamConfirmTitle.Text = Loc.Tf("Register_Confirm_Title_Format",
            PortalMatchPresenter.FirstNonEmpty(_myTeam?.Name, _myTeam?.Tag) ?? Loc.T("Home_Team_Unknown"));
        // Each line joins nickname, position and role with " · ", skipping blank parts; a member
        // with nickname "Ann", no position and role "captain" gives "Ann", the unset-position
        // label and the captain label.
        var members = (_myTeam?.Members ?? []).Select(m => new RegisterMemberItem
        {
            Line = string.Join(" · ", new[]
            {
                m.Nickname ?? Loc.T("PortalAuth_Status_UnknownUser"),
                string.IsNullOrWhiteSpace(m.Position) ? Loc.T("Register_Position_Unset") : PlayerPositionHelper.Label(m.Position),
                RoleLabel(m.Role)
            }.Where(s => !string.IsNullOrWhiteSpace(s)))
        }).ToList();
        MemberList.ItemsSource = members;
    }

    private void SetStep(int step)
    {
        _step = step;
        BindStepUi();
    }

    /// <summary>
    /// Every visual state is derived from the fields, so calling it repeatedly yields the same
    /// result for the same state.
    /// </summary>
    private void BindStepUi()
    {
        // Badges are cumulative: at step 2 both the first and second badges are highlighted.
        StyleStepBadge(Step1Badge, Step1Text, _step >= 1);
        StyleStepBadge(Step2Badge, Step2Text, _step >= 2);
        StyleStepBadge(Step3Badge, Step3Text, _step >= 3);

        var hasTournament = _tournamentOptions.Count > 0;
        EmptyCard.Visibility = hasTournament ? Visibility.Collapsed : Visibility.Visible;
        Step1Panel.Visibility = hasTournament && _step == 1 ? Visibility.Visible : Visibility.Collapsed;
        Step2Panel.Visibility = hasTournament && _step == 2 ? Visibility.Visible : Visibility.Collapsed;
        Step3Panel.Visibility = hasTournament && _step == 3 ? Visibility.Visible : Visibility.Collapsed;

        // When no tournament resolves, the hint, status text and next button keep their previous
        // state.
        if (SelectedTournament() is { } tournament)
        {
            var open = IsRegistrationOpen(tournament);
            ClosedHintText.Text = Loc.T("Register_Closed_Hint");
            ClosedHintText.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
            if (_regStatus != "none" && AppState.PortalAuthService.IsAuthenticated)
            {
                CurrentStatusText.Text = Loc.Tf("Detail_Registration_Status_Format",
                    RegistrationStatusLabel(_regStatus));
                CurrentStatusText.Visibility = Visibility.Visible;
            }
            else
            {
                CurrentStatusText.Visibility = Visibility.Collapsed;
            }

            var hasRegistration = _regStatus is "pending" or "approved";
            // Next stays enabled while logged out so that clicking it can route the user to sign
            // in.
            NextButton.IsEnabled = !string.IsNullOrWhiteSpace(tournament.Id)
                && (open || hasRegistration || !AppState.PortalAuthService.IsAuthenticated);
            NextButtonText.Text = !AppState.PortalAuthService.IsAuthenticated
                ? Loc.T("Detail_Registration_NeedLogin")
                : (hasRegistration ? Loc.T("Register_View_Status") : Loc.T("Register_Next"));
        }

        // The result texts are bound even while step 3 is hidden; "none" and "pending" both use
        // the submitted title.
        ResultTitle.Text = _regStatus switch
        {
            "approved" => Loc.T("Register_Result_Approved"),
            "rejected" => Loc.T("Register_Result_Rejected"),
            _ => Loc.T("Register_Result_Submitted")
        };
        ResultStatusText.Text = Loc.Tf("Detail_Registration_Status_Format", RegistrationStatusLabel(_regStatus));
        // Resubmission is offered only for a rejection that carries a non-blank reason.
        if (_regStatus == "rejected" && !string.IsNullOrWhiteSpace(_rejectReason))
        {
            ResultRejectText.Text = Loc.Tf("Detail_Registration_Reject_Format", _rejectReason);
            ResultRejectText.Visibility = Visibility.Visible;
            ResultHintText.Visibility = Visibility.Collapsed;
            ResubmitButton.Visibility = Visibility.Visible;
        }
        else
        {
            ResultRejectText.Visibility = Visibility.Collapsed;
            ResultHintText.Text = Loc.T("Register_Result_Hint");
            ResultHintText.Visibility = Visibility.Visible;
            ResubmitButton.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Fresh brushes are created on every call; the active flag picks the highlighted or dimmed
    /// colors and the semi-bold or normal weight.
    /// </summary>
    private static void StyleStepBadge(Border badge, TextBlock text, bool active)
    {
        badge.Background = new SolidColorBrush(active ? Color.FromArgb(0x33, 0x3E, 0xCF, 0x8E) : Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
        badge.BorderBrush = new SolidColorBrush(active ? Color.FromArgb(0x66, 0x3E, 0xCF, 0x8E) : Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF));
        text.Foreground = new SolidColorBrush(active ? Color.FromArgb(0xFF, 0x3E, 0xCF, 0x8E) : Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF));
        text.FontWeight = active ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal;
    }

    /// <summary>
    /// Open requires status "registration", a current local time not after the registration end,
    /// and a time before the start date; missing or unparsed times never close registration, and
    /// since the end uses &gt; while the start uses &gt;=, a moment equal to the end is still open
    /// but one equal to the start is closed.
    /// </summary>
    private static bool IsRegistrationOpen(RegisterTournamentOption tournament)
    {
        if (!string.Equals(tournament.Status, "registration", StringComparison.OrdinalIgnoreCase))
            return false;

        var regEnd = PortalMatchPresenter.ParseTime(tournament.RegEnd);
        if (regEnd.HasValue && DateTime.Now > regEnd.Value)
            return false;

        var startDate = PortalMatchPresenter.ParseTime(tournament.StartDate);
        return !(startDate.HasValue && DateTime.Now >= startDate.Value);
    }

    /// <summary>
    /// Unknown statuses are shown as the raw server string.
    /// </summary>
    private static string RegistrationStatusLabel(string status) => status switch
    {
        "pending" => Loc.T("Profile_Reg_Pending"),
        "approved" => Loc.T("Profile_Reg_Approved"),
        "rejected" => Loc.T("Profile_Reg_Rejected"),
        "none" => Loc.T("Detail_Registration_None"),
        _ => status
    };

    /// <summary>
    /// Matching ignores case; null or any other role is labeled as a player.
    /// </summary>
    private static string RoleLabel(string? role) => role?.ToLowerInvariant() switch
    {
        "captain" => Loc.T("Register_Role_Captain"),
        "sub" => Loc.T("Register_Role_Sub"),
        _ => Loc.T("Register_Role_Player")
    };

    /// <summary>
    /// Keeps the raw time strings so IsRegistrationOpen parses them against the current time on
    /// every check.
    /// </summary>
    private sealed class RegisterTournamentOption
    {
        public string Id { get; init; } = "";
        public string Title { get; init; } = "";
        public string? RegEnd { get; init; }
        public string? StartDate { get; init; }
        public string? Status { get; init; }
    }
}
