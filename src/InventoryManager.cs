/*
 * Manages a two-slot potion inventory and the HUD animations that fill it. Gain events from
 * GameEvents store item keys through AddItem, and each slot's sprite comes from itemsDict.
 * OnPressItem1 and OnPressItem2 pass a slot's key to the power-up manager. That step waits for
 * LateUpdate for every key except the resurrect key 6, whose slot KillFX empties after Resurrect.
 * The Acquire methods fly a pooled sprite from a world position to a HUD target along a DOTween
 * path; the matching PickupAtDestination method raises events, applies the pickup and despawns the
 * oldest sprite in its list. Start allocates the arrays that every handler subscribed in OnEnable
 * reads.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using DarkTonic;

public class InventoryManager : MonoBehaviour {
    /// <summary>
    /// Set by a slot press and consumed in the next LateUpdate; item1WasUsed picks which slot that
    /// deferred use empties.
    /// </summary>
    private bool itemUse;
    private bool item1WasUsed;

    /// <summary>
    /// Item key per slot, 0 meaning empty; keys 1 to 6 index itemsDict, and 6 is the resurrect
    /// potion. Static, so all instances share one array, and each Start replaces it.
    /// </summary>
    public static int[] heldItems;
    /// <summary>
    /// Reservations handed out by CheckForSlot, kept apart from heldItems; use, KillFX, GameReset
    /// and DemoItem clear them.
    /// </summary>
    public bool[] occupiedSlot;
    /// <summary>
    /// Flying sprites in spawn order; each arrival despawns the oldest entry, which is the arriving
    /// sprite as long as flights end in the order they began, as they do with one shared
    /// travelTime.
    /// </summary>
    public List<Transform> spawnedPotionsList;
    public List<Transform> spawnedHeartsList;
    public List<Transform> spawnedCoinList;
    public List<Transform> spawnedScoreList;
    public Transform coinTarget;
    public Transform scoreTarget;

    public dfSprite inventoryItem1;
    public dfSprite inventoryItem2;
    public PowerUpManager pum;
    public PlayerHealth ph;
    public Dictionary<int, string> itemsDict;
    public bool availableSlot;
    public Transform resurrectFX;
    private GameEvents events;
    public dfButton button1;
    public dfButton button2;
    /// <summary>
    /// Set on death and cleared by soft resurrection or reset; while set, neither slot press does
    /// anything.
    /// </summary>
    private bool potionBlock;
    public dfGUIManager manager;
    public float btnChangeTime = .3f;
    public float travelTime = 0.5f;
    public float yVarianceMax;
    public Transform potionFX;
    public Transform potionFXnoUI;
    /// <summary>
    /// Flying icon per potion id 0 to 5; these ids run one below the item keys used by itemsDict
    /// and heldItems.
    /// </summary>
    private string[] iconsDict;
    private Transform motionTarget;
    public Transform spawnedPotionUI;
    public Transform spawnedHeartUI;
    public Transform spawnedCoinUI;
    public Transform spawnedScoreUI;
    /// <summary>
    /// Latest sprite spawned by any Acquire method; the arrival bursts are placed at its position.
    /// </summary>
    private Transform spawned;
    private int potionID;
    private Transform player;
    public PlayerStats ps;

    private int itemPickup = -1;

    // Use this for initialization
    void Start() {
        itemUse = false;
        potionBlock = false;
        spawnedPotionsList = new List<Transform>();
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
        // Both slots start empty, and key 0 maps to the transparent sprite.
        heldItems = new int[2];
        occupiedSlot = new bool[2];
        itemsDict = new Dictionary<int, string>();
        heldItems[0] = 0;
        heldItems[1] = 0;
        availableSlot = true;
        itemsDict.Add(0, "transparent");
        itemsDict.Add(1, "gui_potions_40x44_0010");
        itemsDict.Add(2, "gui_potions_40x44_0008");
        itemsDict.Add(3, "gui_potions_40x44_0007");
        itemsDict.Add(4, "gui_potions_40x44_0006");
        itemsDict.Add(5, "gui_potions_40x44_0011");
        itemsDict.Add(6, "gui_potions_40x44_0009");
        iconsDict = new string[6];
        iconsDict[0] = "gui_potions_40x44_0001";
        iconsDict[1] = "gui_potions_40x44_0005";
        iconsDict[2] = "gui_potions_40x44_0000";
        iconsDict[3] = "gui_potions_40x44_0003";
        iconsDict[4] = "gui_potions_40x44_0002";
        iconsDict[5] = "gui_potions_40x44_0004";
        player = GameObject.FindGameObjectWithTag("Player").transform;
    }

    void OnEnable() {
        GameEvents.spinGained += HandleSpinGained;
        GameEvents.reachGained += HandleReachGained;
        GameEvents.invulnGained += HandleInvulnGain;
        GameEvents.mayhemGained += HandleMayhemGain;
        GameEvents.healthPotionGained += HandleHealthPotion;
        GameEvents.resPotionGained += HandleResPotion;
        GameEvents.itemGained += HandleItemGain;
        GameEvents.gameReset += GameReset;
        GameEvents.deathEvent += HandleDeathEvent;
        GameEvents.softRes += HandleSoftRes;
    }

    void OnDisable() {
        GameEvents.spinGained -= HandleSpinGained;
        GameEvents.reachGained -= HandleReachGained;
        GameEvents.invulnGained -= HandleInvulnGain;
        GameEvents.mayhemGained -= HandleMayhemGain;
        GameEvents.healthPotionGained -= HandleHealthPotion;
        GameEvents.resPotionGained -= HandleResPotion;
        GameEvents.itemGained -= HandleItemGain;
        GameEvents.gameReset -= GameReset;
        GameEvents.deathEvent -= HandleDeathEvent;
        GameEvents.softRes -= HandleSoftRes;
    }

    void HandleSoftRes() {
        potionBlock = false;
    }

    /// <summary>
    /// Death blocks presses and disables both buttons; HandleSoftRes lifts only the block, so the
    /// buttons stay non-interactive until GameReset.
    /// </summary>
    void HandleDeathEvent() {
        potionBlock = true;
        button1.IsInteractive = false;
        button2.IsInteractive = false;
    }

    /// <summary>
    /// Restores the empty inventory: both keys 0, both reservations released, transparent sprites,
    /// buttons interactive and nothing blocked or pending.
    /// </summary>
    void GameReset() {
        itemUse = false;
        potionBlock = false;
        button1.IsInteractive = true;
        button2.IsInteractive = true;
        heldItems[0] = 0;
        inventoryItem1.SpriteName = "transparent";
        occupiedSlot[0] = false;
        heldItems[1] = 0;
        inventoryItem2.SpriteName = "transparent";
        occupiedSlot[1] = false;
        availableSlot = true;
    }


    /// <summary>
    /// Performs the use requested by a press: passes the slot's key to the power-up manager, raises
    /// ItemUsed with 1 for either slot, then empties the key, reservation and sprite. One use runs
    /// per frame, so if both slots are pressed in one frame, item1WasUsed holds the later press and
    /// only that slot is used.
    /// </summary>
    void LateUpdate() {
        if (itemUse) {
            DLog.Log("Reached itenuse detedcted");
            itemUse = false;
            if (item1WasUsed) {
                pum.ReceiveButtonPress(heldItems[0]);
                events.ItemUsed(1);
                heldItems[0] = 0;
                availableSlot = true;
                DLog.Log("setting occupied slot 0 to false in pressitem1");
                occupiedSlot[0] = false;
                inventoryItem1.SpriteName = "transparent";
            } else {
                pum.ReceiveButtonPress(heldItems[1]);
                events.ItemUsed(1);
                heldItems[1] = 0;
                availableSlot = true;
                DLog.Log("setting occupied slot 1 to false in pressitem2");
                occupiedSlot[1] = false;
                inventoryItem2.SpriteName = "transparent";
            }
        }
    }

    /// <summary>
    /// Ignored when the slot is empty, the player is dead, mayhem is running or potions are
    /// blocked. Keys other than 6 are deferred to LateUpdate; key 6 goes straight to the power-up
    /// manager and stays in the slot until KillFX clears it after Resurrect.
    /// </summary>
    public void OnPressItem1() {
        DLog.Log("Reached onpi1");
        if (heldItems[0] != 0 && !PlayerHealth.playerIsDead && !MayhemTest.inMayhem && !potionBlock) {
            DLog.Log("Reached inside onpi1");
            PoolBoss.SpawnInPool(potionFX, inventoryItem1.transform.position, Quaternion.identity);
            if (heldItems[0] != 6) {
                DLog.Log("Reached setting bool");
                itemUse = true;
                item1WasUsed = true;
            } else {
                pum.ReceiveButtonPress(heldItems[0]);  //only the resurrect effect has no construc/destruct combo
            }
        }
    }

    /// <summary>
    /// Same checks and split as OnPressItem1, for the second slot.
    /// </summary>
    public void OnPressItem2() {
        if (heldItems[1] != 0 && !PlayerHealth.playerIsDead && !MayhemTest.inMayhem && !potionBlock) {
            PoolBoss.SpawnInPool(potionFX, inventoryItem2.transform.position, Quaternion.identity);
            if (heldItems[1] != 6) {
                itemUse = true;
                item1WasUsed = false;
            } else {
                pum.ReceiveButtonPress(heldItems[1]);  //only the resurrect effect has no construc/destruct combo
            }
        }
    }

    /// <summary>
    /// Plays the resurrection effect over whichever slot holds key 6, checking slot one first, and
    /// lets KillFX end it after one second.
    /// </summary>
    public void Resurrect() {
        Transform spawnedFx = PoolBoss.SpawnInPool(resurrectFX, transform.position, Quaternion.identity);
        if (heldItems[0] == 6) {
            spawnedFx.transform.position = inventoryItem1.transform.position;
        } else {
            spawnedFx.transform.position = inventoryItem2.transform.position;
        }
        Timing.RunCoroutine(KillFX(spawnedFx, 1.0f));
    }


    /// <summary>
    /// Waits on real time, so the delays pass even when Time.timeScale is zero. It then stops
    /// emission on the effect and every child particle system, empties the resurrect slot, and
    /// waits another second before despawning so live particles can finish.
    /// </summary>
    private IEnumerator<float> KillFX(Transform spawnEffect, float timer) {
        float endTime = Time.realtimeSinceStartup + timer;
        while (Time.realtimeSinceStartup < endTime) {
            yield return Timing.WaitForOneFrame;
        }
        GameObject fx = spawnEffect.gameObject;
        ParticleSystem fx_ps = fx.GetComponent<ParticleSystem>();
        if (fx_ps != null)
            fx.GetComponent<ParticleSystem>().enableEmission = false;
        ParticleSystem[] particleSystems = fx.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleSystems.Length; i++) {
            particleSystems[i].enableEmission = false;
        }
        // Slot two is cleared whenever slot one does not hold 6, whatever slot two holds.
        if (heldItems[0] == 6) {
            DLog.Log("setting occupied slot 0 to false in killfx");
            occupiedSlot[0] = false;
            heldItems[0] = 0;
            inventoryItem1.SpriteName = "transparent";
        } else {
            DLog.Log("setting occupied slot 1 to false in killfx");
            occupiedSlot[1] = false;
            heldItems[1] = 0;
            inventoryItem2.SpriteName = "transparent";
        }
        availableSlot = true;
        endTime = Time.realtimeSinceStartup + 1f;
        while (Time.realtimeSinceStartup < endTime) {
            yield return Timing.WaitForOneFrame;
        }
        PoolBoss.Despawn(spawnEffect);
    }

    /// <summary>
    /// Each gain handler ignores quant and adds one item with a fixed key, one above the matching
    /// potion id used by iconsDict and PickupAtDestinationPotion.
    /// </summary>
    public void HandleMayhemGain(int quant) {
        AddItem(1);
    }

    public void HandleReachGained(int quant) {
        AddItem(2);
    }

    public void HandleSpinGained(int quant) {
        AddItem(3);
    }

    public void HandleInvulnGain(int quant) {
        AddItem(4);
    }

    public void HandleHealthPotion(int quant) {
        AddItem(5);
    }

    public void HandleResPotion(int quant) {
        // With both slots already holding resurrect potions, another one sets doubleRes on the
        // power-up manager instead of being stored.
        if (heldItems[0] == 6 && heldItems[1] == 6) {
            pum.doubleRes = true;
        } else {
            AddItem(6);
        }
    }

    public void HandleItemGain(int key) {
        DLog.Log("Inventorymanager handling item gain");
        AddItem(key);
    }

    /// <summary>
    /// Puts the key in the first empty slot and shows its sprite; with both slots full the key is
    /// dropped. availableSlot turns false once both slots hold nonzero keys. A key missing from
    /// itemsDict is stored but leaves that slot's sprite unchanged. Example: slots (3,0) and
    /// AddItem(5) give (3,5) with availableSlot false.
    /// </summary>
    public void AddItem(int key) {
        string spriteName = string.Empty;
        if (heldItems[0] == 0) {
            DLog.Log("Item 1 Empty");
            heldItems[0] = key;
            if (heldItems[1] != 0) {
                availableSlot = false;
            }

            DLog.Log("Item Pickup: " + key);
            if (itemsDict.TryGetValue(key, out spriteName)) {
                inventoryItem1.SpriteName = spriteName;
            }
        } else if (heldItems[1] == 0) {
            DLog.Log("Item 2 Empty");
            heldItems[1] = key;

            if (heldItems[1] != 0) {
                availableSlot = false;
            }

            if (itemsDict.TryGetValue(key, out spriteName)) {
                inventoryItem2.SpriteName = spriteName;
            }
        }
    }

    /// <summary>
    /// Reserves a slot and reports whether one was free: both reserved gives false; otherwise the
    /// first unreserved slot, slot one before slot two, is marked and true returned. It reads
    /// occupiedSlot only, never heldItems.
    /// </summary>
    public bool CheckForSlot() {
        if (occupiedSlot[0] && occupiedSlot[1]) {
            return false;
        }
        if (!occupiedSlot[0] && occupiedSlot[1]) {
            occupiedSlot[0] = true;
            return true;
        }
        if (occupiedSlot[0] && !occupiedSlot[1]) {
            occupiedSlot[1] = true;
            return true;
        }
        if (!occupiedSlot[0] && !occupiedSlot[1]) {
            occupiedSlot[0] = true;
            return true;
        }
        return true;
    }


    /// <summary>
    /// Like AddItem, except that when slot one is taken the key goes into slot two whether or not
    /// it is empty, replacing what was there.
    /// </summary>
    public void AddQuestItem(int key) {
        string spriteName = string.Empty;
        if (heldItems[0] == 0) {
            DLog.Log("Item 1 Empty");
            heldItems[0] = key;
            if (heldItems[1] != 0) {
                availableSlot = false;
            }

            DLog.Log("Item Pickup: " + key);
            if (itemsDict.TryGetValue(key, out spriteName)) {
                inventoryItem1.SpriteName = spriteName;
            }
        } else {
            DLog.Log("Item 2 Empty");
            heldItems[1] = key;

            if (heldItems[1] != 0) {
                availableSlot = false;
            }

            if (itemsDict.TryGetValue(key, out spriteName)) {
                inventoryItem2.SpriteName = spriteName;
            }
        }
    }

    /// <summary>
    /// slot must be 0 or 1; the key is written directly, availableSlot and occupiedSlot are left
    /// untouched, and the sprite changes only for keys in itemsDict, with any slot other than 0
    /// updating the second sprite.
    /// </summary>
    public void ReplaceItem(int slot, int key) {
        string spriteName = string.Empty;

        heldItems[slot] = key;

        if (itemsDict.TryGetValue(key, out spriteName)) {
            if (slot == 0) {
                inventoryItem1.SpriteName = spriteName;
            } else {
                inventoryItem2.SpriteName = spriteName;
            }
        }
    }



    /// <summary>
    /// Flies a potion icon to the slot it will fill, slot one if empty and otherwise slot two, then
    /// calls PickupAtDestinationPotion with the captured id. id must be 0 to 5 to index iconsDict.
    /// </summary>
    public void AcquirePotion(int id, Transform location) {
        DLog.Log("Acquiring potion " + id, Color.cyan);
        potionID = id;
        if (heldItems[0] == 0) {
            motionTarget = GameObject.FindGameObjectWithTag("InvTarg1").transform;
        } else {
            motionTarget = GameObject.FindGameObjectWithTag("InvTarg2").transform;
        }
        dfSprite itemSlot = motionTarget.GetComponent<dfSprite>();

        // The world position becomes screen pixels and then GUI coordinates, which place the
        // sprite where the pickup was seen.
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(location.position);
        Vector2 guiPosition = manager.ScreenToGui(screenPosition);
        spawned = PoolBoss.SpawnInPool(spawnedPotionUI, transform.position, Quaternion.identity);
        spawnedPotionsList.Add(spawned);
        PoolBoss.SpawnInPool(potionFXnoUI, ph.transform.position, Quaternion.identity);
        dfSprite potionItem = spawned.gameObject.GetComponent<dfSprite>();
        potionItem.SpriteName = iconsDict[id];
        potionItem.RelativePosition = guiPosition;
        potionItem.ZOrder = 99;

        Vector3[] path = new Vector3[2];
        // Control point a random 33 to 66 percent of the way from sprite to slot, raised by up to
        // yVarianceMax: sprite at x 0, slot at x 10 and fraction 0.5 give x 5 before the lift.
        Vector3 halfway = potionItem.transform.position - (potionItem.transform.position - itemSlot.transform.position) * Random.Range(.33f, .66f);
        float yVariance = Random.Range(0, yVarianceMax);
        path[0] = new Vector3(halfway.x, halfway.y + yVariance, halfway.z);
        path[1] = itemSlot.transform.position;

        // Curves through the control point to the slot over travelTime; the lambda captures id, so
        // each flight reports its own potion.
        potionItem.transform.DOLocalPath(path, travelTime, PathType.CatmullRom, PathMode.Ignore, 10, Color.green).OnComplete(() => PickupAtDestinationPotion(id));
    }

    /// <summary>
    /// Same flight as AcquirePotion, toward the coin or score target, with val carried through to
    /// PickupAtDestinationCoin.
    /// </summary>
    public void AcquireCoinOrScore(Transform location, bool isCoin, int val = 0) {
        DLog.Log("Acquiring coin ", Color.cyan);
        if (isCoin) {
            motionTarget = coinTarget;
            spawned = PoolBoss.SpawnInPool(spawnedCoinUI, transform.position, Quaternion.identity);
            spawnedCoinList.Add(spawned);
        } else {
            motionTarget = scoreTarget;
            spawned = PoolBoss.SpawnInPool(spawnedScoreUI, transform.position, Quaternion.identity);
            spawnedScoreList.Add(spawned);

        }
        dfSprite itemSlot = motionTarget.GetComponent<dfSprite>();

        Vector3 screenPosition = Camera.main.WorldToScreenPoint(location.position);
        Vector2 guiPosition = manager.ScreenToGui(screenPosition);

        PoolBoss.SpawnInPool(potionFXnoUI, ph.transform.position, Quaternion.identity);
        // If setting up the flight throws, the exception is logged and the pickup completes at
        // once, so the coin or score still counts and its list entry is still removed.
        try {
            dfSprite heartItem = spawned.gameObject.GetComponent<dfSprite>();
            heartItem.RelativePosition = guiPosition;
            heartItem.ZOrder = 99;

            Vector3[] path = new Vector3[2];
            Vector3 halfway = heartItem.transform.position - (heartItem.transform.position - itemSlot.transform.position) * Random.Range(.33f, .66f);
            float yVariance = Random.Range(0, yVarianceMax);
            path[0] = new Vector3(halfway.x, halfway.y + yVariance, halfway.z);
            path[1] = itemSlot.transform.position;

            // isCoin and val are captured per call, as the potion's id is.
            heartItem.transform.DOLocalPath(path, travelTime, PathType.CatmullRom, PathMode.Ignore, 10, Color.green).OnComplete(() => PickupAtDestinationCoin(isCoin, val));
        } catch (System.Exception ex) {
            DLog.Log("Exception caught: " + ex);
            PickupAtDestinationCoin(isCoin, val);
        }
    }

    public void AcquireHeart(Transform location) {
        DLog.Log("Acquiring heart", Color.cyan);
        // The target heart follows ph.enabledHearts length 3, 4 or 5; any other length leaves
        // motionTarget as the previous Acquire call set it.
        switch (ph.enabledHearts.Length) {
            case 3:
                motionTarget = GameObject.FindGameObjectWithTag("HeartTarg1").transform;
                break;
            case 4:
                motionTarget = GameObject.FindGameObjectWithTag("HeartTarg2").transform;
                break;
            case 5:
                motionTarget = GameObject.FindGameObjectWithTag("HeartTarg3").transform;
                break;
        }

        dfSprite itemSlot = motionTarget.GetComponent<dfSprite>();

        Vector3 screenPosition = Camera.main.WorldToScreenPoint(location.position);
        Vector2 guiPosition = manager.ScreenToGui(screenPosition);
        spawned = PoolBoss.SpawnInPool(spawnedHeartUI, transform.position, Quaternion.identity);
        spawnedHeartsList.Add(spawned);
        PoolBoss.SpawnInPool(potionFX, spawned.position, Quaternion.identity);
        dfSprite heartItem = spawned.gameObject.GetComponent<dfSprite>();
        heartItem.RelativePosition = guiPosition;
        heartItem.ZOrder = 99;

        Vector3[] path = new Vector3[2];
        Vector3 halfway = heartItem.transform.position - (heartItem.transform.position - itemSlot.transform.position) * Random.Range(.33f, .66f);
        float yVariance = Random.Range(0, yVarianceMax);
        path[0] = new Vector3(halfway.x, halfway.y + yVariance, halfway.z);
        path[1] = itemSlot.transform.position;

        heartItem.transform.DOLocalPath(path, travelTime, PathType.CatmullRom, PathMode.Ignore, 10, Color.green).OnComplete(PickupAtDestinationHeart);
    }

    /// <summary>
    /// Raises PickedUpBigHeart, adds health through ph and despawns the oldest flying heart. The
    /// burst goes to spawned, the latest sprite from any Acquire method, which is not this heart
    /// when flights overlap.
    /// </summary>
    private void PickupAtDestinationHeart() {
        MasterAudio.PlaySoundAndForget("Item - Heart Collect 02");
        DLog.Log("PickupAtDestination()");
        events.PickedUpBigHeart(1);
        ph.HealthAdd();
        PoolBoss.SpawnInPool(potionFX, spawned.position, Quaternion.identity);
        PoolBoss.Despawn(spawnedHeartsList[0]);
        spawnedHeartsList.RemoveAt(0);
    }

    /// <summary>
    /// CurrencyChanged receives the value before doubling, while AddCoins gets twice it when the
    /// doubler is engaged: val 5 raises 5 and adds 10. A score raises TrophyPickedUp at the
    /// player's position instead.
    /// </summary>
    private void PickupAtDestinationCoin(bool isCoin, int val) {
        MasterAudio.PlaySoundAndForget("Item - Heart Collect 02");
        DLog.Log("PickupAtDestination()");
        PoolBoss.SpawnInPool(potionFX, spawned.position, Quaternion.identity);
        if (isCoin) {
            events.CurrencyChanged(val);
            if (CoinDoublerScript.engaged) {
                val *= 2;
            }
            ps.AddCoins(val);
            PoolBoss.Despawn(spawnedCoinList[0]);
            spawnedCoinList.RemoveAt(0);
        } else {
            events.TrophyPickedUp(player.position);
            PoolBoss.Despawn(spawnedScoreList[0]);
            spawnedScoreList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Maps potion ids 0 to 5 onto the gain events; any other id raises nothing but still plays the
    /// sound, spawns the burst and despawns.
    /// </summary>
    private void PickupAtDestinationPotion(int id) {
        MasterAudio.PlaySoundAndForget("Item - Potion Collect 01");
        DLog.Log("PickupAtDestination()");
        switch (id) {
            case 0:
                events.MayhemGain(1);
                break;
            case 1:
                events.ReachGain(1);
                break;
            case 2:
                events.SpinGain(1);
                break;
            case 3:
                events.InvulnerableGain(1);
                break;
            case 4:
                events.GainedHealthPotion(1);
                break;
            case 5:
                events.GainedResPotion(1);
                break;
        }
        PoolBoss.SpawnInPool(potionFX, spawned.position, Quaternion.identity);
        PoolBoss.Despawn(spawnedPotionsList[0]);
        spawnedPotionsList.RemoveAt(0);
    }

    /// <summary>
    /// Empties both slots and reservations, then adds itemID, which therefore lands in slot one.
    /// </summary>
    public void DemoItem(int itemID) {
        DLog.Log("setting occupied slot 0 to false in demoitem");
        heldItems[0] = 0;
        inventoryItem1.SpriteName = "transparent";
        occupiedSlot[0] = false;
        heldItems[1] = 0;
        inventoryItem2.SpriteName = "transparent";
        availableSlot = true;
        occupiedSlot[1] = false;
        AddItem(itemID);
    }
}
