/*
 * Lets a signed-in portal user see their student verification status and submit a new request. On
 * navigation it reads the API base URL and token from saved settings, fetches the status and binds
 * it to the status label, reject reason, prefilled fields and form visibility. The two pickers
 * only store local image paths. Submit checks the token, Steam ID, phone format and both images,
 * uploads each image to get a key, then sends the keys with the trimmed form text and rebinds from
 * the returned status. Submit reuses the _apiBaseUrl and _token that the status load set.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using OpenSteam.Localization;
using OpenSteam.Models;
using OpenSteam.Services;
using WinRT.Interop;
using Windows.Storage.Pickers;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace OpenSteam.Pages;

public sealed partial class StudentVerifyPage : Page, INotifyPropertyChanged
{
    private readonly JalvavoPortalApiClient _api = new();

    private string _apiBaseUrl = "";
    private string _token = "";
    private string? _idCardPath;
    private string? _studentCardPath;

    public event PropertyChangedEventHandler? PropertyChanged;

    public StudentVerifyPage()
    {
        InitializeComponent();
        // Subscribing on Loaded and removing on Unloaded keeps the static Loc event from holding
        // this page after it leaves the visual tree.
        Loaded += (_, _) => Loc.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.LanguageChanged -= OnLanguageChanged;
    }

    internal LocalizedStrings Strings => Loc.Strings;

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await LoadStatusAsync();
    }

    private void OnLanguageChanged()
    {
        // Raising a change for Strings makes every binding against Strings re-read its localized
        // text.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Strings)));
    }

    private async Task LoadStatusAsync()
    {
        LoadingRing.IsActive = true;
        LoadingRing.Visibility = Visibility.Visible;
        try
        {
            var settings = AppState.SettingsService.Load();
            _apiBaseUrl = settings.JalvavoApiBaseUrl;
            // A null token throws the not-logged-in message, which the catch below shows. The
            // status request is then skipped and the form stays hidden.
            _token = settings.JalvavoPortalToken?.Trim() ?? throw new InvalidOperationException(Loc.T("PortalAuth_Status_NotLoggedIn"));
            var status = await _api.GetStudentVerifyStatusAsync(_apiBaseUrl, _token);
            BindStatus(status);
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
            // Any load failure hides the form, so submitting is only offered once a status has
            // been bound.
            FormPanel.Visibility = Visibility.Collapsed;
        }
        finally
        {
            LoadingRing.IsActive = false;
            LoadingRing.Visibility = Visibility.Collapsed;
        }
    }

    private void BindStatus(StudentVerifyStatus status)
    {
        // A missing status counts as "none", which shows the none label and allows the form.
        var st = status.Status ?? "none";
        StatusText.Text = StudentStatusLabel(st);
        if (st == "rejected" && !string.IsNullOrWhiteSpace(status.RejectReason))
        {
            RejectText.Text = Loc.Tf("Student_Reject_Format", status.RejectReason!);
            RejectText.Visibility = Visibility.Visible;
        }
        else
            RejectText.Visibility = Visibility.Collapsed;

        // Approved and pending hide the form. An unrecognised status also hides it, while its
        // label falls through to the none text.
        var allowForm = st is "none" or "rejected" or "expired";
        FormPanel.Visibility = allowForm ? Visibility.Visible : Visibility.Collapsed;
        // Server values overwrite a box only when they are non-blank, so empty fields from the
        // server leave the user's typing in place.
        if (!string.IsNullOrWhiteSpace(status.SchoolName))
            SchoolBox.Text = status.SchoolName;
        if (!string.IsNullOrWhiteSpace(status.StudentNo))
            StudentNoBox.Text = status.StudentNo;
        if (!string.IsNullOrWhiteSpace(status.EducationLevel))
            EducationBox.Text = status.EducationLevel;
    }

    private static string StudentStatusLabel(string status)
        => status switch
        {
            "approved" => Loc.T("Student_Status_Approved"),
            "pending" => Loc.T("Student_Status_Pending"),
            "rejected" => Loc.T("Student_Status_Rejected"),
            "expired" => Loc.T("Student_Status_Expired"),
            _ => Loc.T("Student_Status_None")
        };

    private async void PickIdCard_Click(object sender, RoutedEventArgs e)
    {
        var path = await PickImageAsync();
        // A cancelled picker returns null, which keeps the earlier selection and its label.
        if (path is null) return;
        _idCardPath = path;
        IdCardPathText.Text = System.IO.Path.GetFileName(path);
    }

    private async void PickStudentCard_Click(object sender, RoutedEventArgs e)
    {
        var path = await PickImageAsync();
        if (path is null) return;
        _studentCardPath = path;
        StudentCardPathText.Text = System.IO.Path.GetFileName(path);
    }

    private async Task<string?> PickImageAsync()
    {
        var picker = new FileOpenPicker();
        // HWND-based WinRT pickers must be initialized against the window.
        var hwnd = WindowNative.GetWindowHandle(MainWindow.Instance);
        InitializeWithWindow.Initialize(picker, hwnd);
        picker.ViewMode = PickerViewMode.Thumbnail;
        picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        picker.FileTypeFilter.Add(".webp");
        var file = await picker.PickSingleFileAsync();
        // The result is null when the user closes the picker without choosing a file.
        return file?.Path;
    }

    private async void SubmitButton_Click(object sender, RoutedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
        // _token stays empty when the load failed before it was set, so submit stops here instead
        // of calling the API.
        if (string.IsNullOrWhiteSpace(_token))
        {
            ErrorText.Text = Loc.T("PortalAuth_Status_NotLoggedIn");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        var profile = AppState.PortalAuthService.CurrentUser;
        if (string.IsNullOrWhiteSpace(profile?.SteamId))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedSteam");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // After trimming, the phone must be 11 digits starting with 1. For example, "13800000000"
        // passes, but "+8613800000000" and "1380000000" fail.
        if (string.IsNullOrWhiteSpace(profile.Phone) || !Regex.IsMatch(profile.Phone.Trim(), @"^1\d{10}$"))
        {
            ErrorText.Text = Loc.T("Team_Error_NeedPhone");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        if (string.IsNullOrWhiteSpace(_idCardPath) || string.IsNullOrWhiteSpace(_studentCardPath))
        {
            ErrorText.Text = Loc.T("Student_Error_NeedImages");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }

        // The button stays disabled while the uploads and the submit run, which blocks a second
        // concurrent submission. The finally block re-enables it whatever the outcome.
        SubmitButton.IsEnabled = false;
        try
        {
            // The uploads run one after the other. If the second upload or the submit throws, the
            // first image is already uploaded and only the error message is shown.
            var idKey = await _api.UploadStudentVerifyDocumentAsync(_apiBaseUrl, _token, _idCardPath!);
            var studentKey = await _api.UploadStudentVerifyDocumentAsync(_apiBaseUrl, _token, _studentCardPath!);
            var body = new StudentVerifySubmitRequestBody
            {
                IdCardImageKey = idKey,
                StudentCardImageKey = studentKey,
                SchoolName = SchoolBox.Text?.Trim(),
                StudentNo = StudentNoBox.Text?.Trim(),
                EducationLevel = EducationBox.Text?.Trim()
            };
            var status = await _api.SubmitStudentVerifyAsync(_apiBaseUrl, _token, body);
            // The profile is refreshed before rebinding. If the refresh throws, the new status
            // isn't bound and the success message isn't shown, even though the submit returned.
            await AppState.PortalAuthService.RefreshProfileAsync();
            BindStatus(status);
            AppState.ShowStatus(Loc.T("Student_Submit_Success"), InfoBarSeverity.Success);
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorText.Visibility = Visibility.Visible;
        }
        finally
        {
            SubmitButton.IsEnabled = true;
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e) => AppNavigation.GoBack();
}
