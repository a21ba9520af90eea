using UnityEngine;

/// <summary>
/// The level map's manager, on the "Managers" object where X.LoadLevel finds it.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Set by the game before it returns to the map; the map clears it at its start.
    /// </summary>
    public static bool returnedFromGame = false;

    public TutorialMenu tutorial;

    void Start()
    {
        AM.i.PlayMenuMusic();
        // The first map tutorial shows until it has been seen; the second and third follow a
        // return from a game, once their levels are open.
        int lastUnlocked = X.i.GetSave().lastUnlockedLevel;
        if (!X.i.firstTutorialMenu)
        {
            tutorial.ShowFirstLevelTutorial();
        }
        else if (returnedFromGame && lastUnlocked >= 2 && !X.i.secondTutorialMenu)
        {
            tutorial.ShowSecondLevelTutorial();
        }
        else if (returnedFromGame && lastUnlocked >= 3 && !X.i.thirdTutorialMenu)
        {
            tutorial.ShowThirdLevelTutorial();
        }
        returnedFromGame = false;
    }

    /// <summary>
    /// A level past the last unlocked one only plays the locked sound; an open one starts through
    /// the scene transition, after a showing tutorial has hidden.
    /// </summary>
    public void LoadLevel(int lvlID, OneSave save)
    {
        if (lvlID > X.i.GetSave().lastUnlockedLevel)
        {
            AM.i.PlaySound(S.LOCKED);
            return;
        }
        AM.i.PlaySound(S.PLAY);
        GameManager.selectedLevel = lvlID;
        if (tutorial.tutorialActive)
        {
            tutorial.HideTutorial(() => SceneChange.i.ChangeScene(SceneEnum.GAME));
        }
        else
        {
            SceneChange.i.ChangeScene(SceneEnum.GAME);
        }
    }
}
