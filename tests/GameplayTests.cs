/*
 * xUnit tests that build a PlayWorld, or a MenuWorld for the tutorial, start it and then drive it.
 * They set input and static flags, send collision and trigger messages, and advance time with
 * StandIn or PlayWorld.Run, then assert on component fields, static flags, pool counts and saved
 * prefs. The PlayWorld constructor resets most statics. A static it does not reset,
 * AppOptions.gLanguage, is restored by the test that changes it. Private fields and running
 * coroutine lists are read through reflection where nothing public exposes them.
 */
using System.Collections;
using System.Reflection;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

/// <summary>A state of a test enemy's AILogic that counts its entries.</summary>
public class CountingState : MonoBehaviour, AIState
{
    /// <summary>
    /// Counts calls to Enter, so sword tests can see how often the AI entered the state this
    /// component is registered for.
    /// </summary>
    public int entered;
    public int stateID => 0;
    public void Enter() { entered++; }
    public void Execute() { }
    public void Exit() { }
}

public class PlayerMovementTests : Scene
{
    [Fact]
    public void EachControlSchemeMovesThePlayer()
    {
        var w = new PlayWorld().Start();
        // Scheme 3 comes from ResetStatics and reads the touch direction. A full push right for 1
        // s must carry the player past x 2.
        TouchManager.Device.Direction.X = 1;
        StandIn.Run(1f);
        Assert.True(w.player.transform.position.x > 2f);
        // Held against the right wall, the player stays inside it.
        StandIn.Run(3f);
        // The inner face of the right wall is at x 8, so after 3 more seconds the player must be
        // between 6 and 8.
        Assert.InRange(w.player.transform.position.x, 6f, 8f);

        // Scheme 1 reads InputManager.ActiveDevice. A new device held fully down should give a
        // downward velocity below -2 within 0.25 s.
        AppOptions.controls = 1;
        InputManager.ActiveDevice = new InputDevice();
        InputManager.ActiveDevice.Direction.Y = -1;
        StandIn.Run(0.25f);
        Assert.True(w.player.GetComponent<Rigidbody2D>().velocity.y < -2f);

        // With the bot enabled and an Enemy-tagged object at (-6, 4), the bot is expected to
        // target that object and aim at a point exactly ws.radius (1.5) from it. Since the player
        // is near the right wall, that means moving left and up.
        AppOptions.enableBotStat = true;
        var enemy = new GameObject("Enemy") { tag = "Enemy" };
        enemy.transform.position = new Vector3(-6, 4, 0);
        w.player.AddComponent<TestingBot>();
        StandIn.Run(1f);
        Assert.Equal(enemy, TestingBot.enemyTarget);
        Assert.Equal(w.ws.radius, Vector2.Distance(TestingBot.targetPoint, enemy.transform.position), 3);
        Assert.True(w.player.GetComponent<Rigidbody2D>().velocity.x < 0f && w.player.GetComponent<Rigidbody2D>().velocity.y > 0f);

        // Tilt is read against the pose held while calibrating.
        AppOptions.enableBotStat = false;
        // Calibrating while tilted at x 0.6 records xCalibration as 0.6. Under scheme 2, the same
        // tilt then gives no x velocity, while a flat device at x 0, which is 0.6 less, gives a
        // leftward velocity.
        Input.acceleration = new Vector3(0.6f, 0f, -0.8f);
        w.pc.CalibrateTiltInput();
        StandIn.Run(0.5f);
        Assert.Equal(0.6f, PlayerControl.xCalibration, 3);
        AppOptions.controls = 2;
        w.player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        StandIn.Run(0.5f);
        Assert.Equal(0f, w.player.GetComponent<Rigidbody2D>().velocity.x, 3);
        Input.acceleration = new Vector3(0f, 0f, -1f);
        StandIn.Run(0.5f);
        Assert.True(w.player.GetComponent<Rigidbody2D>().velocity.x < 0f);
        Assert.Equal(-2f, w.player.transform.position.z);
    }
}

