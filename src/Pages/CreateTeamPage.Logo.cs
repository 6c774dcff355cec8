/*
 * Lets the user choose a team logo image, keeping its path in a field that the submit handler
 * uploads and the language handler checks, and showing the file name and a preview.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;

namespace OpenSteam.Pages;

public sealed partial class CreateTeamPage : Page, INotifyPropertyChanged
{
    private string? _logoPath;

    private async void PickLogo_Click(object sender, RoutedEventArgs e)
    {
        var picker = new Windows.Storage.Pickers.FileOpenPicker();
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(MainWindow.Instance);
        // A desktop WinUI picker has to be tied to the owning window handle before it is shown, or
        // showing it fails.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
        picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
        picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".webp");

        var file = await picker.PickSingleFileAsync();
        // When the user cancels, any earlier choice stays as it was.
        if (file is null)
        {
            return;
        }

        // The hint now shows the file name, so OnLanguageChanged leaves it alone while this path
        // is set.
        _logoPath = file.Path;
        LogoHintText.Text = file.Name;
        try
        {
            // If the preview cannot load, the path stays set and the logo is still uploaded on
            // submit.
            LogoPreview.Source = new BitmapImage(new Uri(file.Path));
        }
        catch
        {
            // Preview is best-effort.
        }
    }
}
