// Stand-in for the engine's camera (orthographic mapping between screen and world) and for
// raycasts against axis-aligned box colliders.
namespace UnityEngine;

public class Camera : Behaviour {
    public bool orthographic;
    public float orthographicSize = 5;
    public float aspect => (float)Screen.width / Screen.height;

    /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
    public static Camera main {
        get {
            foreach (var g in Engine.all)
                if (!g.dead && g.tag == "MainCamera" && g.activeInHierarchy)
                    foreach (var c in g.comps) if (c is Camera k && k.en && !k.dead) return k;
            return null;
        }
    }

    /// <summary>
    /// This stub treats every camera as orthographic and ignores the camera's rotation. Unity uses
    /// a perspective projection when orthographic is false, and it applies the camera's rotation.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 s) => transform.position + new Vector3(
        (s.x / Screen.width - .5f) * 2 * orthographicSize * aspect, (s.y / Screen.height - .5f) * 2 * orthographicSize, s.z);

    public Vector3 WorldToScreenPoint(Vector3 w) {
        var d = w - transform.position;
        return new Vector3((d.x / (2 * orthographicSize * aspect) + .5f) * Screen.width, (d.y / (2 * orthographicSize) + .5f) * Screen.height, d.z);
    }

    public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), Vector3.forward);
}

public struct Ray {
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) {
        this.origin = origin;
        this.direction = direction / direction.magnitude;
    }
}

public struct RaycastHit {
    public Collider collider;
    public Vector3 point;
    public float distance;
    public Transform transform => collider ? collider.transform : null;
}

public class Collider : Component {
    public bool enabled = true;
}

public class BoxCollider : Collider {
    public Vector3 center, size = Vector3.one;
}

public static class Physics {
    /// <summary>Nearest enabled box collider of an active object along the ray.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hit) {
        hit = default;
        float best = float.PositiveInfinity;
        foreach (var g in Engine.all) {
            if (g.dead || !g.activeInHierarchy) continue;
            foreach (var c in g.comps) {
                if (c is not BoxCollider b || !b.enabled || b.dead) continue;
                var s = b.transform.lossyScale;
                // This stub tests only BoxCollider, as an axis-aligned box with its rotation
                // ignored. Unity tests every collider type and rotates a box with its transform.
                float d = Hit(ray, b.transform.position + Vector3.Scale(s, b.center), Vector3.Scale(s, b.size));
                if (d < best) {
                    best = d;
                    hit = new RaycastHit { collider = b, point = ray.origin + ray.direction * d, distance = d };
                }
            }
        }
        return hit.collider is not null;
    }

    // Slab test; the distance to the entry point, or infinity when missed or starting inside.
    static float Hit(Ray r, Vector3 c, Vector3 s) {
        float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z },
            m = { c.x, c.y, c.z }, h = { System.Math.Abs(s.x) / 2, System.Math.Abs(s.y) / 2, System.Math.Abs(s.z) / 2 };
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        for (int i = 0; i < 3; i++) {
            if (d[i] == 0) {
                if (System.Math.Abs(o[i] - m[i]) > h[i]) return float.PositiveInfinity;
                continue;
            }
            float a = (m[i] - h[i] - o[i]) / d[i], b = (m[i] + h[i] - o[i]) / d[i];
            near = System.Math.Max(near, System.Math.Min(a, b));
            far = System.Math.Min(far, System.Math.Max(a, b));
        }
        return near <= far && near >= 0 ? near : float.PositiveInfinity;
    }
}