public class SwordTests : Scene
{
    /// <summary>
    /// Builds an enemy through w.Obj, so it is recorded and inactive until SetActive(true). Its
    /// healthMod and healthScript are the same HealthMod. Its state table has a CountingState for
    /// state 1 and its event table has one for the Hit state. Switching to state 1 and running 0.2
    /// s leaves it settled before the caller touches it.
    /// </summary>
    public static AttackableMod Enemy(PlayWorld w, float health)
    {
        var e = w.Obj("Knight", "Enemy");
        e.transform.position = new Vector3(0, 2, 0);
        foreach (var t in new[] { typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator) }) e.AddComponent(t);
        var a = e.AddComponent<AttackableMod>();
        a.healthMod = a.healthScript = e.AddComponent<HealthMod>();
        a.healthMod.maxHealth = health;
        a.logic = e.AddComponent<AILogic>();
        a.logic.stateTransitionTable = new AITransitionTable();
        a.logic.eventTransitionTable = new AITransitionTable();
        a.logic.stateTransitionTable.AddState(1, e.AddComponent<CountingState>());
        // The Hit value of the enum is cast to its int key because the table is keyed by int.
        a.logic.eventTransitionTable.AddState((int)AILogic.AIComponentState.Hit, e.AddComponent<CountingState>());
        a.sr = e.AddComponent<SpriteRenderer>();
        a.anim = e.GetComponent<Animator>();
        a.spriteObj = a.owner = e;
        a.flashRed = true;
        a.redScript = e.AddComponent<FlashRed>();
        a.hitFX = a.invulnHitFX = PlayWorld.Prefab("HitFX");
        e.SetActive(true);
        a.logic.SwitchToState(1);
        StandIn.Run(0.2f);
        return a;
    }

    [Fact]
    public void TheSwordOrbitsPosesThePlayerAndHurtsWhatItTouches()
    {
        var w = new PlayWorld().Start();
        StandIn.Run(0.3f);
        // A precision of 1 only checks the orbit distance to one decimal place.
        Assert.Equal(1.5f, Vector2.Distance(w.sword.transform.position, w.player.transform.position), 1);
        // A quarter turn counter-clockwise puts the sword on the left: the left pose, drawn from the spin sheet.
        Assert.Equal("spin6", w.player.GetComponent<SpriteRenderer>().sprite.name);

        // With damage fixed at 2, health 5 drops to 3 after one counted hit.
        w.ws.minDamage = w.ws.maxDamage = 2;
        var enemy = Enemy(w, 5);
        // The test takes [0] as state 1's counter and [1] as the Hit state's, the order they were
        // added. One touch is expected to enter Hit once, flash red, set the Hit trigger and,
        // after one step, give the enemy knockback velocity.
        var states = enemy.GetComponents<CountingState>();
        PlayWorld.Touch(enemy.gameObject, w.sword);
        Assert.Equal(3f, enemy.healthMod.currentHealth);
        Assert.True(enemy.stunned);
        Assert.Equal(1, states[1].entered);
        Assert.Equal(Color.red, enemy.sr.color);
        Assert.True(enemy.anim.IsTriggerSet("Hit"));
        StandIn.Step(0.02f);
        Assert.True(enemy.GetComponent<Rigidbody2D>().velocity.magnitude > 0f);

        // A second touch within hitDelay does not count; once the stun ends the state before it comes back.
        PlayWorld.Touch(enemy.gameObject, w.sword);
        Assert.Equal(3f, enemy.healthMod.currentHealth);
        StandIn.Run(0.6f);
        Assert.False(enemy.stunned);
        // state 1 was entered twice: once by SwitchToState in Enemy and once when the stun ended.
        Assert.Equal(2, states[0].entered);

        // Starting from 3, two counted hits of 2 kill. The paired touches in one instant should
        // count once, and the touch after the 0.2 s gap lands again.
        PlayWorld.Touch(enemy.gameObject, w.sword);
        PlayWorld.Touch(enemy.gameObject, w.sword);
        StandIn.Run(0.2f);
        PlayWorld.Touch(enemy.gameObject, w.sword);
        Assert.False(enemy.healthMod.Alive);
    }

    [Fact]
    public void TheSwordsTestTurnStopsAtALowerAngleToo()
    {
        var w = new PlayWorld().Start();
        // With rotating off, only testAnimation turns the sword: first to 270, then to the lower
        // angle 10.
        w.rs.rotating = false;
        w.rs.testAnimation(270);
        StandIn.Run(1f);
        w.rs.testAnimation(10);
        StandIn.Run(1f);
        float heading = w.rs.heading;
        // Shifted by 180, the range 10 to 20 allows a heading from -170 to -160. A further 0.2 s
        // must leave the heading exactly unchanged, which shows the turn stopped.
        Assert.InRange(heading + 180f, 10f, 20f);
        StandIn.Run(0.2f);
        Assert.Equal(heading, w.rs.heading);
    }

    [Fact]
    public void AnInvulnerableEnemyTakesNoHitAndPushesTheAttackerBack()
    {
        var w = new PlayWorld().Start();
        var enemy = Enemy(w, 3);
        enemy.GoInvulnerableForSeconds(1f);
        // The hitter stands at the origin, below the enemy at y 2, so a push away from the enemy
        // shows up as negative y velocity.
        var hitter = new GameObject("Player") { tag = "Player" };
        hitter.AddComponent<CircleCollider2D>();
        var rb = hitter.AddComponent<Rigidbody2D>();
        PowerUpManager.isInvulnerable = true;
        PlayWorld.Touch(enemy.gameObject, hitter);
        StandIn.Step(0.02f);
        Assert.Equal(3f, enemy.healthMod.currentHealth);
        Assert.True(rb.velocity.y < 0f);
        // After the 1 s of enemy invulnerability has run out, a touch costs 1 even though
        // PowerUpManager.isInvulnerable is still true, so health goes from 3 to 2.
        StandIn.Run(1.1f);
        PlayWorld.Touch(enemy.gameObject, hitter);
        Assert.Equal(2f, enemy.healthMod.currentHealth);
    }
}

public class PlayerHealthTests : Scene
{
    static void Touch(PlayWorld w, GameObject enemy) => PlayWorld.Touch(w.player, enemy);

    /// <summary>
    /// The NameHolder name "Slime" is what the death test later expects in ph.killName.
    /// </summary>
    static GameObject Enemy()
    {
        var e = new GameObject("Slime") { tag = "Enemy" };
        e.AddComponent<CircleCollider2D>();
        e.AddComponent<NameHolder>().retrievedName = "Slime";
        return e;
    }

    [Fact]
    public void AnEnemyTouchHurtsOnceAndTheHeartsShowIt()
    {
        var w = new PlayWorld().Start();
        // Six hp shows three hearts, two hp per heart. After one hit, hp 5 leaves the third heart,
        // index 2, at half.
        Assert.Equal(3, w.ph.enabledHearts.Length);
        var enemy = Enemy();
        // Two touches in the same instant must cost only one hp.
        Touch(w, enemy);
        Touch(w, enemy);
        StandIn.Step(0.02f);
        Assert.Equal(5, w.hs.hp);
        Assert.Equal(5f, w.ph.healthMod.currentHealth);
        Assert.Equal("gui_hud_heart_half", w.ph.hearts[2].SpriteName);
        Assert.True(w.ph.hit);

        // God mode and a held block each leave hp at 5 when touched. Both flags are cleared again
        // afterwards.
        AppOptions.isGodMode = true;
        StandIn.Run(0.2f);
        Touch(w, enemy);
        Assert.Equal(5, w.hs.hp);
        AppOptions.isGodMode = false;
        PlayerControl.blockButton = true;
        Touch(w, enemy);
        Assert.Equal(5, w.hs.hp);
        PlayerControl.blockButton = false;

        // Heal(4) from 5 stops at the maximum of 6, and a picked-up heart at full health changes
        // nothing. HealthAdd is then expected to raise hp to 8 and show a fourth heart.
        w.hs.Heal(4);
        Assert.Equal(6, w.hs.hp);
        w.events.PickedUpHeart(2);
        Assert.Equal(6, w.hs.hp);
        w.ph.HealthAdd();
        Assert.Equal(8, w.hs.hp);
        Assert.Equal(4, w.ph.enabledHearts.Length);
    }

