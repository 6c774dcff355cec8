#pragma warning disable CS0105
#pragma warning disable CS1591
#pragma warning disable CS0169
#pragma warning disable CS8305

namespace OpenSteam.Pages
{
    /// <summary>
    /// DirectorAssistantPage
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.OpenSteamVtableClasses.OpenSteam_Pages_DataCenterPageWinRTTypeDetails))]
    public sealed partial class DirectorAssistantPage : global::Microsoft.UI.Xaml.Controls.Page, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        /// <summary>
        /// DirectorAssistantPage_obj1_Bindings. 
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.OpenSteamVtableClasses.OpenSteam_Pages_SettingsPage_SettingsPage_obj1_BindingsWinRTTypeDetails))]
        private partial class DirectorAssistantPage_obj1_Bindings :
            global::Microsoft.UI.Xaml.Markup.IComponentConnector,
            IDirectorAssistantPage_Bindings
        {
            /// <summary>
            /// DirectorAssistantPage_obj1_BindingsTracking. 
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2606")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private partial class DirectorAssistantPage_obj1_BindingsTracking
            {
                private global::OpenSteam.Localization.LocalizedStrings cache_Strings;

                /// <summary>
                /// PropertyChanged_Strings. 
                /// </summary>
                public void PropertyChanged_Strings(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::OpenSteam.Pages.DirectorAssistantPage.DirectorAssistantPage_obj1_Bindings bindings = TryGetBindingObject();
                    if (bindings != null)
                    {
                        string propName = e.PropertyName;
                        global::OpenSteam.Localization.LocalizedStrings typedSender = sender as global::OpenSteam.Localization.LocalizedStrings;
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (typedSender != null)
                            {
                                bindings.Update_Strings_M_Get_2689431206(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_332275373(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_173377813(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2403585898(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1757345928(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1383317357(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_748697294(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2366459549(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2503892125(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_398874416(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_7336974(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2879406624(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3287363967(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1910367594(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_4019160231(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1016725396(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3311989027(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_379241743(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3041771931(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1730640791(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2329943262(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2267843809(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1259781129(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_4015724432(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1226188463(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1827363324(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2040808727(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_187381515(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2967025053(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_4034415047(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1457591075(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3372251565(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3961138066(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2373838602(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1137833750(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2058620800(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_3630678841(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_825421639(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1920986039(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2339739153(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1835352006(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2879253460(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1568847467(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1061328767(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_4052302171(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_577817082(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_1856780186(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_2392543458(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_385430928(DATA_CHANGED);
                                bindings.Update_Strings_M_Get_239787511(DATA_CHANGED);
                            }
                        }
                        else
                        {
                            switch (propName)
                            {
                                case "Get":
                                    if (typedSender != null)
                                    {
                                        bindings.Update_Strings_M_Get_2689431206(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_332275373(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_173377813(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2403585898(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1757345928(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1383317357(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_748697294(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2366459549(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2503892125(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_398874416(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_7336974(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2879406624(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3287363967(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1910367594(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_4019160231(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1016725396(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3311989027(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_379241743(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3041771931(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1730640791(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2329943262(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2267843809(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1259781129(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_4015724432(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1226188463(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1827363324(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2040808727(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_187381515(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2967025053(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_4034415047(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1457591075(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3372251565(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3961138066(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2373838602(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1137833750(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2058620800(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_3630678841(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_825421639(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1920986039(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2339739153(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1835352006(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2879253460(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1568847467(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1061328767(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_4052302171(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_577817082(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_1856780186(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_2392543458(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_385430928(DATA_CHANGED);
                                        bindings.Update_Strings_M_Get_239787511(DATA_CHANGED);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        bindings.CompleteUpdate(DATA_CHANGED);
                    }
                }

                /// <summary>
                /// UpdateChildListeners_Strings.
                /// </summary>
                public void UpdateChildListeners_Strings(global::OpenSteam.Localization.LocalizedStrings obj)
                {
                    if ((object)obj != (object)this.cache_Strings)
                    {
                        if (this.cache_Strings != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_Strings).PropertyChanged -= PropertyChanged_Strings;
                            this.cache_Strings = null;
                        }
                        if (obj != null)
                        {
                            this.cache_Strings = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += PropertyChanged_Strings;
                        }
                    }
                }
            }
            private delegate void InvokeFunctionDelegate(int phase);
        }
    }
}
