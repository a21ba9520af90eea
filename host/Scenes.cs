/*
 * Builds each scene in code when the scene manager loads it. Register ties scene indices 0, 1 and
 * 2 to the three builder methods. Each builder creates GameObjects, attaches the project's
 * components and fills the fields their scripts read. A few helpers share the work: Obj makes a
 * named object at a local position under an optional parent, Add puts one component on such an
 * object, Named and Sprites make assets that carry just a name, and Pulse gives the shared curve.
 * The game scene's panels start inactive at their hidden positions, and its tile templates start
 * inactive below the view.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The editor's part: lays out each scene in code, with the project's components, their inspector
/// fields set, and placeholder sprites, clips, textures and materials that carry only a name.
/// </summary>
public static class Scenes {
    /// <summary>
    /// The template uses this one size for its collider and for its body, so the box a tap ray hits
    /// matches the body's size: 1 wide, 1.3 high and 0.5 deep.
    /// </summary>
    static readonly Vector3 tileSize = new Vector3(1f, 1.3f, 0.5f);
    /// <summary>
    /// The game camera's whole view and more, deep enough to reach from just before the camera to
    /// behind the board, so a ray through a panel stops on it before any tile.
    /// </summary>
    static readonly Vector3 viewSize = new Vector3(20f, 12f, 12f);

    /// <summary>
    /// These indices are the ones LoadScene takes. Program.Boot loads index 0, so the loading scene
    /// is always built first.
    /// </summary>
    public static void Register() {
        SceneManager.Register(0, "Loading", BuildLoading);
        SceneManager.Register(1, "Menu", BuildMenu);
        SceneManager.Register(2, "Game", BuildGame);
    }

    /// <summary>
    /// The loading screen with the objects that live on: X, AM and SceneChange.
    /// </summary>
    static void BuildLoading() {
        // X is made here, on the loading screen, and keeps its starting settings. These are sound
        // and music on, a 1920 x 1080 screen size, two durations, and one count for each of the
        // six tools that BuildGame puts on the right panel.
        X x = Add<X>("X");
        x.sounds = true;
        x.music = true;
        x.luckDuration = 15;
        x.smokeSeconds = 30;
        x.screenWidth = 1920;
        x.screenHeight = 1080;
        x.undoCount = 3;
        x.shuffleCount = 2;
        x.hintCount = 3;
        x.dragonCount = 1;
        x.smokeCount = 1;
        x.luckCount = 1;

        // AM gets three separate AudioSources, two for music and one for sounds, so a sound can
        // play while music plays.
        AM am = Add<AM>("AM");
        am.musicSource1 = am.gameObject.AddComponent<AudioSource>();
        am.musicSource2 = am.gameObject.AddComponent<AudioSource>();
        am.soundSource = am.gameObject.AddComponent<AudioSource>();
        am.musicMenu = Named<AudioClip>("menu");
        am.music1 = Named<AudioClip>("game1");
        am.music2 = Named<AudioClip>("game2");
        am.musicResult = Named<AudioClip>("result");
        am.buttonSound = Named<AudioClip>("button");
        // One clip for each name in S, lowercased and in declaration order. For example, S.LOCKED
        // gets a clip named "locked", so the array lines up with the enum.
        am.sounds = Enum.GetNames(typeof(S)).Select(n => Named<AudioClip>(n.ToLower())).ToArray();

        SceneChange change = Add<SceneChange>("SceneChange");
        change.ps = Add<ParticleSystem>("Particles", change.transform);
        change.sprOverlay = Add<tk2dSprite>("Overlay", change.transform);
        // The overlay starts fully transparent (alpha 0), so the first screen is not covered.
        change.sprOverlay.color = new Color(0, 0, 0, 0);

        FirstSceneLoading loading = Add<FirstSceneLoading>("Loading");
        loading.progressBar = Add<tk2dSlicedSprite>("ProgressBar", loading.transform);
        loading.progressBar2 = Add<tk2dSlicedSprite>("ProgressBarGlow", loading.transform);
    }

    /// <summary>
    /// The level map: a scrolling camera over two background layers, a static camera for the
    /// tutorial pointer, and the first three levels along the way.
    /// </summary>
    static void BuildMenu() {
        // The tag lets Camera.main find the map camera. An orthographic size of 5.4 makes the view
        // 10.8 units tall.
        Camera map = Add<Camera>("MapCamera");
        map.orthographic = true;
        map.orthographicSize = 5.4f;
        map.gameObject.tag = "MainCamera";
        // The static camera sits at z -10 and does not scroll with the map, so the tutorial
        // pointer it shows stays in place on screen.
        Camera fixedCamera = Add<Camera>("StaticCamera", null, new Vector3(0, 0, -10));
        fixedCamera.orthographic = true;
        fixedCamera.orthographicSize = 5.4f;

        ParallaxScrolling parallax = Add<ParallaxScrolling>("Parallax");
        parallax.cam = map.transform;
        // The two background layers sit at depths 20 and 40, under the Parallax object's control,
        // which follows the map camera.
        parallax.secondLayer = Obj("SecondLayer", null, new Vector3(0, 0, 20)).transform;
        parallax.thirdLayer = Obj("ThirdLayer", null, new Vector3(0, 0, 40)).transform;
        parallax.curve = Pulse();

        Transform level = Obj("Map").transform;
        TutorialMenu tutorial = Add<TutorialMenu>("Tutorial");
        tutorial._camMoving = map;
        tutorial._camStatic = fixedCamera;
        tutorial.sprCircle = Add<tk2dSprite>("Circle", tutorial.transform);
        tutorial.circle = tutorial.sprCircle.transform;
        // Four ring sprites are children of the circle, and the arrow sits 1.5 units to its right,
        // so all of them move with the circle.
        tutorial.sprAroundCircle = Enumerable.Range(0, 4).Select(i => Add<tk2dSprite>("Ring" + i, tutorial.circle)).ToArray();
        tutorial.arrow = Obj("Arrow", tutorial.circle, new Vector3(1.5f, 0, 0)).transform;
        tutorial.panel = Obj("Panel", tutorial.transform).transform;
        tutorial.txtPanel = Add<TextMeshPro>("txtPanel", tutorial.panel);
        tutorial.arrowCurve = Pulse();
        tutorial.firstLevel = Obj("Level1", level, new Vector3(-6, -2, 10)).transform;
        tutorial.secondLevel = Obj("Level2", level, new Vector3(-3, 1, 10)).transform;
        tutorial.thirdLevel = Obj("Level3", level, new Vector3(0, -1, 10)).transform;

        // The selector starts at Level1's x and y (-6, -2), one unit nearer in z, so it is drawn
        // over the first level. It is scaled to 0.85.
        SelectorBounce selector = Add<SelectorBounce>("LevelSelector", level, new Vector3(-6, -2, 9));
        selector.selector = selector.transform;
        selector.transform.localScale = Vector3.one * 0.85f;
        selector.bounceCurve = Pulse();

        // The tk2dCamera goes on the static camera, the one the CameraFixer adjusts.
        Add<CameraFixer>("CameraFixer").cam = fixedCamera.gameObject.AddComponent<tk2dCamera>();
        Add<MenuManager>("Managers").tutorial = tutorial;
    }

    /// <summary>
    /// The game: cameras, the board with its zoom area and tile templates, the top, right,
    /// bottom and tutorial panels, and the pause, won and no-moves panels.
    /// </summary>
    static void BuildGame() {
        Transform cameras = Obj("Cameras").transform;
        // Both cameras sit at z -10 with orthographic size 5, so each sees 10 units of height,
        // from y -5 to 5.
        Camera gameCamera = Add<Camera>("GameCamera", cameras, new Vector3(0, 0, -10));
        Camera uiCamera = Add<Camera>("UICamera", cameras, new Vector3(0, 0, -10));
        gameCamera.orthographic = uiCamera.orthographic = true;
        gameCamera.orthographicSize = uiCamera.orthographicSize = 5;

        GameManager gm = Add<GameManager>("GameManager");
        gm.fileHandler = gm.gameObject.AddComponent<PuzzleLevelFileHandler>();
        gm.gameCamera = gameCamera.gameObject.AddComponent<tk2dCamera>();
        gm.uiCamera = uiCamera.gameObject.AddComponent<tk2dCamera>();
        // TileArea is a child of AutoZoomArea, so when AutoZoomCamera scales and moves the zoom
        // area, the tiles move with it. Program.BoardTiles reads TileArea's direct children, so
        // board tiles must be placed there.
        gm.autoZoomArea = Obj("AutoZoomArea").transform;
        gm.tileArea = Obj("TileArea", gm.autoZoomArea).transform;
        gm.tileAreaUndo = Obj("TileAreaUndo").transform;
        gm.autoCamera = gameCamera.gameObject.AddComponent<AutoZoomCamera>();
        gm.autoCamera.zoomArea = gm.autoZoomArea;
        gm.autoCamera.tileArea = gm.tileArea;
        // There are two inactive templates, one classic and one slovak, each with a material of
        // the same name.
        gm.classicBlock = Block("classicBlock");
        gm.slovakBlock = Block("slovakBlock");

        // Sprites numbers from 1. For example, ("B", 9) gives B1 to B9. The set prefixed with sk
        // repeats the same counts: 9, 9, 9, 4, 3, 4 and 4.
        gm.symbolsBamboo = Sprites("B", 9);
        gm.symbolsCharacters = Sprites("H", 9);
        gm.symbolsCoins = Sprites("C", 9);
        gm.symbolsWinds = Sprites("W", 4);
        gm.symbolsDragons = Sprites("D", 3);
        gm.symbolsFlowers = Sprites("F", 4);
        gm.symbolsSeasons = Sprites("S", 4);
        gm.sprFind = Named<Sprite>("find");
        gm.texImmobile = Named<Texture2D>("immobile");
        gm.symbolsSkBamboo = Sprites("skB", 9);
        gm.symbolsSkCharacters = Sprites("skH", 9);
        gm.symbolsSkCoins = Sprites("skC", 9);
        gm.symbolsSkWinds = Sprites("skW", 4);
        gm.symbolsSkDragons = Sprites("skD", 3);
        gm.symbolsSkFlowers = Sprites("skF", 4);
        gm.symbolsSkSeasons = Sprites("skS", 4);
        gm.sprSkFind = Named<Sprite>("skFind");
        gm.texSkImmobile = Named<Texture2D>("skImmobile");
        gm.sprNozniceLeft = Sprites("scissorsLeft", 6);
        gm.sprNozniceRight = Sprites("scissorsRight", 6);

        gm.hintHighlightAnimation = Pulse();
        // The curve rises to 1 at a quarter of the cycle, falls to -1 at three quarters and ends
        // at 0, giving one swing each way.
        gm.unselectableRotationAnimation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(0.75f, -1), new Keyframe(1, 0));
        gm.unselectableScaleAnimation = Pulse();

        gm.psUnlock = Add<ParticleSystem>("UnlockParticles");
        gm.psUnlock.gameObject.AddComponent<ParticleSystemRenderer>();
        gm.matUnlockClassic = Named<Material>("unlockClassic");
        gm.matUnlockSlovak = Named<Material>("unlockSlovak");
        // The game area sits at z 10, deeper than the board. The last-move sprite sits at the
        // bottom left.
        gm.sprGameArea = Add<tk2dSprite>("GameArea", null, new Vector3(0, 0, 10));
        gm.sprLastMove = Add<tk2dSprite>("LastMove", null, new Vector3(-7.6f, -3.8f, 0));

        // The top panel shows at y 4.5 and hides at y 6.5, above the camera's top edge at y 5.
        gm.topPanelAnim = Panel("TopPanel", new Vector3(0, 4.5f, 0), new Vector3(0, 6.5f, 0));
        Transform top = gm.topPanelAnim.transform;
        gm.progTime = Add<ProgressBarTk2d>("TimeBar", top);
        gm.progTime.sprProgress = Add<tk2dSlicedSprite>("Progress", gm.progTime.transform);
        gm.progTime.sprMedals = new[] { "Gold", "Silver", "Bronze" }.Select(n => Add<tk2dSprite>(n, gm.progTime.transform)).ToArray();
        gm.sprPanelPictogram = Add<tk2dSprite>("Pictogram", top, new Vector3(-7, 0, 0));
        gm.txtRemainingTiles = Text("txtRemainingTiles", top, new Vector3(-6, 0, 0));
        gm.txtTime = Text("txtTime", top, new Vector3(3, 0, 0));
        gm.txtScoreTitle = Text("txtScoreTitle", top, new Vector3(5, 0, 0));
        gm.txtScore = Text("txtScore", top, new Vector3(6.5f, 0, 0));
        // Every child made so far on the top panel starts inactive: the time bar, the pictogram
        // and the four texts.
        for(int i = 0; i < top.childCount; i++) {
            top.GetChild(i).gameObject.SetActive(false);
        }

        gm.rightPanelAnim = Panel("RightPanel", new Vector3(8.2f, 0, 0), new Vector3(10.5f, 0, 0));
        Transform right = gm.rightPanelAnim.transform;
        // Slot n places the button at y 3.5 - 1.4n: slot 0 at 3.5, slot 5 at -3.5. The method name
        // is a string called on the GameManager's object, so it must match a GameManager method
        // exactly.
        gm.btnUndo = Tool("btnUndo", right, gm, "ToolUndo", 0);
        gm.btnShuffle = Tool("btnShuffle", right, gm, "ToolShuffle", 1);
        gm.btnHint = Tool("btnHint", right, gm, "ToolHint", 2);
        gm.btnDragon = Tool("btnDragon", right, gm, "ToolDragonBreath", 3);
        gm.btnSmoke = Tool("btnSmoke", right, gm, "ToolSmokeBomb", 4);
        gm.btnLuck = Tool("btnLuck", right, gm, "ToolLuckyCharm", 5);

        gm.bottomPanel = Panel("BottomPanel", new Vector3(0, -4.2f, 0), new Vector3(0, -6.5f, 0));
        Transform bottom = gm.bottomPanel.transform;
        gm.txtPopup = Text("txtPopup", bottom, Vector3.zero);
        // No and Cancel share x 6, so they occupy the same place.
        gm.btnPopupYes = Obj("btnPopupYes", bottom, new Vector3(4, 0, 0));
        gm.btnPopupNo = Obj("btnPopupNo", bottom, new Vector3(6, 0, 0));
        gm.btnPopupCancel = Obj("btnPopupCancel", bottom, new Vector3(6, 0, 0));
        gm.txtYes = Text("txtYes", gm.btnPopupYes.transform, Vector3.zero);
        gm.txtNo = Text("txtNo", gm.btnPopupNo.transform, Vector3.zero);
        gm.txtCancel = Text("txtCancel", gm.btnPopupCancel.transform, Vector3.zero);

        // At z -1 the tutorial panel sits nearer the camera than objects at z 0.
        gm.tutorialPanel = Panel("TutorialPanel", new Vector3(0, -3.5f, -1), new Vector3(0, -7, -1));
        gm.txtTutorial = Text("txtTutorial", gm.tutorialPanel.transform, Vector3.zero);

        gm.pause = Add<PausePanel>("PausePanel");
        // Panel(GameObject) adds the full-view collider and the drop-in animation, and it leaves
        // the panel hidden and inactive.
        gm.pause.anim = Panel(gm.pause.gameObject);
        gm.pause.txtTitle = Text("txtTitle", gm.pause.transform, new Vector3(0, 2, 0));
        gm.pause.txtTime = Text("txtTime", gm.pause.transform, new Vector3(0, 1, 0));
        gm.pause.sprStars = Stars(gm.pause.transform);
        gm.pause.sprFind = Add<tk2dSprite>("Find", gm.pause.transform);
        gm.pause.sprSound = Add<tk2dSprite>("Sound", gm.pause.transform, new Vector3(-1, -2, 0));
        gm.pause.sprMusic = Add<tk2dSprite>("Music", gm.pause.transform, new Vector3(1, -2, 0));

        gm.gameWon = Add<WonPanel>("WonPanel");
        gm.gameWon.gameManager = gm;
        gm.gameWon.anim = Panel(gm.gameWon.gameObject);
        gm.gameWon.txtTitle = Text("txtTitle", gm.gameWon.transform, new Vector3(0, 2, 0));
        gm.gameWon.txtScore = Text("txtScore", gm.gameWon.transform, new Vector3(0, 1, 0));
        gm.gameWon.txtTime = Text("txtTime", gm.gameWon.transform, Vector3.zero);
        gm.gameWon.sprStars = Stars(gm.gameWon.transform);
        // The rate panel sits one unit in front of the won panel and starts inactive.
        gm.gameWon.ratePanel = Obj("RatePanel", gm.gameWon.transform, new Vector3(0, 0, -1));
        gm.gameWon.txtRate = Text("txtRate", gm.gameWon.ratePanel.transform, Vector3.zero);
        gm.gameWon.ratePanel.SetActive(false);
        gm.gameWon.storeUrl = "market://details?id=com.example.tilepuzzle";

        gm.noMoves = Add<NoMovesPanel>("NoMovesPanel");
        gm.noMoves.anim = Panel(gm.noMoves.gameObject);
        gm.noMoves.txtTitle = Text("txtTitle", gm.noMoves.transform, new Vector3(0, 2, 0));

        // The overlay sits at z -2 with a full-view collider and starts inactive. When it is
        // turned on, a ray through it stops on it before reaching the board.
        gm.fullOverlay = Add<tk2dSprite>("FullOverlay", null, new Vector3(0, 0, -2));
        gm.fullOverlay.gameObject.AddComponent<BoxCollider>().size = viewSize;
        gm.fullOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// A tile template: the collider on the root, the body, symbol, lock and scissors under
    /// content. It stays inactive; the board gets copies.
    /// </summary>
    static Transform Block(string name) {
        // The template sits at y -20, far below the view, and is deactivated at the end of this
        // method. Active copies are what get tapped.
        PuzzleTileView tile = Add<PuzzleTileView>(name, null, new Vector3(0, -20, 0));
        tile.gameObject.AddComponent<BoxCollider>().size = tileSize;
        tile.content = Obj("content", tile.transform).transform;
        tile.body = Add<MeshRenderer>("body", tile.content);
        tile.body.size = tileSize;
        tile.body.material = Named<Material>(name);
        tile.symbolSprite = Add<SpriteRenderer>("symbol", tile.content);
        tile.lockSprite = Add<SpriteRenderer>("lock", tile.content);
        tile.nozniceLeft = Add<SpriteRenderer>("scissorsLeft", tile.content);
        tile.nozniceRight = Add<SpriteRenderer>("scissorsRight", tile.content);
        // Only the body and the symbol start enabled. The lock and the two scissors are hidden
        // until something enables them.
        tile.lockSprite.enabled = tile.nozniceLeft.enabled = tile.nozniceRight.enabled = false;
        tile.gameObject.SetActive(false);
        return tile.transform;
    }

    static ToolButtonTk2d Tool(string name, Transform parent, GameManager target, string method, int slot) {
        ToolButtonTk2d button = Add<ToolButtonTk2d>(name, parent, new Vector3(0, 3.5f - slot * 1.4f, 0));
        button.target = target.gameObject;
        button.method = method;
        button.sprIcon = Add<tk2dSprite>("icon", button.transform);
        button.txtCount = Text(name + "Count", button.transform, new Vector3(0.4f, -0.4f, 0));
        button.tutorialPosition = new Vector3(-4, -3.5f, 0);
        button.noMovesPosition = new Vector3(-10, -1, 0);
        return button;
    }

    static SimpleAnimationPositionTk2d Panel(string name, Vector3 shown, Vector3 hidden) {
        // The panel is created at its hidden position, so it starts off screen. The shown position
        // is only stored for the animation.
        SimpleAnimationPositionTk2d panel = Add<SimpleAnimationPositionTk2d>(name, null, hidden);
        panel.shownPosition = shown;
        panel.hiddenPosition = hidden;
        panel.gameObject.SetActive(false);
        return panel;
    }

    /// <summary>
    /// A full-screen panel that drops in from above; it covers the board from taps.
    /// </summary>
    static SimpleAnimationPositionTk2d Panel(GameObject panel) {
        panel.AddComponent<BoxCollider>().size = viewSize;
        SimpleAnimationPositionTk2d anim = panel.AddComponent<SimpleAnimationPositionTk2d>();
        anim.shownPosition = new Vector3(0, 0, -3);
        // The chained assignment sets both the hidden position and the panel's current position to
        // (0, 11, -3), above the view.
        anim.hiddenPosition = panel.transform.localPosition = new Vector3(0, 11, -3);
        panel.SetActive(false);
        return anim;
    }

    static tk2dSprite[] Stars(Transform parent) {
        return Enumerable.Range(0, 3).Select(i => Add<tk2dSprite>("Star" + i, parent, new Vector3(i - 1, -1, 0))).ToArray();
    }

    static GameObject Obj(string name, Transform parent = null, Vector3 position = default(Vector3)) {
        GameObject go = new GameObject(name);
        if(parent != null) {
            // Passing false keeps the local values, so the position below is relative to the
            // parent. Without a parent it is a world position.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = position;
        return go;
    }

    static T Add<T>(string name, Transform parent = null, Vector3 position = default(Vector3)) where T : Component {
        return Obj(name, parent, position).AddComponent<T>();
    }

    static TextMeshPro Text(string name, Transform parent, Vector3 position) {
        return Add<TextMeshPro>(name, parent, position);
    }

    /// <summary>
    /// The new() constraint needs a parameterless constructor. The asset has nothing set but its
    /// name.
    /// </summary>
    static T Named<T>(string name) where T : UnityEngine.Object, new() {
        return new T { name = name };
    }

    static Sprite[] Sprites(string prefix, int count) {
        return Enumerable.Range(1, count).Select(i => Named<Sprite>(prefix + i)).ToArray();
    }

    /// <summary>
    /// Up and back down over one cycle, the shape of the pulses and loops.
    /// </summary>
    static AnimationCurve Pulse() {
        // The curve has its peak of 1 at the middle of the cycle and is 0 at both ends, so each
        // loop starts and ends at rest.
        return new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
    }
}
