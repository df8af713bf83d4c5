// Stand-in for the Unity engine that runs Valheim: only the members that Live Comfort, the
// stand-in game and the example call. The host's frame loop sets Time.time.
namespace UnityEngine;

public class MonoBehaviour
{
    public Transform transform { get; } = new();
}

public class Transform
{
    public Vector3 position { get; set; }
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
}

public static class Mathf
{
    public static float Max(float a, float b) => a > b ? a : b;

    public static int Max(int a, int b) => a > b ? a : b;

    public static float Min(float a, float b) => a < b ? a : b;

    public static int CeilToInt(float f) => (int)System.Math.Ceiling(f);
}

public static class Time
{
    /// <summary>
    /// This stub lets the host's loop set Time.time; in Unity it is read-only.
    /// </summary>
    public static float time { get; set; }
}
