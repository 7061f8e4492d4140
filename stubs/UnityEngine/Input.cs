// Stand-in for Unity's Input, KeyCode, Cursor and Time. The host sets the axes and the keys held;
// a key is down or up only in the frame it changes.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space, H, Q, R, UpArrow, DownArrow, LeftAlt }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

        /// <summary>
        /// An axis never set gives 0 in this stub; Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldLastFrame.Contains(key);

        // The host's side.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static void SetKeys(params KeyCode[] keys)
        {
            held.Clear();
            held.UnionWith(keys);
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
        }

        internal static void Reset()
        {
            axes.Clear();
            held.Clear();
            heldLastFrame.Clear();
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Time
    {
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Fixed at 0.02, unlike Unity's measured frame time in Update.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float time { get; internal set; }
    }
}
