/*
 * Loops the selector's scale toward 1 on a 2 s curve while enabled; disabling kills it and resets
 * scale to 0.85.
 */
using UnityEngine;
using DG.Tweening;

public class SelectorBounce : MonoBehaviour {

    public Transform selector;
    public AnimationCurve bounceCurve;

    void OnEnable()
    {
        selector.DOScale(1, 2f).SetEase(bounceCurve).SetLoops(-1);
    }

    void OnDisable()
    {
        selector.DOKill();
        selector.localScale = Vector3.one * 0.85f;
    }
}
