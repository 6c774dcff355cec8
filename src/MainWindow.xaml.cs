/*
 * Hosts the main window: it sets up a custom title bar and a fixed starting size, then shows
 * either the portal sign-in frame or the navigation shell, depending on whether a saved session
 * can be restored. Nav selections and the NavigateTo methods all drive one content frame. Auth,
 * director unlock, busy and status events may arrive on any thread, so each handler re-posts
 * itself to the window's dispatcher queue before it touches controls. Status reports appear as a
 * fading InfoBar toast that a one-shot timer dismisses. Closing is intercepted so the window can
 * minimize, ask the user, or run an ordered shutdown that ends by killing the process tree.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using WinRT.Interop;
using OpenSteam.Pages;
using OpenSteam.Services;
using System.IO;
using System.Diagnostics;

namespace OpenSteam;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Assigned in the constructor and read by static code (BringExistingToFront,
    /// OnAppWindowChanged) that has no window reference of its own; it stays null until a window is
    /// constructed.
    /// </summary>
    public static MainWindow? Instance { get; private set; }
    /// <summary>
    /// Filled by ConfigureWindowSize during construction; while it is still zero,
    /// BringExistingToFront skips the native foreground call.
    /// </summary>
    private static nint s_hwnd;
    public static nint Hwnd => s_hwnd;
    /// <summary>
    /// One-shot timer bound to this window's dispatcher queue, so its Tick runs on the UI thread;
    /// ShowStatus stops and re-arms it for every message it shows.
    /// </summary>
    private readonly DispatcherQueueTimer _statusDismissTimer;
    /// <summary>
    /// Text and severity of the toast now on screen; they let ShowStatus recognise a repeat and
    /// skip the fade-in. DismissStatusToast clears the text so the next report counts as new.
    /// </summary>
    private string _lastStatusMessage = "";
    private InfoBarSeverity _lastStatusSeverity = InfoBarSeverity.Informational;
    private AppWindow? _appWindow;
    /// <summary>
    /// Once set, the Closing handler lets the close go through, and ForceClose returns without
    /// starting a second shutdown.
    /// </summary>
    private bool _forceClose;
    /// <summary>
    /// Guards against opening a second close dialog while the first is still awaited; later close
    /// requests are only cancelled.
    /// </summary>
    private bool _closePromptOpen;
    /// <summary>
    /// Ensures session restore runs on the first real activation only.
    /// </summary>
    private bool _authChecked;
    /// <summary>
    /// Raised around each programmatic SelectedItem assignment so
    /// RootNavigationView_SelectionChanged ignores it; the caller then navigates itself, which
    /// avoids a double navigation.
    /// </summary>
    private bool _suppressNavSelection;

    internal Microsoft.UI.Xaml.Controls.Frame MainContentFrame => ContentFrame;

    // 将已有主窗口还原并带到前台。
    public static void BringExistingToFront()
    {
        // With no window yet constructed there is nothing to show, so the call does nothing.
        var window = Instance;
        if (window is null)
        {
            return;
        }

        void Execute()
        {
            // A minimized window is restored first, so activation brings back a visible window
            // rather than a taskbar entry.
            if (window._appWindow?.Presenter is OverlappedPresenter op &&
                op.State == OverlappedPresenterState.Minimized)
                op.Restore();

            window.Activate();
            if (s_hwnd != nint.Zero)
            {
                SetForegroundWindow(s_hwnd);
            }
        }
        // Presenter and Activate calls must run on the window's thread, so calls from other
        // threads are queued; the TryEnqueue result is not checked.
        if (window.DispatcherQueue.HasThreadAccess)
        {
            Execute();
        }
        else
        {
            window.DispatcherQueue.TryEnqueue(() => Execute());
        }
    }

    public MainWindow()
    {
        // Set first so static callers can find the window even while the rest of construction is
        // still running.
        Instance = this;
        InitializeComponent();

        AppVersionText.Text = FormatAppVersion();

        // 显式关闭 Mica 等 SystemBackdrop，避免 Windows 默认继承的亚克力/磨砂效果
        // 让明亮主题下的卡片背景被半透明可见（"卡片被玻璃底纹淹没"的根因）。
        SystemBackdrop = null;

        ExtendsContentIntoTitleBar = true;
        SetTitleBar(AppTitleBar);
        // ConfigureCustomTitleBar also runs from ConfigureWindowSize before the title bar has a
        // XamlRoot, when the scale falls back to 1; running it again on Loaded recomputes the
        // padding with the real scale.
        AppTitleBar.Loaded += (_, _) =>
        {
            ConfigureCustomTitleBar();
            ApplyTitleBarIcon();
            UpdateTitleBarLayout();
        };
        AppTitleBar.SizeChanged += (_, _) => UpdateTitleBarLayout();
        // The saved theme string goes through ParseTheme, so any value other than "Light" or
        // "Dark" gives the system default.
        ApplyTheme(ParseTheme(AppState.SettingsService.Load().Theme));
        RefreshNavText();
        Localization.Loc.LanguageChanged += RefreshNavText;

        _statusDismissTimer = DispatcherQueue.CreateTimer();
        _statusDismissTimer.IsRepeating = false;
        _statusDismissTimer.Tick += (_, _) => DismissStatusToast();

        // Other code reports status through AppState.StatusReporter, which now lands in this
        // window's toast.
        AppState.StatusReporter = ShowStatus;
        AppState.BusyChanged += OnBusyChanged;

        // Must run before ApplyWindowIcon, because ApplyWindowIcon returns early while _appWindow
        // is still null.
        ConfigureWindowSize();
        ApplyWindowIcon();
        AppState.ReloadHistory(null);

        // Steam path resolution waits until the navigation view has loaded; the handler
        // unsubscribes itself, so it runs once.
        RootNavigationView.Loaded += OnRootNavigationViewLoaded;

        AppState.PortalAuthService.LoggedOut += OnPortalLoggedOut;
        AppState.PortalAuthService.Authenticated += OnPortalAuthenticated;
        DirectorUnlockService.UnlockChanged += OnDirectorUnlockChanged;
        // The auth check waits for the first activation, so the shell or the sign-in page is
        // chosen only after the window is on screen.
        Activated += OnMainWindowActivated;
    }

    private static string? ResolveAppIconPath()
    {
        // The first path that exists wins. Null means neither file exists, and ApplyWindowIcon
        // logs a warning and keeps the system icon.
        var candidates = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico"),
            Path.Combine(AppContext.BaseDirectory, "AppIcon.ico")
        };
        foreach (var path in candidates)
        {
            if (System.IO.File.Exists(path))
            {
                return path;
            }
        }
        return null;
    }

    // 标题栏小图标优先用 Logo.png（约 45×45 下 .ico 放大会糊），失败时回退 .ico
    private static string? ResolveTitleBarLogoPath()
    {
        // Checks the PNG in Assets, then beside the executable, then the two .ico locations. Null
        // leaves the title icon source unset.
        var candidates = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "Assets", "Logo.png"),
            Path.Combine(AppContext.BaseDirectory, "Logo.png"),
            Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico"),
            Path.Combine(AppContext.BaseDirectory, "AppIcon.ico")
        };
        foreach (var path in candidates)
        {
            if (System.IO.File.Exists(path))
            {
                return path;
            }
        }
        return null;
    }

    private void ApplyTitleBarIcon()
    {
        var path = ResolveTitleBarLogoPath();
        if (path is null)
        {
            return;
        }
        try
        {
            // Both candidates are absolute paths under BaseDirectory, so an absolute Uri works. A
            // load failure is only logged, and the title bar shows no icon.
            var uri = new Uri(path, UriKind.Absolute);
            AppTitleIcon.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(uri);
        }
        catch (Exception ex)
        {
            AppLog.Warn("加载标题栏图标失败：" + ex.Message);
        }
    }

    private void ApplyWindowIcon()
    {
        if (_appWindow is null)
        {
            return;
        }
        var iconPath = ResolveAppIconPath();
        if (iconPath is null)
        {
            AppLog.Warn("未找到 AppIcon.ico，任务栏将使用系统默认图标。");
            return;
        }
        try
        {
            // This sets the icon through AppWindow; SetWindowIcon, called from
            // ConfigureWindowSize, also sets it through Win32 messages, and both run.
            _appWindow.SetIcon(iconPath);
            AppLog.Info("已设置窗口图标：" + iconPath);
        }
        catch (Exception ex)
        {
            AppLog.Warn("设置窗口图标失败（" + iconPath + "）：" + ex.Message);
        }
    }

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);

    private async void OnMainWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        // Deactivation events are ignored, so only a real activation triggers the check.
        if (_authChecked || args.WindowActivationState == WindowActivationState.Deactivated)
        {
            return;
        }
        _authChecked = true;
        // Unsubscribes before the await, so activations during a slow restore cannot start a
        // second check.
        Activated -= OnMainWindowActivated;

        // Until this returns, this method shows neither the shell nor the sign-in page.
        var hadSession = await AppState.PortalAuthService.TryRestoreSessionAsync();
        if (hadSession)
        {
            ShowMainShell();
        }
        else
        {
            ShowPortalAuthPage();
        }
    }

    private void ShowPortalAuthPage()
    {
        RootNavigationView.Visibility = Visibility.Collapsed;
        AppTitleBar.Visibility = Visibility.Visible;
        PortalAuthFrame.Visibility = Visibility.Visible;
        // Navigates only when the frame is not already showing the sign-in page, so repeated calls
        // don't stack duplicate pages.
        if (PortalAuthFrame.Content is not PortalAuthPage)
        {
            PortalAuthFrame.Navigate(typeof(PortalAuthPage));
        }
    }

    private void ShowMainShell()
    {
        PortalAuthFrame.Visibility = Visibility.Collapsed;
        AppTitleBar.Visibility = Visibility.Visible;
        RootNavigationView.Visibility = Visibility.Visible;
        RefreshDirectorNavVisibility();

        // Started every time the shell is shown; OnPortalLoggedOut stops it again.
        AppState.IntegrityProbe.Start();

        // Home is selected silently here because the frame is navigated just below.
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = HomeNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not HomePage)
        {
            ContentFrame.Navigate(typeof(HomePage));
        }
    }

    private void OnDirectorUnlockChanged()
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            // UnlockChanged may fire off the UI thread, so the handler queues itself and returns.
            DispatcherQueue.TryEnqueue(OnDirectorUnlockChanged);
            return;
        }
        RefreshDirectorNavVisibility();
        // If the director feature becomes locked while its page is open, the user is moved to Home
        // instead of staying on the page.
        if (!DirectorUnlockService.IsUnlocked() && ContentFrame.Content is DirectorAssistantPage)
        {
            NavigateAwayFromDirector();
        }
    }

    internal void RefreshDirectorNavVisibility()
    {
        DirectorNavItem.Visibility = DirectorUnlockService.IsUnlocked()
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    internal void NavigateAwayFromDirector()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = HomeNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not HomePage)
        {
            ContentFrame.Navigate(typeof(HomePage));
        }
    }

    /// <summary>
    /// Marks the profile item as selected while the frame shows MySteamPage, which has no tag of
    /// its own in the selection switch.
    /// </summary>
    internal void NavigateToMySteam()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = ProfileNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not MySteamPage)
        {
            ContentFrame.Navigate(typeof(MySteamPage));
        }
    }

    internal void NavigateToDataCenter()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = DataNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not DataCenterPage)
        {
            ContentFrame.Navigate(typeof(DataCenterPage));
        }
    }

    internal void NavigateToTournaments()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = TournamentsNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not TournamentsPage)
        {
            ContentFrame.Navigate(typeof(TournamentsPage));
        }
    }

    internal void NavigateToSchedule(string? tournamentId = null)
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = ScheduleNavItem;
        _suppressNavSelection = false;
        // Unlike the type-checked navigations, this one always navigates, so a new tournamentId
        // (or null) reaches the page as the navigation parameter even when SchedulePage is already
        // open. The same holds for the prize pool and register methods.
        ContentFrame.Navigate(typeof(SchedulePage), tournamentId);
    }

    internal void NavigateToLive()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = LiveNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not LivePage)
        {
            ContentFrame.Navigate(typeof(LivePage));
        }
    }

    internal void NavigateToPrizePool(string? tournamentId = null)
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = PrizeNavItem;
        _suppressNavSelection = false;
        ContentFrame.Navigate(typeof(PrizePoolPage), tournamentId);
    }

    internal void NavigateToNews()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = NewsNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not NewsPage)
        {
            ContentFrame.Navigate(typeof(NewsPage));
        }
    }

    internal void NavigateToTeams()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = TeamsNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not TeamsPage)
        {
            ContentFrame.Navigate(typeof(TeamsPage));
        }
    }

    internal void NavigateToPlayers()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = PlayersNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not PlayersPage)
        {
            ContentFrame.Navigate(typeof(PlayersPage));
        }
    }

    internal void NavigateToRegister(string? tournamentId = null)
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = RegisterNavItem;
        _suppressNavSelection = false;
        ContentFrame.Navigate(typeof(RegisterPage), tournamentId);
    }

    internal void NavigateToProfile()
    {
        _suppressNavSelection = true;
        RootNavigationView.SelectedItem = ProfileNavItem;
        _suppressNavSelection = false;
        if (ContentFrame.Content is not ProfilePage)
        {
            ContentFrame.Navigate(typeof(ProfilePage));
        }
    }

    private void OnPortalAuthenticated()
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            // Authenticated may be raised off the UI thread; the shell is switched in only on the
            // dispatcher.
            DispatcherQueue.TryEnqueue(OnPortalAuthenticated);
            return;
        }
        ShowMainShell();
    }

    private void OnPortalLoggedOut()
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(OnPortalLoggedOut);
            return;
        }
        // Clearing both frames drops the old pages. PortalAuthFrame then has no content, so
        // ShowPortalAuthPage's type check fails and it navigates a fresh sign-in page.
        ContentFrame.Content = null;
        PortalAuthFrame.Content = null;

        // 登出后停止探活计时器；重新登录进 ShowMainShell 时再 Start。
        AppState.IntegrityProbe.Stop();
        ShowPortalAuthPage();
    }

    /// <summary>
    /// Unsubscribes first so later reloads of the view don't resolve the path again; failures are
    /// logged only, and the user sees no message.
    /// </summary>
    private async void OnRootNavigationViewLoaded(object sender, RoutedEventArgs e)
    {
        RootNavigationView.Loaded -= OnRootNavigationViewLoaded;
        try
        {
            await SteamPathCoordinator.EnsureResolvedAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error("启动时解析 Steam 安装路径失败。", ex);
        }
    }

    /// <summary>
    /// May be called from any thread. The text is normalized first, and an empty result leaves the
    /// current toast as it is. A repeat of the open toast, with the same text and severity, skips
    /// the fade but still restarts the dismiss timer. For example, two identical warnings reported
    /// one after the other keep the toast up for one full delay after the second.
    /// </summary>
    public void ShowStatus(string message, InfoBarSeverity severity)
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(() => ShowStatus(message, severity));
            return;
        }
        var normalized = OpenSteam.Services.StatusToastService.NormalizeMessage(message);
        if (string.IsNullOrEmpty(normalized))
        {
            return;
        }
        var sameMessage = StatusInfoBar.IsOpen
                          && string.Equals(_lastStatusMessage, normalized, StringComparison.Ordinal)
                          && _lastStatusSeverity == severity;
        _lastStatusMessage = normalized;
        _lastStatusSeverity = severity;
        // The host takes pointer input only while a toast shows; DismissStatusToast turns this off
        // so the empty host does not block clicks beneath it.
        StatusToastHost.IsHitTestVisible = true;
        StatusInfoBar.Visibility = Visibility.Visible;
        StatusInfoBar.Title = string.Empty;
        StatusInfoBar.Message = normalized;
        StatusInfoBar.Severity = severity;
        StatusInfoBar.IsOpen = true;
        if (!sameMessage)
        {
            // A new message starts fully transparent and fades in over 160 ms.
            StatusInfoBar.Opacity = 0;
            var fadeIn = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(160)
            };
            Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(fadeIn, StatusInfoBar);
            Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(fadeIn, "Opacity");
            var storyboard = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
            storyboard.Children.Add(fadeIn);
            storyboard.Begin();
        }
        // Stopped before re-arming so an earlier message's pending tick cannot dismiss this one
        // early. When AutoDismissDelay returns null the timer stays stopped, and the toast remains
        // open.
        _statusDismissTimer.Stop();
        var delay = OpenSteam.Services.StatusToastService.AutoDismissDelay(severity);
        if (delay is { } toastDelay)
        {
            _statusDismissTimer.Interval = toastDelay;
            _statusDismissTimer.Start();
        }
    }

    private void DismissStatusToast()
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(DismissStatusToast);
            return;
        }
        // Opacity goes back to 1 in case a fade-in was still running, so the next repeated
        // message, which skips the fade, is not left transparent.
        StatusInfoBar.IsOpen = false;
        StatusInfoBar.Message = string.Empty;
        StatusInfoBar.Opacity = 1;
        StatusInfoBar.Visibility = Visibility.Collapsed;
        StatusToastHost.IsHitTestVisible = false;
        _lastStatusMessage = "";
    }

    private void OnBusyChanged(bool isBusy)
    {
        if (!DispatcherQueue.HasThreadAccess)
        {
            DispatcherQueue.TryEnqueue(() => OnBusyChanged(isBusy));
            return;
        }
        // The ring is both deactivated and collapsed, so it takes no space while idle.
        BusyRing.IsActive = isBusy;
        BusyRing.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
    }

    private void RefreshNavText()
    {
        // Runs at construction and again on every LanguageChanged, so the nav labels follow the
        // current language without reloading pages.
        HomeNavItem.Content = Localization.Loc.T("Nav_Home");
        TournamentsNavItem.Content = Localization.Loc.T("Nav_Tournaments");
        MyMatchesNavItem.Content = Localization.Loc.T("Nav_MyMatches");
        DataNavItem.Content = Localization.Loc.T("Nav_Data");
        ScheduleNavItem.Content = Localization.Loc.T("Nav_Schedule");
        LiveNavItem.Content = Localization.Loc.T("Nav_Live");
        PrizeNavItem.Content = Localization.Loc.T("Nav_Prize");
        NewsNavItem.Content = Localization.Loc.T("Nav_News");
        TeamsNavItem.Content = Localization.Loc.T("Nav_Teams");
        PlayersNavItem.Content = Localization.Loc.T("Nav_Players");
        RegisterNavItem.Content = Localization.Loc.T("Nav_Register");
        ProfileNavItem.Content = Localization.Loc.T("Nav_Profile");
        DirectorNavItem.Content = Localization.Loc.T("Nav_Director");
        SettingsNavItem.Content = Localization.Loc.T("Nav_Settings");
    }

    private void RootNavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
    {
        // Programmatic selections already navigate themselves, so this handler must not navigate
        // again.
        if (_suppressNavSelection)
        {
            return;
        }

        if (args.SelectedItem is not NavigationViewItem item || item.Tag is not string tag)
        {
            return;
        }

        // The item's string Tag picks the page; an unknown tag falls back to HomePage.
        var pageType = tag switch
        {
            "home" => typeof(HomePage),
            "tournaments" => typeof(TournamentsPage),
            "mymatches" => typeof(MyMatchesPage),
            "data" => typeof(DataCenterPage),
            "schedule" => typeof(SchedulePage),
            "live" => typeof(LivePage),
            "prize" => typeof(PrizePoolPage),
            "news" => typeof(NewsPage),
            "teams" => typeof(TeamsPage),
            "players" => typeof(PlayersPage),
            "register" => typeof(RegisterPage),
            "profile" => typeof(ProfilePage),
            "director" => typeof(DirectorAssistantPage),
            "settings" => typeof(SettingsPage),
            _ => typeof(HomePage)
        };

        // Unlock state is checked again at click time. When locked, the item is hidden and Home is
        // selected silently; because navigation is suppressed, the frame keeps showing whatever
        // page it had before.
        if (tag == "director" && !DirectorUnlockService.IsUnlocked())
        {
            ShowStatus(Localization.Loc.T("Director_Error_NotUnlocked"), InfoBarSeverity.Warning);
            RefreshDirectorNavVisibility();
            _suppressNavSelection = true;
            RootNavigationView.SelectedItem = HomeNavItem;
            _suppressNavSelection = false;
            return;
        }

        try
        {
            // A failed page construction is logged and shown as an error toast instead of escaping
            // the event handler.
            ContentFrame.Navigate(pageType);
        }
        catch (Exception ex)
        {
            AppLog.Error($"打开页面失败：{pageType.Name}", ex);
            ShowStatus(ex.Message, InfoBarSeverity.Error);
        }
    }

    internal void ApplyTheme(ElementTheme theme)
    {
        // The theme is applied to the root content element, so child elements inherit it unless
        // they set their own.
        if (Content is FrameworkElement element)
        {
            element.RequestedTheme = theme;
        }
    }

    private static ElementTheme ParseTheme(string? theme)
    {
        return theme switch
        {
            "Light" => ElementTheme.Light,
            "Dark" => ElementTheme.Dark,
            _ => ElementTheme.Default
        };
    }

    /// <summary>
    /// Resolves the native handle and the AppWindow that the other window methods rely on. The
    /// minimum and default sizes are both 1440×900, so the window opens at its smallest allowed
    /// size.
    /// </summary>
    private void ConfigureWindowSize()
    {
        var hwnd = WindowNative.GetWindowHandle(this);
        s_hwnd = hwnd;
        var windowId = Win32Interop.GetWindowIdFromWindow(hwnd);
        _appWindow = AppWindow.GetFromWindowId(windowId);

        const int minWidth = 1440;
        const int minHeight = 900;
        const int defaultWidth = 1440;
        const int defaultHeight = 900;

        if (_appWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsResizable = true;
            presenter.IsMaximizable = true;
            presenter.PreferredMinimumWidth = minWidth;
            presenter.PreferredMinimumHeight = minHeight;
        }

        _appWindow.Resize(new SizeInt32(defaultWidth, defaultHeight));
        // Closing is routed through AppWindow_Closing, which cancels every close until _forceClose
        // is set.
        _appWindow.Closing += AppWindow_Closing;
        _appWindow.Changed += OnAppWindowChanged;

        SetWindowIcon(hwnd);
        ConfigureCustomTitleBar();
    }

    private void ConfigureCustomTitleBar()
    {
        // On systems without title bar customization the system title bar is left as it is.
        if (_appWindow is null || !AppWindowTitleBar.IsCustomizationSupported())
        {
            return;
        }

        var titleBar = _appWindow.TitleBar;
        // The title bar and its buttons share one background colour whether active or inactive;
        // ColorHelper.FromArgb takes alpha first.
        var titleBarColor = ColorHelper.FromArgb(0x88, 0x06, 0x0A, 0x10);
        titleBar.PreferredHeightOption = TitleBarHeightOption.Tall;
        titleBar.IconShowOptions = IconShowOptions.HideIconAndSystemMenu;
        titleBar.BackgroundColor = titleBarColor;
        titleBar.InactiveBackgroundColor = titleBarColor;
        titleBar.ButtonBackgroundColor = titleBarColor;
        titleBar.ButtonInactiveBackgroundColor = titleBarColor;
        titleBar.ButtonForegroundColor = ColorHelper.FromArgb(0xB3, 0xFF, 0xFF, 0xFF);
        titleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(0x66, 0xFF, 0xFF, 0xFF);
        titleBar.ButtonHoverBackgroundColor = ColorHelper.FromArgb(0x1A, 0xFF, 0xFF, 0xFF);
        titleBar.ButtonPressedBackgroundColor = ColorHelper.FromArgb(0x24, 0x3E, 0xCF, 0x8E);
        UpdateTitleBarLayout();
    }

    private void UpdateTitleBarLayout()
    {
        if (_appWindow is null || !AppWindowTitleBar.IsCustomizationSupported())
        {
            return;
        }

        // The scale falls back to 1 when XamlRoot is not ready yet or reports a non-positive
        // value.
        var scale = AppTitleBar.XamlRoot?.RasterizationScale ?? 1;
        if (scale <= 0)
        {
            scale = 1;
        }

        // RightInset is in physical pixels and the column width is in XAML units, so it is divided
        // by the scale. For example, an inset of 276 at a scale of 1.5 gives a 184-unit column
        // that keeps content clear of the caption buttons.
        var rightInset = Math.Max(0, _appWindow.TitleBar.RightInset / scale);
        TitleBarRightPaddingColumn.Width = new Microsoft.UI.Xaml.GridLength(rightInset);
    }

    private static void OnAppWindowChanged(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // 窗口移动/缩放时，同步重定位 TRTC 远端视频容器。
        if (args.DidPositionChange || args.DidSizeChange)
        {
            // The stream is told about every move or resize, before the title bar check below.
            AppState.TrtcStream.OnOwnerBoundsChanged();
        }

        // Title bar padding depends only on size, position or presenter changes, such as
        // maximizing; other changes are ignored.
        if (!args.DidSizeChange && !args.DidPositionChange && !args.DidPresenterChange)
        {
            return;
        }

        if (Instance is MainWindow window)
        {
            // The handler is static, so it reaches the window through Instance and queues the
            // layout update on that window's thread.
            window.DispatcherQueue.TryEnqueue(window.UpdateTitleBarLayout);
        }
    }

    private async void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_forceClose)
        {
            return;
        }

        // Cancel is set before any await because only what is set before the handler first yields
        // can stop the close; the real exit always goes through ForceClose.
        args.Cancel = true;

        if (_closePromptOpen)
        {
            return;
        }

        var settings = AppState.SettingsService.Load();
        // Unknown or corrupted saved values behave as "Ask".
        var action = NormalizeCloseAction(settings.CloseAction);

        if (action == "Minimize")
        {
            MinimizeWindow();
            return;
        }

        if (action == "Exit")
        {
            ForceClose();
            return;
        }

        _closePromptOpen = true;
        try
        {
            var result = await PromptCloseActionAsync();
            if (result is null)
            {
                // A null result means the user cancelled or dismissed the dialog, so the window
                // stays open.
                return;
            }

            // When the user chose to remember, the setting is saved, and later closes skip the
            // dialog through the checks above.
            if (result.Remember)
            {
                settings.CloseAction = result.Action;
                AppState.SettingsService.Save(settings);
            }

            if (result.Action == "Minimize")
            {
                MinimizeWindow();
            }
            else if (result.Action == "Exit")
            {
                ForceClose();
            }
        }
        finally
        {
            _closePromptOpen = false;
        }
    }

    private async Task<ClosePromptResult?> PromptCloseActionAsync()
    {
        var rememberCheck = new CheckBox
        {
            Content = Localization.Loc.T("CloseDialog_Remember"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(new TextBlock
        {
            Text = Localization.Loc.T("CloseDialog_Content"),
            TextWrapping = TextWrapping.Wrap
        });
        panel.Children.Add(rememberCheck);

        var dialog = new ContentDialog
        {
            Title = Localization.Loc.T("CloseDialog_Title"),
            Content = panel,
            PrimaryButtonText = Localization.Loc.T("CloseDialog_Exit"),
            SecondaryButtonText = Localization.Loc.T("CloseDialog_Minimize"),
            CloseButtonText = Localization.Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Secondary,
            XamlRoot = Content.XamlRoot
        };

        var result = await DialogService.ShowAsync(dialog);
        // Primary maps to exit and Secondary, the default button, to minimize; any other result
        // returns null.
        return result switch
        {
            ContentDialogResult.Primary => new ClosePromptResult("Exit", rememberCheck.IsChecked == true),
            ContentDialogResult.Secondary => new ClosePromptResult("Minimize", rememberCheck.IsChecked == true),
            _ => null
        };
    }

    private void MinimizeWindow()
    {
        if (_appWindow?.Presenter is OverlappedPresenter presenter)
        {
            presenter.Minimize();
        }
    }

    /// <summary>裁判助手注入时：最小化主窗口（保持进程存活）。</summary>
    public void MinimizeForDirectorInject() => MinimizeWindow();

    /// <summary>退出注入覆盖层后：恢复显示。</summary>
    public void RestoreFromDirectorInject()
    {
        // The overlay path must not fail, so a missing AppWindow or any presenter error is
        // ignored.
        if (_appWindow is null)
        {
            return;
        }
        try
        {
            if (_appWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.Restore();
            }
            _appWindow.Show();
            Activate();
        }
        catch
        {
            // 忽略。
        }
    }

    /// <summary>
    /// Repeated calls do nothing once shutdown has begun. Shutdown runs in the background because
    /// the Closing handler has already returned.
    /// </summary>
    private void ForceClose()
    {
        if (_forceClose)
        {
            return;
        }
        _forceClose = true;
        _statusDismissTimer.Stop();
        _ = ShutdownAndExitAsync();
    }

    /// <summary>
    /// Each cleanup step has its own try block so one failure does not skip the rest: overlay stop
    /// (only when the setting asks for it), stream disposal, then WPF dispatcher shutdown, followed
    /// by a 300 ms pause. The finally block always releases the single-instance and path resources
    /// and then kills the process tree, with Environment.Exit(0) as the fallback if the kill
    /// throws.
    /// </summary>
    private async Task ShutdownAndExitAsync()
    {
        try
        {
            try
            {
                if (AppState.SettingsService.Load().DirectorStopOverlayOnExit)
                {
                    OverlayHostService.Instance.Stop();
                }
            }
            catch (Exception ex)
            {
                AppLog.Warn("退出前停止 overlay 失败：" + ex.Message);
            }

            // 释放 TRTC 资源，最多等待 6 秒。
            try
            {
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(6));
                // WaitAsync stops waiting after 6 seconds and throws; the catch below logs that,
                // and the process is killed even if disposal is still running.
                await AppState.TrtcStream.DisposeAsync().AsTask().WaitAsync(cts.Token);
            }
            catch (Exception ex)
            {
                AppLog.Warn("退出前清理 TRTC 失败：" + ex.Message);
            }

            // 关闭 WPF STA 调度线程。
            try
            {
                WpfStaDispatcher.Shutdown();
            }
            catch (Exception ex)
            {
                AppLog.Warn("退出前关闭 WPF 调度器失败：" + ex.Message);
            }

            await Task.Delay(300);
        }
        finally
        {
            try
            {
                SingleInstance.Release();
            }
            catch
            {
            }
            try
            {
                OpenSteamPaths.Release();
            }
            catch
            {
            }

            try
            {
                Process.GetCurrentProcess().Kill(entireProcessTree: true);
            }
            catch
            {
                Environment.Exit(0);
            }
        }
    }

    private static string NormalizeCloseAction(string action)
    {
        // Any value other than the three known actions, null included, becomes "Ask"; for example
        // "Tray" gives "Ask".
        return action is "Minimize" or "Exit" or "Ask" ? action : "Ask";
    }

    private static void SetWindowIcon(nint hwnd)
    {
        try
        {
            // Only the Assets location is tried here, unlike ResolveAppIconPath, which also checks
            // beside the executable.
            var iconPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
            if (!System.IO.File.Exists(iconPath))
            {
                return;
            }

            const uint IMAGE_ICON = 1;
            const uint LR_LOADFROMFILE = 0x00000010;
            const int WM_SETICON = 0x80;
            const int ICON_SMALL = 0;
            const int ICON_BIG = 1;

            // The large icon passes 0×0, which without LR_DEFAULTSIZE loads the file's own image
            // size; the small icon asks for 16×16.
            nint bigIcon = LoadImage(0, iconPath, IMAGE_ICON, 0, 0, LR_LOADFROMFILE);
            nint smallIcon = LoadImage(0, iconPath, IMAGE_ICON, 16, 16, LR_LOADFROMFILE);

            // A zero handle means that load failed, and that icon slot is left unchanged.
            if (bigIcon != 0)
            {
                SendMessage(hwnd, WM_SETICON, (nint)ICON_BIG, bigIcon);
            }

            if (smallIcon != 0)
            {
                SendMessage(hwnd, WM_SETICON, (nint)ICON_SMALL, smallIcon);
            }
        }
        catch
        {
            // 忽略图标加载失败,不影响主流程
        }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint LoadImage(nint hInst, string name, uint type, int cx, int cy, uint fuLoad);

    [DllImport("user32.dll")]
    private static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    private static string FormatAppVersion()
    {
        var assembly = typeof(MainWindow).Assembly;
        // Build metadata after '+' is cut off and a "v" prefix is added when missing; for example
        // "1.4.2+abc123" gives "v1.4.2".
        var informational = assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            var plus = informational.IndexOf('+');
            if (plus >= 0)
            {
                informational = informational[..plus];
            }

            return informational.StartsWith('v') ? informational : "v" + informational;
        }

        var version = assembly.GetName().Version;
        return version is null ? string.Empty : $"v{version.Major}.{version.Minor}.{version.Build}";
    }

    /// <summary>
    /// Carries the action chosen in the close dialog and whether the "remember" box was checked.
    /// </summary>
    private sealed record ClosePromptResult(string Action, bool Remember);
}
