// Stand-in for the Unity engine: keyboard input, layers, physics queries, animation, audio and
// asset bundles, written for MagicOverhaul (see Object.cs). Nothing is simulated beyond what a
// call needs: rays and overlaps test the live colliders, and the host sets the keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3,
        Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A, B, C, D,
        E, F, G, H, I, J, K, L, M, N,
        O, P, Q, R, S, T, U, V, W, X,
        Y, Z, Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7,
        Keypad8, Keypad9, UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4,
        F5, F6, F7, F8, F9, F10, F11, F12, RightShift, LeftShift,
        RightControl, LeftControl, RightAlt, LeftAlt, Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5,
        Mouse6, JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8,
        JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18,
        JoystickButton19, Joystick8Button0, Joystick8Button1, Joystick8Button2, Joystick8Button3, Joystick8Button4, Joystick8Button5, Joystick8Button6, Joystick8Button7, Joystick8Button8,
        Joystick8Button9, Joystick8Button10, Joystick8Button11, Joystick8Button12, Joystick8Button13, Joystick8Button14, Joystick8Button15, Joystick8Button16, Joystick8Button17, Joystick8Button18,
        Joystick8Button19
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>The host presses (true) or releases (false) a key; a press counts as down until the frame ends.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        internal static void EndFrame() => down.Clear();
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] layers = { "Default", "Default_small", "static_solid", "terrain", "piece", "piece_nonsolid", "item", "vehicle", "hitbox", "character", "character_net", "character_ghost", "character_noenv" };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);

        /// <summary>One bit per named layer; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
                if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders(int layerMask) => Engine.objects.ToList()
            .Where(o => o && o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)
            .SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled);

        /// <summary>The nearest enabled collider on the mask that the ray meets within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var dir = direction.normalized;
            float best = maxDistance;
            foreach (var c in Colliders(layerMask))
            {
                if (c.Raycast(origin, dir, out var d) && d <= best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, point = origin + dir * d, distance = d };
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>Writes the colliders that touch the sphere from index 0 and returns how many.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int n = 0;
            foreach (var c in Colliders(layerMask))
                if (n < results.Length && (c.ClosestPoint(position) - position).magnitude <= radius) results[n++] = c;
            return n;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Vector3 center;
        internal Vector3 Center => transform.position + center;
        internal abstract Vector3 ClosestPoint(Vector3 p);
        internal abstract bool Raycast(Vector3 origin, Vector3 dir, out float distance);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var d = p - Center;
            return d.magnitude <= radius ? p : Center + d.normalized * radius;
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance)
        {
            var oc = origin - Center;
            float b = Vector3.Dot(oc, dir), c = Vector3.Dot(oc, oc) - radius * radius, disc = b * b - c;
            distance = -b - MathF.Sqrt(Math.Max(disc, 0f));
            // A ray that starts inside the collider does not see it.
            return disc >= 0f && c > 0f && b < 0f;
        }
    }

    /// <summary>An axis-aligned box of the given size around its center (rotation is not applied).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 Half => size / 2f;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lo = Center - Half, hi = Center + Half;
            return new Vector3(Math.Clamp(p.x, lo.x, hi.x), Math.Clamp(p.y, lo.y, hi.y), Math.Clamp(p.z, lo.z, hi.z));
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance)
        {
            Vector3 lo = Center - Half, hi = Center + Half;
            float near = 0f, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z }, l = { lo.x, lo.y, lo.z }, h = { hi.x, hi.y, hi.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < l[i] || o[i] > h[i]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (l[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            // A ray that starts inside the collider does not see it.
            return near <= far && near > 0f;
        }
    }

    /// <summary>An upright capsule, tested as the box that holds it.</summary>
    public class CapsuleCollider : BoxCollider
    {
        public float radius { get => size.x / 2f; set => size = new Vector3(value * 2f, size.y, value * 2f); }
        public float height { get => size.y; set => size = new Vector3(size.x, value, size.z); }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first live camera in the scene.</summary>
        public static Camera main => Engine.objects.ToList().Where(o => o && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class AnimationClip : Object { }

    public class RuntimeAnimatorController : Object
    {
        readonly AnimationClip[] clips;
        public RuntimeAnimatorController(params AnimationClip[] clips) { this.clips = clips; }
        public virtual AnimationClip[] animationClips => clips;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly RuntimeAnimatorController baseController;
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller) { baseController = controller; }
        public override AnimationClip[] animationClips => baseController.animationClips;

        /// <summary>The clip that plays in place of the base controller's clip.</summary>
        public AnimationClip this[AnimationClip original] => overrides.TryGetValue(original, out var c) && c ? c : original;

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> pairs)
        {
            foreach (var p in pairs) overrides[p.Key] = p.Value;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public void SetBool(string n, bool value) => bools[n] = value;
        public bool GetBool(string n) => bools.TryGetValue(n, out var v) && v;

        /// <summary>The controller's first clip is taken as the one playing; no controller, no clip.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clips = runtimeAnimatorController?.animationClips ?? new AnimationClip[0];
            return clips.Take(1).Select(c => new AnimatorClipInfo { clip = c }).ToArray();
        }
    }

    public class AudioClip : Object { }
    public class Sprite : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float dopplerLevel = 1f;
        public float spatialBlend;
        public bool bypassReverbZones;
        public bool bypassEffects;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    /// <summary>
    /// The bundle's bytes cannot be Unity data here, so a bundle hands out one cached object per
    /// asset name: a blank placeholder of the asked type the first time. The host fills the
    /// placeholders it needs (children, components) after loading them itself.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle();

        public T LoadAsset<T>(string n) where T : Object
        {
            if (!assets.TryGetValue(n, out var asset))
            {
                asset = typeof(T) == typeof(GameObject) ? new GameObject(n, false) : (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = n;
                assets[n] = asset;
            }
            return (T)asset;
        }
    }
}
