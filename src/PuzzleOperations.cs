using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The puzzle rules on PuzzleLevel data: free tiles, matches, dealing, shuffling and board edits.
/// </summary>
public static class PuzzleOperations {
    /// <summary>
    /// Random removal orders tried before a deal gives up.
    /// </summary>
    const int DealTries = 200;

    /// <summary>
    /// Not LOCKED or IMMOBILE, not covered by a higher tile, and free on its left or right side.
    /// </summary>
    public static bool IsSelectable(PuzzleLevel level, PuzzleTile tile) {
        return IsFree(All(level), tile, new List<int>());
    }

    /// <summary>
    /// The tiles still to clear: all but IMMOBILE ones.
    /// </summary>
    public static int CountTiles(PuzzleLevel level) {
        return All(level).Count(t => t.type != TileType.IMMOBILE);
    }

    public static int CountFindTiles(PuzzleLevel level) {
        return All(level).Count(t => t.type == TileType.FIND);
    }

    /// <summary>
    /// True when no FIND tile is left.
    /// </summary>
    public static bool CheckFindTiles(PuzzleLevel level) {
        return CountFindTiles(level) == 0;
    }

    /// <summary>
    /// Whether a move is free now. The solution is that move: a FIND tile alone, or a pair.
    /// </summary>
    public static bool CheckIfSolvableSimple(PuzzleLevel level, out List<PuzzleTile> solution) {
        List<PuzzleTile> all = All(level);
        List<PuzzleTile> free = all.FindAll(t => IsFree(all, t, new List<int>()));
        solution = null;
        PuzzleTile find = free.Find(t => t.type == TileType.FIND);
        if(find != null) {
            solution = new List<PuzzleTile> { find };
        }
        for(int i = 0; i < free.Count && solution == null; i++) {
            for(int j = i + 1; j < free.Count && solution == null; j++) {
                if(Matches(free[i], free[j])) {
                    solution = new List<PuzzleTile> { free[i], free[j] };
                }
            }
        }
        return solution != null;
    }

    /// <summary>
    /// Deals values over the level's own tiles so that the board can be cleared, and returns the
    /// first move of that clearing, or null when no deal is found. A fresh deal takes value pairs
    /// from the tile set; a shuffle deals the values still on the board again.
    /// </summary>
    public static List<PuzzleTile> GenerateSolvablePuzzle(PuzzleLevel level, bool shuffle) {
        List<PuzzleTile> all = All(level);
        List<List<string>> kinds = shuffle ? BoardKinds(all.FindAll(CarriesValue)) : TileSetKinds();
        for(int i = 0; i < DealTries && kinds != null; i++) {
            Dictionary<PuzzleTile, int> freeAt = new Dictionary<PuzzleTile, int>();
            List<List<PuzzleTile>> order = PlayRandomOrder(all, freeAt);
            if(order != null && Deal(order, freeAt, kinds, shuffle, i < DealTries / 2)) {
                return order.Count > 0 ? order[0] : null;
            }
        }
        return null;
    }

    public static void RemoveTileAtLocation(PuzzleLevel level, int row, int column, int layer) {
        level.GetLayer(layer).tiles.RemoveAll(t => t.row == row && t.column == column);
    }

    public static void AddTileAtLocation(PuzzleLevel level, PuzzleTile tile) {
        level.GetLayer(tile.layer).tiles.Add(tile);
    }

    public static PuzzleTile GetTileDataAtLocation(PuzzleLevel level, int row, int column, int layer) {
        return All(level).Find(t => t.row == row && t.column == column && t.layer == layer);
    }

    public static PuzzleLevel CopyLevel(PuzzleLevel level) {
        PuzzleLevel copy = new PuzzleLevel {
            gameModes = level.gameModes,
            bronzeTime = level.bronzeTime,
            silverTime = level.silverTime,
            goldTime = level.goldTime,
            pattern = level.pattern
        };
        foreach(PuzzleLayer layer in level.layers) {
            copy.layers.Add(new PuzzleLayer { tiles = layer.tiles.ConvertAll(t => t.Copy()) });
        }
        return copy;
    }

