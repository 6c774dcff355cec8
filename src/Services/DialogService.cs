/*
 * Routes every ContentDialog shown through it behind one shared one-slot semaphore, so a dialog
 * opens only after the previous holder has finished. RunAsync takes the gate, runs the caller's
 * async work and releases the gate in finally. ShowAsync wraps ShowUnlockedAsync in RunAsync.
 * ConfirmAsync, AlertAsync and PromptAsync build their dialogs and go through ShowAsync. A dialog
 * without a XamlRoot is given the main window's root just before it is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace OpenSteam.Services;

/// <summary>
/// Serializes WinUI dialog use.
/// WinUI rejects a ContentDialog if another dialog is already open.
/// </summary>
internal static class DialogService
{
    /// <summary>
    /// One slot and not reentrant: work already running inside RunAsync must show dialogs with
    /// ShowUnlockedAsync, because calling ShowAsync there would wait on the slot it already holds.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>
    /// Returns the explicit root when one is given, otherwise the main window content's root; null
    /// when there is no main window instance or it has no content yet.
    /// </summary>
    public static XamlRoot? TryGetXamlRoot(XamlRoot? preferred = null) =>
        preferred ?? MainWindow.Instance?.Content?.XamlRoot;

    /// <summary>
    /// Holds the gate for the whole of action, so a sequence of dialogs inside one action can't be
    /// interleaved with other callers; the token only cancels waiting for the gate, not the action
    /// itself.
    /// </summary>
    public static async Task<T> RunAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        // Kept outside try: a canceled wait throws without taking the slot, so finally must not
        // release it. ConfigureAwait(true) resumes on the captured context, which keeps the
        // following dialog work on the UI thread.
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(true);
        try
        {
            return await action().ConfigureAwait(true);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Same gate handling as the generic overload, for actions that return no value.
    /// </summary>
    public static async Task RunAsync(Func<Task> action, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(true);
        try
        {
            await action().ConfigureAwait(true);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>Shows one dialog at a time.</summary>
    public static async Task<ContentDialogResult> ShowAsync(ContentDialog dialog,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        return await RunAsync(() => ShowUnlockedAsync(dialog), cancellationToken).ConfigureAwait(true);
    }

    /// <summary>Show without re-taking the gate. Use only when the caller already holds it.</summary>
    public static async Task<ContentDialogResult> ShowUnlockedAsync(ContentDialog dialog)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        // Fills a missing XamlRoot at show time, which covers dialogs built before the main window
        // had content.
        EnsureXamlRoot(dialog);
        // AsTask turns the WinRT async operation into a Task so it can be awaited with
        // ConfigureAwait.
        return await dialog.ShowAsync().AsTask().ConfigureAwait(true);
    }

    /// <summary>
    /// Chooses which button the dialog treats as default; Close makes the cancel button the
    /// default.
    /// </summary>
    public enum ConfirmDefault
    {
        Close,
        Primary,
    }

    /// <summary>Standard yes/no confirmation. Returns true when the primary action is chosen.</summary>
    public static async Task<bool> ConfirmAsync(string title, string message, string? primaryText = null, string? cancelText = null,
        ConfirmDefault defaultButton = ConfirmDefault.Close, XamlRoot? xamlRoot = null,
        CancellationToken cancellationToken = default)
    {
        // Blank or whitespace button texts fall back to the localized Common_Confirm and
        // Common_Cancel strings. XamlRoot may still be null here, and EnsureXamlRoot tries again
        // when the dialog is shown.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = CreateMessageBlock(message),
            PrimaryButtonText = string.IsNullOrWhiteSpace(primaryText)
                ? OpenSteam.Localization.Loc.T("Common_Confirm")
                : primaryText,
            CloseButtonText = string.IsNullOrWhiteSpace(cancelText)
                ? OpenSteam.Localization.Loc.T("Common_Cancel")
                : cancelText,
            DefaultButton = defaultButton == ConfirmDefault.Primary
                ? ContentDialogButton.Primary
                : ContentDialogButton.Close,
            XamlRoot = TryGetXamlRoot(xamlRoot),
        };
        var result = await ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
        // Any other result, the close button or None, counts as not confirmed.
        return result == ContentDialogResult.Primary;
    }

    /// <summary>Single-button information dialog.</summary>
    public static async Task AlertAsync(string title, string message, string? closeText = null,
        XamlRoot? xamlRoot = null, CancellationToken cancellationToken = default)
    {
        // The only button is the close button, labelled with the Common_Confirm string unless
        // closeText is given.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = CreateMessageBlock(message),
            CloseButtonText = string.IsNullOrWhiteSpace(closeText)
                ? OpenSteam.Localization.Loc.T("Common_Confirm")
                : closeText,
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = TryGetXamlRoot(xamlRoot),
        };
        await ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
    }

    /// <summary>
    /// Prompts for a short text code. Returns the entered string, or <c>null</c> when the
    /// dialog is canceled.
    /// </summary>
    public static async Task<string?> PromptAsync(string title, string message, string? placeholder = null,
        string? primaryText = null, string? cancelText = null, int maxLength = 64,
        XamlRoot? xamlRoot = null, CancellationToken cancellationToken = default)
    {
        // A maxLength of zero or below falls back to 64, e.g. maxLength -1 gives a box that
        // accepts 64 characters.
        var codeBox = new TextBox
        {
            PlaceholderText = placeholder ?? "",
            MaxLength = maxLength > 0 ? maxLength : 64,
            Margin = new Thickness(0, 12, 0, 0),
        };
        var content = new StackPanel { Spacing = 4 };
        content.Children.Add(CreateMessageBlock(message));
        content.Children.Add(codeBox);
        var dialog = new ContentDialog
        {
            Title = title,
            Content = content,
            PrimaryButtonText = string.IsNullOrWhiteSpace(primaryText)
                ? OpenSteam.Localization.Loc.T("Common_Confirm")
                : primaryText,
            CloseButtonText = string.IsNullOrWhiteSpace(cancelText)
                ? OpenSteam.Localization.Loc.T("Common_Cancel")
                : cancelText,
            DefaultButton = ContentDialogButton.Primary,
            XamlRoot = TryGetXamlRoot(xamlRoot),
        };
        var result = await ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
        // Only the primary result returns text, trimmed, so confirming an empty box yields an
        // empty string while canceling yields null.
        return result == ContentDialogResult.Primary ? codeBox.Text.Trim() : null;
    }

    /// <summary>
    /// Throws InvalidOperationException when neither the dialog nor the main window supplies a
    /// root, since the dialog can't be shown without one.
    /// </summary>
    private static void EnsureXamlRoot(ContentDialog dialog)
    {
        if (dialog.XamlRoot != null)
            return;
        // Fall back to the main window's root.
        dialog.XamlRoot = TryGetXamlRoot() ?? throw new InvalidOperationException("窗口尚未就绪，无法显示对话框。");
    }

    /// <summary>
    /// A null message becomes empty text, and wrapping keeps long messages within the dialog width.
    /// </summary>
    private static TextBlock CreateMessageBlock(string message) => new()
    {
        Text = message ?? "",
        TextWrapping = TextWrapping.Wrap,
    };
}
