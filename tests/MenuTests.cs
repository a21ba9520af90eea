/*
 * Drives the host-built scenes with scripted input lines (waits, presses, drags, taps, focus
 * changes) and checks the loading bar, scene transitions, map scrolling, the selector pulse, the
 * screen orientation, when tutorials show, saved settings and the rate prompt. Each test starts
 * from a fresh boot on its own preferences file. Restart saves the preferences and boots again,
 * which is how saving and per-session rules are tested. Results are read from scene objects found
 * by name and from the captured console output, where sounds and music appear as printed lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The loading screen, the level map, the scene changes, the settings and the sound, as the host
/// builds them and the player drives them.
/// </summary>
public class MenuTests : HostTest {
    /// <summary>
    /// Build index of the active scene, compared with SceneEnum values; the loading screen is index
    /// 0.
    /// </summary>
    static int Scene {
        get { return SceneManager.GetActiveScene().buildIndex; }
    }

    static TutorialMenu Tutorial {
        get { return GameObject.Find("Tutorial").GetComponent<TutorialMenu>(); }
    }

    static float MapX {
        get { return GameObject.Find("MapCamera").transform.localPosition.x; }
    }

    /// <summary>
    /// The menu tutorial's text and the x of the circle it draws, once it shows, or null.
    /// </summary>
    static string ShownTutorial() {
        TutorialMenu t = Tutorial;
        // The arrow pops in beside the circle, pointing at the level.
        bool shown = t.tutorialActive && t.panel.gameObject.activeInHierarchy && t.sprCircle.color.a == 1 && t.arrow.localScale.x == 1
            && (t.arrow.position - t.circle.position).magnitude < 2;
        // Rounding the circle's x gives stable texts; the expected strings put the first three
        // levels' circles at -6, -3 and 0.
        return shown ? t.txtPanel.text + " at " + Mathf.RoundToInt(t.circle.localPosition.x) : null;
    }

    /// <summary>
    /// Returns only what was printed after an output length taken earlier, so a check sees just one
    /// restart's lines.
    /// </summary>
    string Since(int mark) {
        return output.ToString().Substring(mark);
    }

    [Fact]
    public void LoadingScreenFillsItsBarsAndOpensTheMenu() {
        tk2dSlicedSprite bar = GameObject.Find("ProgressBar").GetComponent<tk2dSlicedSprite>();
        tk2dSlicedSprite glow = GameObject.Find("ProgressBarGlow").GetComponent<tk2dSlicedSprite>();
        List<float> widths = new List<float>();
        // Boot has built the loading screen; its Start runs in the next frame.
        Run("wait 0.03");
        // At most 30 samples, 0.03 s apart; the loop stops as soon as the menu becomes active, so
        // every sample comes from the loading screen.
        for(int i = 0; i < 30 && Scene == 0; i++) {
            Assert.Equal(bar.dimensions.x, glow.dimensions.x);
            Assert.Equal(30f, glow.dimensions.y);
            widths.Add(bar.dimensions.x);
            Run("wait 0.03");
        }
        // The first sample is 10 wide, widths never shrink, more than five frames were seen, and
        // both bars finish at 750.
        Assert.Equal(10f, widths[0]);
        Assert.Equal(widths.OrderBy(w => w), widths);
        Assert.True(widths.Count > 5);
        Assert.Equal(750f, bar.dimensions.x, 2);
        Assert.Equal(750f, glow.dimensions.x, 2);
        Assert.Equal(SceneEnum.MENU, Scene);
    }

    /// <summary>
    /// Opens a level from the map, leaves it through the pause menu and tells which tutorial the
    /// map shows on the return.
    /// </summary>
    string ReturnFrom(int level) {
        // OpenLevel raises lastUnlockedLevel to this level first, so any level can be opened here.
        OpenLevel(level);
        Assert.Equal(SceneEnum.GAME, Scene);
        // Escape opens the pause menu, the two presses answer its menu button and the confirming
        // popup, and three seconds let the transition finish.
        Run("key escape", "press GameManager PauseToMenuClicked", "press GameManager PopupYesClicked", "wait 3");
        Assert.Equal(SceneEnum.MENU, Scene);
        return ShownTutorial();
    }

    [Fact]
    public void MenuPlaysItsMusicAndShowsItsTutorialsAtTheRightTimes() {
        Run("wait 3");
        Assert.Equal("Tap level 1 to start your first game! at -6", ShownTutorial());
        // The level 1 tutorial shows on the first start, but not after returning from level 1.
        Assert.Null(ReturnFrom(1));
        // Level 2 opens, but a start is no return from a game.
        X.i.GetSave().lastUnlockedLevel = 2;
        X.i.SaveFull();
        Restart();
        Run("wait 3");
        Assert.Null(ShownTutorial());
        // Each tutorial shows only on the first return from the newly unlocked level; a second
        // return from the same level shows none.
        Assert.Equal("Tap level 2 to play on! at -3", ReturnFrom(2));
        Assert.Null(ReturnFrom(2));
        Assert.Equal("Tap level 3 to try new tools! at 0", ReturnFrom(3));
        Assert.Null(ReturnFrom(3));
        // Menu music prints each time the menu opens: two boots and five returns give seven.
        Assert.Equal(7, output.ToString().Split("music menu").Length - 1);
    }

    [Fact]
    public void DragScrollsTheMapSnapsBelow19_2AndGlidesAbove() {
        // A 300-pixel drag leaves the camera at 0, and a 1000-pixel drag settles exactly at 19.2
        // after a second.
        Run("wait 3", "drag 1200 500 900 500", "wait 1");
        Assert.Equal(0f, MapX);
        Run("drag 1500 500 500 500", "wait 1");
        Assert.Equal(19.2f, MapX, 3);
        // A second 1000-pixel drag is read right at release: 28.2, with the second layer at 0.66
        // of that.
        Run("drag 1500 500 500 500");
        float released = MapX;
        Assert.Equal(28.2f, released, 2);
        Assert.Equal(28.2f * 0.66f, GameObject.Find("SecondLayer").transform.localPosition.x, 2);
        Run("wait 0.5");
        float gliding = MapX;
        Run("wait 2");
        float stopped = MapX;
        Run("wait 1");
        // The glide adds more than 5 in half a second, keeps moving for two more seconds and has
        // stopped by the last check.
        Assert.True(gliding > released + 5);
        Assert.True(stopped > gliding);
        Assert.Equal(stopped, MapX);
    }

    [Fact]
    public void UnlockedLevelOpensThroughTheTransitionAndLockedOnePlaysTheLockedSound() {
        // Level 2 is locked on a fresh save, so pressing it plays the locked sound, stays on the
        // menu and leaves the tutorial up.
        Run("wait 3", "press X LoadLevel 2", "wait 2");
        Assert.Contains("sound locked", output.ToString());
        Assert.Equal(SceneEnum.MENU, Scene);
        Assert.NotNull(ShownTutorial());

        // Half a second after pressing level 1, the tutorial is gone, the particles play and the
        // overlay is part faded in, while the menu is still active.
        Run("press X LoadLevel 1", "wait 0.5");
        Assert.Contains("sound play", output.ToString());
        Assert.Null(ShownTutorial());
        Assert.Equal(SceneEnum.MENU, Scene);
        SceneChange change = SceneChange.i;
        Assert.True(change.ps.isPlaying);
        Assert.InRange(change.sprOverlay.color.a, 0.05f, 0.9f);
        // Waits up to 60 steps of 0.03 s for the switch; the overlay is opaque when the game scene
        // starts and fades out within two seconds as the particles stop.
        for(int i = 0; i < 60 && Scene == SceneEnum.MENU; i++) {
            Run("wait 0.03");
        }
        Assert.Equal(SceneEnum.GAME, Scene);
        Assert.Equal(1, GameManager.selectedLevel);
        Assert.Equal(1f, change.sprOverlay.color.a, 2);
        Run("wait 2");
        Assert.Equal(0f, change.sprOverlay.color.a, 2);
        Assert.False(change.ps.isPlaying);
    }

    [Fact]
    public void LevelSelectorPulsesWhileEnabledAndRestsWhenDisabled() {
        Run("wait 3");
        SelectorBounce bounce = GameObject.Find("LevelSelector").GetComponent<SelectorBounce>();
        Transform selector = bounce.selector;
        List<float> scales = new List<float>();
        for(int i = 0; i < 20; i++) {
            Run("wait 0.1");
            scales.Add(selector.localScale.x);
        }
        // Over two seconds the pulse spans roughly 0.85 to 1; when disabled the selector rests at
        // 0.85, and when enabled again it is back above 0.95 within a second.
        Assert.InRange(scales.Max(), 0.95f, 1.001f);
        Assert.InRange(scales.Min(), 0.849f, 0.9f);

        bounce.enabled = false;
        Run("wait 1");
        Assert.Equal(0.85f, selector.localScale.x, 4);
        Assert.Equal(0.85f, selector.localScale.y, 4);

        bounce.enabled = true;
        Run("wait 1");
        Assert.True(selector.localScale.x > 0.95f);
    }

    [Fact]
    public void CameraFixerSetsLandscapeAfterAPortraitStartAndARegainedFocus() {
        // The screen turns portrait before the map, where CameraFixer lives, starts.
        Screen.SetResolution(1080, 1920, true);
        // Once the map has started, width and height are swapped to landscape.
        Run("wait 3");
        Assert.Equal(SceneEnum.MENU, Scene);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1080, Screen.height);

        Screen.SetResolution(1080, 1920, true);
        // Losing focus keeps the portrait size; regaining focus sets landscape again.
        Run("focus 0", "wait 0.1");
        Assert.Equal(1080, Screen.width);
        Run("focus 1", "wait 0.1");
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1080, Screen.height);
    }

    [Fact]
    public void SettingsToolsTutorialFlagsAndResultsComeBackOnTheNextStart() {
        // Sound is turned off before level 4 is played with one hint, so the next start must keep
        // sound off and music on.
        Run("wait 3", "press AM ToggleSound");
        OpenLevel(4);
        Run("press btnHint OnClick", "wait 1");
        // Up to 40 matching free pairs are tapped, half a second apart, until FreePair finds none.
        for(int i = 0; i < 40 && FreePair() != null; i++) {
            PuzzleTileView[] pair = FreePair();
            Tap(pair[0]);
            Tap(pair[1]);
            Run("wait 0.5");
        }
        // The wait lets the win show; Next returns to the map, and level 4 must then hold a medal
        // from 1 to 3.
        Run("wait 3", "press GameManager OnNextClicked", "wait 3");
        Assert.Equal(SceneEnum.MENU, Scene);
        int medal = X.i.GetSave().levels[4].medal;
        Assert.InRange(medal, 1, 3);

        // Output length before the restart, so Since sees only the new session's lines.
        int mark = output.ToString().Length;
        Restart();
        // Level 9 is locked, so pressing it with sound off must print no sound line, while the
        // later start with sound on prints the locked sound.
        Run("wait 3", "press X LoadLevel 9");
        Assert.False(X.i.sounds);
        Assert.True(X.i.music);
        Assert.Contains("music menu", Since(mark));
        Assert.DoesNotContain("sound ", Since(mark));
        // Counts are read in the order undo, shuffle, hint, dragon, smoke, luck, after the hint
        // used in level 4.
        Assert.Equal(new[] { 3, 2, 2, 1, 1, 1 }, new[] { X.i.undoCount, X.i.shuffleCount, X.i.hintCount, X.i.dragonCount, X.i.smokeCount, X.i.luckCount });
        Assert.True(X.i.firstTutorialMenu);
        Assert.True(X.i.secondTutorialMenu);
        Assert.False(X.i.thirdTutorialMenu);
        Save save = X.i.GetSave();
        // Winning level 4 unlocked level 5 and recorded one acquired medal, along with the level's
        // medal, score and time.
        Assert.Equal(5, save.lastUnlockedLevel);
        Assert.Equal(1, save.acquiredMedals);
        Assert.Equal(medal, save.levels[4].medal);
        Assert.True(save.levels[4].score > 0 && save.levels[4].levelTime > 0);

        // Flipping both settings checks the other combination: sound on and music off.
        Run("press AM ToggleSound", "press AM ToggleMusic");
        mark = output.ToString().Length;
        Restart();
        Run("wait 3", "press X LoadLevel 9");
        Assert.True(X.i.sounds);
        Assert.False(X.i.music);
        Assert.DoesNotContain("music ", Since(mark));
        Assert.Contains("sound locked", Since(mark));
    }

    /// <summary>
    /// Wins a level and clicks Next; true when the rate panel shows instead of the map.
    /// </summary>
    bool RatePanelAfterAWin() {
        // ShowGameWon is called directly, without playing; after Next the game either stays with
        // the rate panel up or goes to the menu, and the assert requires exactly one of the two.
        OpenLevel(4);
        Game.ShowGameWon();
        Run("wait 2", "press GameManager OnNextClicked", "wait 2");
        bool shown = Scene == SceneEnum.GAME && Game.gameWon.ratePanel.activeInHierarchy;
        Assert.Equal(!shown, Scene == SceneEnum.MENU);
        return shown;
    }

    [Fact]
    public void RatePanelShowsAfterAWinOnlyInSessionsCheckRateUsPicks() {
        // The first session gets no prompt and the second does.
        Assert.False(RatePanelAfterAWin());
        Restart();
        Assert.True(RatePanelAfterAWin());
        Assert.Equal("Enjoying the game? Please rate it in the store!", Game.gameWon.txtRate.text);
        Run("press WonPanel OnRateClicked", "wait 3");
        Assert.Contains("open URL market://", output.ToString());
        Assert.Equal(SceneEnum.MENU, Scene);
        // Having rated, the player is not asked again in the same session.
        Assert.False(RatePanelAfterAWin());
        // A rated player is asked only every twentieth session.
        Restart();
        // Two more boots bring the session count to 4, which does not ask a rated player.
        Restart();
        Assert.Equal(4, X.i.session);
        Assert.False(RatePanelAfterAWin());
        // Saving session 19 makes the next boot session 20, which asks again.
        X.i.session = 19;
        X.i.SaveRateUs();
        Restart();
        Assert.True(RatePanelAfterAWin());
    }
}
