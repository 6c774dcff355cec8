/*
 * Shows one player's profile page. Navigation supplies a player id, and LoadAsync fetches the
 * profile through the portal API client using the base URL from saved settings. BindPlayer then
 * fills the header, the meta line, the badges, the team button, the honor cards and the stat chip
 * lists. The fetched profile and its team id are kept in fields, so a language change can rebind
 * the same data and the team button can navigate later. Work after the await is posted through the
 * DispatcherQueue captured at construction. Honor cards are built in code, and each can carry a
 * tournament link whose id sits in its Tag.
 */
using System;

using System.ComponentModel;

using System.Collections.Generic;

using System.Linq;

using System.Threading.Tasks;

using Microsoft.UI;

using Microsoft.UI.Dispatching;

using Microsoft.UI.Xaml;

using Microsoft.UI.Xaml.Controls;

using Microsoft.UI.Xaml.Media;

using Microsoft.UI.Xaml.Media.Imaging;

using Microsoft.UI.Xaml.Navigation;

using OpenSteam.Localization;

using OpenSteam.Models;

using OpenSteam.Services;



namespace OpenSteam.Pages;



public sealed partial class PlayerDetailPage : Page, INotifyPropertyChanged

{

    private string? _teamId;

    private PortalPlayerProfile? _profile;

    /// <summary>
    /// Captured in the constructor, so this is the queue of the thread that created the page.
    /// LoadAsync and OnLanguageChanged post their UI updates through it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();

    private readonly JalvavoPortalApiClient _api = new();



    public PlayerDetailPage()

    {

        InitializeComponent();

        // Subscribing on Loaded and removing on Unloaded means the static LanguageChanged event
        // holds this handler only while the page is in the visual tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;

    }



    public event PropertyChangedEventHandler? PropertyChanged;



    /// <summary>
    /// Bindings read text through this property, so raising PropertyChanged for it makes them
    /// re-read the strings after a language switch.
    /// </summary>
    internal LocalizedStrings Strings => Loc.Strings;



    protected override async void OnNavigatedTo(NavigationEventArgs e)

    {

        base.OnNavigatedTo(e);



        // A missing, non-string or blank parameter shows the empty state without calling the API.
        if (e.Parameter is not string playerId || string.IsNullOrWhiteSpace(playerId))

        {

            ShowEmpty();

            return;

        }



        await LoadAsync(playerId);

    }



    private void OnLanguageChanged()

    {

        _dispatcherQueue.TryEnqueue(() =>

        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));



            // Before the first successful load there is nothing to rebind. BindPlayer is rerun
            // because it sets text through Loc.T, which bindings do not refresh. Settings are
            // loaded again here rather than cached.
            if (_profile is not null)

            {

                BindPlayer(_profile, AppState.SettingsService.Load().JalvavoApiBaseUrl);

            }

        });

    }



    private async Task LoadAsync(string playerId)

    {

        // The spinner is shown and both the content and the empty text are hidden before the
        // request starts.
        LoadingRing.IsActive = true;

        LoadingRing.Visibility = Visibility.Visible;

        ContentPanel.Visibility = Visibility.Collapsed;

        EmptyText.Visibility = Visibility.Collapsed;



        try

        {

            var settings = AppState.SettingsService.Load();

            var profile = await _api.GetPublicPlayerAsync(settings.JalvavoApiBaseUrl, playerId);



            _dispatcherQueue.TryEnqueue(() =>

            {

                // The profile is stored only after a successful fetch. On failure the field keeps
                // whatever it held before.
                _profile = profile;

                BindPlayer(profile, settings.JalvavoApiBaseUrl);

            });

        }

        catch (Exception ex)

        {

            AppLog.Error("加载选手详情失败。", ex);

            // Any exception from settings or the API ends in the empty state after it is logged.
            _dispatcherQueue.TryEnqueue(ShowEmpty);

        }

        finally

        {

            // The finally block runs on both paths and is queued after the bind or ShowEmpty work,
            // so the spinner is hidden once the outcome is shown.
            _dispatcherQueue.TryEnqueue(() =>

            {

                LoadingRing.IsActive = false;

                LoadingRing.Visibility = Visibility.Collapsed;

            });

        }

    }



    private void BindPlayer(PortalPlayerProfile profile, string apiBaseUrl)

    {

        // Saved so TeamButton_Click can navigate without the profile.
        _teamId = profile.TeamId;

        AvatarImage.Source = PortalMatchPresenter.CreateImage(

            PortalMatchPresenter.ResolveMediaUrl(apiBaseUrl, profile.Avatar),

            96);



        NicknameText.Text = string.IsNullOrWhiteSpace(profile.Nickname)

            ? Loc.T("Home_Team_Unknown")

            : profile.Nickname;



        string roleText = PortalDetailPresenter.RoleText(profile.Role);

        string positionText = PlayerPositionHelper.Label(profile.Position);

        // The team tag is preferred, and the team name is used when the tag is blank.
        string teamText = PortalMatchPresenter.FirstNonEmpty(new[] { profile.TeamTag, profile.TeamName });

        // Joins the team (or the free-agent label), position and role, then drops blank parts. For
        // example, team "ABC", an empty position and role "Captain" give "ABC · Captain".
        MetaText.Text = string.Join(" · ", new[]

        {

            string.IsNullOrWhiteSpace(teamText) ? Loc.T("Detail_Player_FreeAgent") : teamText,

            string.IsNullOrWhiteSpace(positionText) ? null : positionText,

            roleText

        }.Where(s => !string.IsNullOrWhiteSpace(s)));



        // Two decimals, so a rating of 1.2 shows as "Rating 1.20". These badge prefixes are fixed
        // text and do not go through Loc.
        RatingBadgeText.Text = $"Rating {profile.Rating:0.00}";

        MvpBadgeText.Text = $"MVP {profile.MatchMvp}";



        // The team button appears only when there is both an id to navigate to and a name to show.
        if (!string.IsNullOrWhiteSpace(profile.TeamId) && !string.IsNullOrWhiteSpace(teamText))

        {

            TeamLinkText.Text = Loc.Tf("Detail_Player_OpenTeam_Format", teamText);

            TeamButton.Visibility = Visibility.Visible;

        }

        else

        {

            TeamButton.Visibility = Visibility.Collapsed;

        }



        // A null honors list is treated as empty, so the "no honors" text appears.
        BindHonors(profile.Honors ?? new List<PortalPlayerHonor>());



        CareerStatsList.ItemsSource = PlayerProfilePresenter.BuildCareerChips(profile);

        MultiStatsList.ItemsSource = PlayerProfilePresenter.BuildMultiChips(profile);

        ClutchStatsList.ItemsSource = PlayerProfilePresenter.BuildClutchChips(profile);



        ContentPanel.Visibility = Visibility.Visible;

        EmptyText.Visibility = Visibility.Collapsed;

    }



    private void BindHonors(IReadOnlyList<PortalPlayerHonor> honors)

    {

        // Cleared first so that a rebind after a language change does not duplicate cards.
        HonorsHost.Children.Clear();



        if (honors.Count == 0)

        {

            HonorsEmptyText.Visibility = Visibility.Visible;

            return;

        }



        HonorsEmptyText.Visibility = Visibility.Collapsed;



        foreach (var honor in honors)

        {

            HonorsHost.Children.Add(CreateHonorCard(honor));

        }

    }

