/*
 * A match card control showing two teams, a score and a logo or initials for each, restyled
 * whenever its Item property changes and again when the control loads. OnItemChanged refreshes the
 * compiled bindings and then calls ApplyLayoutState. ApplyLayoutState sizes the text, logos and
 * score box for compact or normal mode, fills the victory labels and picks a logo or initials for
 * each team. It ends with ApplyWinnerState, which dims the loser and highlights the winner. Every
 * step reads Item afresh, so a null Item gives the normal, undecided look with "?" initials.
 */
#nullable enable
using System;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Controls;

public sealed partial class MatchCardControl : UserControl
{
    /// <summary>
    /// Each new Item value runs OnItemChanged; the default is null.
    /// </summary>
    public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
        nameof(Item), typeof(MatchCardItem), typeof(MatchCardControl),
        new PropertyMetadata(null, OnItemChanged));

    /// <summary>
    /// Static, so every card shares these two brushes.
    /// </summary>
    private static readonly SolidColorBrush WinnerBrush = new(ColorHelper.FromArgb(255, 62, 207, 142));
    private static readonly SolidColorBrush PrimaryBrush = new(ColorHelper.FromArgb(255, 242, 244, 247));

    public MatchCardControl()
    {
        InitializeComponent();
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
        ArenaInteractionFeedback.Attach(this, CardRoot);
        // Layout is also applied on load, so a card whose Item never changes still gets its sizes,
        // labels and initials.
        Loaded += (_, _) => ApplyLayoutState();
    }

    public MatchCardItem? Item
    {
        get => (MatchCardItem?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MatchCardControl c)
        {
            // Bindings.Update re-evaluates the x:Bind expressions for the new Item before the
            // code-side styling below runs.
            c.Bindings.Update();
            c.ApplyLayoutState();
        }
    }

    private void ApplyLayoutState()
    {
        // A null Item counts as not compact.
        bool compact = Item?.IsCompact == true;

        TeamANameBlock.FontSize = compact ? 20 : 17;
        TeamBNameBlock.FontSize = compact ? 20 : 17;
        TeamANameBlock.CharacterSpacing = compact ? 20 : 0;
        TeamBNameBlock.CharacterSpacing = compact ? 20 : 0;
        ScoreBlock.FontSize = compact ? 22 : 24;
        ScoreHost.MinWidth = compact ? 52 : 64;
        ScoreHost.Padding = compact
            ? new Thickness(6, 2, 6, 2)
            : new Thickness(10, 4, 10, 4);
        // Alpha 0 makes the score box fully transparent in compact mode.
        ScoreHost.Background = compact
            ? new SolidColorBrush(ColorHelper.FromArgb(0, 0, 0, 0))
            : new SolidColorBrush(ColorHelper.FromArgb(26, 10, 14, 20));
        CardBody.Spacing = compact ? 8 : 10;
        CardBody.Padding = compact
            ? new Thickness(14, 12, 14, 12)
            : new Thickness(14, 12, 14, 12);
        LogoAHost.Width = compact ? 36 : 40;
        LogoAHost.Height = compact ? 36 : 40;
        LogoBHost.Width = compact ? 36 : 40;
        LogoBHost.Height = compact ? 36 : 40;
        LogoAInitial.FontSize = compact ? 12 : 13;
        LogoBInitial.FontSize = compact ? 12 : 13;

        // Both badges get the localized text here; ApplyWinnerState decides which one is visible.
        string victory = Loc.T("Detail_Bracket_Victory");
        VictoryAText.Text = victory;
        VictoryBText.Text = victory;

        ApplyLogoSlot(LogoAImage, LogoAInitial, Item?.LogoA, Item?.TeamAName);
        ApplyLogoSlot(LogoBImage, LogoBInitial, Item?.LogoB, Item?.TeamBName);
        ApplyWinnerState();
    }

    private void ApplyWinnerState()
    {
        string? winnerSide = Item?.WinnerSide;
        // A card is finished only when Status is "finished" in any letter case and WinnerSide is
        // not blank. The side is then compared exactly with "A" and "B", so a value such as "a"
        // leaves both teams undimmed and without a badge.
        bool finished = string.Equals(Item?.Status, "finished", StringComparison.OrdinalIgnoreCase) &&
                        !string.IsNullOrWhiteSpace(winnerSide);
        bool compact = Item?.IsCompact == true;

        TeamAHost.Opacity = finished && winnerSide == "B" ? 0.48 : 1;
        TeamBHost.Opacity = finished && winnerSide == "A" ? 0.48 : 1;
        TeamANameBlock.Foreground = finished && winnerSide == "A" ? WinnerBrush : PrimaryBrush;
        TeamBNameBlock.Foreground = finished && winnerSide == "B" ? WinnerBrush : PrimaryBrush;
        VictoryABadge.Visibility = finished && winnerSide == "A" ? Visibility.Visible : Visibility.Collapsed;
        VictoryBBadge.Visibility = finished && winnerSide == "B" ? Visibility.Visible : Visibility.Collapsed;

        // Full team names appear only in normal mode and only when present.
        TeamAFullBlock.Visibility = !compact && !string.IsNullOrWhiteSpace(Item?.TeamAFullName)
            ? Visibility.Visible
            : Visibility.Collapsed;
        TeamBFullBlock.Visibility = !compact && !string.IsNullOrWhiteSpace(Item?.TeamBFullName)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private static void ApplyLogoSlot(Image image, TextBlock initial, BitmapImage? logo, string? tag)
    {
        // With a logo, only visibility changes and the initial is cleared; this method does not
        // set the image source.
        if (logo is not null)
        {
            image.Visibility = Visibility.Visible;
            initial.Visibility = Visibility.Collapsed;
            initial.Text = "";
            return;
        }
        image.Visibility = Visibility.Collapsed;
        initial.Visibility = Visibility.Visible;
        initial.Text = MakeInitial(tag);
    }

    private static string MakeInitial(string? tag)
    {
        // For example, " nv " becomes "NV", "liquid" becomes "LI", and null, empty or
        // whitespace-only tags give "?".
        string trimmed = (tag ?? "?").Trim();
        if (trimmed.Length == 0) return "?";
        return trimmed.Length > 2 ? trimmed[..2].ToUpperInvariant() : trimmed.ToUpperInvariant();
    }
}