    [Fact]
    public void DeathOffersTheReviveThenEndsTheGameWithTheScore()
    {
        var w = new PlayWorld().Start();
        int died = 0;
        GameEvents.playerDead += () => died++;
        // With 1 hp, one touch kills. After 4 s the death offer is showing and the game waits for
        // the purchase.
        w.hs.hp = 1;
        Touch(w, Enemy());
        StandIn.Run(4f);
        Assert.True(w.hs.dead && PlayerHealth.waitingForIAP && w.store.deathOfferPanel.IsVisible);
        // The offer runs for store.deathOfferTime (2 s), so 8 s later it has closed, playerDead
        // has fired once, the HUD is hidden and the sword has been detached from the player.
        StandIn.Run(8f);
        Assert.False(w.store.deathOfferPanel.IsVisible);
        Assert.Equal(1, died);
        Assert.Equal("Slime", w.ph.killName);
        Assert.False(w.gm.hudIntro.hudRoot.IsVisible);
        Assert.Null(w.sword.transform.parent);
        Assert.False(w.score.finalButtons[0].IsVisible || w.score.finalScoreLabel.IsVisible);
        // The results screen reports it is over; the score is then calculated.
        w.ph.questResultsOver = true;
        StandIn.Run(0.1f);
        Assert.True(w.score.finalButtons[0].IsVisible);
        // No enemy was killed, so the final score is "0", and time runs at normal speed again.
        Assert.Equal("0", w.score.finalScoreLabel.Text);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AHeldRevivePotionBringsThePlayerBack()
    {
        var w = new PlayWorld().Start();
        // A revive potion in the inventory turns the fatal touch into a resurrection within 1 s.
        // After 8 s the player is alive at the full 6 hp with controls back and god mode off, and
        // slot 0 is empty.
        w.events.GainedResPotion(1);
        w.hs.hp = 1;
        Touch(w, Enemy());
        StandIn.Run(1f);
        Assert.True(w.ph.resurrected);
        StandIn.Run(8f);
        Assert.False(PlayerHealth.playerIsDead || w.hs.dead || AppOptions.isGodMode);
        Assert.Equal(6, w.hs.hp);
        Assert.True(w.pc.controlsEnabled);
        Assert.Equal(0, InventoryManager.heldItems[0]);
        Assert.Equal(1f, Time.timeScale);
    }
}

public class PowerUpTests : Scene
{
    [Fact]
    public void EachPotionRunsItsEffectAndTimer()
    {
        var w = new PlayWorld().Start();
        w.hs.hp = 1;
        // Button 5 heals from 1 to 5 and records both the low-health quest and the potion use.
        w.pum.ReceiveButtonPress(5);
        Assert.Equal(5, w.hs.hp);
        Assert.True(w.qcl.lowHealthQuestDone && w.qcl.healthPotionUsed);

        w.pum.ReceiveButtonPress(4);
        Assert.True(PowerUpManager.isInvulnerable && w.rs.isInvulnerable && w.qcl.invulnQuestDone);
        // The first reach potion raises the radius from 1.5 to 2.5. A second one leaves the radius
        // at 2.5, and the spin potion adds 550 to the orbit speed measured just before it.
        w.pum.ReceiveButtonPress(2);
        Assert.Equal(2.5f, w.rs.radius);
        w.pum.ReceiveButtonPress(2);
        float spin = w.rs.OrbitSpeed;
        w.pum.ReceiveButtonPress(3);
        Assert.Equal(spin + 550, w.rs.OrbitSpeed);
        Assert.Equal(new[] { 1, 0, 1, 1, 1, 0 }, w.qcl.itemsUsed);

        // Twelve seconds later, invulnerability and the extra spin are over.
        StandIn.Run(12f);
        Assert.False(PowerUpManager.isInvulnerable || w.rs.isInvulnerable);
        Assert.Equal(spin, w.rs.OrbitSpeed);
        // The second reach potion adds a period: still long until 20 s.
        Assert.Equal(2.5f, w.rs.radius);
        // Twenty-one seconds in, past the 20 s from two reach periods, the radius is back to 1.5.
        StandIn.Run(9f);
        Assert.Equal(1.5f, w.rs.radius);
    }

    [Fact]
    public void ASecondInvulnerabilityPotionKeepsItOnUntilItsOwnEnd()
    {
        var w = Pickups.World();
        var prefab = Pickups.Drop<InvulnerablePotion>(out _, true);
        var potions = new[] { PoolBoss.SpawnInPool(prefab, Vector3.right, Quaternion.identity), PoolBoss.SpawnInPool(prefab, Vector3.left, Quaternion.identity) };
        StandIn.Step(0.02f);
        // Each potion is entered 0.6 s after the previous one, so both are picked up before any is
        // used.
        foreach (var p in potions) { Pickups.Enter(p, w.player); StandIn.Run(0.6f); }
        GameplayManager.inGame = true;
        InputManager.ActiveDevice = new InputDevice();
        // Each button is held for one 0.02 s step, released, and followed by 5 s. This puts the
        // second press about 5 s after the first.
        foreach (var button in new[] { InputControlType.Action2, InputControlType.Action3 })
        {
            InputManager.ActiveDevice.SetControl(button, true);
            StandIn.Step(0.02f);
            InputManager.ActiveDevice.SetControl(button, false);
            StandIn.Run(5f);
        }
        StandIn.Run(1f); // 11 s after the first, 6 s after the second
        Assert.True(PowerUpManager.isInvulnerable && w.rs.isInvulnerable);
        // Five more seconds is about 11 s after the second press, and by then both flags must be
        // off.
        StandIn.Run(5f);
        Assert.False(PowerUpManager.isInvulnerable || w.rs.isInvulnerable);
    }

