/*
 * Keeps app-wide state in one instance that survives scene loads: settings, tutorial flags, tool
 * counts, rate-us counters and the level save. Awake sets the frame rate and touch input and picks
 * the localization language. For each group of player preferences, it loads the group or, when the
 * group's marker key is absent, writes the defaults, and it also counts the session. Start loads
 * the level saves and pads them to the number of puzzle assets, and SaveLevel and LoadLevel then
 * index that list by level ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class X : MonoBehaviour{
	public static X i;
	[Header("Other attributes")]
	public bool TUTORIAL;
	public bool firstTutorialMenu = false;
	public bool firstTutorial = false;
	public bool secondTutorialMenu = false;
	public bool secondTutorial = false;
	public bool thirdTutorialMenu = false;
	public bool thirdTutorial = false;
	public bool fourthTutorial = false;
	public bool fifthTutorial = false;
	public bool sixthTutorial = false;
	public bool seventhTutorial = false;

	[Header("Camera")]
	public Camera gameCamera;
	public float cameraHeight;
	public float cameraWidth;
	[Header("Coins")]
	public int 	coins                       = 0;

	[Header("Tools")]
	public int 	undoCount                   = 0;
	public int 	shuffleCount                = 0;
	public int  hintCount                   = 0;
	public int  dragonCount                 = 0;
	public int  smokeCount                  = 0;
	public int  luckCount                   = 0;

	[Header("Tool atributes")]
	public int 	luckDuration;
	public int  smokeSeconds;

	[Header("Gameplay attribudes")]
	public bool sounds;
	public bool music;
	public bool classicTileset              = false;

	[Header("Because of some fucked up reasons")]
	public int  screenWidth;
	public int  screenHeight;

	[Header("Rate us panel")]
	public bool showRateUs                  = false;
	public bool rated 						= false;
	public bool inShop                      = false;
	public int  session                     = 0;

	private Save _save;

	void Awake () {
		if (i) // ak sa tu objekt po druhy raz vyvari, znici sa a nic sa nestane
		{
			DestroyImmediate(gameObject);
			return;
		}

		i = this;
		DontDestroyOnLoad(gameObject);
		Application.targetFrameRate = 30;
		Input.multiTouchEnabled = true;
		SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
		// The enum name, such as "German", is what init maps to a language code.
		string sceneLanguage = LocalizationManager.GetApplicationSystemLanguage ().ToString ();
		Log.State ("Language loaded: " + sceneLanguage);
		LocalizationManager.i.init (sceneLanguage);

		// Each group's presence is judged by one key, so when that key is missing the inspector
		// defaults for the whole group are written.
		if (PlayerPrefs.HasKey ("sounds")) {
			LoadMinimal ();
		}else{
			SaveMinimal ();
		}
		if (PlayerPrefs.HasKey ("Save_tls")) {
			LoadTools ();
		}else{
			SaveTools ();
		}
		if (PlayerPrefs.HasKey ("tut1menu")) {
			LoadTutorial ();
		}else{
			SaveTutorial ();
		}
		LoadRateUs ();
		// The session count is increased and written before CheckRateUs tests it.
		session++;
		SaveRateUs ();
		CheckRateUs ();
	}
	/// <summary>
	/// Does fancy calculations and decisions, if it's the time to show RateUs panel.
	/// </summary>
	private void CheckRateUs(){
		// Nothing is shown while inShop is set. Example: without a rating, sessions 2, 4 and 6
		// show the panel, and after rating only sessions 20, 40 and so on show it.
		if (!inShop) {
			if (!rated) {
				if (session % 2 == 0) {
					// showRateUs is only raised here, and nothing in this code lowers it.
					showRateUs = true;
				}
			}else{
				if (session % 20 == 0) {
					showRateUs = true;
				}
			}
		}
	}
	/// <summary>
	/// Event handler for scene change from UnityEngine.
	/// </summary>
	/// <param name="oldScene">Old scene.</param>
	/// <param name="newScene">New scene.</param>
	void SceneManager_activeSceneChanged (Scene oldScene, Scene newScene)
	{
		Log.State ("Active scene changed");
		// The game scene gets a world view 10 units high, with the width taken from the aspect,
		// e.g. 10 × 1.78 ≈ 17.8 for 16:9.
		if (newScene.buildIndex == SceneEnum.GAME) {
			if (!gameCamera) {
				gameCamera = GameObject.Find ("Cameras/GameCamera").GetComponent<Camera> ();
			}
			cameraHeight = 10f;
			cameraWidth = gameCamera.aspect * cameraHeight;
		}else if(newScene.buildIndex == SceneEnum.MENU){
			// Drops the reference so the next game scene searches for its camera again.
			gameCamera = null;
		}
	}

	void Start(){
		_save = new Save ();
		_save.LoadAll ();
		TextAsset[] puzzleArray = Resources.LoadAll<TextAsset> ("Puzzles/");
		// Example: 3 saves and 5 puzzle assets add records with IDs 3 and 4, so each ID equals its
		// list index, which SaveLevel and LoadLevel rely on. Saves beyond the asset count are
		// kept.
		if(puzzleArray.Length > _save.levels.Count) {
			int saveOffset = puzzleArray.Length - _save.levels.Count;
			Log.Error ("Some saves are missing, creating "+saveOffset+" more saves");
			for (int i = 0; i < saveOffset; i++) {
				_save.levels.Add (new OneSave (_save.levels.Count, 0, 0, 0));
			}
			_save.SaveAll ();
		}
	}

	public void SaveMinimal(){
		PlayerPrefs.SetInt ("sounds",	sounds ? 1 : 0);
		PlayerPrefs.SetInt ("music",	music ? 1 : 0);
		PlayerPrefs.SetInt ("tileset",	classicTileset ? 1 : 0);
		PlayerPrefs.Save ();
	}
	public void LoadMinimal(){
		// Any stored value other than 1 reads as false.
		sounds			= PlayerPrefs.GetInt ("sounds") == 1 ? true : false;
		music			= PlayerPrefs.GetInt ("music") == 1 ? true : false;
		classicTileset = PlayerPrefs.GetInt ("tileset") == 1 ? true : false;
	}
	public void SaveRateUs(){
		PlayerPrefs.SetInt ("rated",	rated ? 1 : 0);
		PlayerPrefs.SetInt ("inShop",	inShop ? 1 : 0);
		PlayerPrefs.SetInt ("session",	session);
		PlayerPrefs.Save ();
	}
	public void LoadRateUs(){
		rated				= PlayerPrefs.GetInt ("rated") == 1 ? true : false;
		inShop				= PlayerPrefs.GetInt ("inShop") == 1 ? true : false;
		// An absent key reads as 0, which makes the first session 1 after the increment in Awake.
		session				= PlayerPrefs.GetInt ("session");
	}
	public void SaveTutorial(){
		PlayerPrefs.SetInt ("tut1menu",		firstTutorialMenu ? 1 : 0);
		PlayerPrefs.SetInt ("tut2menu",		secondTutorialMenu ? 1 : 0);
		PlayerPrefs.SetInt ("tut3menu",		thirdTutorialMenu ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial1",	firstTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial2",	secondTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial3",	thirdTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial4",	fourthTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial5",	fifthTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial6",	sixthTutorial ? 1 : 0);
		PlayerPrefs.SetInt ("tutorial7",	seventhTutorial ? 1 : 0);
		PlayerPrefs.Save ();
	}
	public void LoadTutorial(){
		firstTutorialMenu = PlayerPrefs.GetInt ("tut1menu") == 1 ? true : false;
		secondTutorialMenu = PlayerPrefs.GetInt ("tut2menu") == 1 ? true : false;
		thirdTutorialMenu = PlayerPrefs.GetInt ("tut3menu") == 1 ? true : false;
		firstTutorial = PlayerPrefs.GetInt ("tutorial1") == 1 ? true : false;
		secondTutorial = PlayerPrefs.GetInt ("tutorial2") == 1 ? true : false;
		thirdTutorial = PlayerPrefs.GetInt ("tutorial3") == 1 ? true : false;
		fourthTutorial = PlayerPrefs.GetInt ("tutorial4") == 1 ? true : false;
		fifthTutorial = PlayerPrefs.GetInt ("tutorial5") == 1 ? true : false;
		sixthTutorial = PlayerPrefs.GetInt ("tutorial6") == 1 ? true : false;
		seventhTutorial = PlayerPrefs.GetInt ("tutorial7") == 1 ? true : false;
	}
	public void SaveTools(){
		List<int> tmpTools = new List<int> ();
		// This order fixes the array positions LoadTools reads back: seven entries, from coins to
		// luckCount.
		tmpTools.Add (coins);
		tmpTools.Add (undoCount);
		tmpTools.Add (shuffleCount);
		tmpTools.Add (hintCount);
		tmpTools.Add (dragonCount);
		tmpTools.Add (smokeCount);
		tmpTools.Add (luckCount);
		PlayerPrefsX.SetIntArray ("Save_tls", tmpTools.ToArray ());
		PlayerPrefs.Save ();
	}
	public void LoadTools(){
		int[] arr = PlayerPrefsX.GetIntArray ("Save_tls");
		// Positions follow SaveTools, and an array shorter than seven entries throws here.
		coins = arr[0];
		undoCount = arr[1];
		shuffleCount = arr[2];
		hintCount = arr[3];
		dragonCount = arr[4];
		smokeCount = arr[5];
		luckCount = arr[6];
	}

	public void SaveLevel(OneSave level){
		// A medal is counted only the first time a level goes from no medal to any medal, so
		// improving an existing medal adds nothing. Example: stored 0 and new 2 adds one, while
		// stored 1 and new 3 adds none.
		if (_save.levels [level.levelID].medal == 0 && level.medal != 0) {
			_save.acquiredMedals ++;
		}
		// The passed object replaces the stored record, so the caller keeps a live reference to
		// it.
		_save.levels [level.levelID] = level;
		SaveFull ();
	}
	public void SaveFull(Save save){
		// Replaces the held save entirely before writing it out.
		_save = save;
		_save.SaveAll ();
	}
	public void SaveFull(){
		_save.SaveAll ();
	}
	public void LoadFull(){
		_save.LoadAll ();
	}
	public Save GetSave(){
		// Reloads from preferences first, so any unsaved changes to the held records are
		// discarded.
		_save.LoadAll ();
		return _save;
	}
	/// <summary>
	/// Loads level game scene with specified levelSave
	/// </summary>
	/// <param name="lvlID">Level I.</param>
	public void LoadLevel(int lvlID){
		Log.State ("Loading level: "+lvlID);
		// Finds the Managers object in the current scene and hands it the level ID together with
		// that level's record.
		GameObject.Find ("Managers").GetComponent<MenuManager> ().LoadLevel (lvlID, _save.levels[lvlID]);
	}
}
