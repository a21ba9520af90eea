using UnityEngine;

/// <summary>
/// The time bar: full at the start, it shrinks as the clock runs toward the bronze time. Each
/// medal's star dims once its time has passed.
/// </summary>
public class ProgressBarTk2d : MonoBehaviour {
    public tk2dSlicedSprite sprProgress;
    public tk2dSprite[] sprMedals;
    public float maxWidth = 600;

    float[] medalTimes = new float[3];

    /// <summary>
    /// The medal times in the order of sprMedals: gold, silver, bronze.
    /// </summary>
    public void ResetCounter(float bronze, float silver, float gold) {
        medalTimes = new float[] { gold, silver, bronze };
        SetTimeProgress(0);
    }

    public void SetTimeProgress(float seconds) {
        float left = Mathf.Clamp01(1 - seconds / medalTimes[2]);
        sprProgress.dimensions = new Vector2(left * maxWidth, sprProgress.dimensions.y);
        for(int i = 0; i < sprMedals.Length; i++) {
            sprMedals[i].color = seconds < medalTimes[i] ? Color.white : Color.grey;
        }
    }
}
