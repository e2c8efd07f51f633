// Stand-in for the Unity engine's UnityEngine.InputLegacyModule: answers from the keys the host holds down.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }
}