    [Fact]
    public void BulletTimeSlowsTimeAndRestoresIt()
    {
        var w = new PlayWorld().Start();
        w.bt.EngageBulletTime();
        StandIn.Run(0.8f);
        // At a time scale of 0.25, the fixed step is 0.02 × 0.25 = 0.005. After 3 s both return to
        // 1 and 0.02.
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal(0.005f, Time.fixedDeltaTime, 4);
        Assert.True(w.bt.anim.GetBool("Shake"));
        StandIn.Run(3f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime, 4);
    }
}

public class MayhemTests : Scene
{
    [Fact]
    public void MayhemBouncesThePlayerAlongTheWallsAndGivesControlBack()
    {
        var w = new PlayWorld().Start();
        float ortho = Camera.main.orthographicSize;
        // Button 1 starts mayhem at once. Within 0.3 s the orthographic camera has zoomed in to a
        // smaller size.
        w.pum.ReceiveButtonPress(1);
        Assert.True(MayhemTest.inMayhem && w.mayhem.mayhemActivated);
        StandIn.Run(0.3f);
        Assert.True(Camera.main.orthographicSize < ortho);
        StandIn.Run(3f);
        // After 3 s the player rides the guide as its child, invulnerable and with PlayerControl
        // disabled. Every waypoint must lie inside the teleport rectangle.
        Assert.Equal(w.mayhemGuide.transform, w.player.transform.parent);
        Assert.True(PowerUpManager.isInvulnerable && !w.pc.enabled);
        Assert.All(w.mayhem.waypoints, p => Assert.True(new Rect(-8, -5, 16, 10).Contains(p)));
        Vector3 start = w.mayhemGuide.transform.position;
        StandIn.Run(1f);
        Assert.NotEqual(start, w.mayhemGuide.transform.position);
        // What the guide runs into takes 3 and is thrown away from it.
        float side = Mathf.Sign(w.mayhemGuide.transform.position.x);
        var slime = PoolBoss.SpawnInPool(PlayWorld.SlimePrefab().transform, w.mayhemGuide.transform.position + Vector3.right * side, Quaternion.identity);
        PlayWorld.Touch(w.mayhemGuide, slime.gameObject);
        StandIn.Step(0.02f);
        Assert.True(slime.GetComponent<HealthScript>().dead);
        Assert.Equal(side, Mathf.Sign(slime.GetComponent<Rigidbody2D>().velocity.x));

        // Twelve more seconds end mayhem: the player is detached, control and collider are back,
        // and time runs at normal speed.
        StandIn.Run(12f);
        Assert.False(MayhemTest.inMayhem || PowerUpManager.isInvulnerable);
        Assert.Null(w.player.transform.parent);
        Assert.True(w.pc.enabled && w.player.GetComponent<CircleCollider2D>().enabled);
        Assert.Equal(1f, Time.timeScale);
    }
}

public class InventoryTests : Scene
{
    [Fact]
    public void TwoSlotsFillInOrderAndAPressUsesTheItem()
    {
        var w = new PlayWorld().Start();
        // Only two slots exist. Mayhem and the health potion fill them in the order gained, so the
        // reach potion that comes third is not kept.
        w.events.MayhemGain(1);
        w.events.GainedHealthPotion(1);
        w.events.ReachGain(1);
        Assert.Equal(new[] { 1, 5 }, InventoryManager.heldItems);
        Assert.Equal("gui_potions_40x44_0010", w.inv.inventoryItem1.SpriteName);
        Assert.Equal("gui_potions_40x44_0011", w.inv.inventoryItem2.SpriteName);
        Assert.False(w.inv.availableSlot);

        w.hs.hp = 2;
        GameplayManager.inGame = true;
        InputManager.ActiveDevice = new InputDevice();
        // Action3 uses the second slot, the health potion, which heals from 2 to the maximum of 6.
        // The slot then shows "transparent" and is free again.
        InputManager.ActiveDevice.SetControl(InputControlType.Action3, true);
        StandIn.Step(0.02f);
        InputManager.ActiveDevice.SetControl(InputControlType.Action3, false);
        Assert.Equal(6, w.hs.hp);
        Assert.Equal(0, InventoryManager.heldItems[1]);
        Assert.Equal("transparent", w.inv.inventoryItem2.SpriteName);
        Assert.True(w.inv.availableSlot);

        // No potion is used while dead or in mayhem.
        PlayerHealth.playerIsDead = true;
        w.inv.OnPressItem1();
        StandIn.Step(0.02f);
        Assert.Equal(1, InventoryManager.heldItems[0]);
    }
}

public class BreakableTests : Scene
{
    /// <summary>
    /// Places a copy through PoolBoss and returns the copy's BreakableScript, not the template's.
    /// The minimum and maximum respawn times are equal, so the delay is exactly respawnMin.
    /// </summary>
    static BreakableScript Urn(PlayWorld w, float respawnMin)
    {
        var urn = PlayWorld.Prefab("Urn", "Breakable");
        urn.transform.position = new Vector3(2, 0, 0);
        var b = urn.AddComponent<BreakableScript>();
        urn.AddComponent<SpriteRenderer>().sprite = new Sprite("urn");
        urn.AddComponent<BoxCollider2D>();
        b.health = 4;
        b.damageSprite = new Sprite("urnCracked");
        b.ds = urn.AddComponent<DeathSpawn>();
        b.ds.drops = new[] { PlayWorld.Prefab("Potion").transform };
        b.hitFX = b.breakableFX = b.spawnFX = PlayWorld.Prefab("UrnFX").transform;
        b.randomRespawnTimeMin = b.randomRespawnTimeMax = respawnMin;
        var placed = PoolBoss.SpawnInPool(urn.transform, urn.transform.position, Quaternion.identity).GetComponent<BreakableScript>();
        StandIn.Run(0.3f);
        return placed;
    }

    /// <summary>
    /// Each hit is followed by 0.3 s, so the next hit is not made in the same instant.
    /// </summary>
    static void Hit(PlayWorld w, BreakableScript b)
    {
        PlayWorld.Touch(b.gameObject, w.sword);
        StandIn.Run(0.3f);
    }

