using UnityEngine;

/// <summary>
/// The player's fade helper; declares no members.
/// </summary>
public class FadeObjectInOut : MonoBehaviour
{
}
