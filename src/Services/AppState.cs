/*
 * Holds process-wide state shared between the login page and the main window. This covers a
 * cached-account refresh signal, a status-bar delegate, a busy flag paired with a cancellable
 * operation token, the loaded account history, and service instances. Changes are announced
 * through static events. The UI hooks are delegate and page properties that the main window or
 * pages assign. Each service property is created once, when AppState is first used, and the same
 * instance is returned on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.UI.Xaml.Controls;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Pages;
using OpenSteam.Services.Integrity;

namespace OpenSteam.Services;

/// <summary>
/// 应用级共享状态：登录页↔主窗口旁路、全局忙碌/状态条、账号历史、各运行服务单例。
/// 这些本质都是应用单例，以静态通知 + 事件给全应用共享。
/// </summary>
internal static class AppState
{
    /// <summary>账号缓存被编辑/增删时通知登录页自动刷新下拉列表。</summary>
    public static event Action? CachedLoginAccountsRefreshed;

    public static void NotifyCachedLoginAccountsRefreshed()
    {
        CachedLoginAccountsRefreshed?.Invoke();
    }

    /// <summary>
    /// 当前登录页实例。切历史账号时，主窗口靠它把登录页预填上去再切过去，
    /// 就不会从一个输入框瞬跳到另一个输入框。
    /// </summary>
    public static LoginPage? LoginPage { get; set; }

    /// <summary>由 MainWindow 注册：把一条状态消息渲染到全局状态栏。</summary>
    public static Action<string, InfoBarSeverity>? StatusReporter { get; set; }

    /// <summary>
    /// This does nothing until a reporter has been registered, so messages sent before the main
    /// window is set up are dropped.
    /// </summary>
    public static void ShowStatus(string message, InfoBarSeverity severity = InfoBarSeverity.Informational) => StatusReporter?.Invoke(message, severity);

    // 全局忙碌状态（登录/切账号时锁住侧栏和内容，期间可取消）
    public static bool IsBusy { get; private set; }

    public static event Action<bool>? BusyChanged;

    public static void SetBusy(bool isBusy)
    {
        // BusyChanged fires only on a real transition, so repeated SetBusy(true) calls do not
        // re-notify subscribers.
        if (IsBusy == isBusy) return;
        IsBusy = isBusy;
        BusyChanged?.Invoke(isBusy);
    }

    private static CancellationTokenSource? _busyCts;

    /// <summary>开始一次可取消的忙碌操作；返回的 token 供异步流程监听取消。</summary>
    public static CancellationToken BeginBusyOperation()
    {
        // Any previous source is disposed and replaced, so only the newest operation's token can
        // be cancelled through CancelBusyOperation.
        _busyCts?.Dispose();
        _busyCts = new CancellationTokenSource();
        SetBusy(true);
        return _busyCts.Token;
    }

    /// <summary>只有空闲时才开始一次可取消的忙碌操作。</summary>
    public static bool TryBeginBusyOperation(out CancellationToken cancellationToken)
    {
        if (IsBusy)
        {
            // When busy, the returned default token never signals cancellation, and the caller
            // must check the false result.
            cancellationToken = default;
            return false;
        }

        cancellationToken = BeginBusyOperation();
        return true;
    }

    /// <summary>
    /// With no operation active, this call has no effect.
    /// </summary>
    public static void CancelBusyOperation() => _busyCts?.Cancel();

    public static void EndBusyOperation()
    {
        // The busy flag is cleared before the source is disposed and dropped.
        SetBusy(false);
        _busyCts?.Dispose();
        _busyCts = null;
    }

    // 历史账号
    public static IReadOnlyList<SteamAccountHistoryItem> HistoryAccounts { get; private set; } = Array.Empty<SteamAccountHistoryItem>();

    public static string? PendingHistorySelection { get; set; }

    public static event Action<string?>? HistoryChanged;

    public static void ReloadHistory(string? selectSteamId = null)
    {
        try
        {
            HistoryAccounts = AccountHistoryService.Load();
        }
        catch (Exception ex)
        {
            // A failed load leaves an empty list rather than a stale one and shows a warning, so
            // HistoryAccounts is never null.
            HistoryAccounts = Array.Empty<SteamAccountHistoryItem>();
            ShowStatus(Loc.Tf("AppState_HistoryLoadFailed_Format", ex.Message), InfoBarSeverity.Warning);
        }

        // A blank id leaves any earlier pending selection untouched.
        if (!string.IsNullOrWhiteSpace(selectSteamId))
        {
            PendingHistorySelection = selectSteamId;
        }

        // The event is raised even after a failed load, carrying the requested id, which may be
        // null.
        HistoryChanged?.Invoke(selectSteamId);
    }

    /// <summary>
    /// Matching ignores case, a blank id returns null, and the first entry wins if ids repeat.
    /// </summary>
    public static SteamAccountHistoryItem? FindHistoryAccount(string? steamId) =>
        string.IsNullOrWhiteSpace(steamId)
            ? null
            : HistoryAccounts.FirstOrDefault(item => string.Equals(item.SteamId, steamId, StringComparison.OrdinalIgnoreCase));

    // 服务单例（无状态/空闲安全，按需创建；自动登录与登录页共用同一实例）
    public static SteamLoginService LoginService { get; } = new();

    public static JwtTokenService JwtTokenService { get; } = new();

    public static SteamTokenOnlineValidationService TokenOnlineValidationService { get; } = new();

    public static AccountHistoryService AccountHistoryService { get; } = new();

    public static SteamCredentialsAuthService CredentialsAuthService { get; } = new();

    public static SteamQrAuthService QrAuthService { get; } = new();

    public static SettingsService SettingsService { get; } = new();

    // 房间直播拉流控制器。
    public static TrtcStreamCoordinator TrtcStream { get; } = new();

    // 门户统一鉴权服务。
    public static PortalAuthService PortalAuthService { get; } = new();

    // 在线验证完整度探针共享入口（ViewModel 用）
    public static IntegrityProbeCoordinator IntegrityProbe { get; } = new();
}