    /// <summary>
    /// A copy whose pattern is shrunk to the bounds of its tiles, so that the board fills the view.
    /// </summary>
    public static PuzzleLevel CopyAndScaleDownLevel(PuzzleLevel level) {
        PuzzleLevel copy = CopyLevel(level);
        List<PuzzleTile> all = All(copy);
        copy.pattern.minRow = all.Min(t => t.row);
        copy.pattern.minColumn = all.Min(t => t.column);
        copy.pattern.rows = all.Max(t => t.row) + 2 - copy.pattern.minRow;
        copy.pattern.columns = all.Max(t => t.column) + 2 - copy.pattern.minColumn;
        return copy;
    }

    /// <summary>
    /// The pattern's extent in half-tile steps: x columns, y rows.
    /// </summary>
    public static Vector2 GetRealPuzzleDimensions(PuzzleLevel level) {
        return new Vector2(level.pattern.columns, level.pattern.rows);
    }

    /// <summary>
    /// A shuffled copy of the list.
    /// </summary>
    public static List<T> Randomize<T>(List<T> list) {
        List<T> copy = new List<T>(list);
        for(int i = copy.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = copy[i];
            copy[i] = copy[j];
            copy[j] = swap;
        }
        return copy;
    }

    static List<PuzzleTile> All(PuzzleLevel level) {
        return level.layers.SelectMany(l => l.tiles).ToList();
    }

    /// <summary>
    /// STANDARD, REVERSED and LOCKED tiles get values; FIND, UNLOCKING and IMMOBILE keep "".
    /// </summary>
    static bool CarriesValue(PuzzleTile t) {
        return t.type == TileType.STANDARD || t.type == TileType.REVERSED || t.type == TileType.LOCKED;
    }

    /// <summary>
    /// Free to take among tiles; LOCKED tiles count only when their group is in unlocked.
    /// </summary>
    static bool IsFree(List<PuzzleTile> tiles, PuzzleTile tile, List<int> unlocked) {
        if(tile.type == TileType.IMMOBILE || (tile.type == TileType.LOCKED && !unlocked.Contains(tile.lockGroup))) {
            return false;
        }
        bool left = false, right = false;
        foreach(PuzzleTile t in tiles) {
            if(Math.Abs(t.row - tile.row) > 1) {
                continue;
            }
            int dc = t.column - tile.column;
            if(t.layer > tile.layer && Math.Abs(dc) < 2) {
                return false;
            }
            if(t.layer == tile.layer) {
                left |= dc == -2;
                right |= dc == 2;
            }
        }
        return !(left && right);
    }

    /// <summary>
    /// UNLOCKING tiles pair by lock group, others by value ignoring case, or any S with S, F with F.
    /// </summary>
    static bool Matches(PuzzleTile a, PuzzleTile b) {
        if(a.type == TileType.UNLOCKING || b.type == TileType.UNLOCKING) {
            return a.type == b.type && a.lockGroup == b.lockGroup;
        }
        string x = a.tileValue, y = b.tileValue;
        return x != "" && y != "" && (x.Equals(y, StringComparison.OrdinalIgnoreCase) || (x[0] == y[0] && (x[0] == 'S' || x[0] == 'F')));
    }

    /// <summary>
    /// Clears a scratch list in a random order by the rules: FIND tiles alone, UNLOCKING pairs
    /// unlock their group, two free value tiles make a pair. Notes the step at which each tile is
    /// first free. Null when it runs out of moves.
    /// </summary>
    static List<List<PuzzleTile>> PlayRandomOrder(List<PuzzleTile> all, Dictionary<PuzzleTile, int> freeAt) {
        List<PuzzleTile> rest = new List<PuzzleTile>(all);
        List<int> unlocked = new List<int>();
        List<List<PuzzleTile>> order = new List<List<PuzzleTile>>();
        while(rest.Exists(t => t.type != TileType.IMMOBILE)) {
            List<PuzzleTile> free = Randomize(rest.FindAll(t => IsFree(rest, t, unlocked)));
            List<PuzzleTile> move = null;
            foreach(PuzzleTile a in free) {
                if(!freeAt.ContainsKey(a)) {
                    freeAt[a] = order.Count;
                }
                PuzzleTile b = move != null ? null : a.type == TileType.FIND ? a : free.Find(t => t != a && (a.type == TileType.UNLOCKING ? t.type == TileType.UNLOCKING && t.lockGroup == a.lockGroup : CarriesValue(t)));
                if(b != null) {
                    move = a == b ? new List<PuzzleTile> { a } : new List<PuzzleTile> { a, b };
                }
            }
            if(move == null) {
                return null;
            }
            if(move[0].type == TileType.UNLOCKING) {
                unlocked.Add(move[0].lockGroup);
            }
            rest.RemoveAll(move.Contains);
            order.Add(move);
        }
        return order;
    }