    [Fact]
    public void AnUrnCracksAtHalfBreaksWithItsDropAndComesBack()
    {
        var w = new PlayWorld().Start();
        // Each hit does 2 against health 4: the first shows the cracked sprite at half health, and
        // the second breaks the urn.
        w.ws.minDamage = w.ws.maxDamage = 2;
        var urn = Urn(w, 1f);
        int broken = 0;
        GameEvents.objBroken += (id, pos) => broken++;
        Hit(w, urn);
        Assert.Equal("urnCracked", urn.GetComponent<SpriteRenderer>().sprite.name);
        Hit(w, urn);
        Assert.True(urn.death && !urn.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(1, broken);
        // Breaking fires objBroken once and spawns the single Potion drop once.
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(urn.ds.drops[0]));
        // A hit on the broken urn does not break it again.
        urn.Damage(urn.transform.position, 1);
        Assert.Equal(1, broken);

        // With a 1 s respawn time, 2.5 s later the urn has its full health of 4 and the uncracked
        // sprite. Its collider comes back 1.5 s after that.
        StandIn.Run(2.5f);
        Assert.Equal(4, urn.health);
        Assert.Equal("urn", urn.GetComponent<SpriteRenderer>().sprite.name);
        StandIn.Run(1.5f);
        Assert.True(urn.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void AHitPushesThePlayerAwayFromTheUrnWhereverItStands()
    {
        var w = new PlayWorld().Start();
        var urn = Urn(w, 1f);
        urn.backForce = 10;
        // The player is placed right of the urn, so the push must give a positive x velocity.
        w.player.transform.position = new Vector3(5, 0, -2); // right of the urn at x 2
        PlayWorld.Touch(urn.gameObject, w.sword);
        StandIn.Step(0.02f);
        Assert.True(w.player.GetComponent<Rigidbody2D>().velocity.x > 0f);
    }

    [Fact]
    public void AnUrnWithoutRespawnGoesBackToItsPool()
    {
        var w = new PlayWorld().Start();
        var urn = Urn(w, 0f);
        // Damage of 4 equals the urn's health. With no respawn time, the copy is expected back in
        // its pool, which means inactive.
        urn.Damage(urn.transform.position, 4);
        StandIn.Run(2.5f);
        Assert.False(urn.gameObject.activeSelf);
    }
}

public class SlimeTests : Scene
{
    [Fact]
    public void ASlimeJumpsAboutHurtsThePlayerAndDiesWithItsDrop()
    {
        var w = new PlayWorld().Start();
        var prefab = PlayWorld.SlimePrefab();
        var slime = PoolBoss.SpawnInPool(prefab.transform, new Vector3(3, 2, -1), Quaternion.identity).GetComponent<SlimeAI>();
        // A second slime from the same prefab jumps on its own.
        var other = PoolBoss.SpawnInPool(prefab.transform, new Vector3(-3, 2, -1), Quaternion.identity);
        Vector3 start = slime.transform.position;
        // PlayWorld.Run rather than StandIn.Run, so each JumpPrep trigger set between frames gets
        // its AnimDone answer.
        PlayWorld.Run(3f);
        Assert.NotEqual(start, slime.transform.position);
        Assert.NotEqual(new Vector3(-3, 2, -1), other.position);
        Assert.True(slime.anim.IsTriggerSet("Jump"));

        // Touching the slime costs the player one hp, from 6 to 5.
        PlayWorld.Touch(w.player, slime.gameObject);
        Assert.Equal(5, w.hs.hp);

        int killed = 0;
        GameEvents.monsterKilled += (id, t) => killed++;
        // The sword's default damage of 1 takes the slime from 2 to 1 and turns it red. After 1.1
        // s a second hit kills it.
        PlayWorld.Touch(slime.gameObject, w.sword);
        Assert.Equal(1, slime.GetComponent<HealthScript>().hp);
        Assert.Equal(Color.red, slime.sr.color);
        PlayWorld.Run(1.1f);
        PlayWorld.Touch(slime.gameObject, w.sword);
        PlayWorld.Run(0.1f);
        // Death turns the collider off at once and spawns the coin drop. After 1.5 s,
        // monsterKilled has fired once, the copy is inactive and the score is 10.
        Assert.False(slime.GetComponent<CircleCollider2D>().enabled);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(slime.ds.drops[0]));
        PlayWorld.Run(1.5f);
        Assert.Equal(1, killed);
        Assert.False(slime.gameObject.activeSelf);
        Assert.Equal(10, w.score.score);
    }

    [Fact]
    public void ASlimeHitWhileCrawlingStopsItsCrawlSounds()
    {
        var w = new PlayWorld().Start();
        var slime = PoolBoss.SpawnInPool(PlayWorld.SlimePrefab().transform, new Vector3(3, 2, -1), Quaternion.identity).GetComponent<SlimeAI>();
        // The private moving field is read through reflection. Frames run for at most 20 s until
        // it turns true.
        var moving = typeof(SlimeAI).GetField("moving", BindingFlags.Instance | BindingFlags.NonPublic);
        for (float t = 0; t < 20f && !(bool)moving.GetValue(slime); t += 1f / 60f) PlayWorld.Run(1f / 60f);
        // While crawling, the slime owns exactly one coroutine. A hit must leave none within 0.5
        // s.
        Assert.Equal(1, Routines(slime));
        PlayWorld.Touch(slime.gameObject, w.sword);
        PlayWorld.Run(0.5f);
        Assert.Equal(0, Routines(slime));
    }

    /// <summary>The Unity coroutines (the crawl's sound loop) the stand-in runs for this script.</summary>
    static int Routines(MonoBehaviour owner) =>
        ((IEnumerable)typeof(StandIn).GetField("coroutines", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Cast<Coroutine>()
            .Count(c => typeof(Coroutine).GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c) == (object)owner);

    [Fact]
    public void ASlimeWaitsUntilTheSpawnerLetsItEngage()
    {
        new PlayWorld().Start();
        // While okToEngage is false, the slime must stay exactly where it spawned. Once it is
        // true, it moves within 2 s.
        EnemySpawner.okToEngage = false;
        var slime = PoolBoss.SpawnInPool(PlayWorld.SlimePrefab().transform, new Vector3(3, 2, -1), Quaternion.identity).GetComponent<SlimeAI>();
        PlayWorld.Run(2f);
        Assert.Equal(new Vector3(3, 2, -1), slime.transform.position);
        EnemySpawner.okToEngage = true;
        PlayWorld.Run(2f);
        Assert.NotEqual(new Vector3(3, 2, -1), slime.transform.position);
    }
}

public class StoreTests : Scene
{
    /// <summary>The marker and the speech bubble prefabs: a sprite that flashes and follows its keeper.</summary>
    static Transform Ui(string name)
    {
        var go = PlayWorld.Prefab(name);
        go.AddComponent<dfSprite>(); go.AddComponent<dfTweenFloat>(); go.AddComponent<dfFollowObject>();
        // Only the speech bubble gets a Text child. Tests find that label with
        // GameObject.Find("Text").
        if (name == "SpeechBubble") new GameObject("Text").AddComponent<dfLabel>().transform.parent = go.transform;
        return go.transform;
    }

    /// <summary>How many of <typeparamref name="T"/>'s own coroutines still run.</summary>
    static int Running<T>() => ((System.Collections.IEnumerable)typeof(MEC.Timing).GetField("running", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))
        .Cast<object>().Count(r => r.GetType().GetField("body").GetValue(r).GetType().DeclaringType == typeof(T));

    /// <summary>
    /// Builds a Store-tagged keeper template with a trigger collider and the path and AI
    /// components. For each listed name that T declares as a public field, it assigns a value: new
    /// Indicator, SpeechBubble or StoreFX templates for the three prefab fields, and for the rest
    /// the keeper's own component of the field's type. Names that T lacks are skipped.
    /// </summary>
    public static GameObject Keeper<T>(string name) where T : Component
    {
        var keeper = PlayWorld.Prefab(name, "Store");
        keeper.AddComponent<Rigidbody2D>();
        keeper.AddComponent<CircleCollider2D>().isTrigger = true;
        keeper.AddComponent<TargetMod>();
        keeper.AddComponent<AIPathing>().speed = 2;
        keeper.AddComponent<PathFindMod>();
        keeper.AddComponent<AIController>();
        keeper.AddComponent<Animator>();
        var trigger = keeper.AddComponent<storeTrigger>();
        trigger.trigger = keeper.GetComponent<CircleCollider2D>();
        keeper.AddComponent<T>();
        foreach (var f in new[] { "pathFindMod", "targetMod", "aicontrol", "anim", "aiPath", "indicatorPrefab", "spawnFX", "speechBubble" })
        {
            var field = typeof(T).GetField(f);
            if (field == null) continue;
            object v = f == "indicatorPrefab" ? Ui("Indicator") : f == "speechBubble" ? Ui("SpeechBubble") : f == "spawnFX" ? PlayWorld.Prefab("StoreFX") : (object)keeper.GetComponent(field.FieldType);
            field.SetValue(keeper.GetComponent<T>(), v);
        }
        return keeper;
    }

    [Fact]
    public void TheKeeperWalksByOpensTheStoreWhenEnteredAndLeaves()
    {
        var w = new PlayWorld().Start();
        var prefab = Keeper<OldManStore>("OldMan");
        prefab.GetComponent<storeTrigger>().oms = prefab.GetComponent<OldManStore>();
        var keeper = PoolBoss.SpawnInPool(prefab.transform, new Vector3(0, 6, -1), Quaternion.identity).GetComponent<OldManStore>();
        // The keeper is sent toward the bottom end point at (0, -6). After 2 s it must be below y
        // 4, and its indicator must have spawned once.
        keeper.targetMod.target = w.spawner.forestStoreEnds[0];
        Assert.False(AdManager.incAdAvailable);
        StandIn.Run(2f);
        Assert.True(keeper.transform.position.y < 4f);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(keeper.indicatorPrefab));

        var st = keeper.GetComponent<storeTrigger>();
        // The player's collider entering opens the store and disables the trigger. nextWave only
        // turns true after 0.6 s.
        st.SendMessage("OnTriggerEnter2D", w.player.GetComponent<CircleCollider2D>());
        Assert.True(StoreScript.storeActive && w.store.storePanel.IsVisible && keeper.bStoreVisited);
        Assert.False(st.trigger.enabled);
        var nextWave = typeof(storeTrigger).GetField("nextWave", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Assert.False((bool)nextWave.GetValue(st));
        StandIn.Run(0.6f);
        Assert.True((bool)nextWave.GetValue(st));
        // The store panel's close button, wired as the Inspector does, closes it.
        var close = PlayWorld.Ui<dfButton>("StoreClose");
        // ClickTarget and ClickMethod are set here the way the scene sets them.
        close.ClickTarget = w.store; close.ClickMethod = "CloseStore";
        close.DoClick();
        Assert.False(StoreScript.storeActive || w.store.storePanel.IsVisible);

        // After 12 s the keeper has left, and its indicator has gone back to the pool with no
        // copies out.
        StandIn.Run(12f);
        Assert.False(keeper.gameObject.activeSelf);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(keeper.indicatorPrefab));
        // The next keeper's store opens again.
        var next = PoolBoss.SpawnInPool(prefab.transform, new Vector3(0, 6, -1), Quaternion.identity).GetComponent<OldManStore>();
        StandIn.Run(0.2f);
        next.SendMessage("OnTriggerEnter2D", w.player.GetComponent<CircleCollider2D>());
        Assert.True(StoreScript.storeActive && w.store.storePanel.IsVisible && next.bStoreVisited);
    }

    [Fact]
    public void AFirstGameStartsInTheTutorialWhoseKeeperShowsTheStoreUntilItsExit()
    {
        // Dialog lines are tab-separated id and text, one per line. The test later expects the \w
        // marker to be dropped from the shown label and \n to be shown as written.
        Resources.Register("Dialog/english", new TextAsset("8130\tHello!\n8090\tThis is the store.\n8095\tBuy\\wwares.\n8100\tBye\\nnow"));
        var w = new MenuWorld();
        var tut = w.gm.tutScript;
        Assert.False(tut.exitButton.IsVisible);
        // In the ability state, pressing continue starts the tutorial and shows its ability and
        // exit buttons. The tutorial keeper is placed at storeSpawnPos.
        w.mm.mmState = mainMenuState.ability;
        w.chars.OnContButtonHit();
        Assert.True(Tutorial.inTutorial && tut.abilityButton.IsVisible && tut.exitButton.IsVisible);
        var keeper = Object.FindObjectOfType<IntroOldManStore>();
        Assert.Equal(w.gm.storeSpawnPos.position, keeper.transform.position);
        StandIn.Run(1.5f);
        // After 1.5 s the store marker is visible, parented to the UI Root, and the bubble shows
        // the first line.
        var marker = w.gm.GetComponent<UIIndicatorCop>().storeIndicator;
        Assert.True(marker.IsVisible && marker.transform.parent == GameObject.FindGameObjectWithTag("UIManager").transform);
        var label = GameObject.Find("Text").GetComponent<dfLabel>();
        Assert.Equal("Hello!", label.Text);
        // The tutorial's game opens with the quest window too, but the character does not drop in.
        Assert.True(w.unlocks.questStartBackground.IsVisible);
        w.unlocks.questStartBackground.DoClick();
        StandIn.Run(1f);
        Assert.False(w.unlocks.questStartBackground.IsVisible || w.ability.gameCharAnim.IsTriggerSet("Intro"));
        Assert.True(w.uiPlayer.gameObject.activeSelf);

        // After 3.5 more seconds, the keeper stands at storeTargetPos and says the second line.
        StandIn.Run(3.5f);
        Assert.Equal(w.gm.storeTargetPos.position, keeper.transform.position);
        Assert.Equal("This is the store.", label.Text);
        // Walked into, he opens the store and his marker goes off; in the tutorial he stays to finish.
        keeper.SendMessage("OnTriggerEnter2D", GameObject.Find("Character").AddComponent<CircleCollider2D>());
        Assert.True(StoreScript.storeActive && keeper.bStoreVisited && !marker.enabled);
        // Each following line appears at the next timed step, and 3 s after the last line the
        // keeper is inactive.
        StandIn.Run(1.8f);
        Assert.Equal("Buywares.", label.Text);
        StandIn.Run(1.1f);
        Assert.Equal("Bye\\nnow", label.Text);
        StandIn.Run(3f);
        Assert.False(keeper.gameObject.activeSelf);

        // The exit button ends the tutorial, hides both buttons and leaves TutorialSkip set.
        tut.exitButton.DoClick();
        Assert.False(Tutorial.inTutorial || tut.abilityButton.IsVisible || tut.exitButton.IsVisible);
        Assert.True(AppOptions.TutorialSkip);
    }

    [Fact]
    public void TheTrapKeeperTalksInTheCurrentLanguageSetsTheTrapsAndLeaves()
    {
        Resources.Register("Dialog/japanese", new TextAsset("2610\tWana\n2620\tKi o tsukete"));
        // ResetStatics does not touch gLanguage, so the finally block restores English even if an
        // assertion fails.
        AppOptions.gLanguage = gameLanguage.japanese;
        try
        {
            var w = new PlayWorld().Start();
            // The scene points are a TrapCamPoint-tagged object with StorePoint at (0, 2, -1) and
            // PlayerPoint as its children.
            var camPoint = new GameObject("TrapCam") { tag = "TrapCamPoint" }.transform;
            new GameObject("StorePoint").transform.position = new Vector3(0, 2, -1);
            GameObject.Find("StorePoint").transform.parent = camPoint;
            new GameObject("PlayerPoint").transform.parent = camPoint;
            // An inactive traps root holds one inactive Trap-tagged object, so the test can see
            // the keeper switch it on.
            w.gm.traps1 = new GameObject("Traps");
            var trap = new GameObject("Spikes") { tag = "Trap" };
            trap.transform.parent = w.gm.traps1.transform;
            trap.AddComponent<TrapTimeOut>();
            trap.SetActive(false);
            w.gm.traps1.SetActive(false);

            var keeper = PoolBoss.SpawnInPool(Keeper<OldManStoreTraps>("TrapMan").transform, new Vector3(0, 5, -1), Quaternion.identity).GetComponent<OldManStoreTraps>();
            // The scripted scene takes control from the player, shows the first Japanese line,
            // then turns the trap on with the second line.
            StandIn.Run(4f);
            Assert.False(w.pc.controlsEnabled);
            var label = GameObject.Find("Text").GetComponent<dfLabel>();
            Assert.Equal("Wana", label.Text);
            StandIn.Run(6f);
            Assert.True(trap.activeSelf);
            Assert.Equal("Ki o tsukete", label.Text);
            StandIn.Run(6f);
            // Control returns and nextWave is set. Five seconds later the keeper is gone, none of
            // its MEC coroutines remain, and TrapsScenePlayed is saved as 1.
            Assert.True(w.pc.controlsEnabled && keeper.nextWave);
            StandIn.Run(5f);
            Assert.False(keeper.gameObject.activeSelf);
            Assert.Equal(0, Running<OldManStoreTraps>());
            Assert.Equal(1, SPrefs.GetInt("TrapsScenePlayed"));
        }
        finally { AppOptions.gLanguage = gameLanguage.english; }
    }
}

public class EndlessTests : Scene
{
    /// <summary>The play scene set for endless rounds of slimes, not yet woken.</summary>
    static PlayWorld World(out GameObject slime)
    {
        // Left unstarted, so a test can add more endless data before Start.
        var w = new PlayWorld();
        slime = PlayWorld.SlimePrefab();
        var data = w.endless.EndlessData;
        // The slime template is both the level 0 enemy and the only list entry. Killing three ends
        // a round, with 1 s between spawns and a 1 s evaluation pause.
        data.enemyLvl0 = slime;
        data.fullEnemyList.Add(slime);
        data.maxEnemies = new[] { 20 };
        data.totalEnemies = new[] { 20 };
        w.endless.enemiesToKill = 3;
        w.endless.interSpawnTime = 1;
        w.endless.evaluationPause = 1;
        AppOptions.endless = true;
        return w;
    }

