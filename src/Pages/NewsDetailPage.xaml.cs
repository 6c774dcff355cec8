/*
 * Shows one news article: navigation passes an article id, the page reads the API base URL from
 * settings, fetches the article, fills the header fields and renders the HTML body in a WebView,
 * and shows plain text instead if WebView setup throws. A missing id or a failed fetch shows the
 * empty state. While loaded, language changes re-raise Strings so bindings refresh.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;

namespace OpenSteam.Pages;

/// <summary>
/// 资讯详情页：右广场 articleId 读完整正文（Web 渲染）。
/// </summary>
public sealed partial class NewsDetailPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured on the UI thread during construction so language events can be marshalled back to
    /// it.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue =
        DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();
    private string? _pendingHtml;
    private string _apiBaseUrl = "";

    public NewsDetailPage()
    {
        InitializeComponent();
        // Subscribing on Loaded and removing on Unloaded keeps the static Loc event from holding
        // the page once it leaves the tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A null, non-string or blank parameter shows the empty state without any request.
        if (e.Parameter is not string articleId || string.IsNullOrWhiteSpace(articleId))
        {
            ShowEmpty();
            return;
        }

        await LoadAsync(articleId);
    }

    private void OnLanguageChanged()
    {
        // Raising the change for Strings makes every binding that goes through it re-read the
        // localized text.
        _dispatcherQueue.TryEnqueue(() =>
            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(nameof(Strings))
            ));
    }

    private async Task LoadAsync(string articleId)
    {
        // Only the ring stays visible during the fetch; the finally block hides it after both
        // success and failure.
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        ContentPanel.Visibility = Visibility.Collapsed;
        EmptyText.Visibility = Visibility.Collapsed;

        try
        {
            AppSettings settings = AppState.SettingsService.Load();
            // Kept in a field because BindArticleAsync reuses it to resolve the cover URL and to
            // configure the WebView.
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            PortalNewsArticle article = await _api.GetArticleAsync(_apiBaseUrl, articleId);
            await BindArticleAsync(article);
        }
        catch (Exception ex)
        {
            AppLog.Error("加载资讯详情失败。", ex);
            ShowEmpty();
        }
        finally
        {
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private async Task BindArticleAsync(PortalNewsArticle article)
    {
        CoverImage.Source =
            PortalMatchPresenter.CreateCoverImage(
                PortalMatchPresenter.ResolveMediaUrl(_apiBaseUrl, article.Cover)
            );
        CategoryText.Text = PortalHtml.CategoryLabel(article.Category);
        DateText.Text = PortalMatchPresenter.FormatTime(article.PublishedAt);
        TitleText.Text = article.Title ?? Loc.T("News_Untitled");

        SummaryText.Text = article.Summary ?? "";
        SummaryText.Visibility = string.IsNullOrWhiteSpace(article.Summary)
            ? Visibility.Collapsed
            : Visibility.Visible;

        _pendingHtml = article.Content;
        // The plain-text body is filled before the WebView attempt so it is ready if rendering
        // throws.
        BodyFallbackText.Text = PortalHtml.ToPlainText(article.Content);

        try
        {
            // The WebView is shown first; the catch below swaps it for the plain-text block.
            BodyWebView.Visibility = Visibility.Visible;
            BodyFallbackText.Visibility = Visibility.Collapsed;
            await ArenaWebView.ConfigureForNestedPageScrollAsync(BodyWebView, _apiBaseUrl);
            ArenaWebView.NavigateArticle(BodyWebView, _pendingHtml, _apiBaseUrl);
        }
        catch (Exception ex)
        {
            AppLog.Warn("资讯 WebView 渲染失败，回退纯文本：" + ex.Message);
            BodyWebView.Visibility = Visibility.Collapsed;
            BodyFallbackText.Visibility = Visibility.Visible;
        }

        // Reached on both paths, so the article shows even when only the plain-text body is
        // available.
        ContentPanel.Visibility = Visibility.Visible;
        EmptyText.Visibility = Visibility.Collapsed;
    }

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

/// <summary>
/// Forwards both helpers unchanged to PortalHtml.
/// </summary>
internal static class PortalNewsPresenter
{
    public static string CategoryLabel(string? code)
    {
        return PortalHtml.CategoryLabel(code);
    }

    public static string ToPlainText(string? html)
    {
        return PortalHtml.ToPlainText(html);
    }
}
