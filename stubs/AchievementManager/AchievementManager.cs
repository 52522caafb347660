// Stand-in for the achievements wrapper AchievementManager: no achievement is reported anywhere.
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public void EndlessCheevos(int levelNumber) { }
}
