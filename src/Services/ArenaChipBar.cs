/*
 * Builds a row of pill buttons in a Panel for choosing one option. The selected key is stored per
 * panel and hover/press state per button, both in ConditionalWeakTables keyed by the controls
 * themselves. BindOptions rebuilds the chips, settles the effective selection and wires click and
 * pointer handlers. Every state change ends in ApplyChipVisual, which derives brushes, border,
 * weight, opacity and press scale from the selected, hovered and pressed flags. The click path
 * captures the scroll offset through ArenaScrollAnchor before running the caller's callback and
 * restores it afterwards, while BringIntoViewRequested is swallowed so focusing a chip cannot
 * scroll the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace OpenSteam.Services;

/// <summary>
/// 全应用统一的胶囊筛选行。根治切换筛选导致列表往下偏/抖动：
/// 这里直接用原生 Button + BringIntoViewRequested 压制 + 选中后恢复滚动位置。
/// </summary>
internal static class ArenaChipBar
{
    /// <summary>
    /// Each panel's current selection is stored here, where GetSelectedKey and ApplyChipVisual read
    /// it.
    /// </summary>
    private static readonly ConditionalWeakTable<Panel, string> SelectedKeys = new();
    /// <summary>
    /// Per-button hover and press flags are kept here and looked up on each pointer event.
    /// </summary>
    private static readonly ConditionalWeakTable<Button, ChipInteractionState> InteractionStates = new();

    /// <summary>
    /// These brushes are filled on the first visual update and reused afterwards.
    /// </summary>
    private static SolidColorBrush? _accentBrush;
    private static SolidColorBrush? _borderBrush;
    private static SolidColorBrush? _borderStrongBrush;
    private static SolidColorBrush? _textPrimaryBrush;
    private static SolidColorBrush? _textSecondaryBrush;
    private static SolidColorBrush? _textMutedBrush;
    private static SolidColorBrush? _hoverBackgroundBrush;
    private static SolidColorBrush? _selectedForegroundBrush;
    private static SolidColorBrush? _transparentBrush;

    /// <summary>
    /// Season tuples are mapped onto value/display pairs, and only the async callback is wired.
    /// </summary>
    public static void BindSeasons(Panel host, IEnumerable<(string Id, string Name)> options, string? selectedId, Func<string, Task> onSelectedAsync) => BindOptions(host, options.Select(o => (o.Id, o.Name)), selectedId, null, onSelectedAsync);

    /// <summary>绑定原生胶囊筛选行（全应用统一样式与防抖）。</summary>
    public static void BindOptions(
        Panel host,
        IEnumerable<(string Value, string Display)> options,
        string? selectedKey,
        Action<string>? onSelected = null,
        Func<string, Task>? onSelectedAsync = null)
    {
        // Existing children are removed first, so rebinding the same panel replaces its chips
        // instead of adding to them.
        host.Children.Clear();
        var optionList = options.ToList();
        if (optionList.Count == 0)
        {
            // With no options, the stored selection is dropped, so GetSelectedKey returns null and
            // the panel stays empty.
            SelectedKeys.Remove(host);
            return;
        }

        // Click closures capture this flag. It is true while chips are being built, so a click in
        // that window only updates the highlight without invoking callbacks, and it is cleared
        // after the loop.
        var binding = true;
        // A null or unknown key falls back to the first option, and matching ignores case. For
        // options ("all","All") and ("s1","S1"), the key "S1" is kept as given, while "x" becomes
        // "all".
        var effectiveSelected = selectedKey ?? optionList[0].Value;
        if (optionList.All(o => !string.Equals(o.Value, effectiveSelected, StringComparison.OrdinalIgnoreCase)))
        {
            effectiveSelected = optionList[0].Value;
        }

        SelectedKeys.AddOrUpdate(host, effectiveSelected);

        foreach (var option in optionList)
        {
            var chip = new Button
            {
                Content = option.Display,
                Tag = option.Value,
                Style = (Style)Application.Current.Resources["PillTabStyle"],
            };

            // Each new chip gets its own state entry up front, before any pointer event can
            // arrive.
            InteractionStates.Add(chip, new ChipInteractionState());

            // 压制 ScrollViewer 的 MakeVisible：这是"偏移"的生效机制。
            chip.BringIntoViewRequested += (_, args) => { args.Handled = true; };
            chip.Click += async (_, _) =>
            {
                if (chip.Tag is not string val) return;
                // The selection and highlight move before the callback runs, so the new chip
                // lights up immediately even if the callback is slow.
                SelectedKeys.AddOrUpdate(host, val);
                RefreshChipBarVisuals(host);
                if (binding) return;

                // The offset is captured before the callback and restored only after it completes,
                // so a list that reflows during the await does not leave the page scrolled.
                var scrollOffset = ArenaScrollAnchor.CaptureOffset(host);
                // If both callbacks are supplied, only the async one runs.
                if (onSelectedAsync is not null)
                {
                    await onSelectedAsync(val);
                }
                else
                {
                    onSelected?.Invoke(val);
                }

                ArenaScrollAnchor.RestoreOffset(host, scrollOffset);
            };
            chip.PointerEntered += (_, _) =>
            {
                // GetOrCreateValue guarantees a state object exists even if no entry was
                // registered for this chip.
                var state = InteractionStates.GetOrCreateValue(chip);
                state.IsHovered = true;
                ApplyChipVisual(host, chip);
            };
            chip.PointerExited += (_, _) =>
            {
                // Leaving the chip also clears the pressed flag, so a press dragged off the chip
                // does not leave it shrunk.
                var state = InteractionStates.GetOrCreateValue(chip);
                state.IsHovered = false;
                state.IsPressed = false;
                ApplyChipVisual(host, chip);
            };
            chip.PointerPressed += (_, _) =>
            {
                InteractionStates.GetOrCreateValue(chip).IsPressed = true;
                ApplyChipVisual(host, chip);
            };
            chip.PointerReleased += (_, _) =>
            {
                InteractionStates.GetOrCreateValue(chip).IsPressed = false;
                ApplyChipVisual(host, chip);
            };
            // A cancelled pointer, for example when capture is lost, clears the pressed look just
            // as a release does.
            chip.PointerCanceled += (_, _) =>
            {
                InteractionStates.GetOrCreateValue(chip).IsPressed = false;
                ApplyChipVisual(host, chip);
            };

            host.Children.Add(chip);
        }

        binding = false;
        // This paints the initial selected and idle looks once every chip is in the panel.
        RefreshChipBarVisuals(host);
    }

    public static string? GetSelectedKey(Panel host) => SelectedKeys.TryGetValue(host, out var key) ? key : null;

    /// <summary>
    /// This counts every child of the panel, not only the chip buttons.
    /// </summary>
    public static int Count(Panel host) => host.Children.Count;

    private static void RefreshChipBarVisuals(Panel host)
    {
        foreach (var chip in host.Children.OfType<Button>())
        {
            ApplyChipVisual(host, chip);
        }
    }

    private sealed class ChipInteractionState
    {
        public bool IsHovered { get; set; }

        public bool IsPressed { get; set; }
    }

    private static void ApplyChipVisual(Panel host, Button chip)
    {
        EnsureBrushes();
        var selected = SelectedKeys.TryGetValue(host, out var k) ? k : null;
        // Tags are compared to the stored key ignoring case, matching the rule used when the
        // selection was chosen.
        var isSelected = string.Equals(chip.Tag as string, selected, StringComparison.OrdinalIgnoreCase);
        var isHovered = InteractionStates.TryGetValue(chip, out var state) && state.IsHovered;
        // If the lookup above failed, state is null and the chip is treated as not pressed.
        var isPressed = state?.IsPressed ?? false;

        chip.RenderTransformOrigin = new Point(0.5, 0.5);
        // An existing ScaleTransform is reused. Any other kind of render transform is replaced by
        // a new one.
        if (chip.RenderTransform is not ScaleTransform scale)
        {
            scale = new ScaleTransform();
            chip.RenderTransform = scale;
        }

        // 按压只改视觉，不改布局，避免列表被挤开抖动。
        scale.ScaleX = isPressed ? 0.96 : 1.0;
        scale.ScaleY = isPressed ? 0.96 : 1.0;

        // The selected style takes priority, so a selected chip never shows the hover look and
        // only dims slightly while pressed.
        if (isSelected)
        {
            chip.Background = _accentBrush;
            chip.BorderBrush = _accentBrush;
            chip.BorderThickness = new Thickness(1.5);
            chip.Foreground = _selectedForegroundBrush;
            chip.FontWeight = FontWeights.SemiBold;
            chip.Opacity = isPressed ? 0.9 : 1.0;
        }
        else if (isPressed || isHovered)
        {
            // Hover and press share this look and differ only in opacity, 0.88 when pressed.
            chip.Background = _hoverBackgroundBrush;
            chip.BorderBrush = _borderStrongBrush;
            chip.BorderThickness = new Thickness(1.0);
            chip.Foreground = _textSecondaryBrush;
            chip.FontWeight = FontWeights.Normal;
            chip.Opacity = isPressed ? 0.88 : 1.0;
        }
        else
        {
            chip.Background = _transparentBrush;
            chip.BorderBrush = _borderBrush;
            chip.BorderThickness = new Thickness(1.0);
            chip.Foreground = _textMutedBrush;
            chip.FontWeight = FontWeights.Normal;
            chip.Opacity = 1.0;
        }
    }

    private static void EnsureBrushes()
    {
        // _accentBrush acts as the marker that every cached brush has already been loaded.
        if (_accentBrush is not null) return;
        _accentBrush = Brush("ArenaAccentBrush");
        _borderBrush = Brush("ArenaBorderBrush");
        _borderStrongBrush = Brush("ArenaBorderStrongBrush");
        _textPrimaryBrush = Brush("ArenaTextPrimaryBrush");
        _textSecondaryBrush = Brush("ArenaTextSecondaryBrush");
        _textMutedBrush = Brush("ArenaTextMutedBrush");
        // This is white at alpha 0x1A, about 10% opacity, layered over whatever sits behind the
        // chip.
        _hoverBackgroundBrush = new SolidColorBrush(Color.FromArgb(0x1A, 0xFF, 0xFF, 0xFF));
        _selectedForegroundBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x0A, 0x0E, 0x14));
        _transparentBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
    }

    /// <summary>
    /// The cast assumes each resource key names a SolidColorBrush.
    /// </summary>
    private static SolidColorBrush Brush(string resourceKey) =>
        (SolidColorBrush)Application.Current.Resources[resourceKey];
}
