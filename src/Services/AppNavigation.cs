/*
 * Provides static navigation helpers that route any page to the main window's content frame.
 * Detail destinations call Frame.Navigate directly with the id as the navigation parameter. They
 * silently do nothing when the id is blank or no frame exists yet. The top-level destinations
 * delegate to MainWindow.Instance methods and do nothing when there is no main window. Frame is
 * re-read from MainWindow.Instance on every access, so nothing is cached between calls.
 */
using Microsoft.UI.Xaml.Controls;
using OpenSteam.Pages;

namespace OpenSteam.Services;

/// <summary>
/// 跨页面/抽屉的导航入口。
///
/// 用法：任何 Page 都可以调 AppNavigation.NavigateToMatch(id)，
/// 这里统一对接到当前 Frame。UI 层不要直接调 Frame.Navigate。
/// 集中做一个静态导航面板，每个新跳转目标只加一个方法。
/// </summary>
internal static class AppNavigation
{
    /// <summary>当前主内容 Frame，拿不到时（还没起主窗口）返回 null。</summary>
    public static Frame? Frame => MainWindow.Instance?.MainContentFrame;

    /// <summary>下级页面里能不能返回。</summary>
    public static bool CanGoBack => Frame?.CanGoBack ?? false;

    /// <summary>返回上一个页面。</summary>
    public static void GoBack()
    {
        // With no window or an empty back stack, this call is a no-op rather than an error.
        if (Frame?.CanGoBack == true)
        {
            Frame.GoBack();
        }
    }

    public static void NavigateToMatch(string matchId)
    {
        // A null, empty or whitespace id, or a missing frame, ends the call quietly and nothing is
        // reported to the user.
        if (string.IsNullOrWhiteSpace(matchId) || Frame is null)
        {
            return;
        }

        // The raw matchId becomes the navigation parameter for MatchDetailPage.
        Frame.Navigate(typeof(MatchDetailPage), matchId);
    }

    public static void NavigateToMatchBp(string matchId)
    {
        if (string.IsNullOrWhiteSpace(matchId) || Frame is null)
        {
            return;
        }

        // The same match id is used here, but it targets the BP page instead of the detail page.
        Frame.Navigate(typeof(MatchBpPage), matchId);
    }

    public static void NavigateToTeam(string teamId)
    {
        if (string.IsNullOrWhiteSpace(teamId) || Frame is null)
        {
            return;
        }

        // The team id is passed unchanged as the page parameter.
        Frame.Navigate(typeof(TeamDetailPage), teamId);
    }

    public static void NavigateToTournament(string tournamentId)
    {
        if (string.IsNullOrWhiteSpace(tournamentId) || Frame is null)
        {
            return;
        }

        Frame.Navigate(typeof(TournamentDetailPage), tournamentId);
    }

    public static void NavigateToPlayer(string playerId)
    {
        if (string.IsNullOrWhiteSpace(playerId) || Frame is null)
        {
            return;
        }

        Frame.Navigate(typeof(PlayerDetailPage), playerId);
    }

    /// <summary>
    /// 打开新闻资讯。带 articleId 就直接进详情，否则进列表。
    /// </summary>
    public static void NavigateToNews(string? articleId = null)
    {
        // Unlike the other MainWindow-delegated helpers, this one also requires a frame, so the
        // list route below is skipped when the frame is missing.
        if (Frame is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(articleId))
        {
            // A blank id means the list view, which is routed through MainWindow rather than
            // pushed onto the frame directly.
            MainWindow.Instance?.NavigateToNews();
            return;
        }

        // A non-blank id goes straight to the detail page, with the id as the parameter.
        Frame.Navigate(typeof(NewsDetailPage), articleId);
    }

    /// <summary>打开数据中心（侧栏「选手数据」目的地）。</summary>
    public static void NavigateToDataCenter() => MainWindow.Instance?.NavigateToDataCenter();

    /// <summary>打开我在比赛的报名追踪（侧栏「战绩档案」目的地）。</summary>
    public static void NavigateToTournaments() => MainWindow.Instance?.NavigateToTournaments();

    /// <summary>打开赛程页（侧栏「赛程」目的地）。tournamentId 非空时自动切到那个赛事。</summary>
    public static void NavigateToSchedule(string? tournamentId = null) => MainWindow.Instance?.NavigateToSchedule(tournamentId);

    /// <summary>打开 Live 直播分析器（顶栏「直播分析」圆钮目的地）。</summary>
    public static void NavigateToLive() => MainWindow.Instance?.NavigateToLive();

    /// <summary>打开奖池播报台（赛事切换圆钮「奖池台」目的地）。tournamentId 带上就定位到对应赛事。</summary>
    public static void NavigateToPrizePool(string? tournamentId = null) => MainWindow.Instance?.NavigateToPrizePool(tournamentId);

    /// <summary>打开我的 Steam 页（侧栏账号区「我的档案」目的地）。</summary>
    public static void NavigateToMySteam() => MainWindow.Instance?.NavigateToMySteam();

    /// <summary>打开战队列表（数据中心「战队」分类的查看全部入口）。</summary>
    public static void NavigateToTeams() => MainWindow.Instance?.NavigateToTeams();

    /// <summary>打开选手列表（数据中心「选手」分类的查看全部入口）。</summary>
    public static void NavigateToPlayers() => MainWindow.Instance?.NavigateToPlayers();

    /// <summary>打开创建战队页。</summary>
    public static void NavigateToCreateTeam()
    {
        if (Frame is null)
        {
            return;
        }

        // This page takes no navigation parameter.
        Frame.Navigate(typeof(CreateTeamPage));
    }

    /// <summary>打开入队申请页（选手端）。</summary>
    public static void NavigateToJoinTeam(string teamId)
    {
        if (string.IsNullOrWhiteSpace(teamId) || Frame is null)
        {
            return;
        }

        // The team id tells the join page which team the request targets.
        Frame.Navigate(typeof(JoinTeamPage), teamId);
    }

    /// <summary>打开战队管理页（审核 / 踢人 / 改信息 / 解散）。</summary>
    public static void NavigateToTeamManage(string teamId)
    {
        if (string.IsNullOrWhiteSpace(teamId) || Frame is null)
        {
            return;
        }

        // The management page receives the team id the same way the detail page does.
        Frame.Navigate(typeof(TeamManagePage), teamId);
    }

    /// <summary>打开学生认证页。</summary>
    public static void NavigateToStudentVerify()
    {
        if (Frame is null)
        {
            return;
        }

        // This is a parameterless navigation, guarded only by the frame check.
        Frame.Navigate(typeof(StudentVerifyPage));
    }

    /// <summary>
    /// 打开报名页，交给主窗口处理。tournamentId 为空时由主窗口决定目标赛事。
    /// </summary>
    public static void NavigateToRegister(string? tournamentId = null) => MainWindow.Instance?.NavigateToRegister(tournamentId);
}
