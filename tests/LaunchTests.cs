using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

public class LaunchTests : GameTest
{
    [Theory]
    [InlineData(SystemLanguage.ChineseTraditional, "zh-Hans")]
    [InlineData(SystemLanguage.German, "en")]
    public void StartPicksTheLocaleFromTheSystemLanguage(SystemLanguage language, string expected)
    {
        Player.Prepare(TextWriter.Null);
        Application.systemLanguage = language;

        Player.Start();

        Assert.Equal(expected, LocalizationSettings.SelectedLocale.Identifier.Code);
    }

    [Fact]
    public void ContinueHidesItselfShowsTheHintAndAsksForTheMenu()
    {
        Player.Boot(TextWriter.Null);
        var disclaimer = Object.FindObjectOfType<UIDisclaimer>();

        Player.Click("btnContinue");

        Assert.False(disclaimer.transform.Find("btnContinue").gameObject.activeSelf);
        Assert.True(disclaimer.transform.Find("loadingHint").gameObject.activeSelf);
        Player.Run(0.1f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }
}
