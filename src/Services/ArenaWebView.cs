using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Web.WebView2.Core;
using Windows.UI;

namespace OpenSteam.Services;

internal static class ArenaWebView
{
    /// <summary>
    /// Caches the page scroller per WebView; a null value is stored when none was found.
    /// </summary>
    private static readonly ConditionalWeakTable<WebView2, ScrollViewer?> ScrollParents = new();

    /// <summary>
    /// Transparent WebView with vertical wheel input forwarded to the parent page
    /// ScrollViewer. WebView2 otherwise swallows wheel before the page scroller.
    /// </summary>
    public static async Task ConfigureForNestedPageScrollAsync(WebView2 webView, string apiBaseUrl)
    {
        webView.DefaultBackgroundColor = ThemeSurfaceColor();
        // Dropping the cached scroller makes the next lookup search the tree again after
        // reconfiguration.
        ScrollParents.Remove(webView);

        // Remove-then-add keeps a single wheel subscription when configuration runs more than
        // once.
        webView.PointerWheelChanged -= OnPointerWheelChanged;
        webView.PointerWheelChanged += OnPointerWheelChanged;

        await webView.EnsureCoreWebView2Async();
        var settings = webView.CoreWebView2.Settings;
        settings.IsZoomControlEnabled = false;
        settings.AreBrowserAcceleratorKeysEnabled = false;
        settings.IsStatusBarEnabled = false;

        // The scroller is refreshed after each navigation, since the WebView may have been
        // reparented meanwhile.
        webView.CoreWebView2.NavigationCompleted += (_, _) =>
            ScrollParents.AddOrUpdate(webView, ArenaScrollAnchor.FindPageScrollViewer(webView));
    }

    public static void NavigateArticle(WebView2 webView, string html, string apiBaseUrl)
        => webView.NavigateToString(PortalHtml.WrapArticleDocument(html, apiBaseUrl));

    private static void OnPointerWheelChanged(object sender, PointerRoutedEventArgs args)
    {
        if (sender is not WebView2 webView)
            return;

        // A cached null falls through to a fresh tree search.
        var scroll = ScrollParents.GetValue(webView, FindScrollViewer)
                     ?? ArenaScrollAnchor.FindPageScrollViewer(webView);
        if (scroll is null)
            return;

        var properties = args.GetCurrentPoint(webView).Properties;
        var delta = properties.MouseWheelDelta;
        if (delta == 0)
            return;

        // Wheel delta is applied as pixels; a positive delta (wheel up) lowers the offset,
        // scrolling the page up.
        var next = scroll.VerticalOffset - delta;
        scroll.ChangeView(null, next, null, disableAnimation: true);
        // Marking handled keeps WebView2 from also scrolling its own content.
        args.Handled = true;
    }

    private static ScrollViewer? FindScrollViewer(WebView2 webView)
        => ArenaScrollAnchor.FindPageScrollViewer(webView);

    /// <summary>
    /// WebView fallback background before the page paints its own. Reads the
    /// themed surface color resource and falls back to a dark navy when it is
    /// not available.
    /// </summary>
    private static Color ThemeSurfaceColor()
    {
        Application.Current.Resources.TryGetValue("ArenaSurfaceColor", out var resolved);
        return resolved is Color color ? color : Color.FromArgb(0xE6, 0x12, 0x18, 0x22);
    }
}
