// Stand-in for the 2D sprite kit: sprites with a colour and sprite id, sliced sprites with
// dimensions, the kit's camera and its sprite collection asset.
using UnityEngine;

public class tk2dSprite : MonoBehaviour {
    public Color color = Color.white;
    public int spriteId;
    public void SetSprite(int newSpriteId) => spriteId = newSpriteId;
}

public class tk2dSlicedSprite : tk2dSprite {
    public Vector2 dimensions;
}

public class tk2dCamera : MonoBehaviour {
    /// <summary>Camera.aspect always follows the current Screen, so nothing is left to do.</summary>
    public void UpdateCameraMatrix() { }
}

public class tk2dSpriteCollectionData : Object { }
