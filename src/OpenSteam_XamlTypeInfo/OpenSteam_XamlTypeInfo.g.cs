#pragma warning disable 1591

namespace OpenSteam.OpenSteam_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];
            switch (typeIndex)
            {
                case 0: // Microsoft.UI.Xaml.Controls.XamlControlsResources
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    userTypeInfo.DictionaryAdd = MapAdd_0_XamlControlsResources;
                    userTypeInfo.StaticInitializer = StaticInitializer_0_XamlControlsResources;
                    userTypeInfo.Activator = Activate_0_XamlControlsResources;
                    userTypeInfo.AddMemberName("UseCompactResources");
                    xamlType = userTypeInfo;
                }
                break;
                case 1: // Microsoft.Web.WebView2.Core.CoreWebView2PermissionState
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 2: // Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedKind
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 3: // Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedReason
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 4: // Microsoft.UI.Color
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userTypeInfo.StaticInitializer = StaticInitializer_4_Color;
                    userTypeInfo.AddMemberName("A");
                    userTypeInfo.AddMemberName("R");
                    userTypeInfo.AddMemberName("G");
                    userTypeInfo.AddMemberName("B");
                    xamlType = userTypeInfo;
                }
                break;
                case 5: // System.ValueType
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_5_ValueType;
                    xamlType = userTypeInfo;
                }
                break;
                case 6: // System.Byte
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userTypeInfo.StaticInitializer = StaticInitializer_6_Byte;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 7: // Microsoft.UI.Xaml.CornerRadius
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userTypeInfo.StaticInitializer = StaticInitializer_7_CornerRadius;
                    userTypeInfo.AddMemberName("TopLeft");
                    userTypeInfo.AddMemberName("TopRight");
                    userTypeInfo.AddMemberName("BottomRight");
                    userTypeInfo.AddMemberName("BottomLeft");
                    xamlType = userTypeInfo;
                }
                break;
                case 8: // System.Double
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 9: // Microsoft.UI.Xaml.Controls.SelectorBar
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userTypeInfo.Activator = Activate_9_SelectorBar;
                    userTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.SelectorBar.Items");
                    userTypeInfo.StaticInitializer = StaticInitializer_9_SelectorBar;
                    userTypeInfo.AddMemberName("Items");
                    userTypeInfo.AddMemberName("SelectedItem");
                    xamlType = userTypeInfo;
                }
                break;
                case 10: // Microsoft.UI.Xaml.Controls.SelectorBarSelectionChangedEventArgs
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 11: // Windows.Foundation.Collections.IVector`1
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, null);
                    userTypeInfo.CollectionAdd = VectorAdd_11_IList;
                    userTypeInfo.StaticInitializer = StaticInitializer_11_IList;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 12: // Microsoft.UI.Xaml.Controls.SelectorBarItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer"));
                    userTypeInfo.Activator = Activate_12_SelectorBarItem;
                    userTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    userTypeInfo.StaticInitializer = StaticInitializer_12_SelectorBarItem;
                    userTypeInfo.AddMemberName("Icon");
                    userTypeInfo.AddMemberName("Text");
                    xamlType = userTypeInfo;
                }
                break;
                case 13: // Microsoft.UI.Xaml.Controls.ItemContainer
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userTypeInfo.Activator = Activate_13_ItemContainer;
                    userTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    userTypeInfo.StaticInitializer = StaticInitializer_13_ItemContainer;
                    userTypeInfo.AddMemberName("Child");
                    userTypeInfo.AddMemberName("IsSelected");
                    xamlType = userTypeInfo;
                }
                break;
                case 14: // System.String
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 15: // System.UInt32
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 16: // Microsoft.UI.Xaml.Style
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 17: // Microsoft.UI.Xaml.Controls.NavigationViewItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    userTypeInfo.Activator = Activate_17_NavigationViewItem;
                    userTypeInfo.StaticInitializer = StaticInitializer_17_NavigationViewItem;
                    userTypeInfo.AddMemberName("CompactPaneLength");
                    userTypeInfo.AddMemberName("HasUnrealizedChildren");
                    userTypeInfo.AddMemberName("Icon");
                    userTypeInfo.AddMemberName("InfoBadge");
                    userTypeInfo.AddMemberName("IsChildSelected");
                    userTypeInfo.AddMemberName("IsExpanded");
                    userTypeInfo.AddMemberName("MenuItems");
                    userTypeInfo.AddMemberName("MenuItemsSource");
                    userTypeInfo.AddMemberName("SelectsOnInvoked");
                    xamlType = userTypeInfo;
                }
                break;
                case 18: // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userTypeInfo.StaticInitializer = StaticInitializer_18_NavigationViewItemBase;
                    userTypeInfo.AddMemberName("IsSelected");
                    xamlType = userTypeInfo;
                }
                break;
                case 19: // Microsoft.UI.Xaml.Media.SolidColorBrush
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 20: // Microsoft.UI.Xaml.Controls.InfoBadge
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userTypeInfo.StaticInitializer = StaticInitializer_20_InfoBadge;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 21: // Windows.Foundation.Collections.IVector`1
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, null);
                    userTypeInfo.CollectionAdd = VectorAdd_21_IList;
                    userTypeInfo.StaticInitializer = StaticInitializer_21_IList;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 22: // Microsoft.UI.Xaml.Thickness
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userTypeInfo.StaticInitializer = StaticInitializer_22_Thickness;
                    userTypeInfo.AddMemberName("Left");
                    userTypeInfo.AddMemberName("Top");
                    userTypeInfo.AddMemberName("Right");
                    userTypeInfo.AddMemberName("Bottom");
                    xamlType = userTypeInfo;
                }
                break;
                case 23: // System.Boolean
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 24: // OpenSteam.Controls.MatchCardControl
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userTypeInfo.Activator = Activate_24_MatchCardControl;
                    userTypeInfo.StaticInitializer = StaticInitializer_24_MatchCardControl;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.AddMemberName("Item");
                    xamlType = userTypeInfo;
                }
                break;
                case 25:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 26: // OpenSteam.Models.MatchCardItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_26_MatchCardItem;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 27: // OpenSteam.Controls.PlayerCardControl
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userTypeInfo.Activator = Activate_27_PlayerCardControl;
                    userTypeInfo.StaticInitializer = StaticInitializer_27_PlayerCardControl;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.AddMemberName("Item");
                    xamlType = userTypeInfo;
                }
                break;
                case 28: // OpenSteam.Models.PlayerCardItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_28_PlayerCardItem;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 29: // OpenSteam.Controls.TeamCardControl
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userTypeInfo.Activator = Activate_29_TeamCardControl;
                    userTypeInfo.StaticInitializer = StaticInitializer_29_TeamCardControl;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.AddMemberName("Item");
                    xamlType = userTypeInfo;
                }
                break;
                case 30: // OpenSteam.Models.TeamListItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_30_TeamListItem;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 31: // OpenSteam.Controls.TournamentCardControl
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userTypeInfo.Activator = Activate_31_TournamentCardControl;
                    userTypeInfo.StaticInitializer = StaticInitializer_31_TournamentCardControl;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.AddMemberName("Item");
                    xamlType = userTypeInfo;
                }
                break;
                case 32: // OpenSteam.Models.HomeTournamentItem
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_32_HomeTournamentItem;
                    userTypeInfo.SetIsLocalType();
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 33: // Microsoft.UI.Xaml.Controls.ProgressRing
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userTypeInfo.Activator = Activate_33_ProgressRing;
                    userTypeInfo.StaticInitializer = StaticInitializer_33_ProgressRing;
                    userTypeInfo.AddMemberName("IsActive");
                    userTypeInfo.AddMemberName("IsIndeterminate");
                    userTypeInfo.AddMemberName("Maximum");
                    userTypeInfo.AddMemberName("Minimum");
                    userTypeInfo.AddMemberName("TemplateSettings");
                    userTypeInfo.AddMemberName("Value");
                    xamlType = userTypeInfo;
                }
                break;
                case 34: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.StaticInitializer = StaticInitializer_34_ProgressRingTemplateSettings;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 35:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 36: // Microsoft.UI.Xaml.Controls.InfoBar
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userTypeInfo.Activator = Activate_36_InfoBar;
                    userTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    userTypeInfo.StaticInitializer = StaticInitializer_36_InfoBar;
                    userTypeInfo.AddMemberName("Content");
                    userTypeInfo.AddMemberName("IsOpen");
                    userTypeInfo.AddMemberName("IsClosable");
                    userTypeInfo.AddMemberName("ActionButton");
                    userTypeInfo.AddMemberName("CloseButtonCommand");
                    userTypeInfo.AddMemberName("CloseButtonCommandParameter");
                    userTypeInfo.AddMemberName("CloseButtonStyle");
                    userTypeInfo.AddMemberName("ContentTemplate");
                    userTypeInfo.AddMemberName("IconSource");
                    userTypeInfo.AddMemberName("IsIconVisible");
                    userTypeInfo.AddMemberName("Message");
                    userTypeInfo.AddMemberName("Severity");
                    userTypeInfo.AddMemberName("TemplateSettings");
                    userTypeInfo.AddMemberName("Title");
                    xamlType = userTypeInfo;
                }
                break;
                case 37:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 38: // System.Windows.Input.ICommand
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, null);
                    userTypeInfo.StaticInitializer = StaticInitializer_38_ICommand;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 39:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 40:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 41: // Microsoft.UI.Xaml.XamlUICommand
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 42: // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_42_InfoBarSeverity;
                    userTypeInfo.AddEnumValue("Informational", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    userTypeInfo.AddEnumValue("Success", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    userTypeInfo.AddEnumValue("Warning", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    userTypeInfo.AddEnumValue("Error", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                    xamlType = userTypeInfo;
                }
                break;
                case 43: // System.Enum
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    userTypeInfo.StaticInitializer = StaticInitializer_43_Enum;
                    xamlType = userTypeInfo;
                }
                break;
                case 44: // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.StaticInitializer = StaticInitializer_44_InfoBarTemplateSettings;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 45: // Microsoft.UI.Xaml.Controls.NavigationView
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userTypeInfo.Activator = Activate_45_NavigationView;
                    userTypeInfo.StaticInitializer = StaticInitializer_45_NavigationView;
                    userTypeInfo.AddMemberName("PaneDisplayMode");
                    userTypeInfo.AddMemberName("OpenPaneLength");
                    userTypeInfo.AddMemberName("CompactPaneLength");
                    userTypeInfo.AddMemberName("IsSettingsVisible");
                    userTypeInfo.AddMemberName("IsBackButtonVisible");
                    userTypeInfo.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    userTypeInfo.AddMemberName("MenuItems");
                    userTypeInfo.AddMemberName("FooterMenuItems");
                    userTypeInfo.AddMemberName("AlwaysShowHeader");
                    userTypeInfo.AddMemberName("AutoSuggestBox");
                    userTypeInfo.AddMemberName("CompactModeThresholdWidth");
                    userTypeInfo.AddMemberName("ContentOverlay");
                    userTypeInfo.AddMemberName("DisplayMode");
                    userTypeInfo.AddMemberName("ExpandedModeThresholdWidth");
                    userTypeInfo.AddMemberName("FooterMenuItemsSource");
                    userTypeInfo.AddMemberName("Header");
                    userTypeInfo.AddMemberName("HeaderTemplate");
                    userTypeInfo.AddMemberName("IsBackEnabled");
                    userTypeInfo.AddMemberName("IsPaneOpen");
                    userTypeInfo.AddMemberName("IsPaneToggleButtonVisible");
                    userTypeInfo.AddMemberName("IsPaneVisible");
                    userTypeInfo.AddMemberName("MenuItemContainerStyle");
                    userTypeInfo.AddMemberName("MenuItemContainerStyleSelector");
                    userTypeInfo.AddMemberName("MenuItemTemplate");
                    userTypeInfo.AddMemberName("MenuItemTemplateSelector");
                    userTypeInfo.AddMemberName("MenuItemsSource");
                    userTypeInfo.AddMemberName("OverflowLabelMode");
                    userTypeInfo.AddMemberName("PaneCustomContent");
                    userTypeInfo.AddMemberName("PaneFooter");
                    userTypeInfo.AddMemberName("PaneHeader");
                    userTypeInfo.AddMemberName("PaneTitle");
                    userTypeInfo.AddMemberName("PaneToggleButtonStyle");
                    userTypeInfo.AddMemberName("SelectedItem");
                    userTypeInfo.AddMemberName("SelectionFollowsFocus");
                    userTypeInfo.AddMemberName("SettingsItem");
                    userTypeInfo.AddMemberName("ShoulderNavigationEnabled");
                    userTypeInfo.AddMemberName("TemplateSettings");
                    xamlType = userTypeInfo;
                }
                break;
                case 46: // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_46_NavigationViewPaneDisplayMode;
                    userTypeInfo.AddEnumValue("Auto", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Auto);
                    userTypeInfo.AddEnumValue("Left", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Left);
                    userTypeInfo.AddEnumValue("Top", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.Top);
                    userTypeInfo.AddEnumValue("LeftCompact", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftCompact);
                    userTypeInfo.AddEnumValue("LeftMinimal", Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode.LeftMinimal);
                    xamlType = userTypeInfo;
                }
                break;
                case 47: // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_47_NavigationViewBackButtonVisible;
                    userTypeInfo.AddEnumValue("Collapsed", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Collapsed);
                    userTypeInfo.AddEnumValue("Visible", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Visible);
                    userTypeInfo.AddEnumValue("Auto", Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible.Auto);
                    xamlType = userTypeInfo;
                }
                break;
                case 48: // Microsoft.UI.Xaml.Automation.AutomationProperties.AccessibilityView
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 49: // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_49_NavigationViewDisplayMode;
                    userTypeInfo.AddEnumValue("Minimal", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Minimal);
                    userTypeInfo.AddEnumValue("Compact", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Compact);
                    userTypeInfo.AddEnumValue("Expanded", Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode.Expanded);
                    xamlType = userTypeInfo;
                }
                break;
                case 50: // Microsoft.UI.Xaml.Data.ICollectionView
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 51: // Microsoft.UI.Xaml.DataTemplate
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 52: // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_52_NavigationViewOverflowLabelMode;
                    userTypeInfo.AddEnumValue("MoreLabel", Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.MoreLabel);
                    userTypeInfo.AddEnumValue("NoLabel", Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode.NoLabel);
                    xamlType = userTypeInfo;
                }
                break;
                case 53: // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_53_NavigationViewSelectionFollowsFocus;
                    userTypeInfo.AddEnumValue("Disabled", Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Disabled);
                    userTypeInfo.AddEnumValue("Enabled", Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus.Enabled);
                    xamlType = userTypeInfo;
                }
                break;
                case 54: // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_54_NavigationViewShoulderNavigationEnabled;
                    userTypeInfo.AddEnumValue("WhenSelectionFollowsFocus", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
                    userTypeInfo.AddEnumValue("Always", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
                    userTypeInfo.AddEnumValue("Never", Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
                    xamlType = userTypeInfo;
                }
                break;
                case 55: // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.StaticInitializer = StaticInitializer_55_NavigationViewTemplateSettings;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 56: // OpenSteam.MainWindow
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    userTypeInfo.Activator = Activate_56_MainWindow;
                    userTypeInfo.StaticInitializer = StaticInitializer_56_MainWindow;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 57: // Microsoft.UI.Xaml.Automation.AutomationProperties
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 58: // OpenSteam.Pages.CreateTeamPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_58_CreateTeamPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_58_CreateTeamPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 59:
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 60: // OpenSteam.DataCenterPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_60_DataCenterPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_60_DataCenterPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 61: // Microsoft.UI.Xaml.Controls.ProgressBar
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    userTypeInfo.Activator = Activate_61_ProgressBar;
                    userTypeInfo.StaticInitializer = StaticInitializer_61_ProgressBar;
                    userTypeInfo.AddMemberName("IsIndeterminate");
                    userTypeInfo.AddMemberName("ShowError");
                    userTypeInfo.AddMemberName("ShowPaused");
                    userTypeInfo.AddMemberName("TemplateSettings");
                    xamlType = userTypeInfo;
                }
                break;
                case 62: // Microsoft.UI.Xaml.DependencyProperty
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 63: // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.StaticInitializer = StaticInitializer_63_ProgressBarTemplateSettings;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 64: // OpenSteam.Pages.DirectorAssistantPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_64_DirectorAssistantPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_64_DirectorAssistantPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 65: // OpenSteam.HistoryPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_65_HistoryPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_65_HistoryPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 66: // Microsoft.UI.Xaml.Controls.ItemsRepeater
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userTypeInfo.Activator = Activate_66_ItemsRepeater;
                    userTypeInfo.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    userTypeInfo.StaticInitializer = StaticInitializer_66_ItemsRepeater;
                    userTypeInfo.AddMemberName("ItemTemplate");
                    userTypeInfo.AddMemberName("Layout");
                    userTypeInfo.AddMemberName("Background");
                    userTypeInfo.AddMemberName("HorizontalCacheLength");
                    userTypeInfo.AddMemberName("ItemTransitionProvider");
                    userTypeInfo.AddMemberName("ItemsSource");
                    userTypeInfo.AddMemberName("ItemsSourceView");
                    userTypeInfo.AddMemberName("VerticalCacheLength");
                    xamlType = userTypeInfo;
                }
                break;
                case 67: // Microsoft.UI.Xaml.Controls.IElementFactory
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 68: // Microsoft.UI.Xaml.Controls.Layout
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.StaticInitializer = StaticInitializer_68_Layout;
                    userTypeInfo.AddMemberName("IndexBasedLayoutOrientation");
                    xamlType = userTypeInfo;
                }
                break;
                case 69: // Microsoft.UI.Xaml.Controls.ItemsRepeaterScrollHost
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 70: // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_70_ItemCollectionTransitionProvider;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 71: // Microsoft.UI.Xaml.Controls.ItemsSourceView
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_71_ItemsSourceView;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 72: // Microsoft.UI.Xaml.Controls.UniformGridLayout
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    userTypeInfo.Activator = Activate_72_UniformGridLayout;
                    userTypeInfo.StaticInitializer = StaticInitializer_72_UniformGridLayout;
                    userTypeInfo.AddMemberName("MinItemWidth");
                    userTypeInfo.AddMemberName("MinColumnSpacing");
                    userTypeInfo.AddMemberName("MinRowSpacing");
                    userTypeInfo.AddMemberName("ItemsStretch");
                    userTypeInfo.AddMemberName("ItemsJustification");
                    userTypeInfo.AddMemberName("MaximumRowsOrColumns");
                    userTypeInfo.AddMemberName("MinItemHeight");
                    userTypeInfo.AddMemberName("Orientation");
                    xamlType = userTypeInfo;
                }
                break;
                case 73: // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    userTypeInfo.Activator = Activate_73_VirtualizingLayout;
                    userTypeInfo.StaticInitializer = StaticInitializer_73_VirtualizingLayout;
                    xamlType = userTypeInfo;
                }
                break;
                case 74: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_74_UniformGridLayoutItemsStretch;
                    userTypeInfo.AddEnumValue("None", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.None);
                    userTypeInfo.AddEnumValue("Fill", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Fill);
                    userTypeInfo.AddEnumValue("Uniform", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch.Uniform);
                    xamlType = userTypeInfo;
                }
                break;
                case 75: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_75_UniformGridLayoutItemsJustification;
                    userTypeInfo.AddEnumValue("Start", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Start);
                    userTypeInfo.AddEnumValue("Center", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.Center);
                    userTypeInfo.AddEnumValue("End", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.End);
                    userTypeInfo.AddEnumValue("SpaceAround", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceAround);
                    userTypeInfo.AddEnumValue("SpaceBetween", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceBetween);
                    userTypeInfo.AddEnumValue("SpaceEvenly", Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification.SpaceEvenly);
                    xamlType = userTypeInfo;
                }
                break;
                case 76: // Microsoft.UI.Xaml.Controls.Orientation
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 77: // Microsoft.UI.Xaml.Controls.LayoutContext
                {
                    XamlSystemBaseType userTypeInfo= new XamlSystemBaseType(typeName, userType);
                    xamlType = userTypeInfo;
                }
                break;
                case 78: // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    userTypeInfo.StaticInitializer = StaticInitializer_78_IndexBasedLayoutOrientation;
                    userTypeInfo.AddEnumValue("None", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    userTypeInfo.AddEnumValue("TopToBottom", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    userTypeInfo.AddEnumValue("LeftToRight", Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);
                    xamlType = userTypeInfo;
                }
                break;
                case 79: // OpenSteam.HomePage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_79_HomePage;
                    userTypeInfo.StaticInitializer = StaticInitializer_79_HomePage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 80: // OpenSteam.JoinTeamPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_80_JoinTeamPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_80_JoinTeamPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 81: // OpenSteam.LivePage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_81_LivePage;
                    userTypeInfo.StaticInitializer = StaticInitializer_81_LivePage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 82: // OpenSteam.LoginPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_82_LoginPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_82_LoginPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 83: // OpenSteam.MatchBpPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_83_MatchBpPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_83_MatchBpPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 84: // OpenSteam.MatchDetailPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_84_MatchDetailPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_84_MatchDetailPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 85: // OpenSteam.MyMatchesPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_85_MyMatchesPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_85_MyMatchesPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 86: // OpenSteam.MySteamPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_86_MySteamPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_86_MySteamPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 87: // Microsoft.UI.Xaml.Controls.WebView2
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userTypeInfo.Activator = Activate_87_WebView2;
                    userTypeInfo.StaticInitializer = StaticInitializer_87_WebView2;
                    userTypeInfo.AddMemberName("DefaultBackgroundColor");
                    userTypeInfo.AddMemberName("CanGoBack");
                    userTypeInfo.AddMemberName("CanGoForward");
                    userTypeInfo.AddMemberName("CoreWebView2");
                    userTypeInfo.AddMemberName("Source");
                    xamlType = userTypeInfo;
                }
                break;
                case 88: // Microsoft.Web.WebView2.Core.CoreWebView2
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_88_CoreWebView2;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 89: // System.Uri
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    userTypeInfo.StaticInitializer = StaticInitializer_89_Uri;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
                case 90: // OpenSteam.NewsDetailPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_90_NewsDetailPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_90_NewsDetailPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 91: // OpenSteam.NewsPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_91_NewsPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_91_NewsPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 92: // OpenSteam.PlayerDetailPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_92_PlayerDetailPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_92_PlayerDetailPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 93: // OpenSteam.PlayersPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_93_PlayersPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_93_PlayersPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 94: // OpenSteam.PortalAuthPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_94_PortalAuthPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_94_PortalAuthPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 95: // OpenSteam.PrizePoolPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_95_PrizePoolPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_95_PrizePoolPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 96: // OpenSteam.ProfilePage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_96_ProfilePage;
                    userTypeInfo.StaticInitializer = StaticInitializer_96_ProfilePage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 97: // OpenSteam.RegisterPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_97_RegisterPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_97_RegisterPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 98: // OpenSteam.SchedulePage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_98_SchedulePage;
                    userTypeInfo.StaticInitializer = StaticInitializer_98_SchedulePage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 99: // OpenSteam.SettingsPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_99_SettingsPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_99_SettingsPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 100: // OpenSteam.StudentVerifyPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_100_StudentVerifyPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_100_StudentVerifyPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 101: // OpenSteam.TeamDetailPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_101_TeamDetailPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_101_TeamDetailPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 102: // OpenSteam.TeamManagePage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_102_TeamManagePage;
                    userTypeInfo.StaticInitializer = StaticInitializer_102_TeamManagePage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 103: // OpenSteam.TeamsPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_103_TeamsPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_103_TeamsPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 104: // OpenSteam.TournamentDetailPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_104_TournamentDetailPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_104_TournamentDetailPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 105: // OpenSteam.TournamentsPage
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userTypeInfo.Activator = Activate_105_TournamentsPage;
                    userTypeInfo.StaticInitializer = StaticInitializer_105_TournamentsPage;
                    userTypeInfo.SetIsLocalType();
                    xamlType = userTypeInfo;
                }
                break;
                case 106: // Microsoft.UI.Xaml.Controls.TreeViewNode
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userTypeInfo.Activator = Activate_106_TreeViewNode;
                    userTypeInfo.SetIsBindable();
                    userTypeInfo.StaticInitializer = StaticInitializer_106_TreeViewNode;
                    userTypeInfo.AddMemberName("Children");
                    userTypeInfo.AddMemberName("Content");
                    userTypeInfo.AddMemberName("Depth");
                    userTypeInfo.AddMemberName("HasChildren");
                    userTypeInfo.AddMemberName("HasUnrealizedChildren");
                    userTypeInfo.AddMemberName("IsExpanded");
                    userTypeInfo.AddMemberName("Parent");
                    xamlType = userTypeInfo;
                }
                break;
                case 107: // Windows.Foundation.Collections.IVector`1
                {
                    XamlUserType userTypeInfo=
                    new XamlUserType(this, typeName, userType, null);
                    userTypeInfo.CollectionAdd = VectorAdd_107_IList;
                    userTypeInfo.StaticInitializer = StaticInitializer_107_IList;
                    userTypeInfo.SetIsReturnTypeStub();
                    xamlType = userTypeInfo;
                }
                break;
            }
            return xamlType;
        }
    }
}

#pragma warning restore 1591
