/*
 * Gives card elements hover and press feedback by retinting a border and slightly shrinking the
 * card while a pointer interacts with it. Attach stores a per-host state object in a weak table
 * keyed by the element, so the state lives only as long as the element and repeated attaches are
 * ignored. Each pointer handler updates the hovered and pressed flags and then calls Apply. Apply
 * derives the border brush, thickness, opacity and scale from those flags alone. Border brushes
 * are read from application resources on first use and cached for all hosts.
 */
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace OpenSteam.Services;

/// <summary>
/// Runtime hover/pressed border feedback for Arena cards. Uses theme brushes so
/// it respects Default / System / Light XAML theme selection.
/// </summary>
internal static class ArenaInteractionFeedback
{
    /// <summary>
    /// Holds the border values seen at attach time so Apply can put them back when the pointer
    /// leaves; any border change made by other code after attaching is overwritten on restore.
    /// </summary>
    private sealed class FeedbackState
    {
        public FeedbackState(FrameworkElement host, Border? chrome)
        {
            Host = host;
            Chrome = chrome;
            OriginalBorderBrush = chrome?.BorderBrush;
            OriginalBorderThickness = chrome?.BorderThickness ?? new Thickness(0);
        }

        public FrameworkElement Host { get; }
        public Border? Chrome { get; }
        public Brush? OriginalBorderBrush { get; }
        public Thickness OriginalBorderThickness { get; }
        public bool IsHovered { get; set; }
        public bool IsPressed { get; set; }
    }

    private static readonly ConditionalWeakTable<FrameworkElement, FeedbackState> States = new();

    /// <summary>
    /// Attach interaction feedback to a top-level card root. When <paramref name="chrome"/>
    /// is provided, its border is tinted; otherwise the element itself gets chrome.
    /// </summary>
    public static void Attach(FrameworkElement host, Border? chrome = null)
    {
        ArgumentNullException.ThrowIfNull(host);

        // A host that is already attached keeps its first state, so a different chrome passed on a
        // later call is ignored and handlers are never subscribed twice.
        if (States.TryGetValue(host, out _))
            return;

        chrome ??= ResolveChrome(host);
        States.Add(host, new FeedbackState(host, chrome));

        host.PointerEntered += OnPointerEntered;
        host.PointerExited += OnPointerExited;
        host.PointerPressed += OnPointerPressed;
        host.PointerReleased += OnPointerReleased;
        host.PointerCanceled += OnPointerCanceled;
        host.PointerCaptureLost += OnPointerCaptureLost;
        host.Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Picks the border to tint: the host if it is a Border, a UserControl's direct Border content,
    /// or the first Border among a Panel's children. Otherwise it returns null, and only scaling is
    /// applied.
    /// </summary>
    private static Border? ResolveChrome(FrameworkElement host)
    {
        if (host is Border border)
            return border;
        if (host is UserControl uc && uc.Content is Border ucBorder)
            return ucBorder;
        if (host is Panel panel)
            return panel.Children.OfType<Border>().FirstOrDefault();
        return null;
    }

    private static void OnPointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is FrameworkElement host && States.TryGetValue(host, out var state))
        {
            state.IsHovered = true;
            Apply(state);
        }
    }

    private static void OnPointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is FrameworkElement host && States.TryGetValue(host, out var state))
        {
            state.IsHovered = false;
            // Leaving also clears pressed, so a press dragged off the card is not left showing.
            state.IsPressed = false;
            Apply(state);
        }
    }

    private static void OnPointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is FrameworkElement host && States.TryGetValue(host, out var state))
        {
            state.IsPressed = true;
            Apply(state);
        }
    }

    private static void OnPointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is FrameworkElement host && States.TryGetValue(host, out var state))
        {
            state.IsPressed = false;
            Apply(state);
        }
    }

    private static void OnPointerCanceled(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        => OnPointerReleased(sender, e);

    private static void OnPointerCaptureLost(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        => OnPointerReleased(sender, e);

    /// <summary>
    /// Resets to idle so a card removed mid-hover or mid-press shows its original border if it is
    /// loaded again; the pointer handlers stay subscribed.
    /// </summary>
    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement host && States.TryGetValue(host, out var state))
        {
            state.IsHovered = false;
            state.IsPressed = false;
            Apply(state);
        }
    }

    private static void Apply(FeedbackState state)
    {
        EnsureBrushes();

        var chrome = state.Chrome;
        if (chrome is not null)
        {
            // Pressed takes priority over hovered. Thickness is made uniform from the original
            // left edge, with a minimum of 1: an original of 0 becomes 1 on all sides, and an
            // original of 2 stays 2.
            if (state.IsPressed)
            {
                chrome.BorderBrush = _pressedBorderBrush;
                chrome.BorderThickness = new Thickness(Math.Max(1, state.OriginalBorderThickness.Left));
                chrome.Opacity = 0.92;
            }
            else if (state.IsHovered)
            {
                chrome.BorderBrush = _hoverBorderBrush;
                chrome.BorderThickness = new Thickness(Math.Max(1, state.OriginalBorderThickness.Left));
                chrome.Opacity = 0.97;
            }
            else
            {
                chrome.BorderBrush = state.OriginalBorderBrush;
                chrome.BorderThickness = state.OriginalBorderThickness;
                chrome.Opacity = 1.0;
            }
        }

        // Subtle press feedback on the interactive root even when no chrome exists.
        var scaleTarget = chrome ?? state.Host;
        scaleTarget.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
        // An existing ScaleTransform is reused; any other RenderTransform on the target is
        // replaced.
        if (scaleTarget.RenderTransform is not ScaleTransform scale)
        {
            scale = new ScaleTransform();
            scaleTarget.RenderTransform = scale;
        }

        var pressedScale = state.IsPressed ? 0.985 : 1.0;
        scale.ScaleX = pressedScale;
        scale.ScaleY = pressedScale;
    }

    private static SolidColorBrush? _hoverBorderBrush;
    private static SolidColorBrush? _pressedBorderBrush;

    private static void EnsureBrushes()
    {
        // Only the hover brush is checked because both brushes are assigned together; they are
        // resolved once, at the first Apply, and shared by every host.
        if (_hoverBorderBrush is not null)
            return;

        _hoverBorderBrush = BrushOr("ArenaBorderStrongBrush", Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
        _pressedBorderBrush = BrushOr("ArenaAccentBrush", Color.FromArgb(0xCC, 0x3E, 0xCF, 0x8E));
    }

    private static SolidColorBrush BrushOr(string key, Color fallback)
    {
        // A resource under the key that is not a SolidColorBrush falls back to a new brush of the
        // given color.
        if (Application.Current.Resources.TryGetValue(key, out var value) && value is SolidColorBrush brush)
            return brush;
        return new SolidColorBrush(fallback);
    }
}
