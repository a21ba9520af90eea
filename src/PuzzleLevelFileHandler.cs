/*
 * Reads level definitions from the levelData text resource and turns each level element into a
 * PuzzleLevel. Awake fills the levels list once. LoadXML(int) parses the resource again on each
 * call and returns a new PuzzleLevel for the given index, passing every level but the first
 * through PuzzleOperations.CopyAndScaleDownLevel. The string overloads work from the index last
 * passed to LoadXML(int).
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class PuzzleLevelFileHandler : MonoBehaviour {
    public List<PuzzleLevel> levels;

    /// <summary>
    /// Set by LoadXML(int); the string overloads read the level at this index.
    /// </summary>
    private int currentLevelIndex = 0;
    /// <summary>
    /// Counts the levels parsed into the list; once it is non-zero, later calls leave the list as
    /// it is.
    /// </summary>
    private int numberOfLevelsInAssetFile = 0;

    void Awake() {
        EnsureLocalCopyOfLevels();
    }

    private void EnsureLocalCopyOfLevels() {
        XmlDocument levelData = new XmlDocument();
        // The resource is parsed on every call; nothing is cached between calls.
        levelData.LoadXml(Resources.Load<TextAsset>("uri/levelData").text);
        if(levels == null) levels = new List<PuzzleLevel>();
        if(numberOfLevelsInAssetFile == 0) {
            levels.Clear();
            PuzzleLevel currentLevel = null;
            foreach(XmlNode levelDataNode in levelData.SelectNodes("/levels/level")) {
                string levelStr = levelDataNode.InnerXml;
                // Only the inner XML is kept and wrapped again, so any attributes on the original
                // level element are dropped.
                levelStr = "<level>" + levelStr + "</level>";
                currentLevel = new PuzzleLevel(levelStr);
                // The first level is added as parsed; every later one goes through
                // CopyAndScaleDownLevel.
                if(numberOfLevelsInAssetFile > 0) {
                    currentLevel = PuzzleOperations.CopyAndScaleDownLevel(currentLevel);
                }
                levels.Add(currentLevel);
                numberOfLevelsInAssetFile++;
            }
        }
    }

    public void LoadXML(string filename) {
        XmlDocument levelData = new XmlDocument();
        levelData.LoadXml(Resources.Load<TextAsset>("uri/levelData").text);
        PuzzleLevel currentLevel = new PuzzleLevel("<level>" + levelData.SelectNodes("/levels/level")[currentLevelIndex].InnerXml + "</level>");
        if(currentLevelIndex > 0) {
            currentLevel = PuzzleOperations.CopyAndScaleDownLevel(currentLevel);
        }
    }

    /// <summary>
    /// id indexes the level elements in file order; an id outside the list throws.
    /// </summary>
    public PuzzleLevel LoadXML(int id, bool show = false) {
        XmlDocument levelData = new XmlDocument();
        levelData.LoadXml(Resources.Load<TextAsset>("uri/levelData").text);
        PuzzleLevel currentLevel = new PuzzleLevel("<level>" + levelData.SelectNodes("/levels/level")[id].InnerXml + "</level>");
        currentLevelIndex = id;
        if(id > 0) {
            currentLevel = PuzzleOperations.CopyAndScaleDownLevel(currentLevel);
        }
        return currentLevel;
    }

    /// <summary>
    /// Parses the level at currentLevelIndex and scales it the same way LoadXML(int) does.
    /// </summary>
    public PuzzleLevel LoadXml(string assetPath) {
        Log.Error(Resources.Load<TextAsset>("uri/levelData").text);
        XmlDocument levelData = new XmlDocument();
        levelData.LoadXml(Resources.Load<TextAsset>("uri/levelData").text);
        PuzzleLevel currentLevel = new PuzzleLevel("<level>" + levelData.SelectNodes("/levels/level")[currentLevelIndex].InnerXml + "</level>");

        if(currentLevelIndex > 0) {
            currentLevel = PuzzleOperations.CopyAndScaleDownLevel(currentLevel);
        }
        return currentLevel;
    }
}
