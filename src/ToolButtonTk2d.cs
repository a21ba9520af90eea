using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// One tool's button. A click calls its tool on target only while the button is active with a
/// count above 0; otherwise the button shakes. It can move out to a tutorial or no-moves slot and
/// back.
/// </summary>
public class ToolButtonTk2d : MonoBehaviour {
    [Header("Click")]
    public GameObject target;
    public string method;

    [Header("Look")]
    public tk2dSprite sprIcon;
    public TextMeshPro txtCount;

    [Header("Slots")]
    public Vector3 tutorialPosition;
    public Vector3 noMovesPosition;
    public float slotSpacing = 1.5f;

    public bool active;
    public int count;

    Vector3 homePosition;
    Vector3 shakeFrom;
    Tween shakeTween;

    void Awake() {
        homePosition = transform.localPosition;
    }

    public void OnClick() {
        if(active && count > 0) {
            target.SendMessage(method);
        } else {
            Shake();
        }
    }

    public void Activate(int count) {
        active = true;
        sprIcon.color = Color.white;
        RefreshCount(count);
    }

    public void Deactivate() {
        active = false;
        sprIcon.color = Color.grey;
    }

    public void RefreshCount(int count, bool animate = false) {
        this.count = count;
        txtCount.text = count.ToString();
        if(animate) {
            txtCount.rectTransform.DOPunchScale(Vector3.one * 0.3f, 0.3f);
        }
    }

    public void ShowOnTutorial(int slot) {
        MoveTo(tutorialPosition + Vector3.right * slot * slotSpacing);
    }

    public void HideOnTutorial() {
        MoveTo(homePosition);
    }

    public void ShowOnNoMoves(int slot) {
        MoveTo(noMovesPosition + Vector3.right * slot * slotSpacing);
    }

    public void HideOnNoMoves() {
        MoveTo(homePosition);
    }

    public void Shake() {
        transform.DOKill();
        // A shake still running is restarted about its own resting point.
        if(shakeTween != null) shakeTween.Kill(); else shakeFrom = transform.localPosition;
        Vector3 from = shakeFrom;
        shakeTween = DOTween.To(() => 0f, x => transform.localPosition = from + Vector3.right * Mathf.Sin(x * Mathf.PI * 6) * 0.1f, 1f, 0.3f).OnComplete(delegate {
            transform.localPosition = from;
            shakeTween = null;
        });
    }

    void MoveTo(Vector3 position) {
        transform.DOKill();
        transform.DOLocalMove(position, 0.3f).SetEase(Ease.OutBack);
    }
}
