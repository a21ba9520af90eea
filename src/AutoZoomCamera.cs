using DG.Tweening;
using UnityEngine;

/// <summary>
/// Zooms the board in as it empties: the zoom area is scaled and moved so the tiles still on the
/// board fill the view, from 1x up to the 2.5x that pinching allows.
/// </summary>
public class AutoZoomCamera : MonoBehaviour {
    /// <summary>
    /// Turned off for good once the player pinches.
    /// </summary>
    public static bool useAutozoom = true;

    public Transform zoomArea;
    public Transform tileArea;

    /// <summary>
    /// A board fitted by its height leaves room at the sides, so it moves left, clear of the tool
    /// panel; one fitted by its width stays centred.
    /// </summary>
    public float heightFitOffset = -0.8f;

    Vector3 center;

    public void SetDefaultOffset(bool fitByHeight) {
        center = fitByHeight ? new Vector3(heightFitOffset, 0) : Vector3.zero;
        zoomArea.localPosition = center;
        zoomArea.localScale = Vector3.one;
    }

    public void ZoomIn() {
        if(!useAutozoom) {
            return;
        }
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        for(int i = 0; i < tileArea.childCount; i++) {
            if(!tileArea.GetChild(i).gameObject.activeInHierarchy) {
                continue;
            }
            // Board space: where each tile lies in the zoom area at 1x.
            PuzzleTileView ptv = tileArea.GetChild(i).GetComponent<PuzzleTileView>();
            Vector3 size = ptv.body.bounds.size / zoomArea.localScale.x;
            Vector3 p = tileArea.localPosition + ptv.placementPosition;
            Vector3 lo = p - size / 2, hi = p + size / 2;
            min = any ? new Vector3(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y)) : lo;
            max = any ? new Vector3(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y)) : hi;
            any = true;
        }
        if(!any) {
            return;
        }
        Vector3 extent = max - min;
        float scale = Mathf.Clamp(Mathf.Min(X.i.cameraWidth * 0.85f / extent.x, X.i.cameraHeight * 0.85f / extent.y), 1f, 2.5f);
        zoomArea.DOScale(scale, 0.5f);
        Vector3 target = center - (min + max) / 2 * scale;
        target.z = zoomArea.localPosition.z;
        zoomArea.DOLocalMove(target, 0.5f);
    }
}
