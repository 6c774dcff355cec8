/*
 * A clickable card that shows one TeamListItem; setting Item refreshes its compiled bindings, and
 * construction gives it a hand cursor and attaches interaction feedback to its root element.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Controls;

public sealed partial class TeamCardControl : UserControl
{
    public TeamCardControl()
    {
        InitializeComponent();
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
        // This must follow InitializeComponent, because CardRoot is only created there.
        ArenaInteractionFeedback.Attach(this, CardRoot);
    }

    public static readonly DependencyProperty ItemProperty =
        DependencyProperty.Register(
            nameof(Item),
            typeof(TeamListItem),
            typeof(TeamCardControl),
            new PropertyMetadata(null, OnItemChanged));

    public TeamListItem? Item
    {
        get => (TeamListItem?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Update re-evaluates the compiled x:Bind expressions so the card shows the new Item.
        if (d is TeamCardControl self)
            self.Bindings.Update();
    }
}
