// Stand-in for the Input System package (UnityEngine.InputSystem): Keyboard.current and Mouse.current,
// whose keys, buttons and delta the host sets (Host.Press, Host.Release, Host.MoveMouse), the UI input
// module, and the render pipeline's Volume (UnityEngine.Rendering). Not Unity's code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Escape, LeftShift,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0
    }

    public class ButtonControl
    {
        internal bool pressed;
        internal int pressFrame = -1;
        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && pressFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl this[Key key] => _keys.TryGetValue(key, out var k) ? k : _keys[key] = new KeyControl();
        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
        public KeyControl fKey => this[Key.F];
        public KeyControl mKey => this[Key.M];
        public KeyControl spaceKey => this[Key.Space];
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}

namespace UnityEngine.Rendering
{
    // Stand-in for the render pipeline's post-processing volume.
    public class VolumeProfile : ScriptableObject { }

    public class Volume : Behaviour
    {
        [field: SerializeField] public VolumeProfile profile { get; set; }
    }
}
