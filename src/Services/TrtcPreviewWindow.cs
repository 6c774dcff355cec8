/*
 * A 360 by 240 black preview window that follows a native owner window. The owner calls
 * AttachToOwner, calls OnOwnerBoundsChanged whenever it moves or resizes, and calls CloseFromOwner
 * at teardown. The _closingFromOwner flag decides whether closing raises StopRequested.
 * WaitUntilRenderReadyAsync completes at the first render, or at close if that comes first.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace OpenSteam.Services;

/// <summary>
/// TRTC 本地预览小窗（WPF，运行在 WpfStaDispatcher 线程）：停靠在主窗口右下角，关闭即停止推流。
/// </summary>
internal sealed class TrtcPreviewWindow : Window
{
    private const double OwnerInset = 16;
    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiters from running inline inside OnContentRendered
    /// or OnClosed on this window's dispatcher.
    /// </summary>
    private readonly TaskCompletionSource _renderReady = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private nint _ownerHwnd;
    private bool _closingFromOwner;
    private bool _closed;

    public TrtcPreviewWindow()
    {
        Title = "TRTC";
        Width = 360;
        Height = 240;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // Manual startup placement lets the Left and Top set by PlaceAtOwnerCorner take effect.
        WindowStartupLocation = WindowStartupLocation.Manual;
        Background = Brushes.Black;
        PreviewImage = new Image { Stretch = Stretch.Uniform };
        Content = PreviewImage;
    }

    public Image PreviewImage { get; }

    /// <summary>Raised when the user closes the window; a close from the owner does not raise it.</summary>
    public event Action? StopRequested;

    public void AttachToOwner(nint ownerHwnd)
    {
        _ownerHwnd = ownerHwnd;
        new WindowInteropHelper(this).Owner = ownerHwnd;
        PlaceAtOwnerCorner();
    }

    /// <summary>Called from the owner's thread; the move runs on this window's dispatcher.</summary>
    public void OnOwnerBoundsChanged() => Dispatcher.BeginInvoke(PlaceAtOwnerCorner);

    public Task WaitUntilRenderReadyAsync() => _renderReady.Task;

    public void CloseFromOwner()
    {
        // A repeated call after the window has closed does nothing.
        if (_closed) return;
        _closingFromOwner = true;
        Close();
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);
        _renderReady.TrySetResult();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        _closed = true;
        // Completing here as well means an awaiter is not left waiting when the window closes
        // before its first render; TrySetResult ignores the second completion.
        _renderReady.TrySetResult();
        if (!_closingFromOwner)
            StopRequested?.Invoke();
    }

    private void PlaceAtOwnerCorner()
    {
        // The move is skipped when the window is closed, no owner is attached, or the owner's
        // rectangle cannot be read.
        if (_closed || _ownerHwnd == 0 || !GetWindowRect(_ownerHwnd, out var rect))
            return;

        // GetWindowRect gives device pixels; Left/Top are device-independent units.
        var dpi = VisualTreeHelper.GetDpi(this);
        // With the owner's right edge at 1920 device pixels and DpiScaleX 1.5, the edge is at 1280
        // DIPs, so Left = 1280 − 360 − 16 = 904.
        Left = rect.Right / dpi.DpiScaleX - Width - OwnerInset;
        Top = rect.Bottom / dpi.DpiScaleY - Height - OwnerInset;
    }

    /// <summary>
    /// Sequential layout of four ints matches the Win32 RECT that GetWindowRect fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetWindowRect(nint hWnd, out RECT rect);
}