    static void KillAll()
    {
        // Damage(2) equals the slime's hp, so every active living slime dies. The matches are
        // copied first, so deaths do not change the collection while it is being walked.
        foreach (var s in StandIn.Objects.Select(g => g.GetComponent<SlimeAI>()).Where(s => s != null && s.gameObject.activeInHierarchy && s.healthscript.hp > 0).ToList())
            s.Damage(2);
    }

    [Fact]
    public void RoundsSpawnLevelUpAndStopOnTheResetAfterDeath()
    {
        var w = World(out var slime).Start();
        w.gm.StartGame();
        PlayWorld.Run(0.5f);
        Assert.True(GameplayManager.inGame);
        // Half a second into the game, four slimes have spawned and the first environment is
        // current.
        Assert.Equal(4, PoolBoss.PrefabSpawnedCount(slime.transform));
        Assert.Equal(1, TileFadeOut.currentEnviron);

        // Killing three, which is enemiesToKill, raises the level to 2, saves it as the endless
        // high level and shows the level label.
        foreach (var s in StandIn.Objects.Where(g => g.activeInHierarchy && g.GetComponent<SlimeAI>() != null).Take(3).ToList())
            s.GetComponent<SlimeAI>().Damage(2);
        PlayWorld.Run(2f);
        Assert.Equal(2, w.endless.levelNumber);
        Assert.Equal(2, SPrefs.GetInt("HighestLevelEndless"));
        Assert.True(w.spawner.levelLabel.label.IsVisible);

        // After the death event no more slimes spawn. The reset puts back level 1 and the 1 s
        // pacing, empties the pool and leaves the game.
        w.events.CallDeathEvent();
        int spawned = PoolBoss.PrefabSpawnedCount(slime.transform);
        PlayWorld.Run(6f);
        Assert.Equal(spawned, PoolBoss.PrefabSpawnedCount(slime.transform));
        w.events.GameReset();
        Assert.Equal(1, w.endless.levelNumber);
        // The next game spawns at the first level's pace again.
        Assert.Equal((1f, 1f), (w.endless.interSpawnTime, w.endless.evaluationPause));
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(slime.transform));
        Assert.False(GameplayManager.inGame);
    }

