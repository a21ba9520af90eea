using TMPro;
using UnityEngine;

/// <summary>
/// Shown when no pair is free. Its buttons call GameManager.OnMenuClicked and OnRestartClicked;
/// GameManager brings the tools that are left beside it.
/// </summary>
public class NoMovesPanel : MonoBehaviour {
    public SimpleAnimationPositionTk2d anim;
    public TextMeshPro txtTitle;

    public void Show() {
        txtTitle.text = LocalizationManager.i.GetText("NO_MOVES");
        anim.Show();
    }

    public void Hide() {
        anim.Hide();
    }
}
