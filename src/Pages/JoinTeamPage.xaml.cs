/*
 * Shows a team's public details and lets the signed-in user join it with an invite password. The
 * team id arrives as the navigation parameter and is loaded from the portal API. Verifying the
 * password reveals the Join button. Joining first checks the saved token, the user profile
 * (refreshed if not cached), current team membership, the Steam id and the phone number. It then
 * calls the join endpoint, refreshes the profile and opens the team page. The handlers share
 * _teamId, _apiBaseUrl and _verified, so loading has to run before verify, and verify before join.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace OpenSteam.Pages;

public sealed partial class JoinTeamPage : Page, INotifyPropertyChanged
{
    private readonly JalvavoPortalApiClient _api = new();
    private string _teamId;
    private string _apiBaseUrl = "";
    /// <summary>
    /// Set to true only by a successful verification and back to false by a rejected one;
    /// JoinButton_Click does nothing while it is false.
    /// </summary>
    private bool _verified;

    public JoinTeamPage()
    {
        this.InitializeComponent();
        // Subscribing on Loaded and unsubscribing on Unloaded ties the static Loc event to the
        // page's time on screen, so Loc does not keep an unloaded page alive.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A missing, non-string or blank parameter leaves _teamId null, so both button handlers
        // later return early.
        if (e.Parameter is not string teamId || string.IsNullOrWhiteSpace(teamId))
        {
            ErrorText.Text = Loc.T("Detail_NotFound");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        _teamId = teamId;
        await LoadTeamAsync(teamId);
    }

    private void OnLanguageChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
    }

    private async Task LoadTeamAsync(string teamId)
    {
        try
        {
            var settings = AppState.SettingsService.Load();
            // The base URL is kept for the verify and join calls; if loading throws before this
            // line, it stays "".
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            var team = await _api.GetPublicTeamAsync(_apiBaseUrl, teamId);
            TeamLogo.Source = PortalMatchPresenter.CreateImage(PortalMatchPresenter.ResolveMediaUrl(_apiBaseUrl, team.Logo), 96);
            TeamTagText.Text = team.Tag ?? "";
            // The name falls back to the tag, then to a localized "unknown" label, so the text is
            // never null.
            TeamNameText.Text = PortalMatchPresenter.FirstNonEmpty(team.Name, team.Tag) ?? Loc.T("Home_Team_Unknown");
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
    }

    private async void VerifyButton_Click(object sender, RoutedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
        if (string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(PasswordBox.Password))
        {
            ErrorText.Text = Loc.T("Team_Join_PasswordRequired");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        VerifyButton.IsEnabled = false;
        try
        {
            // The check above rejects whitespace-only input, so the trimmed password sent here is
            // never empty.
            var result = await _api.VerifyTeamInviteAsync(_apiBaseUrl, _teamId, PasswordBox.Password.Trim());
            if (!result.Valid)
            {
                ErrorText.Text = Loc.T("Team_Join_PasswordInvalid");
                ErrorText.Visibility = Visibility.Visible;
                _verified = false;
                // Hiding Join here stops a button revealed by an earlier success from staying
                // visible after a rejected password.
                JoinButton.Visibility = Visibility.Collapsed;
                return;
            }

            _verified = true;
            HintText.Text = Loc.T("Team_Join_Verified");
            HintText.Visibility = Visibility.Visible;
            JoinButton.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
        finally
        {
            VerifyButton.IsEnabled = true;
        }
    }

    private async void JoinButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_verified || string.IsNullOrWhiteSpace(_teamId))
        {
            return;
        }

        var settings = AppState.SettingsService.Load();
        // A null token stays null through ?. and is caught by the blank check below.
        var token = settings.JalvavoPortalToken?.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            ErrorText.Text = Loc.T("PortalAuth_Status_NotLoggedIn");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        var user = AppState.PortalAuthService.CurrentUser;
        if (user is null)
        {
            try
            {
                user = await AppState.PortalAuthService.RefreshProfileAsync();
            }
            catch (Exception ex)
            {
                ErrorText.Text = ex.Message;
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
        }

        // Team ids are compared ignoring case; membership of a different team blocks the join.
        if (!string.IsNullOrWhiteSpace(user.TeamId) &&
            !string.Equals(user.TeamId, _teamId, StringComparison.OrdinalIgnoreCase))
        {
            ErrorText.Text = Loc.T("Team_Join_AlreadyInOther");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // If the user already belongs to this team, the page opens the team directly without
        // calling join.
        if (string.Equals(user.TeamId, _teamId, StringComparison.OrdinalIgnoreCase))
        {
            AppNavigation.NavigateToTeam(_teamId);
            return;
        }

        if (string.IsNullOrWhiteSpace(user.SteamId))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedSteam");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // After trimming, the phone must be exactly eleven digits beginning with 1: "1" followed
        // by ten digits passes, while ten digits or a leading 2 fails.
        if (string.IsNullOrWhiteSpace(user.Phone) || !Regex.IsMatch(user.Phone.Trim(), @"^1\d{10}$"))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedPhone");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        JoinButton.IsEnabled = false;
        try
        {
            await _api.JoinTeamAsync(_apiBaseUrl, token, _teamId, PasswordBox.Password.Trim());
            // The profile is refreshed so CurrentUser.TeamId shows the new team before navigating;
            // if this throws, the error is shown and navigation is skipped.
            await AppState.PortalAuthService.RefreshProfileAsync();
            AppState.ShowStatus(Loc.T("Team_Join_Success"), InfoBarSeverity.Success);
            AppNavigation.NavigateToTeam(_teamId);
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
        finally
        {
            JoinButton.IsEnabled = true;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        AppNavigation.GoBack();
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
