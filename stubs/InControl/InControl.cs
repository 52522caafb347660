// Stand-in for InControl's input devices: no real device is read; the caller (host or test) sets each device's direction and pressed controls.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum InputControlType { Action1, Action2, Action3, RightTrigger, RightBumper, Command }

    /// <summary>A stick's two axes, each from -1 to 1; the caller sets them.</summary>
    public class TwoAxisInputControl
    {
        public float X, Y;
    }

    public class InputDevice
    {
        readonly HashSet<InputControlType> pressed = new HashSet<InputControlType>();
        public readonly TwoAxisInputControl Direction = new TwoAxisInputControl();

        /// <summary>Whether the control is held.</summary>
        public bool GetControl(InputControlType control) => pressed.Contains(control);

        /// <summary>Holds or releases a control (the host's or a test's call).</summary>
        public void SetControl(InputControlType control, bool isPressed)
        {
            if (isPressed) pressed.Add(control); else pressed.Remove(control);
        }
    }

    public static class InputManager
    {
        static InputManager() { StandIn.Cleared += () => ActiveDevice = new InputDevice(); }

        /// <summary>The device the game reads; a fresh idle device until the caller sets another (e.g. TouchManager.Device).</summary>
        public static InputDevice ActiveDevice { get; set; } = new InputDevice();
    }

    /// <summary>The on-screen controls' component; its device is the touch stick.</summary>
    public class TouchManager : MonoBehaviour
    {
        static TouchManager() { StandIn.Cleared += () => Device = new InputDevice(); }

        public static InputDevice Device { get; private set; } = new InputDevice();
    }

    public class TouchStickControl : MonoBehaviour { }
}
