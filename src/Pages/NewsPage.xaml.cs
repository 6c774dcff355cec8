/*
 * Loads portal news articles whenever the page is navigated to, maps them into card items and
 * shows either the list or an empty message. Pinned articles come first, then newer ones. UI
 * changes made after the network call go through the dispatcher captured at construction. Language
 * changes raise PropertyChanged for Strings so bound text refreshes, and clicking a card with a
 * usable id opens its detail page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

/// <summary>资讯列表页，置顶优先、按发布时间倒序展示资讯卡片，点击进入详情页。</summary>
public sealed partial class NewsPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Captured on the thread that builds the page, so later enqueued work runs there.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
    private readonly JalvavoPortalApiClient _api = new();

    public NewsPage()
    {
        InitializeComponent();
        // Subscribing on Loaded and removing it on Unloaded means only a page that is on screen
        // reacts to language changes.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    internal LocalizedStrings Strings => Loc.Strings;

    /// <summary>
    /// Runs on every navigation, so returning to the page reloads the list.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await LoadAsync();
    }

    private void OnLanguageChanged()
    {
        // The event may fire off the UI thread, so the notification is queued.
        _dispatcherQueue.TryEnqueue(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings))));
    }

    private async Task LoadAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        EmptyText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

        try
        {
            AppSettings settings = AppState.SettingsService.Load();
            string? apiBase = settings.JalvavoApiBaseUrl;
            // A null result is treated as an empty list.
            List<PortalNewsArticle> articles = await _api.ListArticlesAsync(apiBase) ?? [];
            // Pinned true sorts before false. An unparseable date becomes DateTime.MinValue and
            // sinks to the end of its group, so a pinned old article still precedes an unpinned
            // new one.
            List<NewsCardItem> items = articles
                .OrderByDescending(a => a.Pinned)
                .ThenByDescending(a => PortalMatchPresenter.ParseTime(a.PublishedAt) ?? DateTime.MinValue)
                .Select(a => new NewsCardItem
                {
                    Id = a.Id,
                    Title = a.Title ?? Loc.T("News_Untitled"),
                    CategoryText = PortalNewsPresenter.CategoryLabel(a.Category),
                    DateText = PortalMatchPresenter.FormatTime(a.PublishedAt),
                    Summary = a.Summary ?? "",
                    Cover = PortalMatchPresenter.CreateCoverImage(PortalMatchPresenter.ResolveMediaUrl(apiBase, a.Cover)),
                    Pinned = a.Pinned,
                })
                .ToList();
            _dispatcherQueue.TryEnqueue(() =>
            {
                NewsList.ItemsSource = items;
                EmptyText.Visibility = items.Count == 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                NewsList.Visibility = items.Count == 0 ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            });
        }
        catch (Exception ex)
        {
            // On failure the list keeps whatever it showed before, while the empty text and an
            // error status appear.
            AppLog.Error("加载资讯失败。", ex);
            _dispatcherQueue.TryEnqueue(() =>
            {
                EmptyText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                AppState.ShowStatus(ex.Message, Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
            });
        }
        finally
        {
            // Queued in every case, so the ring always stops.
            _dispatcherQueue.TryEnqueue(() =>
            {
                LoadingRing.IsActive = false;
                LoadingRing.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            });
        }
    }

    private void NewsList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Cards with a blank id are ignored.
        if (e.ClickedItem is NewsCardItem card && !string.IsNullOrWhiteSpace(card.Id))
        {
            AppNavigation.NavigateToNews(card.Id);
        }
    }
}
