using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using OpenSteam.Localization;
using Xunit;

namespace OpenSteam.Tests;

// Loc is static: these tests lay out their own packs, and put the shipped ones back afterwards.
public sealed class LocalizationTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "OpenSteam.Tests.Lang." + Guid.NewGuid().ToString("N"));

    public LocalizationTests()
    {
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, "xx.json"), """
            { "code": "xx", "name": "Test", "fallback": "yy",
              "strings": { "Hello": "xx hello", "Count_Format": "{0} of {1}" } }
            """);
        File.WriteAllText(Path.Combine(_folder, "yy.json"), """
            { "code": "yy", "name": "Base",
              "strings": { "Hello": "yy hello", "OnlyBase": "yy only" } }
            """);
        Loc.LoadPacks(_folder);
        Loc.SetLanguage("xx");
    }

    public void Dispose()
    {
        Loc.LoadPacks(Path.Combine(AppContext.BaseDirectory, "Lang"));
        Loc.SetLanguage(null);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void T_ReadsTheChosenPack()
    {
        Assert.Equal("xx hello", Loc.T("Hello"));
        Assert.Equal("xx hello", Loc.Strings.Get("Hello"));
    }

    [Fact]
    public void T_FallsBackToTheFallbackPackThenToTheKey()
    {
        Assert.Equal("yy only", Loc.T("OnlyBase"));
        Assert.Equal("Nowhere_Key", Loc.T("Nowhere_Key"));
    }

    [Fact]
    public void Tf_FillsThePlaceholders()
    {
        Assert.Equal("3 of ten", Loc.Tf("Count_Format", 3, "ten"));
    }

    [Fact]
    public void SetLanguage_RaisesLanguageChangedAndGetOnlyWhenTheLanguageChanges()
    {
        var events = new List<string>();
        Action onLanguage = () => events.Add("LanguageChanged");
        PropertyChangedEventHandler onProperty = (_, e) => events.Add("PropertyChanged:" + e.PropertyName);
        Loc.LanguageChanged += onLanguage;
        Loc.Strings.PropertyChanged += onProperty;
        try
        {
            Loc.SetLanguage("yy");
            Assert.Equal(new[] { "LanguageChanged", "PropertyChanged:Get" }, events);
            Assert.Equal("yy hello", Loc.Strings.Get("Hello"));

            Loc.SetLanguage("yy");
            Assert.Equal(2, events.Count);
        }
        finally
        {
            Loc.LanguageChanged -= onLanguage;
            Loc.Strings.PropertyChanged -= onProperty;
        }
    }
}
