using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// A level parsed from the inside of a levelData level element, with or without that element
/// around it. Its children: mode (optional, CLASSIC when left out), times ("bronze silver gold" in
/// seconds) and one layer element per layer from the bottom up. A layer lists tokens
/// "rows,columns[type[group]][=value]": rows and columns are a number or a range "from-to" in
/// steps of 2, giving a block of tiles; type is one of SRLUIF (STANDARD, REVERSED, LOCKED,
/// UNLOCKING, IMMOBILE, FIND), with the lock group digit after L and U. Untyped tiles are STANDARD,
/// or REVERSED in a REVERSED level. E.g. "4-8,10-20 12,21F 6,9L0 2,2U0 12,17=B3".
/// </summary>
public class PuzzleLevel {
    public GameMode gameModes;
    public int bronzeTime;
    public int silverTime;
    public int goldTime;
    /// <summary>
    /// The full 24 x 36 grid until CopyAndScaleDownLevel shrinks it to the tiles.
    /// </summary>
    public PuzzlePattern pattern = new PuzzlePattern { rows = 24, columns = 36 };
    public List<PuzzleLayer> layers = new List<PuzzleLayer>();

    public int LayersCount {
        get { return layers.Count; }
    }

    public PuzzleLayer GetLayer(int i) {
        return layers[i];
    }

    public PuzzleLevel() {
    }

    public PuzzleLevel(string xml) {
        XmlDocument doc = new XmlDocument();
        // The extra root lets both forms parse.
        doc.LoadXml("<x>" + xml + "</x>");
        XmlNode mode = doc.SelectSingleNode("//mode");
        if(mode != null) {
            gameModes = (GameMode)Enum.Parse(typeof(GameMode), mode.InnerText);
        }
        string[] times = doc.SelectSingleNode("//times").InnerText.Split(' ');
        bronzeTime = int.Parse(times[0]);
        silverTime = int.Parse(times[1]);
        goldTime = int.Parse(times[2]);
        foreach(XmlNode node in doc.SelectNodes("//layer")) {
            PuzzleLayer layer = new PuzzleLayer();
            foreach(string token in node.InnerText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) {
                Match m = Regex.Match(token, @"^(\d+)-?(\d*),(\d+)-?(\d*)([SRLUIF]?)(\d?)(?:=(\w+))?$");
                int row = int.Parse(m.Groups[1].Value), column = int.Parse(m.Groups[3].Value);
                int lastRow = m.Groups[2].Value == "" ? row : int.Parse(m.Groups[2].Value);
                int lastColumn = m.Groups[4].Value == "" ? column : int.Parse(m.Groups[4].Value);
                TileType type = m.Groups[5].Value == "" ? (gameModes == GameMode.REVERSED ? TileType.REVERSED : TileType.STANDARD) : (TileType)"SRLUIF".IndexOf(m.Groups[5].Value);
                for(int r = row; r <= lastRow; r += 2) {
                    for(int c = column; c <= lastColumn; c += 2) {
                        layer.tiles.Add(new PuzzleTile {
                            row = r, column = c, layer = layers.Count, type = type,
                            lockGroup = m.Groups[6].Value == "" ? -1 : int.Parse(m.Groups[6].Value),
                            tileValue = m.Groups[7].Value
                        });
                    }
                }
            }
            layers.Add(layer);
        }
    }
}

/// <summary>
/// The board area in half-tile steps: its first row and column and its extent.
/// </summary>
public struct PuzzlePattern {
    public int minRow;
    public int minColumn;
    public int rows;
    public int columns;
}

public class PuzzleLayer {
    public List<PuzzleTile> tiles = new List<PuzzleTile>();
}
