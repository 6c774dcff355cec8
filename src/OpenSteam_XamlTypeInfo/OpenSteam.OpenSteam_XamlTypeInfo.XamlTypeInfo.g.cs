#pragma warning disable 1591, CS0169, CS0649

namespace OpenSteam.OpenSteam_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders == null)
                {
                    global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> newOtherProviders = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider noMetadataProviderProvider0;
                    noMetadataProviderProvider0 = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    newOtherProviders.Add(noMetadataProviderProvider0);
                    _otherProviders = newOtherProviders;
                }
                return _otherProviders;
            }
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = null;
            foreach (var provider in OtherProviders)
            {
                xamlType = provider.GetXamlType(typeName);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        returnValue = xamlType;
                    }
                }
            }
            return returnValue; // if this is a not a constructible type, we will give out the last one from the last provider.
        }
        
        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = null;
            foreach (var provider in OtherProviders)
            {
                xamlType = provider.GetXamlType(type);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    else
                    {
                        returnValue = xamlType;
                    }
                }
            }
            return returnValue; // if this is a not a constructible type, we will give out the last one from the last provider.
        }
        
        // Property/member getters/setters.
        private object get_0_XamlControlsResources_UseCompactResources(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        }
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool)Value;
        }
        private object get_1_Color_A(object instance)
        {
            return ((global::Windows.UI.Color)instance).A;
        }
        private void set_1_Color_A(object instance, object Value)
        {
            global::Windows.UI.Color that = ((global::Windows.UI.Color)instance);
            that.A = (byte)Value;
        }
        private object get_2_Color_R(object instance)
        {
            return ((global::Windows.UI.Color)instance).R;
        }
        private void set_2_Color_R(object instance, object Value)
        {
            global::Windows.UI.Color that = ((global::Windows.UI.Color)instance);
            that.R = (byte)Value;
        }
        private object get_3_Color_G(object instance)
        {
            return ((global::Windows.UI.Color)instance).G;
        }
        private void set_3_Color_G(object instance, object Value)
        {
            global::Windows.UI.Color that = ((global::Windows.UI.Color)instance);
            that.G = (byte)Value;
        }
        private object get_4_Color_B(object instance)
        {
            return ((global::Windows.UI.Color)instance).B;
        }
        private void set_4_Color_B(object instance, object Value)
        {
            global::Windows.UI.Color that = ((global::Windows.UI.Color)instance);
            that.B = (byte)Value;
        }
        private object get_5_CornerRadius_TopLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
        }
        private void set_5_CornerRadius_TopLeft(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            that.TopLeft = (double)Value;
        }
        private object get_6_CornerRadius_TopRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight;
        }
        private void set_6_CornerRadius_TopRight(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            that.TopRight = (double)Value;
        }
        private object get_7_CornerRadius_BottomRight(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight;
        }
        private void set_7_CornerRadius_BottomRight(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            that.BottomRight = (double)Value;
        }
        private object get_8_CornerRadius_BottomLeft(object instance)
        {
            return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft;
        }
        private void set_8_CornerRadius_BottomLeft(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.CornerRadius that = ((global::Microsoft.UI.Xaml.CornerRadius)instance);
            that.BottomLeft = (double)Value;
        }
        private object get_9_SelectorBar_Items(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).Items;
        }
        private object get_10_ItemContainer_Child(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child;
        }
        private void set_10_ItemContainer_Child(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).Child = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_11_SelectorBarItem_Icon(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Icon;
        }
        private void set_11_SelectorBarItem_Icon(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_12_SelectorBarItem_Text(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Text;
        }
        private void set_12_SelectorBarItem_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBarItem)instance).Text = (string)Value;
        }
        private object get_13_ItemContainer_IsSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected;
        }
        private void set_13_ItemContainer_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemContainer)instance).IsSelected = (bool)Value;
        }
        private object get_14_SelectorBar_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).SelectedItem;
        }
        private void set_14_SelectorBar_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SelectorBar)instance).SelectedItem = (global::Microsoft.UI.Xaml.Controls.SelectorBarItem)Value;
        }
        private object get_15_NavigationViewItem_CompactPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).CompactPaneLength;
        }
        private object get_16_NavigationViewItem_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren;
        }
        private void set_16_NavigationViewItem_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).HasUnrealizedChildren = (bool)Value;
        }
        private object get_17_NavigationViewItem_Icon(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon;
        }
        private void set_17_NavigationViewItem_Icon(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).Icon = (global::Microsoft.UI.Xaml.Controls.IconElement)Value;
        }
        private object get_18_NavigationViewItem_InfoBadge(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge;
        }
        private void set_18_NavigationViewItem_InfoBadge(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).InfoBadge = (global::Microsoft.UI.Xaml.Controls.InfoBadge)Value;
        }
        private object get_19_NavigationViewItem_IsChildSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected;
        }
        private void set_19_NavigationViewItem_IsChildSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsChildSelected = (bool)Value;
        }
        private object get_20_NavigationViewItem_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded;
        }
        private void set_20_NavigationViewItem_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).IsExpanded = (bool)Value;
        }
        private object get_21_NavigationViewItem_MenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItems;
        }
        private object get_22_NavigationViewItem_MenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource;
        }
        private void set_22_NavigationViewItem_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).MenuItemsSource = (object)Value;
        }
        private object get_23_NavigationViewItem_SelectsOnInvoked(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked;
        }
        private void set_23_NavigationViewItem_SelectsOnInvoked(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItem)instance).SelectsOnInvoked = (bool)Value;
        }
        private object get_24_NavigationViewItemBase_IsSelected(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected;
        }
        private void set_24_NavigationViewItemBase_IsSelected(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase)instance).IsSelected = (bool)Value;
        }
        private object get_25_Thickness_Left(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
        }
        private void set_25_Thickness_Left(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = ((global::Microsoft.UI.Xaml.Thickness)instance);
            that.Left = (double)Value;
        }
        private object get_26_Thickness_Top(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
        }
        private void set_26_Thickness_Top(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = ((global::Microsoft.UI.Xaml.Thickness)instance);
            that.Top = (double)Value;
        }
        private object get_27_Thickness_Right(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
        }
        private void set_27_Thickness_Right(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = ((global::Microsoft.UI.Xaml.Thickness)instance);
            that.Right = (double)Value;
        }
        private object get_28_Thickness_Bottom(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
        }
        private void set_28_Thickness_Bottom(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Thickness that = ((global::Microsoft.UI.Xaml.Thickness)instance);
            that.Bottom = (double)Value;
        }
        private object get_29_MatchCardControl_Item(object instance)
        {
            return ((global::OpenSteam.Controls.MatchCardControl)instance).Item;
        }
        private void set_29_MatchCardControl_Item(object instance, object Value)
        {
            ((global::OpenSteam.Controls.MatchCardControl)instance).Item = (global::OpenSteam.Models.MatchCardItem)Value;
        }
        private object get_30_PlayerCardControl_Item(object instance)
        {
            return ((global::OpenSteam.Controls.PlayerCardControl)instance).Item;
        }
        private void set_30_PlayerCardControl_Item(object instance, object Value)
        {
            ((global::OpenSteam.Controls.PlayerCardControl)instance).Item = (global::OpenSteam.Models.PlayerCardItem)Value;
        }
        private object get_31_TeamCardControl_Item(object instance)
        {
            return ((global::OpenSteam.Controls.TeamCardControl)instance).Item;
        }
        private void set_31_TeamCardControl_Item(object instance, object Value)
        {
            ((global::OpenSteam.Controls.TeamCardControl)instance).Item = (global::OpenSteam.Models.TeamListItem)Value;
        }
        private object get_32_TournamentCardControl_Item(object instance)
        {
            return ((global::OpenSteam.Controls.TournamentCardControl)instance).Item;
        }
        private void set_32_TournamentCardControl_Item(object instance, object Value)
        {
            ((global::OpenSteam.Controls.TournamentCardControl)instance).Item = (global::OpenSteam.Models.HomeTournamentItem)Value;
        }
        private object get_33_ProgressRing_IsActive(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }
        private void set_33_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (bool)Value;
        }
        private object get_34_ProgressRing_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }
        private void set_34_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (bool)Value;
        }
        private object get_35_ProgressRing_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }
        private void set_35_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (double)Value;
        }
        private object get_36_ProgressRing_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }
        private void set_36_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (double)Value;
        }
        private object get_37_ProgressRing_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }
        private object get_38_ProgressRing_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }
        private void set_38_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (double)Value;
        }
        private object get_39_InfoBar_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content;
        }
        private void set_39_InfoBar_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content = (object)Value;
        }
        private object get_40_InfoBar_IsOpen(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen;
        }
        private void set_40_InfoBar_IsOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen = (bool)Value;
        }
        private object get_41_InfoBar_IsClosable(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable;
        }
        private void set_41_InfoBar_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (bool)Value;
        }
        private object get_42_InfoBar_ActionButton(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton;
        }
        private void set_42_InfoBar_ActionButton(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private object get_43_InfoBar_CloseButtonCommand(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand;
        }
        private void set_43_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private object get_44_InfoBar_CloseButtonCommandParameter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter;
        }
        private void set_44_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = (object)Value;
        }
        private object get_45_InfoBar_CloseButtonStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle;
        }
        private void set_45_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_46_InfoBar_ContentTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate;
        }
        private void set_46_InfoBar_ContentTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_47_InfoBar_IconSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource;
        }
        private void set_47_InfoBar_IconSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
        }
        private object get_48_InfoBar_IsIconVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible;
        }
        private void set_48_InfoBar_IsIconVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible = (bool)Value;
        }
        private object get_49_InfoBar_Message(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message;
        }
        private void set_49_InfoBar_Message(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = (string)Value;
        }
        private object get_50_InfoBar_Severity(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity;
        }
        private void set_50_InfoBar_Severity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
        }
        private object get_51_InfoBar_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings;
        }
        private object get_52_InfoBar_Title(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title;
        }
        private void set_52_InfoBar_Title(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = (string)Value;
        }
        private object get_53_NavigationView_PaneDisplayMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode;
        }
        private void set_53_NavigationView_PaneDisplayMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneDisplayMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)Value;
        }
        private object get_54_NavigationView_OpenPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength;
        }
        private void set_54_NavigationView_OpenPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OpenPaneLength = (double)Value;
        }
        private object get_55_NavigationView_CompactPaneLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength;
        }
        private void set_55_NavigationView_CompactPaneLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactPaneLength = (double)Value;
        }
        private object get_56_NavigationView_IsSettingsVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible;
        }
        private void set_56_NavigationView_IsSettingsVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsSettingsVisible = (bool)Value;
        }
        private object get_57_NavigationView_IsBackButtonVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible;
        }
        private void set_57_NavigationView_IsBackButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackButtonVisible = (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)Value;
        }
        private object get_58_NavigationView_IsTitleBarAutoPaddingEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled;
        }
        private void set_58_NavigationView_IsTitleBarAutoPaddingEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsTitleBarAutoPaddingEnabled = (bool)Value;
        }
        private object get_59_NavigationView_MenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItems;
        }
        private object get_60_NavigationView_FooterMenuItems(object instance)
        {
            return (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItems;
        }
        private object get_61_NavigationView_AlwaysShowHeader(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader;
        }
        private void set_61_NavigationView_AlwaysShowHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AlwaysShowHeader = (bool)Value;
        }
        private object get_62_NavigationView_AutoSuggestBox(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox;
        }
        private void set_62_NavigationView_AutoSuggestBox(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).AutoSuggestBox = (global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)Value;
        }
        private object get_63_NavigationView_CompactModeThresholdWidth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth;
        }
        private void set_63_NavigationView_CompactModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).CompactModeThresholdWidth = (double)Value;
        }
        private object get_64_NavigationView_ContentOverlay(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay;
        }
        private void set_64_NavigationView_ContentOverlay(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ContentOverlay = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_65_NavigationView_DisplayMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).DisplayMode;
        }
        private object get_66_NavigationView_ExpandedModeThresholdWidth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth;
        }
        private void set_66_NavigationView_ExpandedModeThresholdWidth(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).ExpandedModeThresholdWidth = (double)Value;
        }
        private object get_67_NavigationView_FooterMenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource;
        }
        private void set_67_NavigationView_FooterMenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).FooterMenuItemsSource = (object)Value;
        }
        private object get_68_NavigationView_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header;
        }
        private void set_68_NavigationView_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).Header = (object)Value;
        }
        private object get_69_NavigationView_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate;
        }
        private void set_69_NavigationView_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_70_NavigationView_IsBackEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled;
        }
        private void set_70_NavigationView_IsBackEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsBackEnabled = (bool)Value;
        }
        private object get_71_NavigationView_IsPaneOpen(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen;
        }
        private void set_71_NavigationView_IsPaneOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneOpen = (bool)Value;
        }
        private object get_72_NavigationView_IsPaneToggleButtonVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible;
        }
        private void set_72_NavigationView_IsPaneToggleButtonVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneToggleButtonVisible = (bool)Value;
        }
        private object get_73_NavigationView_IsPaneVisible(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible;
        }
        private void set_73_NavigationView_IsPaneVisible(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).IsPaneVisible = (bool)Value;
        }
        private object get_74_NavigationView_MenuItemContainerStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle;
        }
        private void set_74_NavigationView_MenuItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private object get_75_NavigationView_MenuItemContainerStyleSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector;
        }
        private void set_75_NavigationView_MenuItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private object get_76_NavigationView_MenuItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate;
        }
        private void set_76_NavigationView_MenuItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private object get_77_NavigationView_MenuItemTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector;
        }
        private void set_77_NavigationView_MenuItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private object get_78_NavigationView_MenuItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource;
        }
        private void set_78_NavigationView_MenuItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).MenuItemsSource = (object)Value;
        }
        private object get_79_NavigationView_OverflowLabelMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode;
        }
        private void set_79_NavigationView_OverflowLabelMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).OverflowLabelMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)Value;
        }
        private object get_80_NavigationView_PaneCustomContent(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent;
        }
        private void set_80_NavigationView_PaneCustomContent(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneCustomContent = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_81_NavigationView_PaneFooter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter;
        }
        private void set_81_NavigationView_PaneFooter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneFooter = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private object get_82_NavigationView_PaneHeader(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader;
        }
        private void set_82_NavigationView_PaneHeader(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)instance).PaneHeader = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
    }
}
