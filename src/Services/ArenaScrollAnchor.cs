using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace OpenSteam.Services;

/// <summary>
/// Preserves the main page <see cref="ScrollViewer"/> offset while async
/// profile sections finish loading.
/// </summary>
internal static class ArenaScrollAnchor
{
    /// <summary>Vertical offset of the nearest parent page scroll viewer, or 0.</summary>
    public static double CaptureOffset(DependencyObject? context)
        => FindPageScrollViewer(context)?.VerticalOffset ?? 0;

    /// <summary>
    /// Restores a previously captured offset after layout settles.
    /// </summary>
    public static void RestoreOffset(DependencyObject? context, double offset)
    {
        // A null context or no scroll viewer found makes the restore a no-op.
        var scroll = FindPageScrollViewer(context);
        ScheduleRestore(scroll, offset);
    }

    /// <summary>Capture, run <paramref name="update"/>, then restore.</summary>
    public static void Preserve(DependencyObject? context, Action update)
    {
        var offset = CaptureOffset(context);
        update();
        RestoreOffset(context, offset);
    }

    public static async Task PreserveAsync(DependencyObject? context, Func<Task> update)
    {
        var offset = CaptureOffset(context);
        // The offset is captured before awaiting, so scrolling by the user during the update is
        // overridden by the restore.
        await update();
        RestoreOffset(context, offset);
    }

    /// <summary>
    /// Pin a host's height while its inner content is rebuilt, so the page
    /// does not collapse to zero and jump to the top. Call <see cref="ResetStabilizedHeight"/>
    /// only if you deliberately want the card to shrink.
    /// </summary>
    public static void StabilizeHeight(FrameworkElement host)
    {
        var height = host.ActualHeight;
        // MinHeight only ever grows here; the 0.5 margin skips rewrites from sub-pixel height
        // changes.
        if (height > host.MinHeight + 0.5)
            host.MinHeight = height;
    }

    public static void ResetStabilizedHeight(FrameworkElement host)
        => host.MinHeight = 0;

    /// <summary>
    /// Forces the page's native WinUI <see cref="ScrollViewer"/> to re-measure
    /// its content. Useful after population to ensure the scrollbar sees the
    /// new content extent. No-op if no page scroll viewer is found.
    /// </summary>
    public static void InvalidatePageScroll(DependencyObject? context)
    {
        var scroll = FindPageScrollViewer(context);
        if (scroll is null)
            return;
        scroll.InvalidateMeasure();
        scroll.InvalidateArrange();
    }

    /// <summary>
    /// Toggle a tab-supplied empty-state text based on whether the items control
    /// currently has items.
    /// </summary>
    public static void ApplyListEmptyState(ItemsControl list, FrameworkElement emptyText, bool hasItems)
        => emptyText.Visibility = hasItems ? Visibility.Collapsed : Visibility.Visible;

    internal static ScrollViewer? FindPageScrollViewer(DependencyObject? start)
    {
        var current = start;
        while (current is not null)
        {
            // A ScrollViewer with vertical scrolling disabled is skipped, so horizontal-only
            // scrollers are passed over for the nearest vertical one.
            if (current is ScrollViewer scroll && scroll.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
                return scroll;
            current = VisualTreeHelper.GetParent(current);
        }
        return null;
    }

    private static void ScheduleRestore(ScrollViewer? scroll, double offset)
    {
        if (scroll is null)
            return;

        var queue = scroll.DispatcherQueue;
        if (queue is null)
        {
            // Without a dispatcher there is no later layout pass to wait for, so the offset is
            // applied immediately.
            ApplyOffset(scroll, offset);
            return;
        }

        // Double enqueue defers the restore past at least two dispatcher turns, giving new content
        // time to measure so ScrollableHeight reflects it.
        queue.TryEnqueue(() => queue.TryEnqueue(() => ApplyOffset(scroll, offset)));
    }

    private static void ApplyOffset(ScrollViewer scroll, double offset)
    {
        var max = scroll.ScrollableHeight;
        // Clamping to ScrollableHeight keeps the request in range when the restored content is
        // shorter than before.
        var clamped = Math.Min(offset, max);
        if (Math.Abs(scroll.VerticalOffset - clamped) > 0.5)
            scroll.ChangeView(null, clamped, null, disableAnimation: true);
    }
}
