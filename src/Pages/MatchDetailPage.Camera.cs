using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using OpenSteam.Localization;
using OpenSteam.Services;

namespace OpenSteam.Pages;

/// <summary>
/// 比赛详情页的摄像头推流开关：只对当前登录选手参赛的比赛显示；开启时把 JalvavoMatchId 设为本场，
/// 用设置页选的摄像头推流（诚信探针的上报也带上这个比赛 ID）。
/// </summary>
public sealed partial class MatchDetailPage
{
    private long _cameraMatchId;

    /// <summary>
    /// Called after the match has loaded; the control stays hidden unless /api/v1/me/matches lists
    /// this match.
    /// </summary>
    private async Task LoadCameraControlAsync(string matchId)
    {
        CameraToggleButton.Visibility = Visibility.Collapsed;
        var settings = AppState.SettingsService.Load();
        if (!long.TryParse(matchId, out var id) ||
            string.IsNullOrWhiteSpace(settings.JalvavoApiBaseUrl) ||
            string.IsNullOrWhiteSpace(settings.JalvavoPortalToken))
            return;

        try
        {
            var mine = await _api.GetMyMatchesAsync(settings.JalvavoApiBaseUrl, settings.JalvavoPortalToken);
            if (!mine.Any(m => m.Id == matchId))
                return;
        }
        catch (Exception ex)
        {
            AppLog.Warn("加载我的对局失败，不显示摄像头开关：" + ex.Message);
            return;
        }

        _cameraMatchId = id;
        UpdateCameraButton();
        CameraToggleButton.Visibility = Visibility.Visible;
        // The preview window's own stop button ends the stream off this page, so the label follows
        // the coordinator's state.
        AppState.TrtcStream.StateChanged += OnCameraStateChanged;
        Unloaded += (_, _) => AppState.TrtcStream.StateChanged -= OnCameraStateChanged;
    }

    private bool IsStreamingThisMatch =>
        AppState.TrtcStream.IsStreaming && AppState.SettingsService.Load().JalvavoMatchId == _cameraMatchId;

    private void OnCameraStateChanged() => _dispatcherQueue.TryEnqueue(UpdateCameraButton);

    private void UpdateCameraButton() =>
        CameraToggleButton.Content = Loc.T(IsStreamingThisMatch ? "MatchDetail_Camera_Stop" : "MatchDetail_Camera_Start");

    private async void CameraToggleButton_Click(object sender, RoutedEventArgs e)
    {
        CameraToggleButton.IsEnabled = false;
        try
        {
            if (IsStreamingThisMatch)
            {
                await AppState.TrtcStream.StopAsync();
                return;
            }

            // The camera chosen on the settings page, or the first one when it is gone.
            var device = await AppState.TrtcStream.ResolveDeviceAsync();
            if (device == null)
            {
                AppState.ShowStatus(Loc.T("MatchDetail_Camera_NoDevice"), InfoBarSeverity.Warning);
                return;
            }

            var settings = AppState.SettingsService.Load();
            settings.JalvavoMatchId = _cameraMatchId;
            AppState.SettingsService.Save(settings);
            // A stream for another match is stopped by StartAsync once this match's credentials
            // are fetched.
            await AppState.TrtcStream.StartAsync(device.Id, device.Name);
        }
        catch (Exception ex)
        {
            AppState.ShowStatus(ex.Message, InfoBarSeverity.Error);
        }
        finally
        {
            CameraToggleButton.IsEnabled = true;
            UpdateCameraButton();
        }
    }
}
