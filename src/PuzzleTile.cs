/// <summary>
/// One tile of a level. Coordinates are in half-tile steps: the tile covers rows row and row + 1
/// and columns column and column + 1 on its layer.
/// </summary>
public class PuzzleTile {
    public int row;
    public int column;
    public int layer;
    /// <summary>
    /// Suit letter and 1-based number, e.g. "B3". Empty on FIND, UNLOCKING and IMMOBILE tiles.
    /// </summary>
    public string tileValue = "";
    public TileType type;
    /// <summary>
    /// 0 to 5 for LOCKED and UNLOCKING tiles, -1 for none.
    /// </summary>
    public int lockGroup = -1;

    public PuzzleTile Copy() {
        return (PuzzleTile)MemberwiseClone();
    }
}
