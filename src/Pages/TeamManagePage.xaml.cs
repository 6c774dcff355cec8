/*
 * Lets a team captain edit the team's name, tag, contact and logo, and manage its members through
 * the portal API client. The team id comes from the navigation parameter. LoadAsync reads the API
 * base URL and token from settings and confirms that the current user is captain of that team,
 * redirecting to the team detail page if not. It then fetches the team, and BindTeam fills the
 * form and rebuilds one row per member. Each row's buttons carry a MemberActionTag that the click
 * handlers read to call the API. Save and role changes rebind from the returned team, kick reloads
 * the page, and transfer and dissolve navigate away. SetBusy and the two status texts are shared
 * by every operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace OpenSteam.Pages;

/// <summary>
/// 车队管理页：查看/编辑队名、简称、联系方式、Logo、队员身份
/// 仅队长可见
/// </summary>
public sealed partial class TeamManagePage : Page, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Re-announced through PropertyChanged when the language changes, so bindings to Strings pick
    /// up the new texts.
    /// </summary>
    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// Limits on main players and substitutes; they decide whether the "to main" and "to sub"
    /// buttons are enabled and appear in the roster summary.
    /// </summary>
    private const int MaxMains = 5;
    private const int MaxSubs = 2;

    private readonly JalvavoPortalApiClient _api = new();

    private string? _token;
    private string? _teamId;
    /// <summary>
    /// Filled by LoadAsync from settings and passed to every API call and to media URL resolution.
    /// </summary>
    private string _apiBaseUrl = "";
    /// <summary>
    /// Server-side logo value, sent back unchanged on save unless a newly picked file has been
    /// uploaded.
    /// </summary>
    private string? _logoUrl;
    /// <summary>
    /// Local file picked but not yet uploaded; cleared after upload and on every rebind.
    /// </summary>
    private string? _pendingLogoPath;
    /// <summary>
    /// Read only by SaveButton_Click to ignore clicks while an operation runs.
    /// </summary>
    private bool _busy;

    public TeamManagePage()
    {
        InitializeComponent();
        // Loc.LanguageChanged is reached through the type, so the handler is added on Loaded and
        // removed on Unloaded, and an unloaded page stops receiving it.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A missing, non-string or blank parameter shows a not-found error and skips loading
        // entirely.
        if (e.Parameter is not string teamId || string.IsNullOrWhiteSpace(teamId))
        {
            ShowError(Loc.T("Detail_NotFound"));
            return;
        }
        _teamId = teamId;
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
    }

    // ── 加载 ──────────────────────────────────────────────────────────────

    private async Task LoadAsync()
    {
        if (string.IsNullOrWhiteSpace(_teamId)) return;

        SetBusy(true);
        ErrorText.Visibility = Visibility.Collapsed;
        try
        {
            var settings = AppState.SettingsService.Load();
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            // The token is trimmed before use; a blank token throws, and the catch below turns
            // that into a visible error with the form hidden.
            _token = settings.JalvavoPortalToken?.Trim();
            if (string.IsNullOrWhiteSpace(_token))
                throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));

            // Uses the cached user when present, otherwise fetches the profile from the server.
            var user = AppState.PortalAuthService.CurrentUser ??
                       await AppState.PortalAuthService.RefreshProfileAsync();
            // Team ids are compared case-insensitively. Non-captains, or captains of another team,
            // are sent to the detail page; the finally block still clears the busy state.
            if (!user.IsCaptain ||
                !string.Equals(user.TeamId, _teamId, StringComparison.OrdinalIgnoreCase))
            {
                AppNavigation.NavigateToTeam(_teamId);
                return;
            }

            var team = await _api.GetManagedTeamAsync(_apiBaseUrl, _token, _teamId);
            BindTeam(team);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            // Any failure hides the whole form, so an empty or stale form cannot be edited or
            // saved.
            ContentPanel.Visibility = Visibility.Collapsed;
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void BindTeam(PortalTeamDetail team)
    {
        NameBox.Text = team.Name ?? "";
        TagBox.Text = team.Tag ?? "";
        ContactBox.Text = team.Contact ?? "";

        _logoUrl = team.Logo;
        // Rebinding discards any picked-but-unsaved logo, because the form now mirrors the
        // server's data.
        _pendingLogoPath = null;
        LogoHintText.Text = string.IsNullOrWhiteSpace(team.Logo) ? Loc.T("Team_Logo_None") : Loc.T("Team_Logo_Ready");
        var logoUrl = PortalMatchPresenter.ResolveMediaUrl(_apiBaseUrl, team.Logo);
        LogoPreview.Source = PortalMatchPresenter.CreateImage(logoUrl, 96);

        InvitePasswordText.Text = string.IsNullOrWhiteSpace(team.InvitePassword) ? Loc.T("Profile_Value_NotSet") : team.InvitePassword!;

        var roster = team.Members ?? new List<PortalPlayerSummary>();
        // Roles are matched case-insensitively, and the captain is counted in neither group. For
        // example, roles captain, player, player, sub give 2 mains and 1 sub, passed with the
        // limits 5 and 2 to the roster text.
        var mainCount = roster.Count(m => string.Equals(m.Role, "player", StringComparison.OrdinalIgnoreCase));
        var subCount = roster.Count(m => string.Equals(m.Role, "sub", StringComparison.OrdinalIgnoreCase));
        RosterText.Text = Loc.Tf("Team_Manage_Roster_Format", mainCount, MaxMains, subCount, MaxSubs);

        // Rows are rebuilt from scratch on every bind, so button states always reflect the counts
        // just computed.
        MembersHost.Children.Clear();
        foreach (var member in roster)
            MembersHost.Children.Add(CreateMemberRow(member, mainCount, subCount));

        ContentPanel.Visibility = Visibility.Visible;
    }

    private Microsoft.UI.Xaml.Controls.Border CreateMemberRow(PortalPlayerSummary member, int mains, int subs)
    {
        // A missing role is treated as "player", so such a member gets a "to sub" button.
        var role = member.Role ?? "player";
        var isCaptain = string.Equals(role, "captain", StringComparison.OrdinalIgnoreCase);

        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var header = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        header.Children.Add(new TextBlock { Text = member.Nickname ?? Loc.T("Home_Team_Unknown"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255)) });
        header.Children.Add(new TextBlock { Text = PortalDetailPresenter.RoleText(role), FontSize = 12, Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 77, 163, 255)) });
        grid.Children.Add(header);

        // The captain's own row gets no action buttons.
        if (!isCaptain)
        {
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
            // The payload is the target role. "To main" is enabled only while mains < 5, and "to
            // sub" only while subs < 2. Members with any other role get just kick and transfer.
            if (string.Equals(role, "sub", StringComparison.OrdinalIgnoreCase))
                actions.Children.Add(CreateActionButton(Loc.T("Team_Manage_ToMain"), member.Id, "player", mains < MaxMains, RoleButton_Click));
            else if (string.Equals(role, "player", StringComparison.OrdinalIgnoreCase))
                actions.Children.Add(CreateActionButton(Loc.T("Team_Manage_ToSub"), member.Id, "sub", subs < MaxSubs, RoleButton_Click));
            // For kick, the payload carries the nickname used in the confirmation and done texts;
            // transfer passes no payload.
            actions.Children.Add(CreateActionButton(Loc.T("Team_Manage_Kick"), member.Id, member.Nickname ?? "", true, KickButton_Click));
            actions.Children.Add(CreateActionButton(Loc.T("Team_Manage_Transfer"), member.Id, null!, true, TransferButton_Click));
            Grid.SetColumn(actions, 1);
            grid.Children.Add(actions);
        }

        return new Microsoft.UI.Xaml.Controls.Border
        {
            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(20, 255, 255, 255)),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            Child = grid
        };
    }

    private static Microsoft.UI.Xaml.Controls.Button CreateActionButton(string label, string playerId, string? payload, bool enabled,
        RoutedEventHandler handler)
    {
        // The button is also disabled when the member has no id. The Tag record is what each click
        // handler pattern-matches on.
        var button = new Microsoft.UI.Xaml.Controls.Button
        {
            Content = new TextBlock { Text = label },
            Tag = new MemberActionTag(playerId, payload),
            IsEnabled = enabled && !string.IsNullOrWhiteSpace(playerId)
        };
        button.Click += handler;
        return button;
    }

    // ── 保存与 Logo ───────────────────────────────────────────────────────

    private async void PickLogo_Click(object sender, RoutedEventArgs e)
    {
        // Picking only stages the file; the upload happens when the form is saved.
        var path = await PickImageAsync();
        if (path is null) return;
        _pendingLogoPath = path;
        LogoHintText.Text = System.IO.Path.GetFileName(path);
        // If the preview cannot load, the path stays pending and is still uploaded on save.
        try { LogoPreview.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path)); }
        catch { /* 预览失败不影响保存 */ }
    }

    private async Task<string?> PickImageAsync()
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        // In a desktop WinUI app the picker must be tied to a window handle before it can be
        // shown.
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(MainWindow.Instance);
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
        picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".webp");
        var file = await picker.PickSingleFileAsync();
        // Null when the user cancels the picker.
        return file?.Path;
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        if (_busy || string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(_token)) return;

        // The validator returns an error message, or null when the fields are acceptable.
        var validation = TeamFormValidator.Validate(NameBox.Text, TagBox.Text, ContactBox.Text);
        if (validation is not null)
        {
            ShowError(validation);
            return;
        }

        SetBusy(true);
        ClearMessages();
        try
        {
            // With no new file, the current logo value, or an empty string, is sent unchanged.
            var logo = _logoUrl ?? "";
            if (!string.IsNullOrWhiteSpace(_pendingLogoPath))
            {
                // The upload runs before the update so its returned URL goes into the request. The
                // pending path is cleared straight away, so if the update then fails, a retry
                // reuses the uploaded URL instead of uploading again.
                logo = await _api.UploadImageAsync(_apiBaseUrl, _token, _pendingLogoPath);
                _pendingLogoPath = null;
                _logoUrl = logo;
            }

            var updated = await _api.UpdateTeamAsync(_apiBaseUrl, _token, _teamId, new PortalUpdateTeamRequestBody
            {
                Name = NameBox.Text.Trim(),
                Tag = TagBox.Text.Trim(),
                Logo = logo,
                Contact = ContactBox.Text.Trim()
            });
            // Rebinding from the server's response also resets the form to the trimmed, stored
            // values.
            BindTeam(updated);
            ShowMessage(Loc.T("Team_Manage_Saved"));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void RoleButton_Click(object sender, RoutedEventArgs e)
    {
        // Requires a tag with both a player id and a target role; anything else is ignored
        // silently.
        if (sender is not FrameworkElement { Tag: MemberActionTag member } ||
            string.IsNullOrWhiteSpace(member.PlayerId) ||
            string.IsNullOrWhiteSpace(member.Payload) ||
            string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(_token))
            return;

        SetBusy(true);
        ClearMessages();
        try
        {
            var updated = await _api.UpdateMemberRoleAsync(_apiBaseUrl, _token, _teamId, member.PlayerId, member.Payload);
            BindTeam(updated);
            ShowMessage(Loc.T("Team_Manage_RoleUpdated"));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void KickButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: MemberActionTag { PlayerId: { } playerId } tag } ||
            string.IsNullOrWhiteSpace(playerId) ||
            string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(_token))
            return;

        var name = tag.Payload ?? Loc.T("Home_Team_Unknown");
        // Nothing is sent unless the user confirms.
        if (!await ConfirmAsync(Loc.Tf("Team_Manage_Kick_Confirm", name)))
            return;

        SetBusy(true);
        ClearMessages();
        try
        {
            await _api.KickMemberAsync(_apiBaseUrl, _token, _teamId, playerId);
            // The kick call returns no team, so the page reloads. LoadAsync manages the busy state
            // itself, and the success message is shown after the reload.
            await LoadAsync();
            ShowMessage(Loc.Tf("Team_Manage_Kick_Done", name));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void TransferButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: MemberActionTag { PlayerId: { } playerId } } ||
            string.IsNullOrWhiteSpace(playerId) ||
            string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(_token))
            return;

        if (!await ConfirmAsync(Loc.T("Team_Manage_Transfer_Confirm")))
            return;

        SetBusy(true);
        ClearMessages();
        try
        {
            await _api.TransferCaptainAsync(_apiBaseUrl, _token, _teamId, playerId);
            // Refreshes the cached profile so the user is no longer treated as captain on other
            // pages.
            await AppState.PortalAuthService.RefreshProfileAsync();
            // 不能再管理队伍：跳转回车队详情
            ShowMessage(Loc.T("Team_Manage_Transfer_Done"));
            // There is no finally block here: on success the page navigates away while still busy,
            // and only the failure path clears the busy state.
            AppNavigation.NavigateToTeam(_teamId);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            SetBusy(false);
        }
    }

    private async void DissolveButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_teamId) || string.IsNullOrWhiteSpace(_token)) return;

        if (!await ConfirmAsync(Loc.T("Team_Manage_Dissolve_Confirm")))
            return;

        SetBusy(true);
        ClearMessages();
        try
        {
            await _api.DissolveTeamAsync(_apiBaseUrl, _token, _teamId);
            await AppState.PortalAuthService.RefreshProfileAsync();
            // The result goes to the app-wide status bar because this page is left immediately
            // afterwards.
            AppState.ShowStatus(Loc.T("Team_Manage_Dissolve_Done"), InfoBarSeverity.Success);
            AppNavigation.NavigateToTeams();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            SetBusy(false);
        }
    }

    private async Task<bool> ConfirmAsync(string message)
    {
        // Shared confirmation dialog with the Close button as default, shown in this page's
        // XamlRoot; callers act only when it returns true.
        return await DialogService.ConfirmAsync(
            Loc.T("Team_Manage_ConfirmTitle"),
            message,
            cancelText: null,
            defaultButton: DialogService.ConfirmDefault.Close,
            xamlRoot: XamlRoot);
    }

    // ── UI 状态 ───────────────────────────────────────────────────────────

    private void SetBusy(bool busy)
    {
        _busy = busy;
        LoadingRing.IsActive = busy;
        LoadingRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // Only Save and Dissolve are disabled here; member row buttons keep the enabled state set
        // when they were built.
        SaveButton.IsEnabled = !busy;
        DissolveButton.IsEnabled = !busy;
    }

    private void ShowMessage(string text)
    {
        // ShowMessage and ShowError each hide the other text, so at most one status line is
        // visible.
        MessageText.Text = text;
        MessageText.Visibility = Visibility.Visible;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private void ShowError(string text)
    {
        ErrorText.Text = text;
        ErrorText.Visibility = Visibility.Visible;
        MessageText.Visibility = Visibility.Collapsed;
    }

    private void ClearMessages()
    {
        MessageText.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => AppNavigation.GoBack();

    /// <summary>
    /// Carried in each member button's Tag: the target player's id plus a role or nickname,
    /// depending on the action.
    /// </summary>
    private sealed record MemberActionTag(string PlayerId, string? Payload);
}
