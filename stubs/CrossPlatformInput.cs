// Stands in for the standard assets' CrossPlatformInput: the virtual buttons and axes of the
// mobile on-screen controls, which the host sets as a touch screen would.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, int> pressedAt = new Dictionary<string, int>();

        /// <summary>Host: a finger holds (true) or releases (false) a virtual button.</summary>
        public static void SetButton(string name, bool held)
        {
            if (!held) pressedAt.Remove(name);
            else if (!pressedAt.ContainsKey(name)) pressedAt[name] = Time.frameCount;
        }

        /// <summary>Host: a virtual joystick sets an axis (-1..1).</summary>
        public static void SetAxis(string name, float value) { axes[name] = value; }

        public static bool GetButton(string name) { return pressedAt.ContainsKey(name); }

        /// <summary>True during the first frame that runs after the button was pressed.</summary>
        public static bool GetButtonDown(string name)
        {
            int frame;
            return pressedAt.TryGetValue(name, out frame) && Time.frameCount == frame + 1;
        }

        internal static void Reset() { axes.Clear(); pressedAt.Clear(); }

        public static float GetAxisRaw(string name)
        {
            float value;
            axes.TryGetValue(name, out value);
            return value;
        }
    }
}