    /// <summary>
    /// Gives every value pair of the order the values of one kind. A kind used twice (four tiles)
    /// goes to two pairs whose tiles are all free at the first pair's step, so that any order of
    /// play can finish; unless safe, any two pairs will do. A fresh deal uses each kind once before
    /// any twice; a shuffle keeps the kinds on the board.
    /// </summary>
    static bool Deal(List<List<PuzzleTile>> order, Dictionary<PuzzleTile, int> freeAt, List<List<string>> kinds, bool shuffle, bool safe) {
        List<int> steps = Enumerable.Range(0, order.Count).Where(s => CarriesValue(order[s][0])).ToList();
        kinds = Randomize(kinds);
        List<List<string>> twice = shuffle ? kinds.FindAll(k => k.Count == 4) : kinds.Take(steps.Count - kinds.Count).ToList();
        List<List<string>> once = shuffle ? kinds.FindAll(k => k.Count == 2) : kinds.Skip(twice.Count).Take(steps.Count - 2 * twice.Count).ToList();
        // Pairs the later step j with the earliest unmatched step at which j's tiles are free.
        List<int> single = new List<int>(), first = new List<int>(), second = new List<int>();
        foreach(int j in steps) {
            int i = single.FindIndex(s => !safe || s >= order[j].Max(t => freeAt[t]));
            if(first.Count < twice.Count && i >= 0) {
                first.Add(single[i]);
                second.Add(j);
                single.RemoveAt(i);
            } else {
                single.Add(j);
            }
        }
        if(first.Count < twice.Count || single.Count != once.Count) {
            return false;
        }
        for(int k = 0; k < twice.Count; k++) {
            SetValues(order[first[k]], twice[k], 0);
            SetValues(order[second[k]], twice[k], 2);
        }
        for(int k = 0; k < once.Count; k++) {
            SetValues(order[single[k]], once[k], 0);
        }
        return true;
    }

    static void SetValues(List<PuzzleTile> pair, List<string> values, int from) {
        pair[0].tileValue = values[from];
        pair[1].tileValue = values[from + 1];
    }

    /// <summary>
    /// The tile set by kind, four values each: B, C and H 1-9, W 1-4 and D 1-3 four times; F 1-4
    /// and S 1-4, whose pairs join two different tiles.
    /// </summary>
    static List<List<string>> TileSetKinds() {
        List<List<string>> kinds = new List<List<string>>();
        foreach(string suit in new[] { "B9", "C9", "H9", "W4", "D3" }) {
            for(int i = 1; i <= suit[1] - '0'; i++) {
                kinds.Add(Enumerable.Repeat(suit[0] + i.ToString(), 4).ToList());
            }
        }
        kinds.Add(new List<string> { "F1", "F2", "F3", "F4" });
        kinds.Add(new List<string> { "S1", "S2", "S3", "S4" });
        return kinds;
    }

    /// <summary>
    /// The values on the given tiles by kind (equal values, S with S, F with F) in groups of two or
    /// four. Null when some value is left without a partner.
    /// </summary>
    static List<List<string>> BoardKinds(List<PuzzleTile> tiles) {
        List<List<string>> kinds = new List<List<string>>();
        foreach(var kind in tiles.GroupBy(t => t.tileValue.StartsWith("S") || t.tileValue.StartsWith("F") ? t.tileValue.Substring(0, 1) : t.tileValue.ToUpperInvariant())) {
            List<string> v = Randomize(kind.Select(t => t.tileValue).ToList());
            if(v.Count % 2 == 1) {
                return null;
            }
            for(int i = 0; i < v.Count; i += 4) {
                kinds.Add(v.GetRange(i, Math.Min(4, v.Count - i)));
            }
        }
        return kinds;
    }
}
