/*
 * Highlights one of three menu levels with a circle, a bobbing arrow and a text panel, then hides
 * them again. The three show methods differ only in target, text key and the X.i flag they set and
 * save. Each places the circle over the level's on-screen spot, fades the circle sprites in,
 * slides the panel up and pops the arrow in, then calls onComplete. HideTutorial reverses this and
 * deactivates the pieces once the arrow has shrunk.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class TutorialMenu : MonoBehaviour
{
    [Header("Stuff")]
    public Camera _camMoving;
    public Camera _camStatic;

    public Transform circle;
    public tk2dSprite sprCircle;
    public tk2dSprite[] sprAroundCircle;

    public Transform arrow;

    public Transform panel;
    public TMPro.TextMeshPro txtPanel;

    public AnimationCurve arrowCurve;

    [Header("Levels")]
    public Transform firstLevel;
    public Transform secondLevel;
    public Transform thirdLevel;

    [Header("Info")]
    public bool tutorialActive;

    void Start()
    {
        // Starting fully transparent lets the show methods fade both circle sprite groups up from
        // alpha 0.
        sprCircle.color = new Color(1, 1, 1, 0);
        foreach (var spr in sprAroundCircle)
        {
            spr.color = new Color(0f, 21f / 255f, 0, 0);
        }

        circle.gameObject.SetActive(false);

        arrow.localScale = Vector3.zero;
        arrow.gameObject.SetActive(false);

        // The panel rests 2.5 below its shown y of 0, which is where it slides up from.
        panel.localPosition = Vector3.down * 2.5f;
        panel.gameObject.SetActive(false);
    }

    // ЭКРАН УРОВНЯ
    public void ShowFirstLevelTutorial(Action onComplete = null)
    {
        tutorialActive = true;
        // The level is projected to the screen through the moving camera and back through the
        // static one, so the circle covers the level wherever the menu has scrolled. Its z is then
        // flattened to 0.
        Vector3 worldPos = _camStatic.ScreenToWorldPoint(_camMoving.WorldToScreenPoint(firstLevel.position));
        worldPos.z = 0;
        circle.localPosition = worldPos;
        // The arrow and panel are reset on each call, so the pop-in and slide-up always start from
        // the hidden state.
        arrow.localScale = Vector3.zero;
        panel.localPosition = Vector3.down * 2.5f;

        txtPanel.text = LocalizationManager.i.GetText("TUTORIAL_1");

        circle.gameObject.SetActive(true);
        arrow.gameObject.SetActive(true);
        panel.gameObject.SetActive(true);

        DOTween.To(() => sprCircle.color, x => sprCircle.color = x, Color.white, 0.25f);
        foreach (var spr in sprAroundCircle)
        {
            // The surrounding sprites keep their RGB and fade only to alpha 0.5, while the circle
            // goes to opaque white.
            DOTween.To(() => spr.color, x => spr.color = x, new Color(0f, 21f / 255f, 0, 0.5f), 0.25f);
        }

        panel.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f);
        // Both tweens wait 0.15 s, so onComplete fires about 0.45 s after the call, once the arrow
        // reaches full scale.
        arrow.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f).OnComplete(() =>
        {
            // The bob loops without end, moving 0.15 right of wherever the arrow stands, until
            // HideTutorial kills it.
            arrow.DOLocalMoveX(arrow.localPosition.x + 0.15f, 2).SetLoops(-1).SetEase(arrowCurve);
            if (onComplete != null) onComplete();
        });

        // The flag is set and saved right away, before the animations finish.
        X.i.firstTutorialMenu = true;
        X.i.SaveTutorial();
    }

    public void ShowSecondLevelTutorial(Action onComplete = null)
    {
        tutorialActive = true;
        Vector3 worldPos = _camStatic.ScreenToWorldPoint(_camMoving.WorldToScreenPoint(secondLevel.position));
        worldPos.z = 0;
        circle.localPosition = worldPos;
        arrow.localScale = Vector3.zero;
        panel.localPosition = Vector3.down * 2.5f;

        txtPanel.text = LocalizationManager.i.GetText("TUTORIAL_7");

        circle.gameObject.SetActive(true);
        arrow.gameObject.SetActive(true);
        panel.gameObject.SetActive(true);

        DOTween.To(() => sprCircle.color, x => sprCircle.color = x, Color.white, 0.25f);
        foreach (var spr in sprAroundCircle)
        {
            DOTween.To(() => spr.color, x => spr.color = x, new Color(0f, 21f / 255f, 0, 0.5f), 0.25f);
        }

        panel.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f);
        arrow.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f).OnComplete(() =>
        {
            arrow.DOLocalMoveX(arrow.localPosition.x + 0.15f, 2).SetLoops(-1).SetEase(arrowCurve);
            if (onComplete != null) onComplete();
        });

        X.i.secondTutorialMenu = true;
        X.i.SaveTutorial();
    }

    public void ShowThirdLevelTutorial(Action onComplete = null)
    {
        tutorialActive = true;
        Vector3 worldPos = _camStatic.ScreenToWorldPoint(_camMoving.WorldToScreenPoint(thirdLevel.position));
        worldPos.z = 0;
        circle.localPosition = worldPos;
        arrow.localScale = Vector3.zero;
        panel.localPosition = Vector3.down * 2.5f;

        txtPanel.text = LocalizationManager.i.GetText("TUTORIAL_12");

        circle.gameObject.SetActive(true);
        arrow.gameObject.SetActive(true);
        panel.gameObject.SetActive(true);

        DOTween.To(() => sprCircle.color, x => sprCircle.color = x, Color.white, 0.25f);
        foreach (var spr in sprAroundCircle)
        {
            DOTween.To(() => spr.color, x => spr.color = x, new Color(0f, 21f / 255f, 0, 0.5f), 0.25f);
        }

        panel.DOLocalMoveY(0, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f);
        arrow.DOScale(1, 0.3f).SetEase(Ease.OutBack).SetDelay(0.15f).OnComplete(() =>
        {
            arrow.DOLocalMoveX(arrow.localPosition.x + 0.15f, 2).SetLoops(-1).SetEase(arrowCurve);
            if (onComplete != null) onComplete();
        });

        X.i.thirdTutorialMenu = true;
        X.i.SaveTutorial();
    }

    public void HideTutorial(Action onComplete = null)
    {
        foreach (var spr in sprAroundCircle)
        {
            DOTween.To(() => spr.color, x => spr.color = x, new Color(0f, 21f / 255f, 0, 0f), 0.25f);
        }
        DOTween.To(() => sprCircle.color, x => sprCircle.color = x, new Color(1, 1, 1, 0), 0.25f);

        panel.DOLocalMoveY(-2.5f, 0.3f);
        // Killing the arrow's tweens first stops the endless bob and any unfinished pop-in before
        // the arrow scales to 0.
        arrow.DOKill();
        arrow.DOScale(0, 0.3f).OnComplete(() =>
        {
            // The pieces are deactivated and tutorialActive cleared only after the 0.3 s shrink,
            // which outlasts the 0.25 s sprite fades.
            circle.gameObject.SetActive(false);
            arrow.gameObject.SetActive(false);
            panel.gameObject.SetActive(false);
            tutorialActive = false;
            if (onComplete != null) onComplete();
        });
    }
}
