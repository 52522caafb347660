/*
 * Sets damage at Awake to damage plus baseAttackDamage, capped at maxDamage; e.g. 5+3 with cap 7
 * gives 7.
 */
using UnityEngine;

[System.Serializable]
public class DamageMod : MonoBehaviour
{
    public int baseAttackDamage; //variable for player weapon damage.
    public int damage;
    public int maxDamage;

    void Awake()
    {
        Initialize();
    }

    protected void Initialize()
    {
        damage = damage + baseAttackDamage < maxDamage ? damage + baseAttackDamage : maxDamage;
    }
}
