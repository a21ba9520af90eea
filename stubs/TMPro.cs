// Stand-in for the text-mesh component: text, colour and its RectTransform (adding the
// component turns the GameObject's Transform into a RectTransform).
using UnityEngine;

namespace TMPro;

public class TextMeshPro : MonoBehaviour {
    public string text;
    public Color color = Color.white;
    public RectTransform rectTransform => transform as RectTransform;
}
