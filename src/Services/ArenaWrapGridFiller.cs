using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace OpenSteam.Services;

/// <summary>
/// Configures a <see cref="ListView"/> whose items panel is an
/// <see cref="ItemsWrapGrid"/> so child cards fill the available width instead
/// of hugging the viewport border. Horizontal wrap keeps WinUI virtualization.
/// </summary>
internal static class ArenaWrapGridFiller
{
    private const double ItemMarginRight = 12;
    private const double MinItemWidth = 200;

    public static void Attach(ListView list, Func<int> columnsProvider)
    {
        list.SizeChanged += (_, _) => Apply(list, columnsProvider());
        list.Loaded += (_, _) => Apply(list, columnsProvider());
    }

    public static void Apply(ListView list, int columns)
    {
        // Columns are held to 1..6 whatever the provider returns.
        columns = Math.Clamp(columns, 1, 6);
        if (list.ItemsPanelRoot is not ItemsWrapGrid wrap)
        {
            // Before the panel exists the work is retried once on the dispatcher; if still
            // missing, nothing is applied.
            list.DispatcherQueue.TryEnqueue(() =>
            {
                if (list.ItemsPanelRoot is ItemsWrapGrid ready)
                    ApplyCore(list, ready, columns);
            });
            return;
        }

        ApplyCore(list, wrap, columns);
    }

    private static void ApplyCore(ListView list, ItemsWrapGrid wrap, int columns)
    {
        wrap.Orientation = Orientation.Horizontal;
        wrap.MaximumRowsOrColumns = columns;

        var width = list.ActualWidth;
        // A list not yet laid out reports width near 0, so the parent's width is used instead.
        if (width <= 1 && list.Parent is FrameworkElement parent)
            width = parent.ActualWidth;
        if (width <= 1)
            return;

        // Each column reserves its right margin. Example: width 1000, 4 columns gives floor((1000
        // - 48) / 4) = 238.
        var slot = Math.Floor((width - ItemMarginRight * columns) / columns);
        // Narrow lists keep a 200 floor, so fewer columns than requested may fit and the row
        // wraps.
        wrap.ItemWidth = Math.Max(MinItemWidth, slot);
    }
}
