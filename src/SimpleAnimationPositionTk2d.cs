using DG.Tweening;
using System;
using UnityEngine;

/// <summary>
/// A panel that slides between its hidden and shown local positions. It is active only while it
/// shows or slides.
/// </summary>
public class SimpleAnimationPositionTk2d : MonoBehaviour {
    public Vector3 hiddenPosition;
    public Vector3 shownPosition;
    public float showTime = 0.3f;
    public float hideTime = 0.3f;
    public bool visible = false;

    public Action onShowAnimationEnd;
    public Action onHideAnimationEnd;

    Tween hideTween;

    public void Show(float delay = 0) {
        // A hide still waiting would pull the panel away again, so it is dropped.
        if(hideTween != null) {
            hideTween.Kill();
        }
        visible = true;
        gameObject.SetActive(true);
        transform.DOLocalMove(shownPosition, showTime).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(delegate {
            if(onShowAnimationEnd != null) onShowAnimationEnd();
        });
    }

    /// <summary>
    /// A delayed hide lets the panel finish showing first: Show() then Hide(2) shows it for two
    /// seconds.
    /// </summary>
    public void Hide(float delay = 0) {
        if(hideTween != null) {
            hideTween.Kill();
        }
        visible = false;
        hideTween = transform.DOLocalMove(hiddenPosition, hideTime).SetDelay(delay).OnComplete(delegate {
            gameObject.SetActive(false);
            if(onHideAnimationEnd != null) onHideAnimationEnd();
        });
    }

    public void ShowAllChild() {
        for(int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }
}
