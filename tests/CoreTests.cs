/*
 * Tests a set of small game parts: GameStorage reading and writing prefixed PlayerPrefs keys,
 * PlayerStats coin totals and events, DamageMod's capped damage, pooled effects that despawn or
 * reset themselves, a marker's rotation, sprite swapping by frame index or by name, and the two
 * purchase key arrays. Tests that need a scene derive from Scene. They build objects with new
 * GameObject, Prefab or Add, and they take pooled objects from PoolBoss. Frames advance through
 * StandIn.Step and StandIn.Run.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Purchasing.Security;
using Xunit;

public class StorageTests : Scene
{
    [Fact]
    public void SavesAndReadsBackUnderThePrefix()
    {
        // Each typed overload is written once here, and the reads below get each value back as the
        // type of the default they pass in.
        GameStorage.SetValue("name", "knight");
        GameStorage.SetValue("level", 7);
        GameStorage.SetValue("speed", 1.5f);
        GameStorage.SetValue("muted", true);

        // The raw PlayerPrefs key is the given name with "game." in front, so code that reads
        // PlayerPrefs directly must add that prefix itself.
        Assert.Equal("knight", PlayerPrefs.GetString("game.name"));
        Assert.Equal("knight", GameStorage.GetValue("name", "none"));
        Assert.Equal(7, GameStorage.GetValue("level", 0));
        Assert.Equal(1.5f, GameStorage.GetValue("speed", 0f));
        Assert.True(GameStorage.GetValue("muted", false));
    }

    [Fact]
    public void MissingOrEmptyKeyGivesTheDefault()
    {
        // An empty string counts as missing, so the read returns the default instead of the empty
        // text.
        GameStorage.SetValue("empty", "");
        Assert.Equal("fallback", GameStorage.GetValue("empty", "fallback"));
        Assert.Equal(3, GameStorage.GetValue("missing", 3));
        GameStorage.SetValue("gone", 5);
        // After DeleteKeyValue the key reads like one never set, giving the default 0 rather than
        // the 5 written before.
        GameStorage.DeleteKeyValue("gone");
        Assert.Equal(0, GameStorage.GetValue("gone", 0));
    }

    [Fact]
    public void TextThatIsNoNumberThrows()
    {
        GameStorage.SetValue("level", "high");
        // The int default makes GetValue parse the stored text as a number. "high" fails with
        // FormatException instead of falling back to the default.
        Assert.Throws<System.FormatException>(() => GameStorage.GetValue("level", 0));
    }
}

public class PlayerStatsTests : Scene
{
    [Fact]
    public void AddCoinsSavesTheTotalCountsTheSessionAndRaisesTheEvent()
    {
        var player = new GameObject("Player") { tag = "Player" };
        var events = player.AddComponent<GameEvents>();
        var stats = player.AddComponent<PlayerStats>();
        stats.events = events;
        // sessionGold is static, so it is set to 40 here to show that the first frame resets it to
        // 0. The saved total under "dk_coins" starts at 100.
        PlayerStats.sessionGold = 40;
        SPrefs.SetInt("dk_coins", 100);
        int raised = 0;
        System.Action count = () => raised++;
        // The static event is counted through a named delegate so that the finally block can
        // unsubscribe the same instance and leave no handler behind for later tests.
        GameEvents.currencyChangedNoUpdate += count;
        try
        {
            StandIn.Step(0.02f);
            Assert.Equal(0, PlayerStats.sessionGold);

            // Worked totals: saved 100 + 20 - 5 = 115, session 0 + 20 - 5 = 15. One event per
            // call, the negative amount included, gives 2.
            stats.AddCoins(20);
            stats.AddCoins(-5);
        }
        finally { GameEvents.currencyChangedNoUpdate -= count; }

        Assert.Equal(115, SPrefs.GetInt("dk_coins"));
        Assert.Equal(15, PlayerStats.sessionGold);
        Assert.Equal(2, raised);
    }
}

public class DamageModTests : Scene
{
    [Theory]
    [InlineData(3, 4, 5, 5)]
    [InlineData(1, 2, 5, 3)]
    public void AwakeAddsTheBaseDamageUpToTheCap(int damage, int baseDamage, int cap, int expected)
    {
        var go = new GameObject("Sword");
        // The object is inactive while the component is added, so Awake waits for SetActive(true)
        // and sees the three fields set below.
        go.SetActive(false);
        var mod = go.AddComponent<DamageMod>();
        mod.damage = damage; mod.baseAttackDamage = baseDamage; mod.maxDamage = cap;
        go.SetActive(true);
        Assert.Equal(expected, mod.damage);
    }
}

public class PooledEffectTests : Scene
{
    [Fact]
    public void PickupEffectDespawnsItselfAfterOneSecond()
    {
        var prefab = Prefab("PickupFX", typeof(ItemPickupEffect));
        var fx = PoolBoss.SpawnInPool(prefab.transform, new Vector3(1, 2, 0), Quaternion.identity);
        Assert.Equal(1, PoolBoss.PrefabSpawnedCount(prefab.transform));

        // The effect is still active at 0.9 s and gone after 1.1 s, so its lifetime lies between
        // those two times. Despawning brings the spawned count back to 0.
        StandIn.Run(0.9f);
        Assert.True(fx.gameObject.activeSelf);
        StandIn.Run(0.2f);
        Assert.False(fx.gameObject.activeSelf);
        Assert.Equal(0, PoolBoss.PrefabSpawnedCount(prefab.transform));

        // The next spawn hands back the very same despawned instance. The scale test below relies
        // on this when it checks fx after respawning without taking the return value.
        var again = PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        Assert.Same(fx, again);
    }

    [Fact]
    public void HitEffectGetsItsScaleBackOnEachSpawn()
    {
        var prefab = Prefab("HitFX", typeof(HitEffectReset));
        prefab.GetComponent<HitEffectReset>().baseScale = new Vector3(2, 2, 1);
        var fx = PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        Assert.Equal(new Vector3(2, 2, 1), fx.localScale);

        // After being scaled up and despawned, the instance gets baseScale (2, 2, 1) again on its
        // next spawn rather than keeping (5, 5, 1).
        fx.localScale = new Vector3(5, 5, 1);
        PoolBoss.Despawn(fx);
        PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        Assert.Equal(new Vector3(2, 2, 1), fx.localScale);
    }

    [Fact]
    public void ParticlesRestartOnSpawnAndRunOnRealTime()
    {
        var prefab = Prefab("Sparks", typeof(ParticleSystem), typeof(Renderer), typeof(ParticleTimeScale));
        var fx = PoolBoss.SpawnInPool(prefab.transform, Vector3.zero, Quaternion.identity);
        var particles = fx.GetComponent<ParticleSystem>();
        Assert.True(particles.isPlaying);
        Assert.Equal("Player", fx.GetComponent<Renderer>().sortingLayerName);

        // With timeScale at 0.1, half a second of scaled time would be 0.05. A particle time of
        // 0.5, to three decimals, shows that the system advances on unscaled time.
        Time.timeScale = 0.1f;
        StandIn.Step(0.5f);
        Assert.Equal(0.5f, particles.time, 3);
    }
}

public class MarkerTests : Scene
{
    [Fact]
    public void MarkerTurnsTowardItsTargetAsSeenFromThePlayer()
    {
        new GameObject("Player") { tag = "Player" }.transform.position = new Vector3(1, 1, 0);
        var target = new GameObject("Target").transform;
        target.position = new Vector3(1, 6, 0);
        var marker = Add<MarkerPosition>("Marker");
        marker.target = target;

        // The target sits straight above the player, a difference of (0, 5). One frame later the
        // marker's z angle is expected at 135 degrees, within two decimals.
        StandIn.Step(0.02f);

        Assert.Equal(135f, marker.transform.localEulerAngles.z, 2);
    }
}

public class SpriteSwapTests : Scene
{
    [Fact]
    public void TheAnimatorsFrameIsSwappedForTheSameFrameOfTheLoadedSheet()
    {
        var frames = new[] { new Sprite("walk0"), new Sprite("walk1") };
        var skin = new[] { new Sprite("knight0"), new Sprite("knight1") };
        Resources.Register("Characters/knight", skin);
        var swap = Add<PlayerSpriteSwap>("Player");
        swap.sr = swap.gameObject.AddComponent<SpriteRenderer>();
        swap.sprites = frames;
        // LoadSprites("knight") picks up the sprites registered under "Characters/knight".
        swap.LoadSprites("knight");

        // Frame 1 of the animator's list maps to frame 1 of the loaded sheet. A sprite outside
        // that list, as in the next step, is left on the renderer.
        swap.sr.sprite = frames[1];
        StandIn.Step(0.02f);
        Assert.Same(skin[1], swap.sr.sprite);

        var other = new Sprite("other");
        swap.sr.sprite = other;
        StandIn.Step(0.02f);
        Assert.Same(other, swap.sr.sprite);

        // With nothing registered for that name, subSprites ends up empty.
        swap.LoadSprites("nobody");
        Assert.Empty(swap.subSprites);
    }

    [Fact]
    public void ReSkinSwapsTheAnimatorsFrameForTheSameNamedFrameOfTheLoadedSheet()
    {
        var skin = new[] { new Sprite("walk1"), new Sprite("walk3") };
        Resources.Register("Characters/WizardSkin", skin);
        var reskin = Add<ReSkinAnimation>("Wizard");
        reskin.spriteSheetName = "WizardSkin";
        reskin.sRenderer = reskin.gameObject.AddComponent<SpriteRenderer>();

        // Matching is by sprite name, not by instance or index. A new sprite named "walk3" is
        // replaced by skin[1], and "attack1", which has no frame of the same name, stays.
        reskin.sRenderer.sprite = new Sprite("walk3");
        StandIn.Step(0.02f);
        Assert.Same(skin[1], reskin.sRenderer.sprite);

        var other = new Sprite("attack1");
        reskin.sRenderer.sprite = other;
        StandIn.Step(0.02f);
        Assert.Same(other, reskin.sRenderer.sprite);
    }
}

public class PurchaseKeyDataTests
{
    [Fact]
    public void KeyDataIsHandedOnUndecoded()
    {
        // The checks stop at the arrays themselves: each is non-empty, repeated calls return the
        // same instance, and the two arrays differ in content.
        byte[] apple = AppleTangle.Data(), google = GooglePlayTangle.Data();
        Assert.NotEmpty(apple);
        Assert.NotEmpty(google);
        Assert.Same(apple, AppleTangle.Data());
        Assert.NotEqual(apple, google);
    }
}
