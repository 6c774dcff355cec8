using System.ComponentModel;

namespace OpenSteam.Localization;

/// <summary>
/// 页面 XAML 的文本来源：{x:Bind Strings.Get('Key'), Mode=OneWay} 在语言切换后重新取值。
/// </summary>
internal sealed class LocalizedStrings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public string Get(string key) => Loc.T(key);

    // The generated x:Bind code refreshes every Strings.Get binding on a "Get" change.
    internal void NotifyLanguageChanged() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Get)));
}
