using UnityEngine;

/// <summary>
/// Holds the description of one special ability that can be bought; nameKey and descriptionKey sit
/// next to the plain text fields.
/// </summary>
public class SpecialAbilityData : MonoBehaviour {

    public int abilityNumber;
    public string abilityName;
    public int nameKey;
    public string abilityDescription;
    public int descriptionKey;
    public string spriteName;
    /// <summary>
    /// The price of the ability, in gold coins.
    /// </summary>
    public int costInGold;
    public string unlockKey;  //Something that the player has to do in order to unlock it
}