/// <summary>
/// Builds one card: a top row with the source badge and an optional tournament link, a summary
/// line, and an optional reward line.
/// </summary>
private Border CreateHonorCard(PortalPlayerHonor honor)

    {

        var card = new Border

        {

            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(20, 255, 255, 255)),

            CornerRadius = new CornerRadius(12),

            Padding = new Thickness(12)

        };



        var content = new StackPanel

        {

            Spacing = 6

        };



        var topRow = new StackPanel

        {

            Orientation = Orientation.Horizontal,

            Spacing = 10

        };



        topRow.Children.Add(new Border

        {

            Background = new SolidColorBrush(Windows.UI.Color.FromArgb(34, 255, 255, 255)),

            CornerRadius = new CornerRadius(6),

            Padding = new Thickness(8, 3, 8, 3),

            Child = new TextBlock

            {

                Text = HonorSourceText(honor.Source),

                FontSize = 11,

                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(179, 255, 255, 255))

            }

        });



        if (!string.IsNullOrWhiteSpace(honor.TournamentId))

        {

            // The tournament id rides in Tag, so the single HonorTournament_Click handler serves
            // every card.
            var link = new HyperlinkButton

            {

                Content = Loc.T("Detail_Player_TournamentLink"),

                Tag = honor.TournamentId,

                Padding = new Thickness(0),

                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 77, 163, 255))

            };

            link.Click += HonorTournament_Click;

            topRow.Children.Add(link);

        }



        content.Children.Add(topRow);



        // The title slot is always present. For example, season "S3", a blank title and subtitle
        // "Finals" give "S3 · <fallback> · Finals".
        var summaryParts = new List<string>();



        if (!string.IsNullOrWhiteSpace(honor.Season))

        {

            summaryParts.Add(honor.Season);

        }



        summaryParts.Add(string.IsNullOrWhiteSpace(honor.Title)

            ? Loc.T("Detail_Player_HonorFallback")

            : honor.Title);



        if (!string.IsNullOrWhiteSpace(honor.Subtitle))

        {

            summaryParts.Add(honor.Subtitle);

        }



        content.Children.Add(new TextBlock

        {

            Text = string.Join(" · ", summaryParts),

            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,

            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 255, 255)),

            TextWrapping = TextWrapping.Wrap

        });



        // The reward is preferred and the remark is the fallback. If both are blank, the line is
        // omitted.
        var reward = !string.IsNullOrWhiteSpace(honor.Reward)

            ? honor.Reward

            : honor.Remark;



        if (!string.IsNullOrWhiteSpace(reward))

        {

            content.Children.Add(new TextBlock

            {

                Text = reward,

                FontSize = 12,

                Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(179, 255, 255, 255)),

                TextWrapping = TextWrapping.Wrap

            });

        }



        card.Child = content;

        return card;

    }



    /// <summary>
    /// Matching ignores case. Any other source, including null, gets the same fallback label used
    /// for an untitled honor.
    /// </summary>
    private static string HonorSourceText(string source)

    {

        if (string.Equals(source, "award", StringComparison.OrdinalIgnoreCase))

        {

            return Loc.T("Detail_Player_Honor_Award");

        }



        if (string.Equals(source, "prize", StringComparison.OrdinalIgnoreCase))

        {

            return Loc.T("Detail_Player_Honor_Prize");

        }



        return Loc.T("Detail_Player_HonorFallback");

    }



    /// <summary>
    /// Leaves the loading ring alone. LoadAsync's finally block hides it.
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



    private void TeamButton_Click(object sender, RoutedEventArgs e)

    {

        // _teamId stays null until a profile has been bound.
        if (!string.IsNullOrWhiteSpace(_teamId))

        {

            AppNavigation.NavigateToTeam(_teamId);

        }

    }



    private void HonorTournament_Click(object sender, RoutedEventArgs e)

    {

        // The pattern rejects senders without a string Tag, and blank ids are ignored.
        if (sender is FrameworkElement { Tag: string tournamentId } && !string.IsNullOrWhiteSpace(tournamentId))

        {

            AppNavigation.NavigateToTournament(tournamentId);

        }

    }

}
