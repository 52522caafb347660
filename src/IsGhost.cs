using UnityEngine;

/// <summary>
/// Marks a ghost enemy, which the spawners place at the ghost spawn points; declares no members.
/// </summary>
public class IsGhost : MonoBehaviour
{
}
