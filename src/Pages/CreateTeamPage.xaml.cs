/*
 * Runs the team creation form. Submitting checks, in this order, the form fields, a stored portal
 * token, a Steam id on the current user and a phone number, and stops at the first failure with a
 * localized message in ErrorText. After that it uploads the optional logo to get an id, creates
 * the team, refreshes the profile and moves to the new team's manage page. If no team id comes
 * back, it goes back instead.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class CreateTeamPage : Page, INotifyPropertyChanged
{
    private readonly JalvavoPortalApiClient _api = new();

    public CreateTeamPage()
    {
        InitializeComponent();
        // The handler is added on Loaded and removed on Unloaded, so it does not pile up when the
        // page is loaded again and the static event does not keep an unloaded page alive.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
        LogoHintText.Text = Loc.T("Team_Logo_Optional");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    private void OnLanguageChanged()
    {
        // Raising a change for Strings makes the bindings read the text again in the new language.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
        if (string.IsNullOrWhiteSpace(_logoPath))
        {
            LogoHintText.Text = Loc.T("Team_Logo_Optional");
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        AppNavigation.GoBack();
    }

    private async void SubmitButton_Click(object sender, RoutedEventArgs e)
    {
        // This hides the error from an earlier attempt before running the checks again.
        ErrorText.Visibility = Visibility.Collapsed;
        // The validator returns an error message, or null when the fields are valid.
        var validated = TeamFormValidator.Validate(NameBox.Text, TagBox.Text, ContactBox.Text);
        if (validated is not null)
        {
            ErrorText.Text = validated;
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        var settings = AppState.SettingsService.Load();
        var token = settings.JalvavoPortalToken?.Trim();
        if (string.IsNullOrWhiteSpace(token))
        {
            ErrorText.Text = Loc.T("PortalAuth_Status_NotLoggedIn");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The profile is refreshed once, only when the Steam id is missing. Errors are ignored
        // because the check that follows reports the result.
        if (string.IsNullOrWhiteSpace(AppState.PortalAuthService.CurrentUser?.SteamId))
        {
            try
            {
                await AppState.PortalAuthService.RefreshProfileAsync();
            }
            catch
            {
                // checked below
            }
        }

        if (string.IsNullOrWhiteSpace(AppState.PortalAuthService.CurrentUser?.SteamId))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedSteam");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The trimmed phone must be a 1 followed by exactly ten digits. For example, 13812345678
        // passes, but 23812345678 and 1381234567 fail.
        if (string.IsNullOrWhiteSpace(AppState.PortalAuthService.CurrentUser?.Phone) ||
            !System.Text.RegularExpressions.Regex.IsMatch(AppState.PortalAuthService.CurrentUser!.Phone!.Trim(), @"^1\d{10}$"))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedPhone");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The button stays disabled while requests run, which blocks a second submit. The finally
        // block turns it back on whether the attempt worked or failed.
        SubmitButton.IsEnabled = false;
        try
        {
            // The logo id is an empty string when no file was picked.
            var logoId = "";
            if (!string.IsNullOrWhiteSpace(_logoPath))
            {
                logoId = await _api.UploadImageAsync(settings.JalvavoApiBaseUrl, token, _logoPath);
            }

            var body = new PortalCreateTeamRequestBody
            {
                Name = NameBox.Text.Trim(),
                Tag = TagBox.Text.Trim(),
                Logo = logoId,
                Contact = ContactBox.Text.Trim(),
            };

            var team = await _api.CreateTeamAsync(settings.JalvavoApiBaseUrl, token, body);
            await AppState.PortalAuthService.RefreshProfileAsync();
            AppState.ShowStatus(Loc.T("Team_Create_Success"), InfoBarSeverity.Success);
            if (!string.IsNullOrWhiteSpace(team.Id))
            {
                AppNavigation.NavigateToTeamManage(team.Id);
            }
            else
            {
                AppNavigation.GoBack();
            }
        }
        catch (Exception ex)
        {
            // A failure in the upload, the creation or the profile refresh shows its exception
            // message here.
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
        finally
        {
            SubmitButton.IsEnabled = true;
        }
    }
}
