/*
 * Plays the game scene end to end in xUnit tests: each test opens a level, drives it by tapping
 * tiles and running text commands such as "wait", "press", "key", "focus", "pinch" and "drag",
 * then checks the board, the on-screen texts, the sound and music lines written to the output, and
 * the values that survive a relaunch. Small helpers wrap common moves: Match clears a free pair
 * and waits, At finds one tile by row, column and layer, Seconds reads a clock text, and Saved
 * relaunches so stored values can be read back. Some tests set fields of X.i before OpenLevel (a
 * few also calling SaveTools) so the level starts from that state.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The game scene as the host builds it, played through typed commands.
/// </summary>
public class GameTests : HostTest {
    /// <summary>
    /// Looks the key up through LocalizationManager.i, so tutorial and popup assertions compare
    /// with the table's text instead of hard-coded wording.
    /// </summary>
    static string T(string id) {
        return LocalizationManager.i.GetText(id);
    }

    /// <summary>
    /// Reads an "mm:ss" clock as whole seconds: the first two characters are minutes and everything
    /// from index 3 on is seconds, so "01:50" gives 1 × 60 + 50 = 110. A shorter text, or one
    /// without digits in those places, makes Substring or int.Parse throw.
    /// </summary>
    static int Seconds(string clock) {
        return int.Parse(clock.Substring(0, 2)) * 60 + int.Parse(clock.Substring(3));
    }

    /// <summary>
    /// Taps a free pair and lets it land; null when none is free.
    /// </summary>
    PuzzleTileView[] Match() {
        // Both taps go in before any time passes, so the second tap lands while the first tile is
        // still selected.
        PuzzleTileView[] pair = FreePair();
        if(pair != null) {
            Tap(pair[0]);
            Tap(pair[1]);
            // 1.5 s of game time is what the tests allow for a matched pair to finish before the
            // caller reads the board or the score.
            Run("wait 1.5");
        }
        // Returning the pair lets a test tap the same tiles again later, as the pause and undo
        // tests do; loops stop on a null result when no free pair is left.
        return pair;
    }

    static void Near(Vector3 expected, Vector3 actual) {
        // Positions come out of float arithmetic, so they are compared by distance with a 0.001
        // tolerance; for example, (1, 2, 0) against (1.0004, 2, 0) passes.
        Assert.True((expected - actual).magnitude < 0.001f);
    }

    PuzzleTileView At(int row, int column, int layer) {
        // Single throws when no tile, or more than one, sits at that row, column and layer, so a
        // wrong coordinate fails the test at once.
        return Board().Single(t => t.tileData.row == row && t.tileData.column == column && t.tileData.layer == layer);
    }

    /// <summary>
    /// Closes and launches the app again, and gives X as loaded from the saved preferences.
    /// </summary>
    X Saved() {
        Restart();
        // X.i is read only after this short wait, so the values loaded on the relaunch are in
        // place.
        Run("wait 0.1");
        return X.i;
    }

    [Fact]
    public void PairsScoreWithComboAndCountDownWhileACoveredTileOnlyWobbles() {
        OpenLevel(4);
        int count = Board().Count;
        // Right after opening, every tile already rests at its placementPosition, within Near's
        // tolerance.
        Assert.All(Board(), t => Near(t.placementPosition, t.transform.localPosition));
        // A non-selectable tile is tapped to check a rejected tap: it tilts about z and plays
        // tile_select_wrong, then after 1 s sits at 0 with the board and score unchanged.
        PuzzleTileView covered = Board().First(t => !t.selectable);
        Tap(covered);
        Run("wait 0.1");
        Assert.NotEqual(0, covered.content.localEulerAngles.z);
        Assert.Contains("sound tile_select_wrong", output.ToString());
        Run("wait 1");
        Assert.Equal(0, covered.content.localEulerAngles.z);
        Assert.Equal(count, Board().Count);
        Assert.Equal("0", Game.txtScore.text);

        Match();
        Assert.Equal(count - 2, Board().Count);
        Assert.Equal("100", Game.txtScore.text);
        Assert.Contains("sound matched", output.ToString());
        // The second pair within the 5 s window gets 200 × ceil(3.5) / 5 on top.
        Match();
        Assert.Equal("360", Game.txtScore.text);
        // Waiting 6 s lets the 5 s combo window run out, so the third pair adds only the base 100:
        // 360 + 100 = 460.
        Run("wait 6");
        Match();
        Assert.Equal("460", Game.txtScore.text);
        // Three pairs are gone, so the remaining-tiles text is the starting count minus 6.
        Assert.Equal((count - 6).ToString(), Game.txtRemainingTiles.text);
    }

    [Fact]
    public void FindLevelIsWonByItsFindTilesAfterTutorial4() {
        OpenLevel(5);
        Assert.Equal(T("TUTORIAL_16"), Game.txtTutorial.text);
        Assert.Equal("3", Game.txtRemainingTiles.text);
        // The FIND tile at (12, 21, 4) is the only selectable tile; taking it moves the counter
        // from 3 to 2, scores 1000 and closes the tutorial panel.
        PuzzleTileView top = At(12, 21, 4);
        Assert.Equal(new[] { top }, Board().Where(t => t.selectable));
        Tap(top);
        Run("wait 2");
        Assert.Equal("2", Game.txtRemainingTiles.text);
        Assert.Equal("1000", Game.txtScore.text);
        Assert.False(Game.tutorialPanel.gameObject.activeSelf);
        // Each round taps a free FIND tile if there is one, otherwise clears a pair to uncover
        // more; the cap of 30 rounds makes a stuck board fail on the assertions below instead of
        // looping forever.
        for(int i = 0; i < 30 && Board().Any(t => t.tileData.type == TileType.FIND); i++) {
            PuzzleTileView find = Board().FirstOrDefault(t => t.selectable && t.tileData.type == TileType.FIND);
            if(find != null) {
                Tap(find);
                Run("wait 1.5");
            } else {
                Match();
            }
        }
        Run("wait 2");
        Assert.True(Game.gameWon.gameObject.activeSelf);
        Assert.Equal("0", Game.txtRemainingTiles.text);
        // The level is won once the FIND counter reaches 0, even though ordinary tiles are still
        // on the board.
        Assert.NotEmpty(Board());
        Assert.True(Saved().fourthTutorial);
    }

    [Fact]
    public void UnlockingPairUnlocksItsGroupInTutorial6() {
        OpenLevel(28);
        Assert.Equal(T("TUTORIAL_19"), Game.txtTutorial.text);
        Assert.All(Board().Where(t => t.tileData.type == TileType.LOCKED), t => Assert.True(t.lockSprite.enabled));
        // At the start only UNLOCKING tiles are selectable, and every LOCKED tile shows its lock
        // sprite.
        Assert.All(Board().Where(t => t.selectable), t => Assert.Equal(TileType.UNLOCKING, t.tileData.type));
        int count = Board().Count;
        // These two tiles are an unlocking pair: both show nozniceLeft and nozniceRight, and they
        // share the same nozniceLeft sprite.
        PuzzleTileView a = At(11, 11, 1), b = At(11, 25, 1);
        Assert.True(a.nozniceLeft.enabled && a.nozniceRight.enabled);
        Assert.Equal(a.nozniceLeft.sprite, b.nozniceLeft.sprite);
        Tap(a);
        Tap(b);
        Run("wait 3");
        Assert.Equal(count - 2, Board().Count);
        Assert.Equal((count - 2).ToString(), Game.txtRemainingTiles.text);
        Assert.Equal("1000", Game.txtScore.text);
        Assert.Contains("sound unlock_tile", output.ToString());
        // After the pair goes, row 4 turns STANDARD with its locks hidden and at least one tile
        // free, while row 18 stays LOCKED and covered, so one unlocking pair opens only its own
        // group.
        Assert.All(Board().Where(t => t.tileData.row == 4), t => {
            Assert.Equal(TileType.STANDARD, t.tileData.type);
            Assert.False(t.lockSprite.enabled);
        });
        Assert.All(Board().Where(t => t.tileData.row == 18), t => {
            Assert.Equal(TileType.LOCKED, t.tileData.type);
            Assert.True(t.lockSprite.enabled);
            Assert.False(t.selectable);
        });
        Assert.Contains(Board(), t => t.tileData.row == 4 && t.selectable);
        Assert.True(Saved().sixthTutorial);
    }

    [Fact]
    public void ReversedTilesTurnUpWhenFreeInTutorial5() {
        OpenLevel(19);
        Assert.Equal(T("TUTORIAL_18"), Game.txtTutorial.text);
        PuzzleTileView top = At(12, 21, 3);
        Assert.Equal(new[] { top }, Board().Where(t => t.selectable));
        // Face up is y = 0 and reversed is y = 180; once the top tile goes, each tile's y follows
        // whether it is selectable.
        Assert.Equal(0, top.content.localEulerAngles.y);
        Assert.Equal(180, At(11, 21, 2).content.localEulerAngles.y);
        Tap(top);
        Run("wait 2");
        Assert.False(Game.tutorialPanel.gameObject.activeSelf);
        Assert.All(Board(), t => Assert.Equal(t.selectable ? 0 : 180, t.content.localEulerAngles.y));
        Assert.True(Saved().fifthTutorial);
    }

    [Fact]
    public void ImmobileTilesStayInTutorial7() {
        OpenLevel(10);
        Assert.Equal(T("TUTORIAL_17"), Game.txtTutorial.text);
        // The remaining counter leaves IMMOBILE tiles out; they use texSkImmobile and are not
        // selectable.
        Assert.Equal(Board().Count(t => t.tileData.type != TileType.IMMOBILE).ToString(), Game.txtRemainingTiles.text);
        Assert.All(Board().Where(t => t.tileData.type == TileType.IMMOBILE), t => {
            Assert.Equal(Game.texSkImmobile, t.body.material.mainTexture);
            Assert.False(t.selectable);
        });
        // Nothing is tapped here: the tutorial panel has closed by itself within 4 s.
        Run("wait 4");
        Assert.False(Game.tutorialPanel.gameObject.activeSelf);
        Assert.True(Saved().seventhTutorial);
    }

    [Fact]
    public void Tutorial1TeachesCharmHintAndUndo() {
        OpenLevel(1);
        Assert.Equal(T("TUTORIAL_2"), Game.txtTutorial.text);
        // Hint starts off; the tutorial brings out luck, hint and undo one at a time.
        Assert.False(Game.btnHint.active);
        int count = Board().Count;
        Match();
        // This first pair does not reduce the board, because the charm step has not been done yet.
        Assert.Equal(count, Board().Count);
        // Each tool it teaches comes out to the same slot on screen.
        Vector3 slot = Game.btnLuck.transform.position;
        // The shared slot must be on screen, between -5 and 5 in world y.
        Assert.InRange(slot.y, -5, 5);
        Run("press btnLuck OnClick", "wait 1");
        Assert.Equal(T("TUTORIAL_3"), Game.txtTutorial.text);
        Match();
        Assert.Equal(T("TUTORIAL_4"), Game.txtTutorial.text);
        // Pairs are cleared until 16 or fewer tiles are left, at most five times, which brings up
        // TUTORIAL_5.
        for(int i = 0; i < 5 && Board().Count > 16; i++) {
            Match();
        }
        Run("wait 1");
        Assert.Equal(T("TUTORIAL_5"), Game.txtTutorial.text);
        count = Board().Count;
        Match();
        // As before, a match at this step leaves the count unchanged until the hint is used.
        Assert.Equal(count, Board().Count);
        Near(slot, Game.btnHint.transform.position);
        Run("press btnHint OnClick");
        Match();
        Assert.Equal(T("TUTORIAL_6"), Game.txtTutorial.text);
        Near(slot, Game.btnUndo.transform.position);
        Run("press btnUndo OnClick", "wait 1");
        // Undo puts back the pair cleared after the hint, returning to the count taken before it.
        Assert.Equal(count, Board().Count);
        X x = Saved();
        Assert.True(x.firstTutorial);
        // All three tool counts read 0 after the relaunch, so the tools used in the tutorial are
        // not stored as left over.
        Assert.Equal(new[] { 0, 0, 0 }, new[] { x.luckCount, x.hintCount, x.undoCount });
    }

    [Fact]
    public void Tutorial2RunsOutOfMovesIntoTheShuffle() {
        X.i.dragonCount = 0;
        OpenLevel(2);
        Assert.Equal(T("TUTORIAL_8"), Game.txtTutorial.text);
        // Only these two tiles are free; the "tap row column layer" commands pick tiles by
        // coordinate.
        Assert.Equal(new[] { At(12, 17, 2), At(12, 25, 2) }, Board().Where(t => t.selectable));
        Run("tap 12 17 2", "tap 12 25 2", "wait 1.5");
        Assert.Equal(T("TUTORIAL_9"), Game.txtTutorial.text);
        Assert.Equal(new[] { At(12, 18, 1), At(12, 24, 1) }, Board().Where(t => t.selectable));
        Run("tap 12 18 1", "tap 12 24 1", "wait 2");
        // After the second pair no free pair is left, yet the no-moves panel stays hidden while
        // TUTORIAL_11 shows, with shuffle on and undo off.
        Assert.Null(FreePair());
        Assert.Equal(T("TUTORIAL_11"), Game.txtTutorial.text);
        Assert.False(Game.noMoves.gameObject.activeSelf);
        Assert.True(Game.btnShuffle.active);
        Assert.False(Game.btnUndo.active);
        // Paused and back, the board is checked again.
        Vector3 home = Game.btnDragon.transform.localPosition;
        Run("key escape", "wait 1", "key escape", "wait 1");
        Assert.True(Game.noMoves.gameObject.activeSelf);
        Assert.Equal(T("NO_MOVES"), Game.noMoves.txtTitle.text);
        // The tools left come out side by side.
        Vector3 undo = Game.btnUndo.transform.position, shuffle = Game.btnShuffle.transform.position;
        Assert.InRange(undo.y, -5, 5);
        Assert.Equal(undo.y, shuffle.y);
        // Shuffle sits 1.5 units right of undo at the same height, compared to three decimal
        // places, while the dragon button stays where it was.
        Assert.Equal(undo.x + 1.5f, shuffle.x, 3);
        Assert.Equal(home, Game.btnDragon.transform.localPosition);
        Run("press btnShuffle OnClick", "wait 5");
        Assert.False(Game.noMoves.gameObject.activeSelf);
        Assert.NotNull(FreePair());
        X x = Saved();
        Assert.True(x.secondTutorial);
        // The shuffle used in the tutorial leaves the saved count at 0.
        Assert.Equal(0, x.shuffleCount);
    }

    [Fact]
    public void Tutorial3TeachesDragonThenSmoke() {
        OpenLevel(3);
        Assert.Equal(T("TUTORIAL_13"), Game.txtTutorial.text);
        Assert.True(Game.btnDragon.active);
        Assert.False(Game.btnSmoke.active);
        // With the dragon armed, tapping a free tile burns it and removes it from the board.
        Run("press btnDragon OnClick");
        PuzzleTileView tile = Board().First(t => t.selectable);
        Tap(tile);
        Run("wait 1");
        Assert.True(tile.burned);
        Assert.DoesNotContain(tile, Board());
        // TUTORIAL_14 shows 5 s after the burn, and TUTORIAL_15 with the smoke button after 25 s
        // more.
        Run("wait 5");
        Assert.Equal(T("TUTORIAL_14"), Game.txtTutorial.text);
        Run("wait 25");
        Assert.Equal(T("TUTORIAL_15"), Game.txtTutorial.text);
        Assert.True(Game.btnSmoke.active);
        Run("press btnSmoke OnClick", "wait 2");
        // After the smoke, the clock text reads under 10 seconds.
        Assert.True(Seconds(Game.txtTime.text) < 10);
        X x = Saved();
        Assert.True(x.thirdTutorial);
        Assert.Equal(new[] { 0, 0 }, new[] { x.dragonCount, x.smokeCount });
    }

    [Fact]
    public void ClearedBoardWinsWithItsMedalSavedAndTheNextLevelOpen() {
        // The second session asks for a rating after a win.
        Restart();
        OpenLevel(4);
        // Pairs are matched until none is free, at most 20 times; the board must then be empty.
        for(int i = 0; i < 20 && Match() != null; i++) {
        }
        Run("wait 2");
        Assert.Empty(Board());
        Assert.True(Game.gameWon.gameObject.activeSelf);
        Assert.Equal(T("WON"), Game.gameWon.txtTitle.text);
        Assert.Equal(Game.txtScore.text, Game.gameWon.txtScore.text);
        Assert.Contains("music result", output.ToString());
        Assert.Contains("sound medal_gold", output.ToString());
        // Moving on from the win opens the rate panel; answering it leads to the menu scene and
        // saves rated.
        Run("press GameManager OnNextClicked");
        Assert.True(Game.gameWon.ratePanel.activeSelf);
        Run("press WonPanel OnRateClicked", "wait 3");
        Assert.Contains("open URL market://details?id=com.example.tilepuzzle", output.ToString());
        Assert.Equal(SceneEnum.MENU, SceneManager.GetActiveScene().buildIndex);
        X x = Saved();
        Assert.True(x.rated);
        // Level 4 is saved with medal 3, alongside the medal_gold sound, and level 5 becomes the
        // last unlocked level.
        Assert.Equal(3, x.GetSave().levels[4].medal);
        Assert.Equal(5, x.GetSave().lastUnlockedLevel);
    }

    /// <summary>
    /// Each row pairs a way to pause with a way back: the pause method and Continue, escape twice,
    /// or losing focus and then Continue.
    /// </summary>
    [Theory]
    [InlineData("press GameManager PauseGame", "press GameManager PauseContinueClicked")]
    [InlineData("key escape", "key escape")]
    [InlineData("focus 0", "press GameManager PauseContinueClicked")]
    public void PauseStopsTheClockUntilContinued(string pause, string resume) {
        OpenLevel(4);
        Run(pause, "wait 1");
        Assert.True(Game.pause.gameObject.activeSelf);
        Assert.Equal(T("PAUSE"), Game.pause.txtTitle.text);
        Assert.Equal("01:50", Game.pause.txtTime.text);
        string clock = Game.txtTime.text;
        int count = Board().Count;
        // The panel covers the board: a free pair tapped through it is not taken.
        PuzzleTileView[] pair = Match();
        Assert.Equal(count, Board().Count);
        Run("wait 1.5");
        // 1.5 s later the game clock text has not changed while paused.
        Assert.Equal(clock, Game.txtTime.text);
        Run(resume, "wait 2");
        Assert.False(Game.pause.gameObject.activeSelf);
        Assert.NotEqual(clock, Game.txtTime.text);
        // The same pair, tapped again after resuming, is now taken.
        Tap(pair[0]);
        Tap(pair[1]);
        Run("wait 1.5");
        Assert.Equal(count - 2, Board().Count);
    }

    [Fact]
    public void PauseTogglesSoundAndMusicAndSavesThem() {
        OpenLevel(4);
        Run("press GameManager PauseGame", "wait 1", "press GameManager PauseSoundClicked", "press GameManager PauseMusicClicked");
        Assert.Equal(Color.grey, Game.pause.sprSound.color);
        Assert.Equal(Color.grey, Game.pause.sprMusic.color);
        // mark is the output length at this point, so later checks read only lines written after
        // sound and music were turned off.
        int mark = output.ToString().Length;
        Run("press GameManager PauseContinueClicked", "wait 1");
        Match();
        Assert.DoesNotContain("sound", output.ToString().Substring(mark));
        // Turning music back on plays the game music again while sound stays off; both settings
        // survive a relaunch.
        Run("press GameManager PauseGame", "wait 1", "press GameManager PauseMusicClicked", "wait 1");
        Assert.Equal(Color.white, Game.pause.sprMusic.color);
        Assert.Contains("music game", output.ToString().Substring(mark));
        X x = Saved();
        Assert.False(x.sounds);
        Assert.True(x.music);
    }

    [Fact]
    public void RestartAndBackToMenuAskYesOrNo() {
        OpenLevel(4);
        int count = Board().Count;
        Match();
        Run("press GameManager PauseGame", "wait 1", "press GameManager PauseRestartClicked", "wait 1");
        Assert.Equal(T("RESTART"), Game.txtPopup.text);
        Assert.True(Game.btnPopupYes.activeSelf && Game.btnPopupNo.activeSelf);
        // No closes the popup and leaves the pause panel open.
        Run("press GameManager PopupNoClicked", "wait 1");
        Assert.False(Game.bottomPanel.gameObject.activeSelf);
        Assert.True(Game.pause.gameObject.activeSelf);
        Run("press GameManager PauseToMenuClicked", "wait 1");
        Assert.Equal(T("SURE"), Game.txtPopup.text);
        // Escape on the confirm popup answers no as well: the scene stays GAME.
        Run("key escape", "wait 1");
        Assert.False(Game.bottomPanel.gameObject.activeSelf);
        Assert.Equal(SceneEnum.GAME, SceneManager.GetActiveScene().buildIndex);
        // Yes on restart rebuilds the level: after 8 s the pair cleared earlier is back and the
        // score is 0.
        Run("press GameManager PauseRestartClicked", "wait 1", "press GameManager PopupYesClicked", "wait 8");
        Assert.Equal(count, Board().Count);
        Assert.Equal("0", Game.txtScore.text);
        Run("press GameManager PauseGame", "wait 1", "press GameManager PauseToMenuClicked", "wait 1", "press GameManager PopupYesClicked", "wait 3");
        Assert.Equal(SceneEnum.MENU, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void PinchZoomsAndDragPansTheBoard() {
        // Autozoom is switched on first so the test can see the pinch turn it off; the flag is
        // static, so it is set back at the end to keep it from carrying into other tests.
        AutoZoomCamera.useAutozoom = true;
        OpenLevel(4);
        Transform area = Game.autoZoomArea;
        Run("pinch 300");
        Assert.False(AutoZoomCamera.useAutozoom);
        Assert.True(area.localScale.x > 1.5f);
        float x = area.localPosition.x;
        // Dragging 400 pixels to the right moves the area more than 1 unit to the right.
        Run("drag 800 500 1200 500");
        Assert.True(area.localPosition.x > x + 1);
        Run("pinch -300");
        // Pinching back in the other direction returns the scale to exactly 1.
        Assert.Equal(1, area.localScale.x);
        // Taps still find the tiles, and the board no longer zooms by itself.
        Match();
        Assert.Equal("100", Game.txtScore.text);
        Assert.Equal(1, area.localScale.x);
        AutoZoomCamera.useAutozoom = true;
    }

    [Fact]
    public void UndoTakesBackABurnAFindTileAndAPair() {
        X.i.fourthTutorial = true;
        OpenLevel(5);
        int count = Board().Count;
        Run("press btnDragon OnClick");
        // Only a tile with a non-empty value is burned; burned counts every tile the burn removed,
        // which can be more than one.
        Tap(Board().First(t => t.selectable && t.tileData.tileValue != ""));
        Run("wait 1");
        int burned = count - Board().Count;
        PuzzleTileView find = At(12, 21, 4);
        Tap(find);
        Run("wait 1.5");
        Assert.Equal("2", Game.txtRemainingTiles.text);
        string score = Game.txtScore.text;
        PuzzleTileView[] pair = Match();

        // Undo goes newest first: the pair comes back to its placement, then the FIND tile with
        // its score and counter, then the burned tiles, unburned and at scale 1.
        Run("press btnUndo OnClick", "wait 1");
        Assert.Equal(count - burned - 1, Board().Count);
        Assert.Contains(pair[0], Board());
        Near(pair[0].placementPosition, pair[0].transform.localPosition);
        Assert.Equal(score, Game.txtScore.text);
        Run("press btnUndo OnClick", "wait 1");
        Assert.Contains(find, Board());
        Assert.Equal("3", Game.txtRemainingTiles.text);
        Assert.Equal("0", Game.txtScore.text);
        Run("press btnUndo OnClick", "wait 3");
        Assert.Equal(count, Board().Count);
        Assert.All(Board(), t => Assert.True(!t.burned && t.content.localScale.x == 1));
        Assert.Equal(0, Saved().undoCount);
    }

    [Fact]
    public void ShuffleAsksFirstThenDealsTheBoardAgain() {
        OpenLevel(4);
        // deal lists tile values in board order, so two equal strings mean nothing moved.
        Func<string> deal = () => string.Join(" ", Board().Select(t => t.tileData.tileValue));
        string before = deal();
        Run("press btnShuffle OnClick", "wait 1");
        Assert.Equal(T("TOOL_SHUFFLE_1"), Game.txtPopup.text);
        Run("press GameManager PopupNoClicked", "wait 1");
        Assert.False(Game.bottomPanel.gameObject.activeSelf);
        Assert.Equal(before, deal());
        // Answering no leaves the shuffle count at 2.
        Assert.Equal("2", Game.btnShuffle.txtCount.text);
        Run("press btnShuffle OnClick", "wait 1", "press GameManager PopupYesClicked", "wait 5");
        Assert.NotEqual(before, deal());
        // A shuffle changes the order but keeps the same multiset of values, and each symbol
        // sprite is named "sk" plus its tile's new value.
        Assert.Equal(before.Split(' ').OrderBy(v => v), deal().Split(' ').OrderBy(v => v));
        Assert.All(Board(), t => Assert.Equal("sk" + t.tileData.tileValue, t.symbolSprite.sprite.name));
        Assert.NotNull(FreePair());
        Assert.Equal(1, Saved().shuffleCount);
    }

    [Fact]
    public void HintPulsesAFreePair() {
        OpenLevel(4);
        Run("press btnHint OnClick", "wait 0.5");
        // A pulsing tile is one whose content scale is above 1.05; there must be exactly two, both
        // free.
        PuzzleTileView[] lit = Board().Where(t => t.content.localScale.x > 1.05f).ToArray();
        Assert.Equal(2, lit.Length);
        Assert.True(lit[0].selectable && lit[1].selectable);
        Assert.Equal(T("TOOL_HINT"), Game.txtPopup.text);
        // A second press while it shows is not counted.
        Run("press btnHint OnClick");
        Assert.Equal("2", Game.btnHint.txtCount.text);
        Tap(lit[0]);
        Tap(lit[1]);
        Run("wait 2");
        Assert.Equal("100", Game.txtScore.text);
        Assert.Equal(2, Saved().hintCount);
    }

    [Fact]
    public void DragonBreathCancelledThenBurningAKind() {
        OpenLevel(4);
        int count = Board().Count;
        Run("press btnDragon OnClick", "wait 1");
        Assert.Equal(T("TOOL_DRAGON"), Game.txtPopup.text);
        Assert.True(Game.btnPopupCancel.activeSelf);
        Run("press GameManager DragonCancelled", "wait 1");
        Assert.False(Game.bottomPanel.gameObject.activeSelf);
        Match();
        Assert.Equal("100", Game.txtScore.text);
        Run("press btnDragon OnClick", "wait 1");
        string v = Board().First(t => t.selectable).tileData.tileValue;
        // The kind is the exact value, except that for values starting with S or F any tile with
        // the same first letter counts, so one burn can take a whole group.
        PuzzleTileView[] kind = Board().Where(t => "SF".Contains(v[0]) ? t.tileData.tileValue[0] == v[0] : t.tileData.tileValue == v).ToArray();
        Tap(kind.First(t => t.selectable));
        Run("wait 2");
        Assert.All(kind, t => Assert.True(t.burned));
        // The board loses the earlier pair plus the whole kind, and burning adds nothing to the
        // score.
        Assert.Equal(count - 2 - kind.Length, Board().Count);
        Assert.Equal((count - 2 - kind.Length).ToString(), Game.txtRemainingTiles.text);
        Assert.Equal("100", Game.txtScore.text);
        Assert.Equal(0, Saved().dragonCount);
    }

    [Fact]
    public void SmokeBombTurnsTheClockBack() {
        // Two smoke bombs are saved before opening, so after one use the saved count is 1.
        X.i.smokeCount = 2;
        X.i.SaveTools();
        OpenLevel(4);
        Run("wait 40");
        int before = Seconds(Game.txtTime.text);
        float bar = Game.progTime.sprProgress.dimensions.x;
        // A second press while the clock runs back is not taken, nor is one while paused.
        Run("press btnSmoke OnClick", "press btnSmoke OnClick", "wait 2");
        // Smoke takes 28 to 30 seconds off the clock and lengthens the time bar.
        Assert.InRange(Seconds(Game.txtTime.text), before - 30, before - 28);
        Assert.True(Game.progTime.sprProgress.dimensions.x > bar);
        string clock = Game.txtTime.text;
        // While paused, smoke neither runs nor is used up, so the clock text holds.
        Run("press GameManager PauseGame", "press btnSmoke OnClick", "wait 2");
        Assert.Equal(clock, Game.txtTime.text);
        Assert.Equal(1, Saved().smokeCount);
    }

    [Fact]
    public void LuckyCharmGreysTheCoveredTilesForAWhile() {
        OpenLevel(4);
        Run("press btnLuck OnClick", "wait 1");
        // While the charm lasts, only selectable tiles are white; this still holds after a match
        // changes which tiles are free, and it has ended within 15 s.
        Assert.All(Board(), t => Assert.Equal(t.selectable, t.body.material.color.Equals(Color.white)));
        Match();
        Assert.All(Board(), t => Assert.Equal(t.selectable, t.body.material.color.Equals(Color.white)));
        Run("wait 15");
        Assert.All(Board(), t => Assert.Equal(Color.white, t.body.material.color));
        Assert.Equal(0, Saved().luckCount);
    }

    [Fact]
    public void ToolAtCountZeroOnlyShakes() {
        X.i.hintCount = 0;
        X.i.SaveTools();
        OpenLevel(4);
        // With a count of 0, a press only shakes the button off its home, and it is back within 1
        // s; no tool sound plays, no tile pulses and the count stays 0.
        Vector3 home = Game.btnHint.transform.localPosition;
        Run("press btnHint OnClick");
        Assert.NotEqual(home, Game.btnHint.transform.localPosition);
        Run("press btnHint OnClick", "wait 1");
        Assert.Equal(home, Game.btnHint.transform.localPosition);
        Assert.DoesNotContain("sound tool_hint", output.ToString());
        Assert.DoesNotContain(Board(), t => t.content.localScale.x != 1);
        Assert.Equal(0, Saved().hintCount);
    }
}