    [Fact]
    public void TheLevelGoesUpWhenTheLastEnemiesDieTogether()
    {
        var w = World(out var slime).Start();
        w.gm.StartGame();
        PlayWorld.Run(0.5f);
        KillAll();
        PlayWorld.Run(2f);
        Assert.Equal(2, w.endless.levelNumber);
        Assert.True(PoolBoss.PrefabSpawnedCount(slime.transform) > 0);
    }

    [Fact]
    public void AnAdvancedRunStartsAtLevelFifteenAndStillMeetsABoss()
    {
        var w = World(out _);
        var data = w.endless.EndlessData;
        var boss = PlayWorld.Prefab("Boss");
        data.bossList.Add(boss);
        // Enough entries for the picks past level 9.
        for (int i = 0; i < 7; i++) data.fullEnemyList.Add(data.enemyLvl0);
        data.maxEnemies = data.totalEnemies = Enumerable.Repeat(20, 8).ToArray();
        data.storeNPC = PlayWorld.Prefab("Keeper");
        data.storeNPC.AddComponent<TargetMod>();
        data.forestTraps.Add("ForestTraps");
        new GameObject("ForestTraps") { tag = "ForestTraps" };
        // Mode 3 starts the run at level 15. The loop kills everything every 0.5 s, for at most 60
        // s, until a boss has spawned.
        AppOptions.mode = 3;
        w.Start().gm.StartGame();
        PlayWorld.Run(0.5f);
        Assert.Equal(15, w.endless.levelNumber);
        for (float t = 0; t < 60 && PoolBoss.PrefabSpawnedCount(boss.transform) == 0; t += 0.5f) { KillAll(); PlayWorld.Run(0.5f); }
        Assert.True(PoolBoss.PrefabSpawnedCount(boss.transform) > 0);
    }

