// Stand-in for the Unity engine's UnityEngine.CoreModule: only what the plugin calls and what the host
// needs to drive it. Not the engine: there is no scene, no rendering and no physics step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    // The host sets the frame time.
    public static class Time
    {
        public static float deltaTime = 0.02f;
    }

    public enum KeyCode { Space = 32, RightControl = 305, LeftControl = 306 }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static Color fogColor { get; set; } = Color.gray;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class GameObject
    {
        public int layer;
    }

    public class MonoBehaviour
    {
        public Transform transform = new Transform();
        public GameObject gameObject = new GameObject();
    }

    public class Rigidbody
    {
        public Vector3 linearVelocity;
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        // The ground the host has placed: level planes at these heights, on layer 0.
        public static List<float> groundHeights = new List<float>();
        // The bodies it has placed: a ray meets each only on its top, 1.8 above its position and 0.5 around it.
        public static List<MonoBehaviour> bodies = new List<MonoBehaviour>();

        // Rays go straight down, as the plugin casts them: the hit is on the highest top below the origin.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            var tops = groundHeights.Where(h => (layerMask & 1) != 0).Concat(bodies
                .Where(b => (layerMask & 1 << b.gameObject.layer) != 0 && Math.Abs(b.transform.position.x - origin.x) <= 0.5f && Math.Abs(b.transform.position.z - origin.z) <= 0.5f)
                .Select(b => b.transform.position.y + 1.8f)).Where(h => h <= origin.y && origin.y - h <= maxDistance);
            hit = new RaycastHit { point = new Vector3(origin.x, tops.DefaultIfEmpty().Max(), origin.z) };
            return tops.Any();
        }
    }
}
