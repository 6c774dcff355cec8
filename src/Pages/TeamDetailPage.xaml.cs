/*
 * Shows one team's public detail page. A non-blank string team id passed on navigation starts
 * LoadAsync, which fetches the public team and, for that team's captain, also fetches the invite
 * password. LoadAsync then posts BindTeam, or the empty state, to the UI thread through the page's
 * dispatcher queue. BindTeam fills the header, member buttons, honors list and the
 * join/manage/invite controls. The stored team id is reused by the join and manage handlers. While
 * the page is loaded, language changes re-raise the Strings property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using WinUIColors = Windows.UI.Color;

namespace OpenSteam.Pages;

public sealed partial class TeamDetailPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured when the page is constructed, so work queued here runs on the thread that created
    /// the page; every UI update after an await goes through it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();
    /// <summary>
    /// Set only in OnNavigatedTo when the parameter is a non-blank string; the join and manage
    /// handlers do nothing while it is null or blank.
    /// </summary>
    private string? _teamId;

    public TeamDetailPage()
    {
        InitializeComponent();
        // The page listens to the language event only while it is in the visual tree, and the
        // handler is detached on unload.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raising PropertyChanged with this name makes bindings read the current localized strings
    /// again.
    /// </summary>
    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// A parameter that is not a string, or is blank, shows the empty state without calling the
    /// API.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is not string teamId || string.IsNullOrWhiteSpace(teamId))
        {
            ShowEmpty();
            return;
        }

        _teamId = teamId;
        await LoadAsync(teamId);
    }

    private void OnLanguageChanged()
    {
        // The notification is posted through the dispatcher queue so it runs on the UI thread,
        // whichever thread raised the language event.
        _dispatcherQueue.TryEnqueue(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings))));
    }

    private async Task LoadAsync(string teamId)
    {
        // Every optional section is hidden before fetching, so a reload never shows stale buttons
        // or an old invite code while loading.
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentPanel.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;
        JoinTeamButton.Visibility = Visibility.Collapsed;
        ManageTeamButton.Visibility = Visibility.Collapsed;
        InvitePanel.Visibility = Visibility.Collapsed;

        try
        {
            var settings = AppState.SettingsService.Load();
            var apiBaseUrl = settings.JalvavoApiBaseUrl;
            var team = await _api.GetPublicTeamAsync(apiBaseUrl, teamId);
            string? invitePassword = null;
            var currentUser = AppState.PortalAuthService.CurrentUser;
            var token = settings.JalvavoPortalToken?.Trim();
            // The managed-team call is made only when the user is a captain, their team id matches
            // this id ignoring case, and the trimmed token is not blank. Its failure is logged and
            // swallowed, so the public detail still shows without an invite code.
            if (currentUser?.IsCaptain == true
                && string.Equals(currentUser.TeamId, teamId, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(token))
            {
                try
                {
                    invitePassword = (await _api.GetManagedTeamAsync(apiBaseUrl, token, teamId)).InvitePassword;
                }
                catch (Exception ex)
                {
                    AppLog.Error("加载战队邀请码失败。", ex);
                }
            }

            // BindTeam runs later on the UI thread with the values captured here.
            _dispatcherQueue.TryEnqueue(() => BindTeam(team, apiBaseUrl, invitePassword));
        }
        catch (Exception ex)
        {
            AppLog.Error("加载战队详情失败。", ex);
            // A failure in loading settings or the public team replaces the content with the empty
            // text.
            _dispatcherQueue.TryEnqueue(ShowEmpty);
        }
        finally
        {
            // This is queued after the bind or empty-state call, so the ring is hidden once the
            // content has been set.
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Visibility.Collapsed;
            });
        }
    }

    private void BindTeam(PortalTeamDetail team, string? apiBaseUrl, string? invitePassword)
    {
        TeamLogo.Source = PortalMatchPresenter.CreateImage(PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, team.Logo), 96);
        // Tag and name fall back to each other, then to the unknown-team text when the helper
        // returns null; a blank contact shows the no-contact text.
        TeamTag.Text = PortalMatchPresenter.FirstNonEmpty(team.Tag, team.Name) ?? Loc.T("Home_Team_Unknown");
        TeamName.Text = PortalMatchPresenter.FirstNonEmpty(team.Name, team.Tag) ?? Loc.T("Home_Team_Unknown");
        TeamMeta.Text = Loc.Tf(
            "Detail_Team_Record_Format",
            team.Wins,
            team.Losses,
            team.Points,
            string.IsNullOrWhiteSpace(team.Contact) ? Loc.T("Detail_Contact_None") : team.Contact!);

        // Old rows are cleared so a second bind does not duplicate members; a null member list
        // leaves the host empty.
        MembersHost.Children.Clear();
        foreach (var member in team.Members ?? [])
        {
            MembersHost.Children.Add(CreateMemberRow(member, apiBaseUrl));
        }

        // For example, Season "S3" with Title "Cup" gives "S3 · Cup". A blank season gives just
        // the title, and a blank title uses the fallback honor text. The reward line is hidden
        // when the reward is blank.
        var honors = (team.Honors ?? [])
            .Select(h =>
            {
                var parts = new List<string>();
                if (!string.IsNullOrWhiteSpace(h.Season))
                {
                    parts.Add(h.Season);
                }

                parts.Add(string.IsNullOrWhiteSpace(h.Title) ? Loc.T("Detail_Player_HonorFallback") : h.Title);
                var reward = !string.IsNullOrWhiteSpace(h.Reward);
                return new TeamHonorItem
                {
                    TitleLine = string.Join(" · ", parts),
                    RewardText = h.Reward ?? "",
                    RewardVisibility = reward ? Visibility.Visible : Visibility.Collapsed,
                };
            })
            .ToList();

        HonorsList.ItemsSource = honors;
        // Exactly one of the empty text and the list is visible.
        HonorsEmptyText.Visibility = honors.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        HonorsList.Visibility = honors.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        var currentUser = AppState.PortalAuthService.CurrentUser;
        // Join is offered to anyone who is signed out or has no team, whichever team is being
        // viewed.
        var noTeam = currentUser is null || string.IsNullOrWhiteSpace(currentUser.TeamId);
        JoinTeamButton.Visibility = noTeam ? Visibility.Visible : Visibility.Collapsed;

        // This compares against the id in the response, while LoadAsync compared against the
        // navigation id.
        var isCaptainOfTeam = currentUser?.IsCaptain == true
            && string.Equals(currentUser.TeamId, team.Id, StringComparison.OrdinalIgnoreCase);
        ManageTeamButton.Visibility = isCaptainOfTeam ? Visibility.Visible : Visibility.Collapsed;

        if (!string.IsNullOrWhiteSpace(invitePassword))
        {
            InvitePasswordText.Text = invitePassword;
            InvitePanel.Visibility = Visibility.Visible;
        }
        else
        {
            InvitePanel.Visibility = Visibility.Collapsed;
        }

        ContentPanel.Visibility = Visibility.Visible;
        EmptyText.Visibility = Visibility.Collapsed;
    }

    private Border CreateMemberRow(PortalPlayerSummary member, string? apiBaseUrl)
    {
        // There are three columns: a fixed-size avatar, text that takes the remaining width, and
        // the role label at its natural width.
        var row = new Grid { ColumnSpacing = 12, Padding = new Thickness(0, 4, 0, 4) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // A translucent black 40×40 rounded frame sits behind the avatar, so an empty or loading
        // image still shows a placeholder square.
        var avatarFrame = new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(6),
            Background = new SolidColorBrush(WinUIColors.FromArgb(0x33, 0, 0, 0)),
            Child = new Image
            {
                Source = PortalMatchPresenter.CreateImage(PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, member.Avatar), 96),
                Stretch = Stretch.UniformToFill,
            },
        };
        row.Children.Add(avatarFrame);

        var textColumn = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        textColumn.Children.Add(new TextBlock
        {
            Text = member.Nickname ?? Loc.T("Home_Team_Unknown"),
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(WinUIColors.FromArgb(0xFF, 0xFF, 0xFF, 0xFF)),
        });
        // The subtitle shows the position label when the position is non-empty, then the role
        // text, then an empty string.
        textColumn.Children.Add(new TextBlock
        {
            Text = PortalMatchPresenter.FirstNonEmpty(
                member.Position is { Length: > 0 } pos ? PlayerPositionHelper.Label(pos) : null,
                PortalDetailPresenter.RoleText(member.Role)) ?? "",
            FontSize = 12,
            Foreground = new SolidColorBrush(WinUIColors.FromArgb(0xB3, 0xFF, 0xFF, 0xFF)),
        });
        Grid.SetColumn(textColumn, 1);
        row.Children.Add(textColumn);

        var roleText = new TextBlock
        {
            Text = PortalDetailPresenter.RoleText(member.Role),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(WinUIColors.FromArgb(0xFF, 0x3E, 0xCF, 0x8E)),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(roleText, 2);
        row.Children.Add(roleText);

        // The whole row is the button's content. Tag carries the member id for Member_Click, and
        // the button is disabled when the id is blank.
        var button = new Button
        {
            Content = row,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Background = new SolidColorBrush(WinUIColors.FromArgb(0x14, 0xFF, 0xFF, 0xFF)),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 8, 10, 8),
            Tag = member.Id,
            IsEnabled = !string.IsNullOrWhiteSpace(member.Id),
        };
        button.Click += Member_Click;
        return new Border { Child = button };
    }

    private void Member_Click(object sender, RoutedEventArgs e)
    {
        // The id is checked again here because the handler reads it from the sender's Tag.
        if (sender is FrameworkElement fe && fe.Tag is string uid && !string.IsNullOrWhiteSpace(uid))
        {
            AppNavigation.NavigateToPlayer(uid);
        }
    }

    private void JoinTeamButton_Click(object sender, RoutedEventArgs e)
    {
        // No navigation happens when the page was opened without a valid id.
        if (!string.IsNullOrWhiteSpace(_teamId))
        {
            AppNavigation.NavigateToJoinTeam(_teamId);
        }
    }

    private void ManageTeamButton_Click(object sender, RoutedEventArgs e)
    {
        // Same guard as the join button: no navigation without a stored team id.
        if (!string.IsNullOrWhiteSpace(_teamId))
        {
            AppNavigation.NavigateToTeamManage(_teamId);
        }
    }

    /// <summary>
    /// Only the content and empty text are toggled here; the buttons stay as LoadAsync collapsed
    /// them, and the ring is handled by LoadAsync's finally block.
    /// </summary>
    private void ShowEmpty()
    {
        ContentPanel.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Visible;
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        AppNavigation.GoBack();
    }
}
