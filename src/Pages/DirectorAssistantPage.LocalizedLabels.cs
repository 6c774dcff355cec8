/*
 * Fills the page's named controls with localized text: headers and placeholders on input boxes,
 * captions on buttons, and text on labels, each looked up by key through Strings.Get. Captions
 * that repeat across rows (copy URL, open URL, refresh, token fallback) are fetched once into a
 * local and assigned to every control that shares them. Each assignment touches only its own
 * property, so the order of the groups does not change the result.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml.Controls;

namespace OpenSteam.Pages;

public sealed partial class DirectorAssistantPage : Page, INotifyPropertyChanged
{
    // ─── Localized labels ─────────────────────────────────────────────────

    private void ApplyStringBindings()
    {
        // Highlights
        HighlightsHintText.Text = Strings.Get("Director_Highlights_Hint");
        // Header and PlaceholderText are separate properties, so each needs its own key; the
        // placeholder only shows while the box is empty.
        HighlightsDemoPathBox.Header = Strings.Get("Director_Highlights_DemoPath");
        HighlightsDemoPathBox.PlaceholderText = Strings.Get("Director_Highlights_DemoPath_Placeholder");
        HighlightsPlayerBox.Header = Strings.Get("Director_Highlights_Player");
        HighlightsPlayerBox.PlaceholderText = Strings.Get("Director_Highlights_Player_Placeholder");
        OpenHighlightsFolderButton.Content = Strings.Get("Director_Btn_OpenHighlightsFolder");
        OpenHighlightsWorkButton.Content = Strings.Get("Director_Btn_OpenHighlightsWork");
        OpenHighlightsOutButton.Content = Strings.Get("Director_Btn_OpenHighlightsOut");
        UninstallHighlightsButton.Content = Strings.Get("Director_Btn_UninstallHighlights");
        InstallHighlightsButton.Content = Strings.Get("Director_Btn_InstallHighlights");
        SetupHighlightsButton.Content = Strings.Get("Director_Btn_SetupHighlights");
        PickDemoButton.Content = Strings.Get("Director_Btn_PickDemo");
        AnalyzeHighlightsButton.Content = Strings.Get("Director_Btn_AnalyzeHighlights");
        RunHighlightsButton.Content = Strings.Get("Director_Btn_RunHighlights");
        StopHighlightsButton.Content = Strings.Get("Director_Btn_StopHighlights");

        // GSI and overlay tokens
        GsiUriBox.Header = Strings.Get("Settings_Director_GsiUri");
        GsiTokenBox.Header = Strings.Get("Settings_Director_GsiToken");
        GsiViewerTokenBox.Header = Strings.Get("Director_Overlay_ViewerToken");
        GsiReadonlyTokenBox.Header = Strings.Get("Director_Overlay_ReadonlyToken");
        BpWsTokenBox.Header = Strings.Get("Director_Overlay_BpWsToken");
        // One lookup serves both the BP WS and HUD TRTC token boxes, so both show identical
        // placeholder text; giving them different hints would need a second key.
        string tokenFallback = Strings.Get("Director_Overlay_TokenFallbackPlaceholder");
        BpWsTokenBox.PlaceholderText = tokenFallback;
        HudTrtcTokenBox.PlaceholderText = tokenFallback;
        HudTrtcTokenBox.Header = Strings.Get("Director_Overlay_HudTrtcToken");

        // OBS overlay URLs
        ObsSectionText.Text = Strings.Get("Director_Overlay_ObsSection");
        OpenHudHomeButton.Content = Strings.Get("Director_Btn_OpenHudHome");
        ObsBpUrlBox.Header = Strings.Get("Director_Overlay_BpUrl");

        // All six copy buttons get the same caption, so the user can only tell the rows apart by
        // the box headers set below.
        string copyUrl = Strings.Get("Director_Btn_CopyUrl");
        CopyBpUrlButton.Content = copyUrl;
        CopyCamsMockUrlButton.Content = copyUrl;
        CopyCamsUrlButton.Content = copyUrl;
        CopyLiveCamsUrlButton.Content = copyUrl;
        CopyLiveUrlButton.Content = copyUrl;
        CopyLivePreviewUrlButton.Content = copyUrl;

        // Same sharing as the copy caption: all six open buttons read one key.
        string openUrl = Strings.Get("Director_Btn_OpenUrl");
        OpenBpUrlButton.Content = openUrl;
        OpenCamsMockUrlButton.Content = openUrl;
        OpenCamsUrlButton.Content = openUrl;
        OpenLiveCamsUrlButton.Content = openUrl;
        OpenLiveUrlButton.Content = openUrl;
        OpenLivePreviewUrlButton.Content = openUrl;

        // These headers are the only text that tells the URL rows apart, since every row's copy
        // and open buttons share their captions.
        ObsCamsMockUrlBox.Header = Strings.Get("Director_Overlay_CamsMockUrl");
        ObsCamsUrlBox.Header = Strings.Get("Director_Overlay_CamsUrl");
        ObsLiveCamsUrlBox.Header = Strings.Get("Director_Overlay_LiveCamsUrl");
        ObsLiveUrlBox.Header = Strings.Get("Director_Overlay_LiveUrl");
        ObsLivePreviewUrlBox.Header = Strings.Get("Director_Overlay_LivePreviewUrl");

        // Overlay and GSI actions
        StartOverlayButton.Content = Strings.Get("Director_Btn_StartOverlay");
        StopOverlayButton.Content = Strings.Get("Director_Btn_StopOverlay");
        InstallGsiButton.Content = Strings.Get("Director_Btn_InstallGsi");
        UninstallOverlayButton.Content = Strings.Get("Director_Btn_UninstallOverlay");

        // Replay
        ReplayMapLabel.Text = Strings.Get("Director_Replay_MapLabel");
        ReplayRoundLabel.Text = Strings.Get("Director_Replay_RoundLabel");
        StartReplayButton.Content = Strings.Get("Director_Btn_StartReplay");

        // Replay and match refresh buttons share one caption, so changing the text for one changes
        // it for both.
        string refresh = Strings.Get("Director_Btn_Refresh");
        RefreshReplayButton.Content = refresh;
        RefreshMatchButton.Content = refresh;

        // Server connection
        ObAddressBox.Header = Strings.Get("Director_Field_Address");
        // Only the header is localized for the password and connect command boxes, unlike
        // MatchIdBox, which also gets a placeholder.
        ObPasswordBox.Header = Strings.Get("Director_Field_ServerPassword");
        ObConnectCommandBox.Header = Strings.Get("Director_Field_ConnectCommand");
        JoinServerButton.Content = Strings.Get("Director_Btn_JoinServer");
        CopyConnectButton.Content = Strings.Get("Director_Btn_CopyConnect");
        CleanWatchButton.Content = Strings.Get("Director_Btn_CleanWatch");
        FullWatchButton.Content = Strings.Get("Director_Btn_FullWatch");
        MatchIdBox.Header = Strings.Get("Director_Field_MatchId");
        MatchIdBox.PlaceholderText = Strings.Get("Director_Field_MatchId_Placeholder");

        // The page title is set last, but being independent of the other controls it could sit
        // anywhere in the method.
        TitleText.Text = Strings.Get("Director_Title");
    }
}
