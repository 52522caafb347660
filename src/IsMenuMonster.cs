using UnityEngine;

/// <summary>
/// Marks a monster that lives in a menu: abilities spare it and its death leaves no death spawn.
/// </summary>
public class IsMenuMonster : MonoBehaviour
{
}
