/*
 * Tests PuzzleOperations directly, without the host, on small boards built from layer strings:
 * free-tile rules, the simple move search, locks, FIND tiles, shuffling and scaling. It also loads
 * every shipped level from levelData.xml, deals each one and plays it to an empty board with the
 * simple check, shuffling only when no move is free. Take removes tiles and unlocks groups the way
 * play does, so the searches see the same board states a game would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// PuzzleOperations' rules on small boards, and every shipped level dealt and played out.
/// </summary>
public class PuzzleTests {
    /// <summary>
    /// Wraps each string in a layer element after a fixed times element; the first string becomes
    /// layer 0.
    /// </summary>
    static PuzzleLevel Board(params string[] layers) {
        return new PuzzleLevel("<times>3 2 1</times>" + string.Concat(layers.Select(l => "<layer>" + l + "</layer>")));
    }

    static List<PuzzleTile> All(PuzzleLevel level) {
        return level.layers.SelectMany(l => l.tiles).ToList();
    }

    /// <summary>
    /// Writes a move as row,column,layer groups separated by spaces; null stays null, so a failed
    /// search matches a null expectation.
    /// </summary>
    static string Move(List<PuzzleTile> tiles) {
        return tiles == null ? null : string.Join(" ", tiles.Select(t => t.row + "," + t.column + "," + t.layer));
    }

    /// <summary>
    /// The levels as PuzzleLevelFileHandler.LoadXML(int) builds them.
    /// </summary>
    static List<PuzzleLevel> Levels() {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "uri", "levelData.xml"));
        // The first node keeps its full size, and every later level is copied and scaled down.
        return doc.SelectNodes("/levels/level").Cast<XmlNode>().Select((node, id) => {
            PuzzleLevel level = new PuzzleLevel(node.InnerXml);
            return id > 0 ? PuzzleOperations.CopyAndScaleDownLevel(level) : level;
        }).ToList();
    }

    /// <summary>
    /// Takes a move as GameManager does: an UNLOCKING pair unlocks its group (UnlockLocked).
    /// </summary>
    static void Take(PuzzleLevel level, List<PuzzleTile> move) {
        foreach(PuzzleTile t in move) {
            PuzzleOperations.RemoveTileAtLocation(level, t.row, t.column, t.layer);
        }
        // Unlocking happens only when the move's first tile is UNLOCKING, and then every LOCKED
        // tile in that lock group becomes STANDARD.
        foreach(PuzzleTile t in All(level).Where(t => t.type == TileType.LOCKED && move[0].type == TileType.UNLOCKING && t.lockGroup == move[0].lockGroup)) {
            t.type = TileType.STANDARD;
        }
    }

    [Fact]
    public void FreeTilesAreUncoveredWithASideOpen() {
        // Covered (0,4 0,6), both sides blocked (0,2; 5,2 by half-row neighbours), rows apart
        // don't block (8,2 and 10,4), LOCKED and IMMOBILE never free.
        PuzzleLevel level = Board("0,0-6 4,0 5,2 4,4 8,0-2 10,4 14,0L0 14,4I", "0,5");
        List<PuzzleTile> free = All(level).FindAll(t => PuzzleOperations.IsSelectable(level, t));
        // Of the listed tiles only these remain, including the single tile on layer 1.
        Assert.Equal("0,0,0 4,0,0 4,4,0 8,0,0 8,2,0 10,4,0 0,5,1", Move(free));
    }

    [Theory]
    [InlineData("0,0=B3 0,4=C3 0,8=b3", "0,0,0 0,8,0")]
    [InlineData("0,0=S1 0,4=F1 0,8=S4", "0,0,0 0,8,0")]
    [InlineData("0,0=F2 0,4=S1 0,8=F3", "0,0,0 0,8,0")]
    [InlineData("0,0U1 0,4U2 0,8=B1 0,12U1", "0,0,0 0,12,0")]
    [InlineData("0,0=B1 0,4=B1 0,8F", "0,8,0")]
    [InlineData("0,0=B1 0,2=B1 0,4=C2 4,0U1 4,4U2 8,0=S1 8,4=F1 12,0I 12,4I", null)]
    public void SimpleCheckFindsAFreeMove(string layer, string expected) {
        // Each case gives the pair the search returns first, or null when it must report no free
        // pair.
        PuzzleLevel level = Board(layer);
        Assert.Equal(expected != null, PuzzleOperations.CheckIfSolvableSimple(level, out List<PuzzleTile> move));
        Assert.Equal(expected, Move(move));
    }

    [Fact]
    public void LockedTilesAreFreedByTheirUnlockingPair() {
        // The LOCKED tile starts unselectable; its group's UNLOCKING pair is the only free move,
        // and taking it makes the locked tile and its match the next move.
        PuzzleLevel level = Board("0,0L2=B1 0,4=B1 4,0U2 4,4U2");
        PuzzleTile locked = All(level)[0];
        Assert.False(PuzzleOperations.IsSelectable(level, locked));
        PuzzleOperations.CheckIfSolvableSimple(level, out List<PuzzleTile> move);
        Assert.Equal("4,0,0 4,4,0", Move(move));
        Take(level, move);
        Assert.True(PuzzleOperations.IsSelectable(level, locked));
        PuzzleOperations.CheckIfSolvableSimple(level, out move);
        Assert.Equal("0,0,0 0,4,0", Move(move));
        // A deal has to start with the UNLOCKING pair too.
        List<PuzzleTile> first = PuzzleOperations.GenerateSolvablePuzzle(Board("0-6,0-4L2 10,0U2 10,4U2"), false);
        // Sorting by column makes the order within the dealt pair irrelevant.
        Assert.Equal("10,0,0 10,4,0", Move(first.OrderBy(t => t.column).ToList()));
    }

    [Fact]
    public void FindTilesAreCountedUntilAllAreTaken() {
        // Five tiles count as 4, two of them FIND; taking both FIND tiles satisfies
        // CheckFindTiles, and putting one back undoes that and returns the same object at its
        // spot.
        PuzzleLevel level = Board("0,0F 0,4=B1 0,8I 0,12=B1", "0,4F");
        Assert.Equal(4, PuzzleOperations.CountTiles(level));
        Assert.Equal(2, PuzzleOperations.CountFindTiles(level));
        PuzzleTile top = PuzzleOperations.GetTileDataAtLocation(level, 0, 4, 1);
        PuzzleOperations.RemoveTileAtLocation(level, 0, 0, 0);
        PuzzleOperations.RemoveTileAtLocation(level, 0, 4, 1);
        Assert.True(PuzzleOperations.CheckFindTiles(level));
        PuzzleOperations.AddTileAtLocation(level, top);
        Assert.False(PuzzleOperations.CheckFindTiles(level));
        Assert.Same(top, PuzzleOperations.GetTileDataAtLocation(level, 0, 4, 1));
    }

    [Fact]
    public void ShuffleDealsTheBoardsValuesAgain() {
        PuzzleLevel level = Board("0,0-2=B3 0,4=S1 0,6=S3 0,8=F2 0,10=F4 2,0-2=B3 2,4=C1 2,6=c1 2,8-10U0 4,0F 4,2I 6,0-2L0=D1");
        List<PuzzleTile> tiles = All(level);
        Func<string> values = () => string.Join(" ", tiles.Select(t => t.tileValue));
        string dealt = values();
        bool moved = false;
        // Up to five deals; each must keep its first move free, keep the same tile objects in
        // order and only rearrange the values. The test passes once any deal changes their order.
        for(int i = 0; i < 5 && !moved; i++) {
            List<PuzzleTile> first = PuzzleOperations.GenerateSolvablePuzzle(level, true);
            Assert.All(first, t => Assert.True(PuzzleOperations.IsSelectable(level, t)));
            Assert.Equal(tiles, All(level));
            Assert.Equal(dealt.Split(' ').OrderBy(v => v), values().Split(' ').OrderBy(v => v));
            // UNLOCKING, IMMOBILE and FIND come after LOCKED and carry no value.
            Assert.All(tiles.Where(t => t.type > TileType.LOCKED), t => Assert.Equal("", t.tileValue));
            moved = values() != dealt;
        }
        Assert.True(moved);
    }

    [Fact]
    public void ScaledDownCopyFitsItsTiles() {
        // Tiles at 4,6 and 8,12 plus one on layer 1: the copy's lowest row and column are 4 and 6,
        // its real size is 8 by 6, and the full-size level is 36 wide.
        PuzzleLevel level = Board("4,6 8,12", "5,7");
        PuzzleLevel small = PuzzleOperations.CopyAndScaleDownLevel(level);
        Assert.Equal((4, 6), (small.pattern.minRow, small.pattern.minColumn));
        Vector2 size = PuzzleOperations.GetRealPuzzleDimensions(small);
        Assert.Equal((8f, 6f), (size.x, size.y));
        Assert.Equal(36f, PuzzleOperations.GetRealPuzzleDimensions(level).x);
        // Removing a tile from the copy leaves the original's three tiles in place.
        PuzzleOperations.RemoveTileAtLocation(small, 4, 6, 0);
        Assert.Equal(3, All(level).Count);
    }

    [Fact]
    public void LevelsFitTheTutorialsAndSaves() {
        List<PuzzleLevel> levels = Levels();
        // 29 levels with one puzzle file each, and medal times strictly falling from bronze to
        // gold.
        Assert.Equal(29, levels.Count);
        Assert.Equal(levels.Count, Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Puzzles")).Length);
        Assert.All(levels, l => Assert.True(l.bronzeTime > l.silverTime && l.silverTime > l.goldTime && l.goldTime > 0));
        // The modes of levels 1, 3, 5 and 19, then free tiles at fixed spots in 5 and 19, an
        // IMMOBILE tile in 10 and a LOCKED one in 28.
        Assert.Equal(new[] { GameMode.CLASSIC, GameMode.CLASSIC, GameMode.FIND, GameMode.REVERSED }, new[] { 1, 3, 5, 19 }.Select(i => levels[i].gameModes));
        Assert.True(PuzzleOperations.CountTiles(levels[1]) > 16);
        PuzzleTile find = PuzzleOperations.GetTileDataAtLocation(levels[5], 12, 21, 4);
        Assert.True(find.type == TileType.FIND && PuzzleOperations.IsSelectable(levels[5], find));
        Assert.True(PuzzleOperations.IsSelectable(levels[19], PuzzleOperations.GetTileDataAtLocation(levels[19], 12, 21, 3)));
        Assert.Contains(All(levels[10]), t => t.type == TileType.IMMOBILE);
        Assert.Contains(All(levels[28]), t => t.type == TileType.LOCKED);
    }

    public static IEnumerable<object[]> LevelIds() {
        return Enumerable.Range(0, Levels().Count).Select(id => new object[] { id });
    }

    /// <summary>
    /// Deals the level (level 2 keeps its authored values for its tutorial) and takes the simple
    /// check's move until no tile is left, shuffling only when no move is free.
    /// </summary>
    [Theory]
    [MemberData(nameof(LevelIds))]
    public void LevelIsDealtAndClearedToTheEnd(int id) {
        // Works on a copy so the loaded level stays unchanged; level 2 skips the deal so its
        // authored opening can be checked.
        PuzzleLevel level = PuzzleOperations.CopyLevel(Levels()[id]);
        if(id != 2) {
            Assert.NotNull(PuzzleOperations.GenerateSolvablePuzzle(level, false));
        }
        // Types up to LOCKED carry a value and later ones carry none; a value starting with F or S
        // occurs at most once, and any other value at most four times.
        Assert.All(All(level), t => Assert.Equal(t.type <= TileType.LOCKED, t.tileValue != ""));
        Assert.All(All(level).GroupBy(t => t.tileValue), g => Assert.True(g.Key == "" || g.Count() <= ("FS".Contains(g.Key[0]) ? 1 : 4)));
        List<string> moves = new List<string>();
        // The 200-step cap makes a board that never clears fail on the tile count instead of
        // looping forever.
        for(int i = 0; i < 200 && PuzzleOperations.CountTiles(level) > 0; i++) {
            if(PuzzleOperations.CheckIfSolvableSimple(level, out List<PuzzleTile> move)) {
                Take(level, move);
                moves.Add(Move(move));
            } else {
                Assert.NotNull(PuzzleOperations.GenerateSolvablePuzzle(level, true));
                moves.Add("shuffle");
            }
        }
        Assert.Equal(0, PuzzleOperations.CountTiles(level));
        // A dealt level clears without a shuffle; level 2 needs exactly one, right after its two
        // authored pairs.
        Assert.Equal(id == 2 ? 1 : 0, moves.Count(m => m == "shuffle"));
        if(id == 2) {
            Assert.Equal(new[] { "12,17,2 12,25,2", "12,18,1 12,24,1", "shuffle" }, moves.Take(3));
        }
    }
}
