/*
 * Runs one puzzle session. Start loads the selected level through fileHandler and deals tile views
 * into tileArea after a delay; from then on Update turns taps into selections, matches, camera
 * pans and pinches. Each matched tile flies to the last-move box, moves under tileAreaUndo, is
 * pushed onto undoList and is removed from currentLevel, and each removal is followed by
 * RefreshSelectable and CheckIfComplete, which end in the win panel or the no-moves panel. The
 * tool buttons spend counts read from X.i fields such as undoCount and then call X.i.SaveTools.
 * Coroutines coordinate through shared flags: INPUT_LOCK blocks taps, UI_LOCK blocks tools,
 * GAME_RUNNING gates the clock and end checks, and the WAITING_ flags let tutorial coroutines wait
 * for a player action.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {
    /// <summary>
    /// Static, so it keeps its value across scene loads. Start throws when it is -1, and LoadLevel
    /// passes it to fileHandler.LoadXML as a position in the level list. enShowGameWon uses it to
    /// index the saved level records, and StartTutorial and InitGameField compare it with fixed
    /// level numbers.
    /// </summary>
    public static int selectedLevel = 14;

    #region Inspector hookups
    [Header("Important stuff")]
    public PuzzleLevelFileHandler fileHandler;
    /// <summary>
    /// Given its default offset once the last tile lands, and told to ZoomIn after each scoring
    /// move and each undo.
    /// </summary>
    public AutoZoomCamera autoCamera;
    /// <summary>
    /// Both cameras get UpdateCameraMatrix from ResetCameraMatrix after the resolution is set again
    /// on regaining focus or resuming.
    /// </summary>
    public tk2dCamera gameCamera;
    public tk2dCamera uiCamera;

    [Header("Game transforms")]
    public Transform autoZoomArea;
    /// <summary>
    /// Parent of every tile still in play. All loops that look for live tiles walk this transform's
    /// children, so moving a tile to tileAreaUndo is what takes it out of selection, tutorials,
    /// shuffle, dragon and luck.
    /// </summary>
    public Transform tileArea;
    /// <summary>
    /// Parent of removed tiles; AddToUndoList moves tiles here and ToolUndo moves them back to
    /// tileArea.
    /// </summary>
    public Transform tileAreaUndo;
    /// <summary>
    /// Template cloned for each tile when X.i.classicTileset is set. Its localScale, fitted in
    /// InitGameField, is also the scale undo restores tiles to, and its z scale sets the per-layer
    /// depth step.
    /// </summary>
    public Transform classicBlock;
    /// <summary>
    /// Template cloned otherwise. InitGameField always gives it the same scale as classicBlock, and
    /// block size is always measured on classicBlock.
    /// </summary>
    public Transform slovakBlock;

    [Header("Classic sprites")]
    public Sprite[] symbolsBamboo;
    public Sprite[] symbolsCharacters;
    public Sprite[] symbolsCoins;
    [Space]
    public Sprite[] symbolsWinds;
    public Sprite[] symbolsDragons;
    public Sprite[] symbolsFlowers;
    public Sprite[] symbolsSeasons;
    [Space]
    public Sprite sprFind;
    [Space]
    public Texture2D texImmobile;

    [Header("Slovak sprites")]
    public Sprite[] symbolsSkBamboo;
    public Sprite[] symbolsSkCharacters;
    public Sprite[] symbolsSkCoins;
    [Space]
    public Sprite[] symbolsSkWinds;
    public Sprite[] symbolsSkDragons;
    public Sprite[] symbolsSkFlowers;
    public Sprite[] symbolsSkSeasons;
    [Space]
    public Sprite sprSkFind;
    [Space]
    public Texture2D texSkImmobile;

    [Header("Other sprites")]
    public Sprite[] sprNozniceLeft;
    public Sprite[] sprNozniceRight;

    [Header("Animation curves")]
    public AnimationCurve hintHighlightAnimation;
    /// <summary>
    /// These two curves go with every UNSELECTABLE animation. It plays when a tap hits a tile that
    /// can't be taken, or a special tile while the dragon is armed.
    /// </summary>
    public AnimationCurve unselectableRotationAnimation;
    public AnimationCurve unselectableScaleAnimation;

    [Header("Some other stuff i think")]
    public ParticleSystem psUnlock;
    /// <summary>
    /// Start gives the particle renderer one of these two materials, chosen by X.i.classicTileset.
    /// </summary>
    public Material matUnlockClassic;
    public Material matUnlockSlovak;
    public tk2dSprite sprGameArea;
    /// <summary>
    /// Its position at Start, with z set to zero, is the spot every matched tile flies to.
    /// </summary>
    public tk2dSprite sprLastMove;
    /// <summary>
    /// Changed only on FIND levels, to one of two sprite ids chosen by tileset.
    /// </summary>
    public tk2dSprite sprPanelPictogram;

    [Header("UI")]
    [Header("TOP panel")]
    public SimpleAnimationPositionTk2d topPanelAnim;
    /// <summary>
    /// Reset with the level's bronze, silver and gold times, then fed timeFromStart on each running
    /// frame; the smoke tool winds it back.
    /// </summary>
    public ProgressBarTk2d progTime;
    public TextMeshPro txtRemainingTiles;
    public TextMeshPro txtTime;
    public TextMeshPro txtScore;
    public TextMeshPro txtScoreTitle;

    [Header("Right panel")]
    public SimpleAnimationPositionTk2d rightPanelAnim;
    /// <summary>
    /// The six tool buttons. Each shows a count read from the matching X.i field, and each tool
    /// method lowers that field, calls X.i.SaveTools and refreshes its button.
    /// </summary>
    public ToolButtonTk2d btnUndo;
    public ToolButtonTk2d btnShuffle;
    public ToolButtonTk2d btnHint;
    public ToolButtonTk2d btnDragon;
    public ToolButtonTk2d btnSmoke;
    public ToolButtonTk2d btnLuck;

    [Header("Botom Panel")]
    public SimpleAnimationPositionTk2d bottomPanel;
    public GameObject btnPopupYes;
    public GameObject btnPopupNo;
    public GameObject btnPopupCancel;
    public TextMeshPro txtPopup;
    public TextMeshPro txtYes;
    public TextMeshPro txtNo;
    public TextMeshPro txtCancel;

    [Header("Tutorial panel")]
    public SimpleAnimationPositionTk2d tutorialPanel;
    public TextMeshPro txtTutorial;

    [Header("Panels")]
    public PausePanel pause;
    public WonPanel gameWon;
    public NoMovesPanel noMoves;
    /// <summary>
    /// Full-screen tint behind the restart and menu popups. It fades to alpha 200/255 on show, and
    /// on deny fades back to zero and is deactivated.
    /// </summary>
    public tk2dSprite fullOverlay;
    #endregion

    #region Variables
    /// <summary>
    /// The level as returned by fileHandler; this class reads it only once, to make currentLevel.
    /// </summary>
    PuzzleLevel _openLevel;
    /// <summary>
    /// Working level that play changes: matches and burns remove tiles from it and undo adds them
    /// back. Selectability, hints and the end checks are all judged on it.
    /// </summary>
    PuzzleLevel currentLevel;
    /// <summary>
    /// The move ToolHint highlights: one tile, or two when it has more than one entry.
    /// GenerateSolvablePuzzle sets it at setup and on shuffle, and CheckIfSolvableSimple sets it
    /// through its out parameter on each end check and undo.
    /// </summary>
    List<PuzzleTile> currentSolution;

    /// <summary>
    /// World-space size of one tile, read from the renderer bounds, so it must be read again
    /// whenever classicBlock's scale changes.
    /// </summary>
    Vector3 singleBlockSize;
    /// <summary>
    /// Target of every flight to the last-move box. Its z is zero, and MoveTilesToLastMoveBox adds
    /// small z offsets to order the tiles.
    /// </summary>
    Vector3 lastMoveAreaPosition;

    /// <summary>
    /// Renderer under classicBlock whose bounds give singleBlockSize.
    /// </summary>
    MeshRenderer _tileMeshRenderer;

    /// <summary>
    /// Six sprite indices, shuffled by PuzzleOperations.Randomize before tiles are placed. An
    /// UNLOCKING tile uses the entry at its lockGroup, so lock groups must lie from 0 to 5.
    /// </summary>
    List<int> pouziteNoznice = new List<int> { 0, 1, 2, 3, 4, 5 };

    /// <summary>
    /// Removed tile views, newest last. A pair match pushes two entries, a FIND tile one, and a
    /// dragon burn one per tile. ToolUndo pops from the end and handles entries with burned set as
    /// one run.
    /// </summary>
    List<PuzzleTileView> undoList;
    /// <summary>
    /// Rebuilt by RefreshSelectable with the active tiles that are selectable.
    /// </summary>
    List<PuzzleTileView> currentSelectables;

    /// <summary>
    /// Puzzle extent in grid steps. A step is half a tile, which is why each use divides by two
    /// before multiplying by singleBlockSize.
    /// </summary>
    Vector2 realPuzzleDimensions;

    int remainingTilesValue = 0;
    /// <summary>
    /// Seconds of play, counted in Update only while GAME_RUNNING, so pauses and panels add no
    /// time; the smoke tool lowers it. timeFromStartSeconds is its whole-second value and drives
    /// the clock label and the pause-panel stars.
    /// </summary>
    float timeFromStart = 0f;
    int timeFromStartSeconds = 0;
    int scoreValue = 0;

    /// <summary>
    /// Armed by ToolDragonBreath. While set, the next tap on a selectable tile burns every tile of
    /// that value instead of selecting it.
    /// </summary>
    bool _dragonBreath = false;

    /// <summary>
    /// scoreBonusTime counts down from 5 after each scoring move. When it drops below zero in
    /// Update, both it and scoreBonus go back to zero, ending the chain.
    /// </summary>
    float scoreBonusTime = 0;
    float scoreBonus = 0;

    /// <summary>
    /// Points of each scoring move in order, so an undo of a pair or a FIND tile can take back the
    /// latest amount exactly.
    /// </summary>
    List<float> scoreOverSession;

    Ray ray;
    RaycastHit hit;
    /// <summary>
    /// previousHitTile holds the first tile of a pending pair and hitTile the tile of the current
    /// tap. Both are cleared whenever a move, tool, pan or pinch starts.
    /// </summary>
    PuzzleTileView hitTile;
    PuzzleTileView previousHitTile;

    /// <summary>
    /// Starts true so taps are ignored until the last dealt tile lands. It blocks tile taps only,
    /// not tool buttons.
    /// </summary>
    bool INPUT_LOCK = true;
    /// <summary>
    /// Blocks the tool methods while one is running or while a tutorial step is on screen.
    /// </summary>
    bool UI_LOCK = false;
    /// <summary>
    /// False while a level loads, so the first RemainingTiles and Score values appear without the
    /// punch animation.
    /// </summary>
    bool FULL_INIT = false;
    /// <summary>
    /// Drives the clock, score-bonus decay, pan and pinch, and the end checks. It is false while
    /// paused, during smoke, on the no-moves panel and after a win.
    /// </summary>
    bool GAME_RUNNING = false;
    /// <summary>
    /// Set while the restart or to-menu popup is open, so the popup buttons and Escape know which
    /// question is showing.
    /// </summary>
    bool GAME_RESTART = false;
    bool GAME_TO_MENU = false;
    /// <summary>
    /// Cleared once the win sequence starts, which stops pan and pinch for the rest of this scene.
    /// </summary>
    bool CAN_ZOOM = true;
    /// <summary>
    /// Set while matched tiles fly and cleared when tile0's X tween ends. ToolUndo refuses to run
    /// while it is set, so an undo can't start before the move it would undo has landed.
    /// </summary>
    bool PAIR_MOVING = false;

    bool TUTORIAL_ACTIVE = false;
    /// <summary>
    /// Each is set by a tutorial coroutine and cleared by game code when its event happens: a pair
    /// removed or smashed, a single tile tapped or found, or CheckIfComplete finding no moves,
    /// which then skips the no-moves panel.
    /// </summary>
    bool WAITING_FOR_ONE_PAIR = false;
    bool WAITING_FOR_ONE_TILE = false;
    bool WAITING_FOR_NO_MOVES = false;

    /// <summary>
    /// Tool-in-use flags read by the tutorials. LUCK_ACTIVE and HINT_ACTIVE also stop the same tool
    /// from being used twice at once, and LUCK_ACTIVE makes RefreshSelectable repaint tiles.
    /// </summary>
    bool LUCK_ACTIVE = false;
    bool HINT_ACTIVE = false;
    bool UNDO_ACTIVE = false;
    bool SHUFFLE_ACTIVE = false;
    bool DRAGON_WAITING = false;
    bool DRAGON_ACTIVE = false;
    bool SMOKE_ACTIVE = false;

    /// <summary>
    /// Makes a second ResetCameraMatrix exit at once while another is waiting for its frame.
    /// </summary>
    bool UPDATING_CAMERA = false;
    #endregion

    #region Properties
    /// <summary>
    /// Setting it writes the label. Once FULL_INIT is set, it first punches the label by 0.2 for
    /// 0.3 s and then puts the scale back to one. Undo drives it through a zero-length DOTween
    /// tween so the change waits for a delay.
    /// </summary>
    int RemainingTiles {
        get {
            return remainingTilesValue;
        }
        set {
            if(FULL_INIT) {
                txtRemainingTiles.rectTransform.DOPunchScale(Vector3.one * 0.2f, 0.3f).OnComplete(delegate {
                    txtRemainingTiles.GetComponent<RectTransform>().localScale = Vector3.one;
                });
            }
            remainingTilesValue = value;
            txtRemainingTiles.text = value + string.Empty;
        }
    }

    /// <summary>
    /// Same pattern as RemainingTiles, for the score label. Undo lowers it by the last entry of
    /// scoreOverSession.
    /// </summary>
    int Score {
        get {
            return scoreValue;
        }
        set {
            if(FULL_INIT) {
                txtScore.rectTransform.DOPunchScale(Vector3.one * 0.2f, 0.3f).OnComplete(delegate {
                    txtScore.rectTransform.localScale = Vector3.one;
                });
            }
            scoreValue = value;
            txtScore.text = value + string.Empty;
        }
    }
    #endregion

    #region Init & Update
    /// <summary>
    /// Reads the tile size from classicBlock before any fitting, and hides the unlock particles
    /// until a locked group is opened.
    /// </summary>
    void Awake() {
        if(fileHandler == null) {
            fileHandler = GetComponent<PuzzleLevelFileHandler>();
        }
        _tileMeshRenderer = classicBlock.GetComponentInChildren<MeshRenderer>();
        psUnlock.gameObject.SetActive(false);
        ReloadSingleBlockSize();
    }

    /// <summary>
    /// Everything that depends on the tileset is chosen here, before the level is loaded; the level
    /// itself appears only after LoadLevel's delay.
    /// </summary>
    void Start() {
        sprGameArea.SetSprite(X.i.classicTileset ? 43 : 44);
        sprLastMove.SetSprite(X.i.classicTileset ? 49 : 50);
        psUnlock.GetComponent<ParticleSystemRenderer>().material = X.i.classicTileset ? matUnlockClassic : matUnlockSlovak;
        // Read once, so the last-move box must not move during a level.
        lastMoveAreaPosition = sprLastMove.transform.position;
        lastMoveAreaPosition.z = 0;
        scoreBonus = 0;
        scoreBonusTime = 0;
        scoreOverSession = new List<float>();
        txtScoreTitle.text = LocalizationManager.i.GetText("SCORE") + ":";

        // Refuses to start without a level; -1 is the only value checked.
        if(selectedLevel == -1) {
            throw new System.Exception("Nemas zvoleny ziadny level!");
        }
        LoadLevel(selectedLevel);
        AM.i.PlayGameMusic(0.5f);
    }
    #endregion


    #region Field setup
    void ReloadSingleBlockSize() {
        singleBlockSize = _tileMeshRenderer.bounds.size;
    }

    /// <summary>
    /// Destroys any old tile views and empties undoList, then reads and copies the level. The tiles
    /// themselves are built later by DelayedLevelLoading. Only the counters are set now, while
    /// FULL_INIT is false, so they show without animation.
    /// </summary>
    void LoadLevel(int levelID) {
        FULL_INIT = false;
        GAME_RUNNING = false;
        // DestroyImmediate removes the child at once. With Destroy the child would stay until the
        // end of the frame, and childCount would never reach zero.
        while(tileArea.childCount > 0) {
            DestroyImmediate(tileArea.GetChild(0).gameObject);
        }

        if(undoList != null) {
            undoList.Clear();
        } else {
            undoList = new List<PuzzleTileView>();
        }

        Log.State("Loading level: " + levelID);
        _openLevel = fileHandler.LoadXML(levelID);
        currentLevel = PuzzleOperations.CopyLevel(_openLevel);

        StartCoroutine(DelayedLevelLoading());

        // FIND levels count only the tiles to be found, which is why pair moves leave the counter
        // alone in that mode.
        if(currentLevel.gameModes == GameMode.FIND) {
            RemainingTiles = PuzzleOperations.CountFindTiles(currentLevel);
        } else {
            RemainingTiles = PuzzleOperations.CountTiles(currentLevel);
        }
        Score = 0;
    }

    /// <summary>
    /// After 1.6 s this sets the tool buttons and shows both panels. The board is built when the
    /// top panel's show animation ends, through the handler added here.
    /// </summary>
    IEnumerator DelayedLevelLoading() {
        yield return new WaitForSeconds(1.6f);
        SetStartToolCount();
        topPanelAnim.onShowAnimationEnd += delegate {
            topPanelAnim.ShowAllChild();
            InitGameField();
            RefreshSelectable();
        };

        topPanelAnim.Show();
        rightPanelAnim.Show();
    }

    /// <summary>
    /// Fits the board to 85% of the camera, centers tileArea, generates a solvable layout and deals
    /// every tile. For example, with a 10 by 7.5 camera and a field of 15 by 10.4 world units, the
    /// ratios are 8.5/15 ≈ 0.57 and 6.375/10.4 ≈ 0.61. Width is the tighter one, so blocks get
    /// scale 8.5/(15 × 1.02) ≈ 0.56, leaving a 2% margin.
    /// </summary>
    void InitGameField() {
        INPUT_LOCK = true;
        Log.State("Initializing game field");
        //Scale and place tile area & camera
        realPuzzleDimensions = PuzzleOperations.GetRealPuzzleDimensions(currentLevel);
        float cameraW = X.i.cameraWidth * 0.85f;
        float cameraH = X.i.cameraHeight * 0.85f;

        // Scale goes back to one before measuring, so the fit starts from the unscaled tile size
        // even on a second call.
        classicBlock.localScale = Vector3.one;
        slovakBlock.localScale = Vector3.one;

        ReloadSingleBlockSize();
        //Fit to area first
        tileArea.localPosition = Vector3.zero;
        tileArea.localRotation = Quaternion.identity;

        // Dimensions count half-tile steps, so halving them and multiplying by the tile size gives
        // the board size in world units.
        float gameFieldWorldWidth = realPuzzleDimensions.x / 2 * singleBlockSize.x;
        float gameFieldWorldHeight = realPuzzleDimensions.y / 2 * singleBlockSize.y;

        Log.Var("Game field WORLD size W: " + gameFieldWorldWidth + " H: " + gameFieldWorldHeight + " C/W: " + cameraW / gameFieldWorldWidth + " C/H: " + cameraH / gameFieldWorldHeight);
        Log.State("Setting single block size");

        // The smaller ratio wins, so the board fits both across and down; both templates get the
        // same uniform scale.
        if(cameraW / gameFieldWorldWidth < cameraH / gameFieldWorldHeight) {
            classicBlock.localScale = new Vector3(cameraW / (gameFieldWorldWidth * 1.02f), cameraW / (gameFieldWorldWidth * 1.02f), cameraW / (gameFieldWorldWidth * 1.02f));
            slovakBlock.localScale = new Vector3(cameraW / (gameFieldWorldWidth * 1.02f), cameraW / (gameFieldWorldWidth * 1.02f), cameraW / (gameFieldWorldWidth * 1.02f));
        } else {
            classicBlock.localScale = new Vector3(cameraH / (gameFieldWorldHeight * 1.02f), cameraH / (gameFieldWorldHeight * 1.02f), cameraH / (gameFieldWorldHeight * 1.02f));
            slovakBlock.localScale = new Vector3(cameraH / (gameFieldWorldHeight * 1.02f), cameraH / (gameFieldWorldHeight * 1.02f), cameraH / (gameFieldWorldHeight * 1.02f));
        }

        // Measured again at the new scale so the centering below uses the scaled sizes.
        ReloadSingleBlockSize();
        gameFieldWorldWidth = realPuzzleDimensions.x / 2 * singleBlockSize.x;
        gameFieldWorldHeight = realPuzzleDimensions.y / 2 * singleBlockSize.y;
        // Moves the grid's top-left corner left by half the board width and up by half its height
        // less 0.2, so the board sits centered; the z of 5 is relative to tileArea.
        tileArea.Translate(new Vector3(-gameFieldWorldWidth / 2, (gameFieldWorldHeight / 2 - 0.6f + 0.4f), 5));

        Log.State("Area size and positionset");
        Log.Var("MinColumn: " + currentLevel.pattern.minColumn + " MinRow: " + currentLevel.pattern.minRow);


        // Level 2 with its tutorial still pending skips generation and Randomize, so tiles are
        // placed as loaded; Tutorial2 picks its tiles by fixed row, column and layer.
        if(!(selectedLevel == 2 && X.i.secondTutorial == false)) {
            currentSolution = PuzzleOperations.GenerateSolvablePuzzle(currentLevel, false);
            pouziteNoznice = PuzzleOperations.Randomize(pouziteNoznice);
            // With no solvable layout the method returns before dealing. No tiles appear,
            // INPUT_LOCK stays true, and GAME_RUNNING and FULL_INIT stay false.
            if(currentSolution == null) {
                return;
            }
        }

        AM.i.PlaySound(S.LEVEL_START);

        // Only the last tile of the last layer gets the real completion callback. Every other tile
        // gets an empty delegate, so the ready steps run once.
        for(int l = 0; l < currentLevel.LayersCount; l++) {
            for(int t = 0; t < currentLevel.GetLayer(l).tiles.Count; t++) {
                PlaceTileOnPosition(currentLevel.GetLayer(l).tiles[t], (l == currentLevel.LayersCount - 1 && t == currentLevel.GetLayer(l).tiles.Count - 1) ? delegate {
                    // The ready steps unlock taps, play the lock animation on LOCKED tiles, and
                    // set the camera offset by the same ratio test that picked the scale. They
                    // then start a tutorial if one is due.
                    INPUT_LOCK = false;
                    LockLockedTiles();
                    if(cameraW / gameFieldWorldWidth < cameraH / gameFieldWorldHeight) {
                        autoCamera.SetDefaultOffset(false);
                    } else {
                        autoCamera.SetDefaultOffset(true);
                    }
                    StartTutorial();
                    Log.State("Game ready");
                } : (Action)delegate { });
            }
        }
        // The clock and bar start as soon as this method returns, while tiles are still flying in;
        // only taps wait for the last tile.
        progTime.ResetCounter(currentLevel.bronzeTime, currentLevel.silverTime, currentLevel.goldTime);
        Log.State("Game field initialized");

        if(currentLevel.gameModes == GameMode.FIND) {
            if(X.i.classicTileset) {
                sprPanelPictogram.SetSprite(52);
            } else {
                sprPanelPictogram.SetSprite(51);
            }
        }

        // Set at the end of the synchronous part; from now on counter changes animate and the
        // clock runs.
        FULL_INIT = true;
        GAME_RUNNING = true;
    }

    /// <summary>
    /// Clones a template, sets the face for the tile's type and starts its flight. Each layer
    /// shifts the slot 0.06 left and 0.125 up, and moves it -0.53 × scale in z. For a tile in
    /// column 14 with minColumn 10 and tile width w, finalX = 4 × w/2 + w/2 = 2.5w. The start point
    /// is a third of the camera width left of the slot and one and a half camera heights above it.
    /// </summary>
    void PlaceTileOnPosition(PuzzleTile tileData, Action onComplete) {
        Transform tile;
        if(X.i.classicTileset) {
            tile = Instantiate(classicBlock, tileArea);
        } else {
            tile = Instantiate(slovakBlock, tileArea);
        }
        tile.gameObject.SetActive(true);

        // A data column maps to screen X and a data row to screen Y. Both are shifted so the
        // pattern minimum sits at zero.
        int finalColumn = tileData.column - currentLevel.pattern.minColumn;
        int finalRow = tileData.row - currentLevel.pattern.minRow;

        float finalY = -1 * (finalRow * (singleBlockSize.y / 2) + singleBlockSize.y / 2);
        float finalX = finalColumn * (singleBlockSize.x / 2) + singleBlockSize.x / 2;

        PuzzleTileView ptv = tile.GetComponent<PuzzleTileView>();
        ptv.tileData = tileData;

        // IMMOBILE and UNLOCKING tiles hide the symbol sprite. REVERSED tiles get their symbol and
        // are then hidden with Hide.
        if(ptv.tileData.type == TileType.IMMOBILE) {
            ptv.symbolSprite.enabled = false;
            ptv.DoAnimation(PuzzleTileAnimation.IMMOBILE, null, null, X.i.classicTileset ? texImmobile : texSkImmobile);
        } else if(ptv.tileData.type == TileType.FIND) {
            ptv.symbolSprite.enabled = true;
            ptv.symbolSprite.sprite = X.i.classicTileset ? sprFind : sprSkFind;
        } else if(ptv.tileData.type == TileType.UNLOCKING) {
            // lockGroup picks an entry of the shuffled pouziteNoznice, so all tiles of one group
            // share a sprite pair and each group gets a different one.
            int noznice = pouziteNoznice[ptv.tileData.lockGroup];
            ptv.SetNoznice(sprNozniceLeft[noznice], sprNozniceRight[noznice], noznice);
            ptv.symbolSprite.enabled = false;
            ptv.DoAnimation(PuzzleTileAnimation.UNLOCKING_TILE);
        } else {
            ptv.symbolSprite.enabled = true;
            ptv.symbolSprite.sprite = GetSpriteForTileValue(tileData.tileValue);
            if(ptv.tileData.type == TileType.REVERSED) {
                ptv.Hide();
            }
        }

        // placementPosition is kept on the view, and undo snaps or tweens tiles back to it, so it
        // must stay in tileArea's local space.
        ptv.placementPosition = new Vector3((finalX - tileData.layer * 0.06f), (finalY + tileData.layer * 0.125f), tileData.layer * -0.53f * classicBlock.localScale.z);
        tile.localPosition = new Vector3(-(X.i.cameraWidth / 3) + finalX, (X.i.cameraHeight * 1.5f) + finalY, tileData.layer * -0.53f * classicBlock.localScale.z);
        ptv.PlaceOnBoard(onComplete);
    }

    /// <summary>
    /// Plays LOCK_TILE on every LOCKED tile in tileArea, and plays the lock sound only once however
    /// many there are.
    /// </summary>
    void LockLockedTiles() {
        bool soundPlayed = false;
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.type == TileType.LOCKED) {
                ptv.DoAnimation(PuzzleTileAnimation.LOCK_TILE);
                if(!soundPlayed) {
                    AM.i.PlaySound(S.LOCK_TILE);
                    soundPlayed = true;
                }
            }
        }
    }
    #endregion

    #region Public functions
    /// <summary>
    /// The first character picks the set and the rest is a one-based number: "C7" gives
    /// symbolsCoins[6]. If the number won't parse, index stays 0 and the set's first sprite is
    /// used. An empty or null value leaves prefix empty and falls to the default. Prefixes are
    /// case-sensitive, unknown ones give the first bamboo sprite, and the index is not
    /// range-checked.
    /// </summary>
    Sprite GetSpriteForTileValue(string tileValue) {
        string prefix = string.Empty;
        int index = 0;

        try {
            prefix = tileValue.Substring(0, 1);
            index = int.Parse(tileValue.Substring(1)) - 1;
        } catch(Exception e) {
            Log.Error("Tile value probably empty! -> " + tileValue + "\n" + e.Message);
        }

        if(X.i.classicTileset) {
            switch(prefix) {
                case "B":
                    return symbolsBamboo[index];
                case "H":
                    return symbolsCharacters[index];
                case "C":
                    return symbolsCoins[index];
                case "W":
                    return symbolsWinds[index];
                case "D":
                    return symbolsDragons[index];
                case "F":
                    return symbolsFlowers[index];
                case "S":
                    return symbolsSeasons[index];
                default:
                    return symbolsBamboo[0];
            }
        } else {
            switch(prefix) {
                case "B":
                    return symbolsSkBamboo[index];
                case "H":
                    return symbolsSkCharacters[index];
                case "C":
                    return symbolsSkCoins[index];
                case "W":
                    return symbolsSkWinds[index];
                case "D":
                    return symbolsSkDragons[index];
                case "F":
                    return symbolsSkFlowers[index];
                case "S":
                    return symbolsSkSeasons[index];
                default:
                    return symbolsSkBamboo[0];
            }
        }
    }

    /// <summary>
    /// Marks each active tile in tileArea as selectable or not by asking PuzzleOperations against
    /// currentLevel. Tiles in tileAreaUndo are never visited. Any selectable flags set directly, as
    /// the tutorials do, are overwritten here.
    /// </summary>
    void RefreshSelectable() {
        if(currentSelectables == null) {
            currentSelectables = new List<PuzzleTileView>();
        }

        currentSelectables.Clear();

        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.gameObject.activeInHierarchy) {
                if(PuzzleOperations.IsSelectable(currentLevel, ptv.tileData)) {
                    ptv.selectable = true;
                    currentSelectables.Add(ptv);
                } else {
                    ptv.selectable = false;
                }

                // While the charm runs, each refresh greys the tiles that can't be taken, never
                // IMMOBILE ones, and restores the rest.
                if(LUCK_ACTIVE) {
                    if(!ptv.selectable && ptv.tileData.type != TileType.IMMOBILE) {
                        ptv.DoAnimation(PuzzleTileAnimation.GREY);
                    } else {
                        ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                    }
                }
            }
        }
    }
    #endregion

    #region Tutorials
    /// <summary>
    /// At most one tutorial starts, matched by level number and its X.i flag. Each flag is set and
    /// saved only at the end of its coroutine, so leaving midway repeats the tutorial next time.
    /// </summary>
    void StartTutorial() {
        if(selectedLevel == 1 && X.i.firstTutorial == false) {
            StartCoroutine(Tutorial1());
        } else if(selectedLevel == 2 && X.i.secondTutorial == false) {
            StartCoroutine(Tutorial2());
        } else if(selectedLevel == 3 && X.i.thirdTutorial == false) {
            StartCoroutine(Tutorial3());
        } else if(selectedLevel == 5 && X.i.fourthTutorial == false) {
            StartCoroutine(Tutorial4());
        } else if(selectedLevel == 10 && X.i.seventhTutorial == false) {
            StartCoroutine(Tutorial7());
        } else if(selectedLevel == 19 && X.i.fifthTutorial == false) {
            StartCoroutine(Tutorial5());
        } else if(selectedLevel == 28 && X.i.sixthTutorial == false) {
            StartCoroutine(Tutorial6());
        }
    }

    /// <summary>
    /// Walks through luck, a first pair, hint and undo, in that order, waiting each time for the
    /// flag the tool or match sets.
    /// </summary>
    IEnumerator Tutorial1() {

        TUTORIAL_ACTIVE = true;

        INPUT_LOCK = true;
        // The count is set to one, not added to, so the tool can be used whatever count was saved.
        X.i.luckCount = 1;
        btnLuck.Activate(1);
        btnLuck.ShowOnTutorial(0);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_2");
        tutorialPanel.Show();

        DeactivateAllToolsExcept((int)ToolType.LUCK);
        // ToolLuckyCharm sets LUCK_ACTIVE; taps stay locked until then.
        while(LUCK_ACTIVE == false) {
            yield return null;
        }
        RefreshToolCount();

        tutorialPanel.Hide();

        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_3");
        tutorialPanel.Show();
        INPUT_LOCK = false;
        // Cleared by the pair version of AnimateAndDestroy or by SmashUnlockingTiles; the
        // single-tile version leaves it alone.
        WAITING_FOR_ONE_PAIR = true;

        while(WAITING_FOR_ONE_PAIR == true) {
            yield return null;
        }
        tutorialPanel.Hide();

        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_4");
        tutorialPanel.Show();
        yield return new WaitForSeconds(2.5f);
        tutorialPanel.Hide();

        // Waits until the counter drops to 16 or fewer before the hint step.
        while(RemainingTiles > 16) {
            yield return null;
        }

        INPUT_LOCK = true;
        X.i.hintCount = 1;
        btnHint.Activate(1);
        btnHint.ShowOnTutorial(0);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_5");
        tutorialPanel.Show();
        DeactivateAllToolsExcept((int)ToolType.HINT);

        // Locked again on every frame, because a match coroutine still running sets INPUT_LOCK
        // false when it finishes.
        while(HINT_ACTIVE == false) {
            if(INPUT_LOCK == false) {
                INPUT_LOCK = true;
            }
            yield return null;
        }
        RefreshToolCount();
        // Cleared here so the hint can be pressed again at once; EnableHintAfterSeconds clears it
        // again later.
        HINT_ACTIVE = false;
        INPUT_LOCK = false;
        tutorialPanel.Hide();
        WAITING_FOR_ONE_PAIR = true;

        while(WAITING_FOR_ONE_PAIR == true) {
            yield return null;
        }

        INPUT_LOCK = true;
        X.i.undoCount = 1;
        btnUndo.Activate(1);
        btnUndo.ShowOnTutorial(0);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_6");
        tutorialPanel.Show();
        DeactivateAllToolsExcept((int)ToolType.UNDO);
        while(UNDO_ACTIVE == false) {
            if(INPUT_LOCK == false) {
                INPUT_LOCK = true;
            }
            yield return null;
        }
        RefreshToolCount();
        INPUT_LOCK = false;
        tutorialPanel.Hide();
        yield return null;
        X.i.firstTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Restricts the board twice to a fixed pair, first on layer 2 and then on layer 1. It then
    /// lets play run until no moves are left and teaches shuffle.
    /// </summary>
    IEnumerator Tutorial2() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_8");
        tutorialPanel.Show();

        // A match calls RefreshSelectable, which undoes these overrides. INPUT_LOCK is set right
        // after the pair, and the next loop sets its own pair.
        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.row == 12 && ptv.tileData.column == 17 && ptv.tileData.layer == 2) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else if(ptv.tileData.row == 12 && ptv.tileData.column == 25 && ptv.tileData.layer == 2) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else {
                ptv.DoAnimation(PuzzleTileAnimation.GREY);
                ptv.selectable = false;
            }
        }
        INPUT_LOCK = false;
        WAITING_FOR_ONE_PAIR = true;
        while(WAITING_FOR_ONE_PAIR == true) {
            yield return null;
        }
        INPUT_LOCK = true;
        tutorialPanel.Hide();

        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_9");
        tutorialPanel.Show();
        for(int i = 0; i < tileArea.childCount; i++) { 
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.row == 12 && ptv.tileData.column == 18 && ptv.tileData.layer == 1) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else if(ptv.tileData.row == 12 && ptv.tileData.column == 24 && ptv.tileData.layer == 1) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else {
                ptv.DoAnimation(PuzzleTileAnimation.GREY);
                ptv.selectable = false;
            }
        }

        INPUT_LOCK = false;
        WAITING_FOR_ONE_PAIR = true;
        while(WAITING_FOR_ONE_PAIR == true) {
            yield return null;
        }

        tutorialPanel.Hide();
        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);

        // From here play is normal: the grey is cleared and selectability is rebuilt from the
        // level.
        UI_LOCK = false;
        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
        }

        RefreshSelectable();

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_10");
        tutorialPanel.Show();
        tutorialPanel.Hide(2);

        // While set, CheckIfComplete clears it instead of showing the no-moves panel, so the
        // shuffle step can take over.
        WAITING_FOR_NO_MOVES = true;

        while(WAITING_FOR_NO_MOVES == true) {
            yield return null;
        }

        INPUT_LOCK = true;
        X.i.shuffleCount = 1;
        btnShuffle.Activate(1);
        btnShuffle.ShowOnTutorial(0);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_11");
        DeactivateAllToolsExcept((int)ToolType.SHUFFLE);
        tutorialPanel.Show();

        // Set by ShuffleConfirmed, which ToolShuffle calls directly while a tutorial is active.
        while(SHUFFLE_ACTIVE == false) {
            yield return null;
        }
        RefreshToolCount();

        tutorialPanel.Hide();
        yield return null;
        X.i.secondTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Teaches the dragon at once, then smoke after 30 seconds of play. DRAGON_WAITING is cleared
    /// when the dragon button is pressed, and DRAGON_ACTIVE is set once DragonDestroy burns
    /// something.
    /// </summary>
    IEnumerator Tutorial3() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_13");
        tutorialPanel.Show();
        UI_LOCK = false;

        X.i.dragonCount = 1;
        btnDragon.Activate(1);
        btnDragon.ShowOnTutorial(0);
        DeactivateAllToolsExcept((int)ToolType.DRAGON);

        DRAGON_WAITING = true;
        while(DRAGON_WAITING == true) {
            yield return null;
        }
        tutorialPanel.Hide();
        while(DRAGON_ACTIVE == false) {
            yield return null;
        }

        RefreshToolCount();
        yield return new WaitForSeconds(4f);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_14");
        tutorialPanel.Show();
        yield return new WaitForSeconds(3f);
        tutorialPanel.Hide();

        // timeFromStartSeconds counts only running time, so pauses stretch this wait.
        while(timeFromStartSeconds < 30) {
            yield return null;
        }

        INPUT_LOCK = true;

        // Any pending selection is dropped before the smoke step locks taps.
        if(hitTile != null) hitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
        hitTile = null;

        X.i.smokeCount = 1;
        btnSmoke.Activate(1);
        btnSmoke.ShowOnTutorial(0);
        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_15");
        tutorialPanel.Show();
        DeactivateAllToolsExcept((int)ToolType.SMOKE);

        while(SMOKE_ACTIVE == false) {
            yield return null;
        }
        RefreshToolCount();

        INPUT_LOCK = false;
        // Cleared here; enToolSmokeBomb never clears it.
        SMOKE_ACTIVE = false;
        tutorialPanel.Hide();
        yield return null;
        X.i.thirdTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Leaves one fixed tile (row 12, column 21, layer 4) selectable and waits until it is taken
    /// alone.
    /// </summary>
    IEnumerator Tutorial4() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_16");
        tutorialPanel.Show();

        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.row == 12 && ptv.tileData.column == 21 && ptv.tileData.layer == 4) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else {
                ptv.DoAnimation(PuzzleTileAnimation.GREY);
                ptv.selectable = false;
            }
        }

        INPUT_LOCK = false;
        // Cleared in Update by any selectable non-FIND tap, or by the single-tile
        // AnimateAndDestroy for a FIND tile.
        WAITING_FOR_ONE_TILE = true;
        while(WAITING_FOR_ONE_TILE == true) {
            yield return null;
        }

        tutorialPanel.Hide();
        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);

        // Selectability is rebuilt before the repaint, and every tile in tileArea goes back to
        // DEFAULT.
        UI_LOCK = false;
        RefreshSelectable();
        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
        }

        yield return null;
        X.i.fourthTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Same flow as Tutorial4, on the tile at row 12, column 21, layer 3. The final repaint leaves
    /// that one cell's look as it is.
    /// </summary>
    IEnumerator Tutorial5() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_18");
        tutorialPanel.Show();

        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.row == 12 && ptv.tileData.column == 21 && ptv.tileData.layer == 3) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
                ptv.selectable = true;
            } else {
                ptv.DoAnimation(PuzzleTileAnimation.GREY);
                ptv.selectable = false;
            }
        }

        INPUT_LOCK = false;
        WAITING_FOR_ONE_TILE = true;
        while(WAITING_FOR_ONE_TILE == true) {
            yield return null;
        }

        tutorialPanel.Hide();
        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);

        UI_LOCK = false;
        RefreshSelectable();
        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(!(ptv.tileData.row == 12 && ptv.tileData.column == 21 && ptv.tileData.layer == 3)) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
            }
        }

        yield return null;
        X.i.fifthTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Greys every tile that is neither LOCKED nor UNLOCKING and waits for one pair. The selectable
    /// flag of LOCKED and UNLOCKING tiles is left as RefreshSelectable set it.
    /// </summary>
    IEnumerator Tutorial6() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_19");
        tutorialPanel.Show();

        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.type != TileType.LOCKED && ptv.tileData.type != TileType.UNLOCKING) {
                ptv.DoAnimation(PuzzleTileAnimation.GREY);
                ptv.selectable = false;
            }
        }

        INPUT_LOCK = false;
        WAITING_FOR_ONE_PAIR = true;
        while(WAITING_FOR_ONE_PAIR == true) {
            yield return null;
        }

        tutorialPanel.Hide();
        yield return new WaitForSeconds(tutorialPanel.hideTime + 0.15f);

        UI_LOCK = false;
        RefreshSelectable();
        for(int i = 0; i < tileArea.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            // Uses the same fixed cell test as Tutorial5, skipping the tile at row 12, column 21,
            // layer 3.
            if(!(ptv.tileData.row == 12 && ptv.tileData.column == 21 && ptv.tileData.layer == 3)) {
                ptv.DoAnimation(PuzzleTileAnimation.DEFAULT);
            }
        }

        yield return null;
        X.i.sixthTutorial = true;
        X.i.SaveTutorial();
    }

    /// <summary>
    /// Shows one message for 3 s with the board and tools left open.
    /// </summary>
    IEnumerator Tutorial7() {
        UI_LOCK = true;
        TUTORIAL_ACTIVE = true;
        INPUT_LOCK = true;

        yield return new WaitForSeconds(0.15f);

        txtTutorial.text = LocalizationManager.i.GetText("TUTORIAL_17");
        tutorialPanel.Show();
        UI_LOCK = false;
        INPUT_LOCK = false;
        yield return new WaitForSeconds(3f);
        tutorialPanel.Hide();

        yield return null;
        X.i.seventhTutorial = true;
        X.i.SaveTutorial();
    }
    #endregion

    #region Tools
    /// <summary>
    /// Turns each tool button on with the count read from X.i at level start.
    /// </summary>
    void SetStartToolCount() {
        btnUndo.Activate(X.i.undoCount);
        btnShuffle.Activate(X.i.shuffleCount);
        btnHint.Activate(X.i.hintCount);
        btnDragon.Activate(X.i.dragonCount);
        btnSmoke.Activate(X.i.smokeCount);
        btnLuck.Activate(X.i.luckCount);
    }

    /// <summary>
    /// Only updates the shown counts; tutorials call it after a tool use so the buttons match the
    /// counts they set.
    /// </summary>
    void RefreshToolCount() {
        btnUndo.RefreshCount(X.i.undoCount);
        btnShuffle.RefreshCount(X.i.shuffleCount);
        btnHint.RefreshCount(X.i.hintCount);
        btnDragon.RefreshCount(X.i.dragonCount);
        btnSmoke.RefreshCount(X.i.smokeCount);
        btnLuck.RefreshCount(X.i.luckCount);
    }

    /// <summary>
    /// Turns all six buttons off, then turns back on only the one named. -1, or any value not in
    /// ToolType, leaves all of them off.
    /// </summary>
    void DeactivateAllToolsExcept(int activeTool = -1) {
        btnUndo.Deactivate();
        btnShuffle.Deactivate();
        btnHint.Deactivate();
        btnDragon.Deactivate();
        btnSmoke.Deactivate();
        btnLuck.Deactivate();

        switch((ToolType)activeTool) {
            case ToolType.UNDO:
                btnUndo.Activate(X.i.undoCount);
                break;
            case ToolType.SHUFFLE:
                btnShuffle.Activate(X.i.shuffleCount);
                break;
            case ToolType.HINT:
                btnHint.Activate(X.i.hintCount);
                break;
            case ToolType.DRAGON:
                btnDragon.Activate(X.i.dragonCount);
                break;
            case ToolType.SMOKE:
                btnSmoke.Activate(X.i.smokeCount);
                break;
            case ToolType.LUCK:
                btnLuck.Activate(X.i.luckCount);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Counts time only while GAME_RUNNING, so pauses and smoke stretch it, and runs onComplete
    /// after time + 0.5 s of that. With a luck duration of 10, the charm ends about 10.5 running
    /// seconds after use.
    /// </summary>
    IEnumerator FillTools(float time, int id = -1, Action onComplete = null) {
        float t = 0;

        while(t < time + 0.5f) {
            while(GAME_RUNNING == false) {
                yield return null;
            }
            yield return null;
            t += Time.deltaTime;
        }

        if(onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// Fades the overlay in over 0.35 s and offers Yes and No only. It sets GAME_RESTART so Yes and
    /// Escape act on the restart question.
    /// </summary>
    public void ShowRestartPopup() {
        fullOverlay.color = new Color(6f / 255f, 23f / 255f, 6f / 255f, 0f);
        fullOverlay.gameObject.SetActive(true);
        DOTween.ToAlpha(() => fullOverlay.color, x => fullOverlay.color = x, 200f / 255f, 0.35f);
        txtPopup.text = LocalizationManager.i.GetText("RESTART");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        btnPopupYes.SetActive(true);
        btnPopupNo.SetActive(true);
        btnPopupCancel.SetActive(false);
        bottomPanel.Show();
        GAME_RESTART = true;
    }

    /// <summary>
    /// Same as ShowRestartPopup with the "SURE" text; GAME_TO_MENU routes Yes and No to the menu
    /// handlers.
    /// </summary>
    public void ShowToMenuPopup() {
        fullOverlay.color = new Color(6f / 255f, 23f / 255f, 6f / 255f, 0f);
        fullOverlay.gameObject.SetActive(true);
        DOTween.ToAlpha(() => fullOverlay.color, x => fullOverlay.color = x, 200f / 255f, 0.35f);
        txtPopup.text = LocalizationManager.i.GetText("SURE");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        btnPopupYes.SetActive(true);
        btnPopupNo.SetActive(true);
        btnPopupCancel.SetActive(false);
        bottomPanel.Show();
        GAME_TO_MENU = true;
    }

    /// <summary>
    /// Restart is tested first. Otherwise a running game means the open popup is the shuffle
    /// question. The to-menu popup opens from the pause panel, where GAME_RUNNING is false, so it
    /// is tested after the shuffle case.
    /// </summary>
    public void PopupYesClicked() {
        if(GAME_RESTART) {
            RestartConfirmed();
        } else if(GAME_RUNNING) {
            ShuffleConfirmed();
        } else if(GAME_TO_MENU) {
            ToMenuConfirmed();
        }
    }

    public void PopupNoClicked() {
        if(GAME_RESTART) {
            RestartDenied();
        } else if(GAME_RUNNING) {
            ShuffleDenied();
        } else if(GAME_TO_MENU) {
            ToMenuDenied();
        }
    }
    #endregion

    #region Game End/Pause
    /// <summary>
    /// Works out the medal the pause panel shows from whole seconds played, strictly below each
    /// limit. With gold 120 and silver 180, 130 s gives the silver time and 2 stars; 180 s gives
    /// bronze and 1 star.
    /// </summary>
    public void PauseGame() {
        if(GAME_RUNNING == false) { return; }
        GAME_RUNNING = false;
        AM.i.PlayButtonSound();

        float time = 0;
        int stars = 0;

        if(timeFromStartSeconds < currentLevel.goldTime) {
            time = currentLevel.goldTime;
            stars = 3;
        } else if(timeFromStartSeconds < currentLevel.silverTime) {
            time = currentLevel.silverTime;
            stars = 2;
        } else {
            time = currentLevel.bronzeTime;
            stars = 1;
        }

        pause.SetStuff(time, stars, currentLevel.gameModes == GameMode.FIND ? true : false);
        pause.Show();
    }

    /// <summary>
    /// Toggles sound, plays the click and refreshes the panel's sound and music icons.
    /// </summary>
    public void PauseSoundClicked() {
        AM.i.ToggleSound();
        AM.i.PlayButtonSound();
        pause.SetSoundsAndMusic();
    }

    /// <summary>
    /// After the toggle, music is started again through PlayGameMusic only when X.i.music is now
    /// on.
    /// </summary>
    public void PauseMusicClicked() {
        AM.i.ToggleMusic();
        if(X.i.music == true) {
            AM.i.PlayGameMusic(0);
        }
        AM.i.PlayButtonSound();
        pause.SetSoundsAndMusic();
    }

    /// <summary>
    /// The game resumes only when the pause panel finishes hiding. CheckIfComplete then runs,
    /// because checks made while paused return early.
    /// </summary>
    public void PauseContinueClicked() {
        AM.i.PlayButtonSound();
        pause.Hide(() => {
            GAME_RUNNING = true;
            CheckIfComplete();
        });
    }

    public void PauseRestartClicked() {
        AM.i.PlayButtonSound();
        if(bottomPanel.visible == false) {
            ShowRestartPopup();
        }
    }

    public void PauseToMenuClicked() {
        AM.i.PlayButtonSound();
        if(!bottomPanel.visible) {
            ShowToMenuPopup();
        }
    }

    /// <summary>
    /// Stops the clock and input-driven play at once; the panel follows a second later.
    /// </summary>
    public void ShowGameWon() {
        GAME_RUNNING = false;
        StartCoroutine(enShowGameWon());
    }

    private IEnumerator enShowGameWon() {
        // Cleared here for the rest of the scene, so pan and pinch stop once the level is won.
        CAN_ZOOM = false;
        yield return new WaitForSeconds(1f);

        // Passes the run's time and score along with the saved record of selectedLevel.
        gameWon.SetLevelInformations(currentLevel, X.i.GetSave().levels[selectedLevel], timeFromStart, Score);
        gameWon.Show();
    }

    /// <summary>
    /// Sets MenuManager.returnedFromGame before leaving. It goes straight to the menu, or via the
    /// rate-us panel when X.i.showRateUs is set.
    /// </summary>
    public void OnNextClicked() {
        AM.i.PlayButtonSound();
        MenuManager.returnedFromGame = true;
        if(X.i.showRateUs) {
            gameWon.ShowRateUs();
        } else {
            SceneChange.i.ChangeScene(SceneEnum.MENU);
        }
    }

    public void OnCloseRateUsClicked() {
        AM.i.PlayButtonSound();
        MenuManager.returnedFromGame = true;
        SceneChange.i.ChangeScene(SceneEnum.MENU);
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the delay holds even if time is scaled to
    /// zero.
    /// </summary>
    public IEnumerator RateUsContinueLoading(float delay = 0) {
        yield return new WaitForSecondsRealtime(delay);
        MenuManager.returnedFromGame = true;
        SceneChange.i.ChangeScene(SceneEnum.MENU);
    }

    /// <summary>
    /// Stops play and shows the no-moves panel with the tools that can help, in slots 0, 1 and 2
    /// from the left with gaps closed. Shuffle is offered only when a shuffle count remains and
    /// GenerateSolvablePuzzle succeeds on a CopyLevel result rather than on currentLevel.
    /// </summary>
    public void ShowNoMoves() {
        GAME_RUNNING = false;
        noMoves.Show();
        int x = 0;
        if(X.i.undoCount > 0) {
            btnUndo.ShowOnNoMoves(x);
            x++;
        }

        if(X.i.shuffleCount > 0 && PuzzleOperations.GenerateSolvablePuzzle(PuzzleOperations.CopyLevel(currentLevel), true) != null) {
            btnShuffle.ShowOnNoMoves(x);
            x++;
        }

        if(X.i.dragonCount > 0) {
            btnDragon.ShowOnNoMoves(x);
        }
    }

    /// <summary>
    /// Hides the panel and all three button placements, whichever were shown.
    /// </summary>
    public void HideNoMoves() {
        noMoves.Hide();
        btnUndo.HideOnNoMoves();
        btnShuffle.HideOnNoMoves();
        btnDragon.HideOnNoMoves();
    }

    /// <summary>
    /// Changes scene first and then sets MenuManager.returnedFromGame.
    /// </summary>
    public void OnMenuClicked() {
        AM.i.PlayButtonSound();
        SceneChange.i.ChangeScene(SceneEnum.MENU);
        MenuManager.returnedFromGame = true;
    }

    public void OnRestartClicked() {
        AM.i.PlayButtonSound();
        ShowRestartPopup();
    }

    /// <summary>
    /// Reloading the game scene resets everything in this component; selectedLevel is static, so
    /// the same level loads.
    /// </summary>
    public void RestartConfirmed() {
        AM.i.PlayButtonSound();
        GAME_RESTART = false;
        SceneChange.i.ChangeScene(SceneEnum.GAME);
    }

    /// <summary>
    /// Fades the overlay out over 0.35 s, then clears its color and deactivates it; the flag clears
    /// at once.
    /// </summary>
    public void RestartDenied() {
        AM.i.PlayButtonSound();
        DOTween.ToAlpha(() => fullOverlay.color, x => fullOverlay.color = x, 0f, 0.35f).OnComplete(() => {
            fullOverlay.color = new Color(0, 0, 0, 0);
            fullOverlay.gameObject.SetActive(false);
        });
        GAME_RESTART = false;
        bottomPanel.Hide();
    }

    public void ToMenuConfirmed() {
        AM.i.PlayButtonSound();
        GAME_TO_MENU = false;
        OnMenuClicked();
    }

    public void ToMenuDenied() {
        AM.i.PlayButtonSound();
        DOTween.ToAlpha(() => fullOverlay.color, x => fullOverlay.color = x, 0f, 0.35f).OnComplete(() => {
            fullOverlay.color = new Color(0, 0, 0, 0);
            fullOverlay.gameObject.SetActive(false);
        });
        GAME_TO_MENU = false;
        bottomPanel.Hide();
    }
    #endregion

    /// <summary>
    /// Losing focus pauses only a running game; regaining it resets the resolution and cameras.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if(!focus) {
            if(GAME_RUNNING) {
                PauseGame();
            }
        } else {
            StartCoroutine(ResetCameraMatrix());
            Log.State("Gained focus");
        }
    }

    /// <summary>
    /// Handles pause and resume the same way OnApplicationFocus handles focus. Both can fire, and
    /// ResetCameraMatrix guards against overlap.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if(pause) {
            if(GAME_RUNNING) {
                PauseGame();
            }
        } else {
            StartCoroutine(ResetCameraMatrix());
            Log.State("Game unpaused");
        }
    }

    /// <summary>
    /// Sets the resolution from X.i.screenWidth and X.i.screenHeight and waits one frame, since
    /// Screen.SetResolution takes effect at the end of the frame. It then rebuilds both camera
    /// matrices.
    /// </summary>
    IEnumerator ResetCameraMatrix() {
        if(UPDATING_CAMERA) yield break;
        UPDATING_CAMERA = true;
        Log.Var(Screen.width + " " + Screen.height);
        Log.State("Camera update");
        Screen.SetResolution(X.i.screenWidth, X.i.screenHeight, true);
        yield return null;
        gameCamera.UpdateCameraMatrix();
        uiCamera.UpdateCameraMatrix();
        Log.State("Camera updated");
        UPDATING_CAMERA = false;
    }

    #region ruzne nechutne veci
    /// <summary>
    /// Each frame handles Escape, the clock, bonus decay, one tap, then pinch or pan. A return in
    /// the tap or pan code ends the whole frame's work, so nothing after it runs that frame.
    /// </summary>
    void Update() {
        // While running, Escape pauses. Otherwise it closes whichever is open, checking the
        // restart popup, then the to-menu popup, then the pause panel.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            if(GAME_RUNNING) {
                PauseGame();
            } else {
                if(GAME_RESTART) {
                    RestartDenied();
                } else if(GAME_TO_MENU) {
                    ToMenuDenied();
                } else if(pause.anim.visible) {
                    PauseContinueClicked();
                }
            }
        }

        #region Time count
        // The label changes only when the floor of the time goes up: 75.3 s shows "01:15".
        if(GAME_RUNNING == true) {
            timeFromStart += Time.deltaTime;
            progTime.SetTimeProgress(timeFromStart);

            double currSeconds = System.Math.Floor(timeFromStart);
            if(currSeconds > timeFromStartSeconds) {
                timeFromStartSeconds = (int)System.Math.Floor(timeFromStart);
                txtTime.text = (timeFromStartSeconds / 60).ToString("00") + ":" + (timeFromStartSeconds % 60).ToString("00");
            }
        }
        #endregion

        // The bonus window shrinks only while running, so a pause keeps a chain alive.
        if(GAME_RUNNING == true) {
            if(scoreBonusTime > 0) {
                scoreBonusTime -= Time.deltaTime;
                if(scoreBonusTime < 0) {
                    scoreBonusTime = 0;
                    scoreBonus = 0;
                }
            }
        }

        ray = X.i.gameCamera.ScreenPointToRay(Input.mousePosition);
        #region Get input from single touch
        // One tap per frame via mouse button 0. A hit on anything without a PuzzleTileView returns
        // from Update at once.
        if(Input.GetMouseButtonDown(0) && INPUT_LOCK == false) {
            if(Physics.Raycast(ray, out hit)) {
                hitTile = hit.transform.GetComponent<PuzzleTileView>();
                if(hitTile == null) {
                    return;
                }
                Log.Game("Hit: " + hitTile.tileData.tileValue);
                if(hitTile.selectable) {
                    if(_dragonBreath == false) {
                        // Tapping the pending tile again deselects it and drops the pair.
                        if(previousHitTile != hitTile) {
                            hitTile.DoAnimation(PuzzleTileAnimation.SELECT_HIGHLIGHT);
                        } else {
                            hitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                            previousHitTile = null;
                            hitTile = null;
                            return;
                        }

                        // FIND tiles are taken on their own at once, clearing any pending tile's
                        // highlight.
                        if(hitTile.tileData.type == TileType.FIND) {
                            if(previousHitTile != null) {
                                previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                            }
                            StartCoroutine(AnimateAndDestroy(hitTile));
                            return;
                        }

                        if(WAITING_FOR_ONE_TILE == true) {
                            WAITING_FOR_ONE_TILE = false;
                        }

                        // A pair is made by two UNLOCKING tiles of one lockGroup, by equal values
                        // ignoring case, or by any two seasons or any two flowers ("S2" with
                        // "S4"). On no match the old tile is reset and the new one becomes
                        // pending.
                        if(previousHitTile != null && previousHitTile != hitTile) {
                            if(hitTile.tileData.type == TileType.UNLOCKING && previousHitTile.tileData.type == TileType.UNLOCKING) {
                                if(hitTile.tileData.lockGroup == previousHitTile.tileData.lockGroup) {
                                    StartCoroutine(SmashUnlockingTiles(hitTile, previousHitTile));
                                } else {
                                    previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                                }
                            } else if(hitTile.tileData.tileValue.Equals(previousHitTile.tileData.tileValue, System.StringComparison.OrdinalIgnoreCase)) {
                                StartCoroutine(AnimateAndDestroy(hitTile, previousHitTile));
                            } else if((hitTile.tileData.tileValue.StartsWith("S") && previousHitTile.tileData.tileValue.StartsWith("S")) || (hitTile.tileData.tileValue.StartsWith("F") && previousHitTile.tileData.tileValue.StartsWith("F"))) {
                                StartCoroutine(AnimateAndDestroy(hitTile, previousHitTile));
                            } else {
                                previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                            }
                        }
                        previousHitTile = hitTile;
                    } else {
                        // With the dragon armed, a normal tile burns its whole value. UNLOCKING,
                        // FIND and IMMOBILE tiles just shake, and the dragon stays armed.
                        if(hitTile.tileData.type != TileType.UNLOCKING && hitTile.tileData.type != TileType.FIND && hitTile.tileData.type != TileType.IMMOBILE) {
                            StartCoroutine(DragonDestroy(hitTile.tileData.tileValue));
                        } else {
                            hitTile.DoAnimation(PuzzleTileAnimation.UNSELECTABLE, unselectableRotationAnimation, unselectableScaleAnimation);
                        }
                        return;
                    }
                } else {
                    // A tap on a tile that can't be taken also cancels any pending tile.
                    if(previousHitTile != null) {
                        previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                    }
                    hitTile.DoAnimation(PuzzleTileAnimation.UNSELECTABLE, unselectableRotationAnimation, unselectableScaleAnimation);
                    previousHitTile = null;
                }
            }
        }
        #endregion

        #region Autozoom move & zoom
        // Pinch zoom. deltaMag is the change in finger distance × 0.003: from 400 to 500 px it is
        // -0.3, so the scale grows by 0.3. Changes under 0.015, about 5 px, are ignored. Scale is
        // kept from 1 to 2.5, and position within ±4.8 and ±3.6 times the scale.
        if(CAN_ZOOM && GAME_RUNNING == true && Input.touchCount == 2) {
            if(previousHitTile != null) {
                previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
            }
            if(hitTile != null) {
                hitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
            }
            previousHitTile = null;
            hitTile = null;

            Touch t = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);

            Vector2 p0t = t.position - t.deltaPosition;
            Vector2 p1t = t1.position - t1.deltaPosition;

            float pmag = (p0t - p1t).magnitude;
            float curmag = (t.position - t1.position).magnitude;
            float deltaMag = (pmag - curmag) * 0.003f;
            if(Mathf.Abs(deltaMag) > 0.015f) {
                // Any real pinch turns off AutoZoomCamera.useAutozoom.
                AutoZoomCamera.useAutozoom = false;
                autoZoomArea.localScale -= new Vector3(deltaMag, deltaMag);
            }

            // The lower bound is tested on x and the upper on y. A pinch changes both by the same
            // amount, so they stay equal.
            if(autoZoomArea.localScale.x < 1) {
                autoZoomArea.localScale = Vector3.one;
            }
            if(autoZoomArea.localScale.y > 2.5f) {
                autoZoomArea.localScale = new Vector3(2.5f, 2.5f, 1);
            }

            if(autoZoomArea.localPosition.x > (4.8f * autoZoomArea.localScale.x)) {
                autoZoomArea.localPosition = new Vector3((4.8f * autoZoomArea.localScale.x), autoZoomArea.localPosition.y);
            } else if(autoZoomArea.localPosition.x < (-4.8f * autoZoomArea.localScale.x)) {
                autoZoomArea.localPosition = new Vector3((-4.8f * autoZoomArea.localScale.x), autoZoomArea.localPosition.y);
            }

            if(autoZoomArea.localPosition.y > (3.6f * autoZoomArea.localScale.y)) {
                autoZoomArea.localPosition = new Vector3(autoZoomArea.localPosition.x, (3.6f * autoZoomArea.localScale.y));
            } else if(autoZoomArea.localPosition.y < (-3.6f * autoZoomArea.localScale.y)) {
                autoZoomArea.localPosition = new Vector3(autoZoomArea.localPosition.x, (-3.6f * autoZoomArea.localScale.y));
            }
        }
        // One-finger pan. Moves under 20 px in a frame return from Update. Larger ones move the
        // area 0.005 units per pixel, so 40 px gives 0.2, within the same bounds as the pinch.
        if(CAN_ZOOM && GAME_RUNNING == true && Input.touchCount == 1) {
            if(Input.GetTouch(0).phase == TouchPhase.Moved) {
                Touch t = Input.GetTouch(0);
                if(t.deltaPosition.magnitude < 20) return;
                if(previousHitTile != null) {
                    previousHitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                }
                if(hitTile != null) {
                    hitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
                }
                previousHitTile = null;
                hitTile = null;
                autoZoomArea.Translate(Vector3.right * t.deltaPosition.x * 0.005f);
                autoZoomArea.Translate(Vector3.up * t.deltaPosition.y * 0.005f);

                if(autoZoomArea.localPosition.x > (4.8f * autoZoomArea.localScale.x)) {
                    autoZoomArea.localPosition = new Vector3((4.8f * autoZoomArea.localScale.x), autoZoomArea.localPosition.y);
                } else if(autoZoomArea.localPosition.x < (-4.8f * autoZoomArea.localScale.x)) {
                    autoZoomArea.localPosition = new Vector3((-4.8f * autoZoomArea.localScale.x), autoZoomArea.localPosition.y);
                }

                if(autoZoomArea.localPosition.y > (3.6f * autoZoomArea.localScale.y)) {
                    autoZoomArea.localPosition = new Vector3(autoZoomArea.localPosition.x, (3.6f * autoZoomArea.localScale.y));
                } else if(autoZoomArea.localPosition.y < (-3.6f * autoZoomArea.localScale.y)) {
                    autoZoomArea.localPosition = new Vector3(autoZoomArea.localPosition.x, (-3.6f * autoZoomArea.localScale.y));
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Takes one FIND tile. It shrinks the previous box tile after 1.5 s, pushes this one and flies
    /// it, then 0.3 s later removes it from currentLevel and unlocks taps. After 1 s more it adds
    /// 1000 plus bonus and lowers the counter by one.
    /// </summary>
    IEnumerator AnimateAndDestroy(PuzzleTileView tile0) {
        PAIR_MOVING = true;
        if(WAITING_FOR_ONE_TILE == true) {
            WAITING_FOR_ONE_TILE = false;
        }

        INPUT_LOCK = true;
        if(undoList.Count > 0) {
            if(undoList[undoList.Count - 1].burned) {
                // Burned entries are skipped so the last non-burned tile in the undo list is
                // hidden. The walk stops at the first entry, which may be burned too.
                int i = 1;
                while(i < undoList.Count && undoList[undoList.Count - i].burned == true) {
                    i++;
                }
                if(!undoList[undoList.Count - i].burned) undoList[undoList.Count - i].transform.DOScale(0, 0).SetDelay(1.5f);
            } else {
                undoList[undoList.Count - 1].transform.DOScale(0, 0).SetDelay(1.5f);
            }
        }
        AddToUndoList(tile0);
        hitTile = null;
        previousHitTile = null;

        StartCoroutine(MoveTilesToLastMoveBox(tile0));
        yield return new WaitForSeconds(0.3f);

        // The tile is removed from the level only now, so the board's selectability stays as it
        // was while the tile starts to fly.
        PuzzleOperations.RemoveTileAtLocation(currentLevel, tile0.tileData.row, tile0.tileData.column, tile0.tileData.layer);
        INPUT_LOCK = false;
        RefreshSelectable();

        yield return new WaitForSeconds(1f);
        float score = 1000;
        score += GetBonusScore();
        Score += (int)score;
        scoreOverSession.Add(score);
        RemainingTiles--;

        autoCamera.ZoomIn();
        CheckIfComplete();
    }

    /// <summary>
    /// Takes a matched pair, with the same steps as the single version, worth 100 plus bonus. If
    /// the scan for a non-burned entry runs past the start of undoList, the list indexer throws and
    /// the catch logs a warning, so no tile is shrunk.
    /// </summary>
    IEnumerator AnimateAndDestroy(PuzzleTileView tile0, PuzzleTileView tile1) {
        PAIR_MOVING = true;
        if(WAITING_FOR_ONE_PAIR == true) {
            WAITING_FOR_ONE_PAIR = false;
        }

        INPUT_LOCK = true;

        if(undoList.Count > 0) {
            if(undoList[undoList.Count - 1].burned) {
                int i = 1;
                try {
                    while(undoList[undoList.Count - i].burned == true) {
                        i++;
                    }
                    undoList[undoList.Count - i].transform.DOScale(0, 0).SetDelay(1.5f);
                } catch {
                    Log.Warning("No more tiles in undo area.");
                }
            } else {
                undoList[undoList.Count - 1].transform.DOScale(0, 0).SetDelay(1.5f);
            }
        }

        AddToUndoList(tile0, tile1);
        hitTile = null;
        previousHitTile = null;

        // Ends any hint highlight still on the two tiles.
        tile0.DoAnimation(PuzzleTileAnimation.STOP_SOL_HIGHLIGHT);
        tile1.DoAnimation(PuzzleTileAnimation.STOP_SOL_HIGHLIGHT);

        StartCoroutine(MoveTilesToLastMoveBox(tile0, tile1));
        yield return new WaitForSeconds(0.3f);

        PuzzleOperations.RemoveTileAtLocation(currentLevel, tile0.tileData.row, tile0.tileData.column, tile0.tileData.layer);
        PuzzleOperations.RemoveTileAtLocation(currentLevel, tile1.tileData.row, tile1.tileData.column, tile1.tileData.layer);
        RefreshSelectable();

        INPUT_LOCK = false;
        yield return new WaitForSeconds(1f);
        float score = 100;
        score += GetBonusScore();
        Score += (int)score;
        scoreOverSession.Add(score);
        // In FIND mode the counter tracks only FIND tiles, so a pair doesn't change it.
        if(currentLevel.gameModes != GameMode.FIND) {
            RemainingTiles -= 2;
        }

        autoCamera.ZoomIn();
        CheckIfComplete();
    }

    /// <summary>
    /// Smashes two UNLOCKING tiles together at the camera center, bursts particles, unlocks their
    /// group and sends both to the box; worth 1000 plus bonus. Each tile runs a two-point
    /// Catmull-Rom path ending half a tile left or right of the camera center at z -5, starting 3
    /// units further out and 1 down. The tile further left takes the left path.
    /// </summary>
    IEnumerator SmashUnlockingTiles(PuzzleTileView tile0, PuzzleTileView tile1) {
        PAIR_MOVING = true;
        float duration = 0.5f;

        if(WAITING_FOR_ONE_PAIR == true) {
            WAITING_FOR_ONE_PAIR = false;
        }

        INPUT_LOCK = true;
        AM.i.PlaySound(S.UNLOCK_TILE);

        if(undoList.Count > 0) {
            // Shrinks the current top of undoList after 2.75 s without skipping burned entries,
            // unlike the other match paths.
            undoList[undoList.Count - 1].transform.DOScale(0, 0).SetDelay(2.75f);
        }

        Vector3[] leftMatchedTilePositions = new Vector3[2];
        Vector3[] rightMatchedTilePositions = new Vector3[2];

        leftMatchedTilePositions[1] = new Vector3((-1f * (singleBlockSize.x / 2) + X.i.gameCamera.transform.position.x), X.i.gameCamera.transform.position.y, -5f);
        rightMatchedTilePositions[1] = new Vector3((singleBlockSize.x / 2 + X.i.gameCamera.transform.position.x), X.i.gameCamera.transform.position.y, -5f);

        leftMatchedTilePositions[0] = leftMatchedTilePositions[1] - new Vector3(3f, 1f);
        rightMatchedTilePositions[0] = rightMatchedTilePositions[1] + new Vector3(3f, -1f);

        psUnlock.transform.localPosition = new Vector3(X.i.gameCamera.transform.localPosition.x, X.i.gameCamera.transform.localPosition.y, -4.6f);

        tile0.DoAnimation(PuzzleTileAnimation.DEFAULT_SLOW);
        tile1.DoAnimation(PuzzleTileAnimation.DEFAULT_SLOW);

        if(tile0.transform.localPosition.x < tile1.transform.localPosition.x) {
            tile0.transform.DOPath(leftMatchedTilePositions, duration, PathType.CatmullRom).SetEase(Ease.InCubic);
            tile1.transform.DOPath(rightMatchedTilePositions, duration, PathType.CatmullRom).SetEase(Ease.InCubic);

        } else {
            tile0.transform.DOPath(rightMatchedTilePositions, duration, PathType.CatmullRom).SetEase(Ease.InCubic);
            tile1.transform.DOPath(leftMatchedTilePositions, duration, PathType.CatmullRom).SetEase(Ease.InCubic);

        }

        tile0.content.DORotate(new Vector3(0, 180, 0), 0.25f).SetEase(Ease.Linear).OnComplete(delegate {
            tile0.content.DORotate(new Vector3(0, 0, 0), 0.25f).SetEase(Ease.Linear);
        });

        tile1.content.DORotate(new Vector3(0, 180, 0), 0.25f).SetEase(Ease.Linear).OnComplete(delegate {
            tile1.content.DORotate(new Vector3(0, 0, 0), 0.25f).SetEase(Ease.Linear);
        });

        yield return new WaitForSeconds(duration);
        hitTile = null;
        previousHitTile = null;

        psUnlock.gameObject.SetActive(true);
        var shape = psUnlock.shape;
        shape.radius = 0f;
        float t = 0;

        bool unlocking = false;

        AddToUndoList(tile0, tile1);

        tile0.DoAnimation(PuzzleTileAnimation.STOP_SOL_HIGHLIGHT);
        tile1.DoAnimation(PuzzleTileAnimation.STOP_SOL_HIGHLIGHT);

        StartCoroutine(MoveTilesToLastMoveBox(tile0, tile1, 0.75f));
        // Popcorn style
        while(t < 2) {
            float step = t / 2;
            step--;
            shape.radius = ((step * step * step + 1) * (12));
            t += Time.deltaTime;
            if(!unlocking && t > 0.8f) {
                UnlockLocked(tile0.tileData.lockGroup);
                unlocking = true;
            }
            yield return new WaitForEndOfFrame();
        }

        // Taps stay locked for the whole 2 s burst, and the tiles leave currentLevel only now.
        INPUT_LOCK = false;
        PuzzleOperations.RemoveTileAtLocation(currentLevel, tile0.tileData.row, tile0.tileData.column, tile0.tileData.layer);
        PuzzleOperations.RemoveTileAtLocation(currentLevel, tile1.tileData.row, tile1.tileData.column, tile1.tileData.layer);
        float score = 1000;
        score += GetBonusScore();
        Score += (int)score;
        scoreOverSession.Add(score);
        if(currentLevel.gameModes != GameMode.FIND) {
            RemainingTiles -= 2;
        }
        RefreshSelectable();

        autoCamera.ZoomIn();
        CheckIfComplete();

        yield return new WaitForSeconds(2f);
        psUnlock.gameObject.SetActive(false);
    }

    /// <summary>
    /// Flies one or two tiles to the last-move box over 1.5 s, turning them over and shrinking them
    /// to 0.6. Colliders go off so flying tiles can't be tapped; undo turns them back on.
    /// PAIR_MOVING clears when tile0's X tween ends.
    /// </summary>
    IEnumerator MoveTilesToLastMoveBox(PuzzleTileView tile0, PuzzleTileView tile1 = null, float delay = 0f) {
        if(delay != 0) {
            yield return new WaitForSeconds(delay);
        }
        PAIR_MOVING = true;
        AM.i.PlaySound(S.MATCHED);
        if(tile1 != null) {
            tile0.GetComponent<BoxCollider>().enabled = false;
            tile1.GetComponent<BoxCollider>().enabled = false;

            tile0.transform.DOMoveX(lastMoveAreaPosition.x, 1.5f).SetEase(Ease.OutQuart).OnComplete(delegate {
                PAIR_MOVING = false;
            });
            tile0.transform.DOMoveY(lastMoveAreaPosition.y, 1.5f).SetEase(Ease.InOutBack);
            tile0.transform.DOMoveZ(lastMoveAreaPosition.z - 1, 1.5f).SetEase(Ease.OutBack);

            tile0.content.DORotate(new Vector3(0, 180, 0), 0.35f).SetEase(Ease.Linear).OnComplete(delegate {
                tile0.content.DORotate(new Vector3(0, 0, 0), 0.35f).SetEase(Ease.Linear);
            });

            // For a pair, tile0 is scaled to zero at 1.5 s, so only tile1 stays in the box; a
            // single tile stays visible.
            tile0.transform.DOScale(Vector3.one * 0.6f, 1);
            tile0.transform.DOScale(Vector3.zero, 0f).SetDelay(1.5f);

            tile1.transform.DOMoveX(lastMoveAreaPosition.x, 1.5f).SetEase(Ease.OutQuart);
            tile1.transform.DOMoveY(lastMoveAreaPosition.y, 1.5f).SetEase(Ease.InOutBack);
            tile1.transform.DOMoveZ(lastMoveAreaPosition.z - 2, 1.5f).SetEase(Ease.OutBack);

            tile1.content.DORotate(new Vector3(0, 180, 0), 0.35f).SetEase(Ease.Linear).OnComplete(delegate {
                tile1.content.DORotate(new Vector3(0, 0, 0), 0.35f).SetEase(Ease.Linear);
            });
            
            tile1.transform.DOScale(Vector3.one * 0.6f, 1);

            yield return new WaitForSeconds(0.4f);
            tile0.DoAnimation(PuzzleTileAnimation.DEFAULT_SLOW);
            tile1.DoAnimation(PuzzleTileAnimation.DEFAULT_SLOW);

            // After the flight, the z order is set by fixed offsets from lastMoveAreaPosition.z,
            // 1.2 s after the 0.4 s wait.
            tile0.transform.DOMoveZ(lastMoveAreaPosition.z + 1, 0f).SetDelay(1.2f);
            tile1.transform.DOMoveZ(lastMoveAreaPosition.z, 0f).SetDelay(1.2f);
        } else {
            tile0.GetComponent<BoxCollider>().enabled = false;

            tile0.transform.DOMoveX(lastMoveAreaPosition.x, 1.5f).SetEase(Ease.OutQuart).OnComplete(delegate {
                PAIR_MOVING = false;
            });
            tile0.transform.DOMoveY(lastMoveAreaPosition.y, 1.5f).SetEase(Ease.InOutBack);
            tile0.transform.DOMoveZ(lastMoveAreaPosition.z - 2, 1.5f).SetEase(Ease.OutBack);

            tile0.content.DORotate(new Vector3(0, 180, 0), 0.35f).SetEase(Ease.Linear).OnComplete(delegate {
                tile0.content.DORotate(new Vector3(0, 0, 0), 0.35f).SetEase(Ease.Linear);
            });

            tile0.transform.DOScale(Vector3.one * 0.6f, 1.5f);

            yield return new WaitForSeconds(0.4f);
            tile0.DoAnimation(PuzzleTileAnimation.DEFAULT_SLOW);

            tile0.transform.DOMoveZ(lastMoveAreaPosition.z, 0f).SetDelay(1.2f);
        }
    }

    /// <summary>
    /// Returns the bonus earned by this move, then raises the chain. bonus = scoreBonus ×
    /// ceil(scoreBonusTime) / 5. The first move gets 0, then scoreBonus becomes 200 and the time 5.
    /// A move 2.3 s later sees time 2.7, which rounds to 3, so it gets 200 × 3/5 = 120, and
    /// scoreBonus becomes 400.
    /// </summary>
    float GetBonusScore() {
        float bonus = 0;

        bonus = scoreBonus * (Mathf.CeilToInt(scoreBonusTime) / 5f);
        scoreBonus += 200;
        scoreBonusTime = 5;

        return bonus;
    }

    /// <summary>
    /// Turns every LOCKED tile in tileArea with this lockGroup into STANDARD and plays the unlock.
    /// </summary>
    void UnlockLocked(int lockGroup) {
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.type == TileType.LOCKED && ptv.tileData.lockGroup == lockGroup) {
                ptv.tileData.type = TileType.STANDARD;
                ptv.DoAnimation(PuzzleTileAnimation.UNLOCK_TILE);
            }
        }
    }

    /// <summary>
    /// Used by undo of a smash: every STANDARD tile in tileArea with this lockGroup becomes LOCKED
    /// again.
    /// </summary>
    void LockUnlocked(int lockGroup) {
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            if(ptv.tileData.type == TileType.STANDARD && ptv.tileData.lockGroup == lockGroup) {
                ptv.tileData.type = TileType.LOCKED;
                ptv.DoAnimation(PuzzleTileAnimation.LOCK_TILE);
            }
        }
    }

    /// <summary>
    /// Reparenting to tileAreaUndo is what takes the tile out of every later tileArea scan, so it
    /// must happen before the next loop over tileArea.
    /// </summary>
    void AddToUndoList(PuzzleTileView tile0) {
        undoList.Add(tile0);
        tile0.transform.SetParent(tileAreaUndo);
    }

    void AddToUndoList(PuzzleTileView tile0, PuzzleTileView tile1) {
        undoList.Add(tile0);
        undoList.Add(tile1);
        tile0.transform.SetParent(tileAreaUndo);
        tile1.transform.SetParent(tileAreaUndo);
    }

    /// <summary>
    /// Does nothing unless the game is running. FIND levels are won when CheckFindTiles passes.
    /// Otherwise, when no move is found or no tiles remain, zero tiles means a win and anything
    /// else means the no-moves panel, unless a tutorial is waiting for it. The out argument also
    /// refreshes currentSolution for the hint.
    /// </summary>
    void CheckIfComplete() {
        if(GAME_RUNNING == false) { return; }
        if(currentLevel.gameModes == GameMode.FIND && PuzzleOperations.CheckFindTiles(currentLevel)) {
            ShowGameWon();
            return;
        }

        if(PuzzleOperations.CheckIfSolvableSimple(currentLevel, out currentSolution) == false || PuzzleOperations.CountTiles(currentLevel) == 0) {
            if(PuzzleOperations.CountTiles(currentLevel) == 0) {
                Log.Game("Game won");
                ShowGameWon();
            } else {
                Log.Game("Game over");
                if(WAITING_FOR_NO_MOVES == true) {
                    WAITING_FOR_NO_MOVES = false;
                } else {
                    ShowNoMoves();
                }
            }
        }
    }

    #region Tools specific
    /// <summary>
    /// Takes back the latest move, reviving play from the no-moves panel. There are three cases,
    /// chosen by the top of undoList: a run of burned tiles, one FIND tile, or a pair. An empty
    /// list just shakes the button.
    /// </summary>
    public void ToolUndo() {
        if(UI_LOCK || PAIR_MOVING) {
            return;
        }
        if(!GAME_RUNNING) {
            HideNoMoves();
            GAME_RUNNING = true;
        }

        if(undoList.Count < 1) {
            btnUndo.Shake();
            return;
        }
        UI_LOCK = true;
        UNDO_ACTIVE = true;

        AM.i.PlayButtonSound();
        if(hitTile != null)
        hitTile.DoAnimation(PuzzleTileAnimation.DEFAULT);
        hitTile = null;
        previousHitTile = null;

        AM.i.PlaySound(S.TOOL_UNDO);
        // Every burned entry on top is restored at once, snapped to placementPosition. No score is
        // taken back, since DragonDestroy gives none.
        if(undoList[undoList.Count - 1].burned) {
            int added = 0;
            PuzzleTileView ptv;
            do {
                ptv = undoList[undoList.Count - 1];
                ptv.transform.SetParent(tileArea);
                ptv.transform.localScale = classicBlock.localScale;
                ptv.transform.localPosition = ptv.placementPosition;
                ptv.DoAnimation(PuzzleTileAnimation.FIRE_UNDESTROY);
                PuzzleOperations.AddTileAtLocation(currentLevel, ptv.tileData);
                undoList.RemoveAt(undoList.Count - 1);

                added++;
            } while(undoList.Count > 0 && undoList[undoList.Count - 1].burned == true);

            RefreshSelectable();
            if(currentLevel.gameModes != GameMode.FIND) {
                // A zero-length tween after 2.5 s sets the counter and frees UI_LOCK. In FIND mode
                // it tweens to the same value, only to free the lock at that time.
                DOTween.To(() => RemainingTiles, x => RemainingTiles = x, RemainingTiles + added, 0f).SetDelay(2.5f).OnComplete(delegate {
                    UI_LOCK = false;
                    autoCamera.ZoomIn();
                });
            } else {
                DOTween.To(() => RemainingTiles, x => RemainingTiles = x, RemainingTiles, 0f).SetDelay(2.5f).OnComplete(delegate {
                    UI_LOCK = false;
                    autoCamera.ZoomIn();
                });
            }
        } else if(undoList[undoList.Count - 1].tileData.type == TileType.FIND) {
            PuzzleTileView tile = undoList[undoList.Count - 1];
            tile.transform.SetParent(tileArea);
            tile.transform.DOScale(classicBlock.localScale, 0.3f);
            tile.transform.DOLocalMove(tile.placementPosition, 0.5f).OnComplete(delegate {
                UI_LOCK = false;
                autoCamera.ZoomIn();
                tile.GetComponent<BoxCollider>().enabled = true;
            });
            undoList.RemoveAt(undoList.Count - 1);
            PuzzleOperations.AddTileAtLocation(currentLevel, tile.tileData);
            RefreshSelectable();
            RemainingTiles++;
            if(undoList.Count > 0) {
                undoList[undoList.Count - 1].transform.DOScale(Vector3.one * 0.6f, 0.2f).SetDelay(.3f);
            }
            Score -= (int)scoreOverSession[scoreOverSession.Count - 1];
            scoreOverSession.RemoveAt(scoreOverSession.Count - 1);
        } else {
            PuzzleTileView tile0 = undoList[undoList.Count - 1];
            PuzzleTileView tile1 = undoList[undoList.Count - 2];
            if(tile0.tileData.type == TileType.UNLOCKING && tile1.tileData.type == TileType.UNLOCKING) {
                LockUnlocked(tile0.tileData.lockGroup);
                AM.i.PlaySound(S.LOCK_TILE);
            }

            tile0.DoAnimation(PuzzleTileAnimation.DEFAULT);
            tile1.DoAnimation(PuzzleTileAnimation.DEFAULT);

            tile0.transform.SetParent(tileArea);
            tile1.transform.SetParent(tileArea);

            tile0.transform.DOScale(classicBlock.localScale, 0.3f);
            tile1.transform.DOScale(classicBlock.localScale, 0.3f);

            tile0.transform.DOLocalMove(tile0.placementPosition, 0.5f);
            tile1.transform.DOLocalMove(tile1.placementPosition, 0.5f).OnComplete(delegate {
                UI_LOCK = false;
                autoCamera.ZoomIn();
                tile0.GetComponent<BoxCollider>().enabled = true;
                tile1.GetComponent<BoxCollider>().enabled = true;
            });

            undoList.RemoveAt(undoList.Count - 1);
            undoList.RemoveAt(undoList.Count - 1);

            PuzzleOperations.AddTileAtLocation(currentLevel, tile0.tileData);
            PuzzleOperations.AddTileAtLocation(currentLevel, tile1.tileData);
            RefreshSelectable();
            if(currentLevel.gameModes != GameMode.FIND) {
                RemainingTiles += 2;
            }

            // The new top of the box is shown again, skipping burned entries the same way
            // AnimateAndDestroy hides them.
            if(undoList.Count > 0) {
                if(undoList[undoList.Count - 1].burned) {
                    int i = 1;
                    try {
                        while(undoList[undoList.Count - i].burned == true) {
                            i++;
                        }
                        undoList[undoList.Count - i].transform.DOScale(Vector3.one * 0.6f, 0.2f).SetDelay(.3f);
                    } catch {
                        Log.Warning("No more tiles in undo area");
                    }
                } else {
                    undoList[undoList.Count - 1].transform.DOScale(Vector3.one * 0.6f, 0.2f).SetDelay(.3f);
                }
            }
            Score -= (int)scoreOverSession[scoreOverSession.Count - 1];
            scoreOverSession.RemoveAt(scoreOverSession.Count - 1);
        }

        // The tiles put back may cover the move the hint would show, so it is worked out again.
        PuzzleOperations.CheckIfSolvableSimple(currentLevel, out currentSolution);

        // The count goes down after the undo is done. The popup gets the undo message with no
        // buttons and hides after 2 s.
        X.i.undoCount--;
        X.i.SaveTools();
        btnUndo.RefreshCount(X.i.undoCount, true);

        if(TUTORIAL_ACTIVE) {
            btnUndo.HideOnTutorial();
        }
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        txtPopup.text = LocalizationManager.i.GetText("TOOL_UNDO");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        bottomPanel.Show();
        bottomPanel.Hide(2);
    }

    /// <summary>
    /// Locks tools and taps, and revives play if the no-moves panel was up. In a tutorial it
    /// shuffles at once; otherwise the shared popup asks, and Yes or No arrives through
    /// PopupYesClicked or PopupNoClicked.
    /// </summary>
    public void ToolShuffle() {
        if(UI_LOCK) {
            return;
        }
        UI_LOCK = true;
        INPUT_LOCK = true;

        if(!GAME_RUNNING) {
            HideNoMoves();
            GAME_RUNNING = true;
        }

        AM.i.PlayButtonSound();
        if(TUTORIAL_ACTIVE) {
            ShuffleConfirmed();
        } else {
            btnPopupNo.SetActive(true);
            btnPopupYes.SetActive(true);
            btnPopupCancel.SetActive(false);
            txtPopup.text = LocalizationManager.i.GetText("TOOL_SHUFFLE_1");
            txtYes.text = LocalizationManager.i.GetText("YES");
            txtNo.text = LocalizationManager.i.GetText("NO");
            txtCancel.text = LocalizationManager.i.GetText("CANCEL");

            if(!GAME_RUNNING) {
                bottomPanel.Show(0.75f);
            } else {
                bottomPanel.Show();
            }
        }
    }


    /// <summary>
    /// Hides the question, shows the shuffle message after 1 s and hides it after 3.5 s. The end of
    /// that hide frees UI_LOCK and removes its own handler. Taps unlock when enShuffle ends.
    /// </summary>
    public void ShuffleConfirmed() {
        if(!GAME_RUNNING) {
            GAME_RUNNING = true;
        }
        SHUFFLE_ACTIVE = true;
        UI_LOCK = true;

        AM.i.PlayButtonSound();
        bottomPanel.Hide();
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        txtPopup.text = LocalizationManager.i.GetText("TOOL_SHUFFLE_2");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        bottomPanel.Show(1);
        bottomPanel.onHideAnimationEnd = delegate {
            UI_LOCK = false;
            bottomPanel.onHideAnimationEnd = null;
        };

        bottomPanel.Hide(3.5f);
        AM.i.PlaySound(S.TOOL_SHUFFLE);
        StartCoroutine(enShuffle(delegate {
            INPUT_LOCK = false;
        }));

        X.i.shuffleCount--;
        X.i.SaveTools();
        if(TUTORIAL_ACTIVE) {
            btnShuffle.HideOnTutorial();
        }
        btnShuffle.RefreshCount(X.i.shuffleCount, true);
    }

    /// <summary>
    /// Frees both locks and checks again, so a board with no moves brings the no-moves panel back.
    /// </summary>
    public void ShuffleDenied() {
        UI_LOCK = false;
        INPUT_LOCK = false;
        AM.i.PlayButtonSound();
        bottomPanel.Hide();
        CheckIfComplete();
    }

    /// <summary>
    /// Pushes every tile outward from the center and turns it away, then regenerates currentLevel.
    /// After 0.35 s it reloads each view's data by position, redraws its face and turns it back
    /// into its slot. A tile at column 20 with minColumn 10 and width 30 gets finalX = -5 and moves
    /// -1 in x.
    /// </summary>
    private IEnumerator enShuffle(Action onComplete = null) {
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            Transform t = tileArea.transform.GetChild(i);
            PuzzleTileView v = t.GetComponent<PuzzleTileView>();
            float finalY = v.tileData.row - currentLevel.pattern.minRow - realPuzzleDimensions.y / 2;
            float finalX = v.tileData.column - currentLevel.pattern.minColumn - realPuzzleDimensions.x / 2;

            Sequence seq = DOTween.Sequence();
            seq.Append(t.DOLocalMove(t.localPosition + new Vector3(finalX * 0.2f, (finalY * -0.2f - 0.25f), -1 * v.tileData.layer * 0.55f), 0.3f));
            seq.Join(t.DOLocalRotate(new Vector3(0, t.localEulerAngles.y - 180, 0), 0.2f).SetDelay(0.1f));
            seq.Play();
        }
        currentSolution = PuzzleOperations.GenerateSolvablePuzzle(currentLevel, true);
        yield return new WaitForSeconds(0.35f);
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            Transform t = tileArea.transform.GetChild(i);
            PuzzleTileView v = t.GetComponent<PuzzleTileView>();

            // The view's tileData is replaced by what currentLevel now holds at the same row,
            // column and layer.
            PuzzleTile tileData = PuzzleOperations.GetTileDataAtLocation(currentLevel, v.tileData.row, v.tileData.column, v.tileData.layer);
            v.tileData = tileData;

            if(v.tileData.type == TileType.IMMOBILE) {
                v.symbolSprite.enabled = false;
            } else if(v.tileData.type == TileType.FIND) {
                v.symbolSprite.enabled = true;
                v.symbolSprite.sprite = X.i.classicTileset ? sprFind : sprSkFind;
            } else if(v.tileData.type == TileType.UNLOCKING) {
                v.symbolSprite.enabled = false;
            } else {
                v.symbolSprite.enabled = true;
                v.symbolSprite.sprite = GetSpriteForTileValue(tileData.tileValue);
            }
            Sequence seq = DOTween.Sequence();
            seq.Append(t.DOLocalRotate(new Vector3(0, t.localEulerAngles.y + 180, 0), 0.2f));
            seq.Join(t.DOLocalMove(v.placementPosition, 0.3f).SetDelay(0.1f));
            // UI_LOCK is freed as each tile lands, which can come before the popup's own hide
            // frees it.
            seq.Play().OnComplete(delegate {
                UI_LOCK = false;
            });
        }

        SHUFFLE_ACTIVE = false;

        if(onComplete != null) {
            onComplete();
        }
    }

    /// <summary>
    /// Highlights the move in currentSolution, one tile or the first two entries, and blocks
    /// another hint for 5 s. With no solution it logs and does nothing, spending no count.
    /// </summary>
    public void ToolHint() {
        if(UI_LOCK || HINT_ACTIVE) {
            return;
        }

        AM.i.PlayButtonSound();
        HINT_ACTIVE = true;
        if(currentSolution == null) {
            Log.Error("Current solution is fucked up");
            HINT_ACTIVE = false;
            return;
        }
        Log.Var("Current solution: " + currentSolution.Count);
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView v = tileArea.transform.GetChild(i).GetComponent<PuzzleTileView>();
            if(currentSolution.Count == 1) {
                if(v.tileData.column == currentSolution[0].column && v.tileData.row == currentSolution[0].row && v.tileData.layer == currentSolution[0].layer) {
                    v.DoAnimation(PuzzleTileAnimation.SOLUTION_HIGHLIGHT, hintHighlightAnimation);
                }
            } else {
                if(v.tileData.column == currentSolution[0].column && v.tileData.row == currentSolution[0].row && v.tileData.layer == currentSolution[0].layer) {
                    v.DoAnimation(PuzzleTileAnimation.SOLUTION_HIGHLIGHT, hintHighlightAnimation);
                } else if(v.tileData.column == currentSolution[1].column && v.tileData.row == currentSolution[1].row && v.tileData.layer == currentSolution[1].layer) {
                    v.DoAnimation(PuzzleTileAnimation.SOLUTION_HIGHLIGHT, hintHighlightAnimation);
                }
            }
        }

        StartCoroutine(EnableHintAfterSeconds(5f));  //Hint Active unlocked after 5 seconds (lock tool while hint animation playing) 
        X.i.hintCount--;
        X.i.SaveTools();
        btnHint.RefreshCount(X.i.hintCount, true);
        if(TUTORIAL_ACTIVE) {
            btnHint.HideOnTutorial();
        }

        AM.i.PlaySound(S.TOOL_HINT);
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        txtPopup.text = LocalizationManager.i.GetText("TOOL_HINT");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        bottomPanel.Show();
        bottomPanel.Hide(2);
    }

    IEnumerator EnableHintAfterSeconds(float sec = 5) {
        yield return new WaitForSeconds(sec);
        HINT_ACTIVE = false;
    }

    /// <summary>
    /// Arms the dragon and shows its message with Cancel. UI_LOCK stays set until DragonDestroy
    /// finishes or DragonCancelled runs. During Tutorial3 it also clears DRAGON_WAITING, unlocks
    /// taps and hides Cancel.
    /// </summary>
    public void ToolDragonBreath() {
        if(UI_LOCK) {
            return;
        }
        UI_LOCK = true;

        if(!GAME_RUNNING) {
            HideNoMoves();
            GAME_RUNNING = true;
        }

        AM.i.PlayButtonSound();
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(true);
        if(DRAGON_WAITING == true) {
            DRAGON_WAITING = false;
            INPUT_LOCK = false;
            btnPopupCancel.SetActive(false);
            btnDragon.HideOnTutorial();
        }
        txtPopup.text = LocalizationManager.i.GetText("TOOL_DRAGON");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");

        if(!GAME_RUNNING) {
            bottomPanel.Show(0.75f);
        } else {
            bottomPanel.Show();
        }
        _dragonBreath = true;
    }

    /// <summary>
    /// Disarms, frees UI_LOCK and checks again, so the no-moves panel returns if the board is
    /// stuck.
    /// </summary>
    public void DragonCancelled() {
        _dragonBreath = false;
        bottomPanel.Hide();
        AM.i.PlayButtonSound();
        UI_LOCK = false;
        CheckIfComplete();
    }

    /// <summary>
    /// Burns every tile in tileArea whose value matches: "B3" burns every B3, and any "S…" or "F…"
    /// burns every season or flower. The count is spent here, not when the dragon is armed. Each
    /// burned tile waits a frame, then leaves tileArea through AddToUndoList, so the next child
    /// shifts into slot i and i is stepped back. No score is added.
    /// </summary>
    public IEnumerator DragonDestroy(string tileValue) {
        X.i.dragonCount--;
        X.i.SaveTools();
        btnDragon.RefreshCount(X.i.dragonCount, true);

        bottomPanel.Hide(0.5f);

        INPUT_LOCK = true;
        _dragonBreath = false;
        DRAGON_ACTIVE = true;
        hitTile = null;
        previousHitTile = null;

        int count = 0;

        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView ptv = tileArea.transform.GetChild(i).GetComponent<PuzzleTileView>();
            if(tileValue.StartsWith("S")) {
                if(ptv.tileData.tileValue.StartsWith("S")) {
                    ptv.DoAnimation(PuzzleTileAnimation.FIRE_DESTROY);
                    yield return new WaitForEndOfFrame();
                    AddToUndoList(ptv);
                    PuzzleOperations.RemoveTileAtLocation(currentLevel, ptv.tileData.row, ptv.tileData.column, ptv.tileData.layer);
                    count++;
                    i--;
                }
            } else if(tileValue.StartsWith("F")) {
                if(ptv.tileData.tileValue.StartsWith("F")) {
                    ptv.DoAnimation(PuzzleTileAnimation.FIRE_DESTROY);
                    yield return new WaitForEndOfFrame();
                    AddToUndoList(ptv);
                    PuzzleOperations.RemoveTileAtLocation(currentLevel, ptv.tileData.row, ptv.tileData.column, ptv.tileData.layer);
                    count++;
                    i--;
                }
            } else if(ptv.tileData.tileValue.Equals(tileValue)) {
                ptv.DoAnimation(PuzzleTileAnimation.FIRE_DESTROY);
                yield return new WaitForEndOfFrame();
                AddToUndoList(ptv);
                PuzzleOperations.RemoveTileAtLocation(currentLevel, ptv.tileData.row, ptv.tileData.column, ptv.tileData.layer);
                count++;
                i--;
            }
        }
        RefreshSelectable();
        yield return new WaitForSeconds(0.4f);
        // The counter is lowered 0.4 s after the last burn; FIND mode leaves it as it is.
        if(currentLevel.gameModes != GameMode.FIND) {
            RemainingTiles -= count;
        }

        INPUT_LOCK = false;
        UI_LOCK = false;
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        CheckIfComplete();
    }

    /// <summary>
    /// Works only while the game is running. It spends the count at once and hands the clock rewind
    /// to enToolSmokeBomb.
    /// </summary>
    public void ToolSmokeBomb() {
        if(UI_LOCK || !GAME_RUNNING) {
            return;
        }
        INPUT_LOCK = true;
        UI_LOCK = true;

        AM.i.PlayButtonSound();
        X.i.smokeCount--;
        X.i.SaveTools();
        btnSmoke.RefreshCount(X.i.smokeCount, true);
        if(TUTORIAL_ACTIVE) {
            btnSmoke.HideOnTutorial();
        }

        AM.i.PlaySound(S.TOOL_SMOKE);
        StartCoroutine(enToolSmokeBomb());
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        txtPopup.text = LocalizationManager.i.GetText("TOOL_SMOKE");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        bottomPanel.Show();
        bottomPanel.Hide(2);
    }

    /// <summary>
    /// Rewinds the clock by X.i.smokeSeconds of play at 25 times real time, stopping at zero. With
    /// smokeSeconds 30 at 50 s played, the clock falls to 20 in 1.2 s. GAME_RUNNING is off
    /// meanwhile, so Update adds no time, and the bar flashes green for the same span.
    /// </summary>
    private IEnumerator enToolSmokeBomb() {
        float t = 0;
        float speedOfSmoke = 25;

        GAME_RUNNING = false;
        SMOKE_ACTIVE = true;

        if(timeFromStart < X.i.smokeSeconds) {
            DOTween.To(() => progTime.sprProgress.color, x => progTime.sprProgress.color = x, new Color(102f / 255f, 1f, 102f / 255f), timeFromStart / speedOfSmoke).SetEase(Ease.InOutFlash, 8, 1).OnComplete(delegate {
                progTime.sprProgress.color = Color.white;
            });
        } else {
            DOTween.To(() => progTime.sprProgress.color, x => progTime.sprProgress.color = x, new Color(102f / 255f, 1f, 102f / 255f), X.i.smokeSeconds / speedOfSmoke).SetEase(Ease.InOutFlash, 8, 1).OnComplete(delegate {
                progTime.sprProgress.color = Color.white;
            });
        }

        while(t < X.i.smokeSeconds) {
            timeFromStart -= (Time.deltaTime * speedOfSmoke);

            if(timeFromStart < 0) {
                timeFromStart = 0;
            }

            progTime.SetTimeProgress(timeFromStart);

            // Rounds up while counting down, so the label drops one second at a time, as the floor
            // did when counting up.
            double currSeconds = System.Math.Ceiling(timeFromStart);
            if(currSeconds < timeFromStartSeconds) {
                timeFromStartSeconds = (int)System.Math.Ceiling(timeFromStart);
                txtTime.text = (timeFromStartSeconds / 60).ToString("00") + ":" + (timeFromStartSeconds % 60).ToString("00");
            }

            if(timeFromStart == 0) {
                break;
            }

            t += Time.deltaTime * speedOfSmoke;
            yield return new WaitForEndOfFrame();
        }

        GAME_RUNNING = true;
        INPUT_LOCK = false;
        UI_LOCK = false;
    }

    /// <summary>
    /// Greys every tile that isn't selectable, except IMMOBILE ones, and keeps RefreshSelectable
    /// repainting while LUCK_ACTIVE is set. FillTools ends it with UnLuck after X.i.luckDuration
    /// plus 0.5 running seconds. In a tutorial the popup message isn't shown.
    /// </summary>
    public void ToolLuckyCharm() {
        if(UI_LOCK || LUCK_ACTIVE) {
            return;
        }

        AM.i.PlayButtonSound();
        LUCK_ACTIVE = true;
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView v = tileArea.transform.GetChild(i).GetComponent<PuzzleTileView>();
            if(!v.selectable && v.tileData.type != TileType.IMMOBILE) {
                v.DoAnimation(PuzzleTileAnimation.GREY);
            }
        }
        StartCoroutine(FillTools(X.i.luckDuration, 1, delegate {
            UnLuck();
        }));

        X.i.luckCount--;
        X.i.SaveTools();
        btnLuck.RefreshCount(X.i.luckCount, true);
        if(TUTORIAL_ACTIVE) {
            btnLuck.HideOnTutorial();
        }

        AM.i.PlaySound(S.TOOL_LUCK);
        btnPopupNo.SetActive(false);
        btnPopupYes.SetActive(false);
        btnPopupCancel.SetActive(false);
        txtPopup.text = LocalizationManager.i.GetText("TOOL_CHARM");
        txtYes.text = LocalizationManager.i.GetText("YES");
        txtNo.text = LocalizationManager.i.GetText("NO");
        txtCancel.text = LocalizationManager.i.GetText("CANCEL");
        if(!TUTORIAL_ACTIVE) {
            bottomPanel.Show();
            bottomPanel.Hide(5);
        }
    }

    /// <summary>
    /// Resets every tile in tileArea to DEFAULT, including tiles that were never grey.
    /// </summary>
    public void UnLuck() {
        for(int i = 0; i < tileArea.transform.childCount; i++) {
            PuzzleTileView v = tileArea.transform.GetChild(i).GetComponent<PuzzleTileView>();
            v.DoAnimation(PuzzleTileAnimation.DEFAULT);
        }

        LUCK_ACTIVE = false;
    }
    #endregion
    #endregion

    /// <summary>
    /// Reloads the game scene through SceneManager directly, not through SceneChange.i.
    /// </summary>
    public void DirtyRestart() {
        SceneManager.LoadScene(SceneEnum.GAME);
    }
}
