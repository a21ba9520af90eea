/*
 * Plays one tile's looks with DOTween tweens, chosen by DoAnimation and by public flags that other
 * code sets. Colour and scale each have one tween handle that is killed before a new one starts,
 * so a new look replaces the old. Update polls faceDown and selectable, flipping a face-down tile
 * up once it turns selectable. FIRE_DESTROY and FIRE_UNDESTROY undo each other, collider included.
 */
using DG.Tweening;
using System;
using UnityEngine;

/// <summary>
/// One tile on the board: holds its data and plays the looks that GameManager asks for. The
/// body, lock and scissors are children of content, which turns and scales; the root moves.
/// </summary>
public class PuzzleTileView : MonoBehaviour {
    public PuzzleTile tileData;
    public bool selectable;
    public bool burned;
    public Vector3 placementPosition;

    [Header("Parts")]
    public Transform content;
    public MeshRenderer body;
    public SpriteRenderer symbolSprite;
    public SpriteRenderer lockSprite;
    public SpriteRenderer nozniceLeft;
    public SpriteRenderer nozniceRight;

    public int noznice = -1;
    public bool faceDown = false;

    static readonly Color greyColor = new Color(0.45f, 0.45f, 0.45f);
    static readonly Color selectColor = new Color(1f, 0.85f, 0.4f);
    static readonly Color fireColor = new Color(1f, 0.3f, 0.1f);

    /// <summary>
    /// Tint kills this before starting a new fade, so two fades never write the colour at once.
    /// </summary>
    Tween colorTween;
    /// <summary>
    /// The looping pulse or the shake; StopScale kills it and resets scale to one.
    /// </summary>
    Tween scaleTween;

    /// <summary>
    /// Flies from the spawn point to placementPosition; a higher layer lands a little later.
    /// </summary>
    public void PlaceOnBoard(Action onComplete) {
        // Delay is layer * 0.1 s plus up to 0.4 s: a layer-2 tile starts moving after 0.2 to 0.6
        // s.
        transform.DOLocalMove(placementPosition, 0.6f).SetDelay(tileData.layer * 0.1f + UnityEngine.Random.Range(0f, 0.4f)).SetEase(Ease.OutQuart).OnComplete(delegate {
            onComplete();
        });
    }

    public void SetNoznice(Sprite left, Sprite right, int index) {
        nozniceLeft.sprite = left;
        nozniceRight.sprite = right;
        noznice = index;
    }

    /// <summary>
    /// Lays a REVERSED tile face down; Update turns it up once it is selectable.
    /// </summary>
    public void Hide() {
        faceDown = true;
        content.localEulerAngles = new Vector3(0, 180, 0);
    }

    /// <summary>
    /// ROTATE_SHOW clears faceDown, so this condition starts the flip on one frame only.
    /// </summary>
    void Update() {
        if(faceDown && selectable) {
            DoAnimation(PuzzleTileAnimation.ROTATE_SHOW);
        }
    }

    /// <summary>
    /// curve0 is used by SOLUTION_HIGHLIGHT and UNSELECTABLE, curve1 only by UNSELECTABLE, texture
    /// only by IMMOBILE; other cases ignore them.
    /// </summary>
    public void DoAnimation(PuzzleTileAnimation animation, AnimationCurve curve0 = null, AnimationCurve curve1 = null, Texture2D texture = null) {
        switch(animation) {
            case PuzzleTileAnimation.DEFAULT:
            case PuzzleTileAnimation.STOP_SOL_HIGHLIGHT:
                StopScale();
                Tint(Color.white, 0.2f);
                break;
            case PuzzleTileAnimation.DEFAULT_SLOW:
                StopScale();
                Tint(Color.white, 0.6f);
                break;
            case PuzzleTileAnimation.GREY:
                Tint(greyColor, 0.2f);
                break;
            case PuzzleTileAnimation.SELECT_HIGHLIGHT:
                AM.i.PlaySound(S.TILE_SELECT);
                Tint(selectColor, 0.1f);
                break;
            case PuzzleTileAnimation.SOLUTION_HIGHLIGHT:
                // The curve shapes one pulse a second, over and over until it is stopped.
                StopScale();
                // x runs 0 to 1 each second and the scale is 1 + 0.15 x, so a curve peak of 1
                // gives scale 1.15.
                scaleTween = DOTween.To(() => 0f, x => content.localScale = Vector3.one * (1 + x * 0.15f), 1f, 1f).SetEase(curve0).SetLoops(-1);
                break;
            case PuzzleTileAnimation.UNSELECTABLE:
                AM.i.PlaySound(S.TILE_SELECT_WRONG);
                StopScale();
                // Over 0.4 s the z angle is curve0 * 15 degrees and the scale 1 + 0.1 curve1; x
                // and y angles stay, so a face-down tile stays turned.
                scaleTween = DOTween.To(() => 0f, x => {
                    content.localEulerAngles = new Vector3(content.localEulerAngles.x, content.localEulerAngles.y, curve0.Evaluate(x) * 15f);
                    content.localScale = Vector3.one * (1 + curve1.Evaluate(x) * 0.1f);
                }, 1f, 0.4f);
                break;
            case PuzzleTileAnimation.IMMOBILE:
                body.material.mainTexture = texture;
                break;
            case PuzzleTileAnimation.LOCK_TILE:
                lockSprite.enabled = true;
                lockSprite.transform.localScale = Vector3.zero;
                lockSprite.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
                break;
            case PuzzleTileAnimation.UNLOCK_TILE:
                // The sprite is disabled only once it has shrunk to nothing.
                lockSprite.transform.DOScale(0, 0.3f).OnComplete(delegate {
                    lockSprite.enabled = false;
                });
                break;
            case PuzzleTileAnimation.UNLOCKING_TILE:
                nozniceLeft.enabled = true;
                nozniceRight.enabled = true;
                break;
            case PuzzleTileAnimation.ROTATE_SHOW:
                faceDown = false;
                AM.i.PlaySound(S.ROTATE);
                content.DOLocalRotate(Vector3.zero, 0.3f);
                break;
            case PuzzleTileAnimation.ROTATE_HIDE:
                // While selectable stays true, Update turns the tile up again on the next frame.
                faceDown = true;
                AM.i.PlaySound(S.ROTATE_BACK);
                content.DOLocalRotate(new Vector3(0, 180, 0), 0.3f);
                break;
            case PuzzleTileAnimation.FIRE_DESTROY:
                // A burned tile waits in the undo area where it burned, so it must not take taps.
                burned = true;
                GetComponent<BoxCollider>().enabled = false;
                Tint(fireColor, 0.2f);
                // Waits 0.2 s for the fire tint; not held in scaleTween, so StopScale does not
                // cancel it.
                content.DOScale(0, 0.5f).SetDelay(0.2f);
                break;
            case PuzzleTileAnimation.FIRE_UNDESTROY:
                burned = false;
                GetComponent<BoxCollider>().enabled = true;
                Tint(Color.white, 0.5f);
                content.DOScale(1, 0.5f);
                break;
        }
    }

    /// <summary>
    /// Starts from the body's colour and writes each step to the symbol too, so both end on the
    /// same colour.
    /// </summary>
    void Tint(Color color, float time) {
        if(colorTween != null) {
            colorTween.Kill();
        }
        colorTween = DOTween.To(() => body.material.color, x => {
            body.material.color = x;
            symbolSprite.color = x;
        }, color, time);
    }

    void StopScale() {
        if(scaleTween != null) {
            scaleTween.Kill();
            scaleTween = null;
        }
        content.localScale = Vector3.one;
    }
}