    [Fact]
    public void EveryBossBringsItsMusicAndItsDeathTheAreasBack()
    {
        var w = World(out _).Start();
        w.gm.StartGame();
        PlayWorld.Run(0.5f);
        var prefab = BossTests.BossKnightPrefab();
        // Run twice, so each boss, not only the first, must switch to the knight playlist and then
        // return to Forest once 6 damage has killed it.
        for (int i = 0; i < 2; i++)
        {
            var k = PoolBoss.SpawnInPool(prefab, new Vector3(5, 0, 0), Quaternion.identity).GetComponent<BossKnight>();
            PlayWorld.Run(1f);
            Assert.Equal("Knight Playlist", DarkTonic.MasterAudio.MasterAudio.currentPlaylist);
            k.healthMod.RegisterDamage(6);
            PlayWorld.Run(8f);
            Assert.False(k.gameObject.activeSelf);
            Assert.Equal("Forest", DarkTonic.MasterAudio.MasterAudio.currentPlaylist);
        }
    }
}

public class CampaignTests : Scene
{
    [Fact]
    public void LevelsRunInOrderAndAKilledOutLevelChangesTheArea()
    {
        var w = new PlayWorld();
        var slime = PlayWorld.SlimePrefab();
        for (int n = 1; n <= 2; n++)
        {
            var level = ScriptableObject.CreateInstance<SpawnLevel>();
            level.levelNumber = n;
            // Only level 1 requires every enemy killed and changes the area afterwards. Only level
            // 2 uses close spawns.
            level.requireKillAll = level.changeLevelAfter = n == 1;
            level.totalWaveTimeSecs = 5;
            level.enemyList = new() { slime }; level.maxEnemies = new() { 2 }; level.enemyDelayTimes = new() { 0f };
            level.interSpawnDelays = new() { 0.5f }; level.isGhost = new() { false }; level.closeSpawns = new() { n == 2 }; level.isStoreGuy = new() { false };
            w.spawner.levels.Add(level);
        }
        w.Start();
        w.gm.StartGame();
        // After 1.5 s level 1 is running with its maximum of 2 enemies.
        PlayWorld.Run(1.5f);
        Assert.Equal(1, EnemySpawner.currentLevelNumber);
        Assert.Equal(2, w.spawner.enemyNumbers);
        int changedTo = -1;
        GameEvents.levelChangeTo += id => changedTo = id;
        // enemyList is copied, since the deaths change it. Killing both is expected to raise
        // levelChangeTo with 1, switch to environment 2 and level 2, and save 2 as the highest
        // campaign level.
        foreach (var s in w.spawner.enemyList.ToList()) s.GetComponent<SlimeAI>().Damage(2);
        PlayWorld.Run(2.5f);
        Assert.Equal(1, changedTo);
        Assert.Equal(2, TileFadeOut.currentEnviron);
        Assert.Equal(2, EnemySpawner.currentLevelNumber);
        Assert.Equal(2, SPrefs.GetInt("HighestLevelCampaign"));
    }
}
