using TMPro;
using UnityEngine;

/// <summary>
/// The end of a won level: works out the medal, saves the result and unlocks the next level, then
/// shows score, time and medal. Its rate panel asks for a store rating.
/// </summary>
public class WonPanel : MonoBehaviour {
    public GameManager gameManager;
    public SimpleAnimationPositionTk2d anim;
    public TextMeshPro txtTitle;
    public TextMeshPro txtScore;
    public TextMeshPro txtTime;
    public tk2dSprite[] sprStars;

    [Header("Rate us")]
    public GameObject ratePanel;
    public TextMeshPro txtRate;
    public string storeUrl;

    public int medal;

    /// <summary>
    /// The medal counts as PauseGame does: 3 under goldTime, 2 under silverTime, else 1. The saved
    /// record keeps the better score, time and medal of the old and the new result.
    /// </summary>
    public void SetLevelInformations(PuzzleLevel level, OneSave save, float time, int score) {
        int seconds = (int)time;
        if(seconds < level.goldTime) {
            medal = 3;
        } else if(seconds < level.silverTime) {
            medal = 2;
        } else {
            medal = 1;
        }

        Save all = X.i.GetSave();
        X.i.SaveLevel(new OneSave(save.levelID, Mathf.Max(save.score, score), save.levelTime == 0 ? seconds : Mathf.Min(save.levelTime, seconds), Mathf.Max(save.medal, medal)));
        if(all.lastUnlockedLevel <= save.levelID) {
            all.lastUnlockedLevel = save.levelID + 1;
            X.i.SaveFull();
        }

        AM.i.PlayResultMusic();
        AM.i.PlaySound(medal == 3 ? S.MEDAL_GOLD : medal == 2 ? S.MEDAL_SILVER : S.MEDAL_BRONZE);

        txtScore.text = score.ToString();
        txtTime.text = (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        for(int i = 0; i < sprStars.Length; i++) {
            sprStars[i].color = i < medal ? Color.white : Color.grey;
        }
    }

    public void Show() {
        txtTitle.text = LocalizationManager.i.GetText("WON");
        anim.Show();
    }

    public void ShowRateUs() {
        txtRate.text = LocalizationManager.i.GetText("RATE_US");
        ratePanel.SetActive(true);
    }

    /// <summary>
    /// The rate button; the close button calls GameManager.OnCloseRateUsClicked.
    /// </summary>
    public void OnRateClicked() {
        AM.i.PlayButtonSound();
        X.i.rated = true;
        X.i.showRateUs = false;
        X.i.SaveRateUs();
        Application.OpenURL(storeUrl);
        gameManager.StartCoroutine(gameManager.RateUsContinueLoading(0.5f));
    }
}
