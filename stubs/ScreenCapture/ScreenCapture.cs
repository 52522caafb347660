// Stand-in for the screen-capture plugin's ScreenCapture component and its CaptureMethod: nothing is captured.
using UnityEngine;

public class ScreenCapture : MonoBehaviour { }

public enum CaptureMethod { }
