using UnityEngine;

/// <summary>
/// The player's weapon list; declares no members.
/// </summary>
public class WeaponList : MonoBehaviour
{
}
