/*
 * Holds hit points for one object: Damage subtracts and sets dead once hp reaches zero or below,
 * Heal adds up to maxHP, and HealAll refills it. On a Player-tagged object each change raises
 * PlayerHealth.healthChange, and damage is skipped while god mode or mayhem is on. gameReset
 * clears dead but leaves hp as it is.
 */
using UnityEngine;

public class HealthScript : MonoBehaviour {
	public int hp = 1;
	public int maxHP = 6;
	public int baseMaxHP;
    public bool dead;
	public bool isEnemy = true;

    private void OnEnable() {
        GameEvents.gameReset += GameReset;
    }

    private void OnDisable() {
        GameEvents.gameReset -= GameReset;
    }

    private void GameReset() {
        dead = false;
    }

    public void Damage(int damageCount) {
        if (transform.tag == "Player") {
            if (!AppOptions.isGodMode && !MayhemTest.inMayhem) {
                hp -= damageCount;
                if (transform.tag == "Player") {
                    PlayerHealth.healthChange = true;
                }
                if (hp <= 0) {
                    DLog.Log("healthscript dead true 1");
                    dead = true;
                }
            }
        } else {
            hp -= damageCount;
            if (transform.tag == "Player") {
                PlayerHealth.healthChange = true;
            }
            if (hp <= 0) {
                DLog.Log("healthscript dead true 2");
                dead = true;
            }
        }
    }

    /// <summary>
    /// Healing applies only while hp is below maxHP, and the sum is clamped: hp 5 of 6 healed by 3
    /// ends at 6.
    /// </summary>
    public void Heal(int healCount) {
		if (hp < maxHP) {
			hp += healCount;
			if(hp > maxHP) {
				hp = maxHP;
			}
		}
		if (transform.tag == "Player") {
			PlayerHealth.healthChange = true;
		}
	}

	public void HealAll() {
		hp = maxHP;
		if (transform.tag == "Player") {
			PlayerHealth.healthChange = true;
		}
	}
}
