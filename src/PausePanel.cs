using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The pause screen: the next medal still reachable with its time, and the sound and music
/// switches. Its buttons call GameManager's Pause handlers.
/// </summary>
public class PausePanel : MonoBehaviour {
    public SimpleAnimationPositionTk2d anim;
    public TextMeshPro txtTitle;
    public TextMeshPro txtTime;
    public tk2dSprite[] sprStars;
    public tk2dSprite sprFind;
    public tk2dSprite sprSound;
    public tk2dSprite sprMusic;

    public void SetStuff(float time, int stars, bool findMode) {
        txtTime.text = ((int)time / 60).ToString("00") + ":" + ((int)time % 60).ToString("00");
        for(int i = 0; i < sprStars.Length; i++) {
            sprStars[i].color = i < stars ? Color.white : Color.grey;
        }
        sprFind.gameObject.SetActive(findMode);
    }

    public void Show() {
        txtTitle.text = LocalizationManager.i.GetText("PAUSE");
        SetSoundsAndMusic();
        anim.Show();
    }

    public void Hide(Action onComplete) {
        anim.onHideAnimationEnd = delegate {
            anim.onHideAnimationEnd = null;
            onComplete();
        };
        anim.Hide();
    }

    public void SetSoundsAndMusic() {
        sprSound.color = X.i.sounds ? Color.white : Color.grey;
        sprMusic.color = X.i.music ? Color.white : Color.grey;
    }
}
