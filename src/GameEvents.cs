/*
 * Passes the game's notices between components that hold no reference to each other. Each event is
 * static, so handlers belong to the type, not to one object. The shown subscribers join in
 * OnEnable and leave in OnDisable, so a disabled component hears nothing. Events are raised
 * through the instance methods, which means a caller needs a GameEvents component, as
 * GameplayManager keeps in its events field. Each raiser checks for handlers first, so an event
 * with no listeners does nothing; otherwise the handlers run in subscription order before the
 * raiser returns.
 */
using System;
using UnityEngine;

/// <summary>
/// The game's event hub: components subscribe to the static events, and call the methods here to
/// raise them.
/// </summary>
public class GameEvents : MonoBehaviour
{
	/// <summary>
	/// The campaign spawner, GameStats and GameplayManager each clear their own state on this: the
	/// spawner's coroutines and counts, the clock, and the inGame and reset flags.
	/// </summary>
	public static event Action gameReset;
	public static event Action<int> gameStart;
	public static event Action gameWon;
	public static event Action changedLanguage;
	public static event Action<int> genderChanged;
	public static event Action<int> currencyChanged;
	public static event Action currencyChangedNoUpdate;
	public static event Action<int> scoreChanged;
	/// <summary>
	/// Only outside endless mode, the campaign spawner lowers enemyNumbers by one and removes this
	/// Transform from enemyList. The count drops even when the Transform is not in the list.
	/// </summary>
	public static event Action<int, Transform> monsterKilled;
	public static event Action<int, Vector3> monsterScore;
	public static event Action abilityKilled;
	/// <summary>
	/// The int is a boss's Enemy.EnemyID number. The campaign spawner counts a boss kill just as it
	/// counts a monster kill.
	/// </summary>
	public static event Action<int, Vector3, Transform> bossKillEvent;
	public static event Action<int, Vector3> trapKilledEvent;
	public static event Action<int, Vector3> objBroken;
	public static event Action<Vector3> trophyGainedEvent;
	public static event Action monstersEnabled;
	/// <summary>
	/// The int is an area id from 0 to 3. The campaign spawner swaps its spawn and store points and
	/// sets bLevelChanged. That flag is what lets RunLevels go on after a changeLevelAfter level,
	/// so the area change has to raise this.
	/// </summary>
	public static event Action<int> levelChangeTo;
	public static event Action<int> weaponChangeEvent;
	public static event Action<int> abilityChangeEvent;
	/// <summary>
	/// In the campaign, the spawner kills its level coroutines and waits. softRes then reruns
	/// RunLevels from the start of the current level, while StopPause ends the wait for good.
	/// </summary>
	public static event Action deathEvent;
	public static event Action playerDead;
	public static event Action playerResurrected;
	public static event Action softRes;
	/// <summary>
	/// Each raise flips GameStats between running and stopped, so stop and restart calls must come
	/// in pairs.
	/// </summary>
	public static event Action pauseTimer;
	public static event Action heartGained;
	public static event Action<int> pickupHeart;
	public static event Action<int> bigHeartPickedUp;
	public static event Action<int> itemGained;
	public static event Action<int> itemUsed;
	public static event Action<int> healthPotionGained;
	public static event Action<int> resPotionGained;
	public static event Action<int> invulnGained;
	public static event Action<int> mayhemGained;
	public static event Action<int> reachGained;
	public static event Action<int> spinGained;
	public static event Action<ActiveMenu> continueAvailable;
	public static event Action<ActiveMenu> readyButtons;
	public static event Action<ActiveMenu> botIncremented;

	public void GameReset() { if (gameReset != null) gameReset(); }
	/// <summary>
	/// GameplayManager raises this after startDelay, once the spawner for the mode has started,
	/// passing EnemySpawner.currentLevelNumber.
	/// </summary>
	public void GameStart(int level) { if (gameStart != null) gameStart(level); }
	/// <summary>
	/// The end of the game was reached: the game is won.
	/// </summary>
	public void GameEndReached() { if (gameWon != null) gameWon(); }
	public void ChangedLanguage() { if (changedLanguage != null) changedLanguage(); }
	public void GenderChanged(int gender) { if (genderChanged != null) genderChanged(gender); }
	/// <summary>
	/// Gold was gained; the gold notice shows the amount.
	/// </summary>
	public void CurrencyChanged(int amount) { if (currencyChanged != null) currencyChanged(amount); }
	/// <summary>
	/// The coin total changed; no gold notice is shown for it.
	/// </summary>
	public void CurrencyChangedNoUpdate() { if (currencyChangedNoUpdate != null) currencyChangedNoUpdate(); }
	public void ScoreChanged(int score) { if (scoreChanged != null) scoreChanged(score); }
	public void MonsterKill(int id, Transform monster) { if (monsterKilled != null) monsterKilled(id, monster); }
	public void MonsterScorePop(int score, Vector3 position) { if (monsterScore != null) monsterScore(score, position); }
	public void AbilityKill() { if (abilityKilled != null) abilityKilled(); }
	public void BossKilled(int id, Vector3 position, Transform boss) { if (bossKillEvent != null) bossKillEvent(id, position, boss); }
	public void TrapKilled(int id, Vector3 position) { if (trapKilledEvent != null) trapKilledEvent(id, position); }
	public void BrokeObject(int id, Vector3 position) { if (objBroken != null) objBroken(id, position); }
	public void TrophyPickedUp(Vector3 position) { if (trophyGainedEvent != null) trophyGainedEvent(position); }
	public void LevelChangeTo(int level) { if (levelChangeTo != null) levelChangeTo(level); }
	public void CallDeathEvent() { if (deathEvent != null) deathEvent(); }
	public void PlayerDied() { if (playerDead != null) playerDead(); }
	public void PlayerResurrected() { if (playerResurrected != null) playerResurrected(); }
	public void ResurrectSoft() { if (softRes != null) softRes(); }
	public void PauseTimer() { if (pauseTimer != null) pauseTimer(); }
	public void HeartGain() { if (heartGained != null) heartGained(); }
	public void PickedUpHeart(int amount) { if (pickupHeart != null) pickupHeart(amount); }
	public void PickedUpBigHeart(int amount) { if (bigHeartPickedUp != null) bigHeartPickedUp(amount); }
	public void ItemUsed(int amount) { if (itemUsed != null) itemUsed(amount); }
	public void GainedHealthPotion(int amount) { if (healthPotionGained != null) healthPotionGained(amount); }
	public void GainedResPotion(int amount) { if (resPotionGained != null) resPotionGained(amount); }
	public void InvulnerableGain(int amount) { if (invulnGained != null) invulnGained(amount); }
	public void MayhemGain(int amount) { if (mayhemGained != null) mayhemGained(amount); }
	public void ReachGain(int amount) { if (reachGained != null) reachGained(amount); }
	public void SpinGain(int amount) { if (spinGained != null) spinGained(amount); }
	/// <summary>
	/// A menu's continue button may be offered.
	/// </summary>
	public void ContinueAvailable(ActiveMenu menu) { if (continueAvailable != null) continueAvailable(menu); }
	/// <summary>
	/// A menu's buttons are ready to take the controller's focus.
	/// </summary>
	public void ReadyButtons(ActiveMenu menu) { if (readyButtons != null) readyButtons(menu); }
	/// <summary>
	/// The testing bot moved on to the next menu.
	/// </summary>
	public void BotWasIncremented(ActiveMenu menu) { if (botIncremented != null) botIncremented(menu); }
}
