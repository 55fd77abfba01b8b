// Stand-in for the Unity engine: keys, mouse buttons, cursor and wheel, held and released by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's key codes for the keys the game and its host use.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    /// <summary>
    /// A key is down in the first frame it is held and up in the first frame after its release.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_heldThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_heldLastFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        /// <summary>Host control: holds a key from the next frame on.</summary>
        public static void Hold(KeyCode key)
        {
            s_held.Add(key);
        }

        /// <summary>Host control: releases a key from the next frame on.</summary>
        public static void Release(KeyCode key)
        {
            s_held.Remove(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return s_heldThisFrame.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_heldThisFrame.Contains(key) && !s_heldLastFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !s_heldThisFrame.Contains(key) && s_heldLastFrame.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        internal static void BeginFrame()
        {
            s_heldThisFrame.Clear();
            s_heldThisFrame.UnionWith(s_held);
        }

        internal static void EndFrame()
        {
            s_heldLastFrame.Clear();
            s_heldLastFrame.UnionWith(s_heldThisFrame);
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_heldThisFrame.Clear();
            s_heldLastFrame.Clear();
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }
}
