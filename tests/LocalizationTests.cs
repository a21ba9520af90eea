/*
 * Checks that startup picks the language from the LANG environment variable, and that every known
 * text id gives a non-empty string in each of six languages.
 */
using System;
using System.Linq;
using Xunit;

public class LocalizationTests : HostTest {
    static readonly string[] ids = new[] { "SCORE", "YES", "NO", "CANCEL", "RESTART", "SURE", "TOOL_UNDO", "TOOL_SHUFFLE_1", "TOOL_SHUFFLE_2", "TOOL_HINT", "TOOL_DRAGON", "TOOL_SMOKE", "TOOL_CHARM", "PAUSE", "WON", "NO_MOVES", "RATE_US" }
        .Concat(Enumerable.Range(1, 19).Select(i => "TUTORIAL_" + i)).ToArray();

    /// <summary>
    /// The language comes from the system's through X's start; Slovak and unknown ones give English.
    /// </summary>
    [Theory]
    [InlineData("de_DE.UTF-8", "de", "Ja")]
    [InlineData("fr_FR", "fr", "Oui")]
    [InlineData("sk_SK", "en", "Yes")]
    [InlineData("ja_JP", "en", "Yes")]
    [InlineData(null, "en", "Yes")]
    public void PicksTheSystemLanguage(string lang, string code, string yes) {
        // LANG is put back right after the restart, so later tests in this process don't inherit
        // it; the language is already fixed by that boot.
        string old = Environment.GetEnvironmentVariable("LANG");
        Environment.SetEnvironmentVariable("LANG", lang);
        Restart();
        Environment.SetEnvironmentVariable("LANG", old);
        Assert.Equal(code, LocalizationManager.i.GetLanguage());
        Assert.Equal(yes, LocalizationManager.i.GetText("YES"));
    }

    [Fact]
    public void EveryTextIsInAllSixLanguages() {
        foreach(string language in new[] { "English", "German", "French", "Spanish", "Portuguese", "Italian" }) {
            // init takes a full language name, while GetLanguage returns a short code such as
            // "de"; the table is switched before the checks below.
            LocalizationManager.i.init(language);
            foreach(string id in ids) {
                Assert.False(string.IsNullOrEmpty(LocalizationManager.i.GetText(id)), language + " " + id);
            }
        }
    }
}
