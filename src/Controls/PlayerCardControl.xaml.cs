/*
 * Displays a PlayerCardItem in a card with a hand cursor and interaction feedback, and refreshes
 * the card's compiled bindings each time Item is assigned.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Controls;

public sealed partial class PlayerCardControl : UserControl
{
    public PlayerCardControl()
    {
        // Must run before the next lines, since CardRoot only exists once the markup is loaded.
        InitializeComponent();
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
        ArenaInteractionFeedback.Attach(this, CardRoot);
    }

    public static readonly DependencyProperty ItemProperty =
        DependencyProperty.Register(nameof(Item), typeof(PlayerCardItem), typeof(PlayerCardControl),
            new PropertyMetadata(null, OnItemChanged));

    public PlayerCardItem Item
    {
        get => (PlayerCardItem)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PlayerCardControl control)
        {
            // Re-evaluates the x:Bind bindings so the card shows the new item instead of stale
            // values.
            control.Bindings.Update();
        }
    }
}
