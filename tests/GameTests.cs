/*
 * Each test starts a fresh scene and drives it through the Engine stub with Press, Hold and Run,
 * which advance whole frames, and it reads or sets private fields by reflection through Get and
 * Set. Output captures the console so that sounds, logs and errors can be checked. Parallel runs
 * are switched off because the engine, input and console state are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the scene that the start builds and plays it frame by frame.
public class GameTests
{
    readonly Player player;
    readonly GameManager manager;
    /// <summary>
    /// This is the animator's own list, not a copy, so triggers sent later in a test appear in it.
    /// </summary>
    readonly List<string> playerTriggers;

    public GameTests()
    {
        // Input axes are held in static state, so all four are zeroed before the start and nothing
        // held in an earlier test carries over.
        foreach (string axis in new[] { "Vertical", "Horizontal", "Mouse X", "Mouse Y" }) Engine.SetAxis(axis, 0);
        Engine.Start(Level.Build);
        player = GameObject.Find("Player").GetComponent<Player>();
        manager = GameObject.Find("Game Manager").GetComponent<GameManager>();
        playerTriggers = Get<Animator>(player, "_animator").triggers;
    }

    /// <summary>
    /// Private fields are found too; a wrong name makes GetField return null and the call throw.
    /// </summary>
    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static void Run(float seconds)
    {
        // The frame count is rounded, so Run(Engine.FrameTime) plays one frame and a span under
        // half a frame plays none.
        for (int frame = (int)MathF.Round(seconds / Engine.FrameTime); frame > 0; frame--) Engine.Frame();
    }

    static void Press(string button)
    {
        Engine.Press(button);
        Engine.Frame();
    }

    static void Hold(string axis, float value, float seconds)
    {
        Engine.SetAxis(axis, value);
        Run(seconds);
        // The axis is zeroed afterwards so the input does not run on into later steps.
        Engine.SetAxis(axis, 0);
    }

    static string Output(Action play)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        // Console.Out is restored in finally, so an assertion that fails inside play leaves later
        // output unaffected.
        try { play(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    static List<T> All<T>() => Engine.Objects.Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();

    // Thrown projectiles, leaving out the copies that ammo pickups show.
    static List<Projectile> Thrown() => All<Projectile>().Where(p => !p.keepAlive).ToList();

    // A zombie from the spawners' prefab, facing back along the player's view.
    Enemy Zombie(float z, float x = 0)
    {
        Enemy prefab = Get<Enemy>(GameObject.Find("Spawner 1").GetComponent<EnemySpawner>(), "_enemyToSpawn");
        Enemy zombie = UnityEngine.Object.Instantiate(prefab, new Vector3(x, 0, z), Quaternion.Euler(0, 180, 0));
        // Spawners give their zombies the player, as the spawner test checks, so here it is set by
        // hand.
        zombie.player = player;
        Engine.Frame();
        return zombie;
    }

    void Kill(int count)
    {
        // 100 damage kills a zombie at its full health of 100, so each pass adds one kill.
        for (int i = 0; i < count; i++) Zombie(30).TakeDamage(100);
    }

    [Fact]
    public void TheStartPlaysTypedKeys()
    {
        string output = Output(() => Program.Play(new StringReader("w for 0.5\nfire\nwait 15\n")));
        // Walking for 0.5 s reaches z 2.5, which is 5 units a second, as in the next test.
        Assert.Contains("player (0.00, 1.00, 2.50)", output);
        Assert.Contains("sound: whoosh", output);
        Assert.Contains("time 15.52 | kills: 0 | lights on", output);
        Assert.Contains("zombie (", output);
    }

    [Fact]
    public void WalksLooksAroundAndJumps()
    {
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        // Mouse Y stays at 100 through the walk, so the camera ends looking straight up.
        Engine.SetAxis("Mouse Y", 100);
        // One frame of Mouse X 30 must turn the player a quarter turn, so a second of walking
        // moves it 5 units along x.
        Hold("Mouse X", 30, Engine.FrameTime);
        Hold("Vertical", 1, 1);
        Assert.Equal(new Vector3(5, 1, 0).ToString(), player.transform.position.ToString());
        Assert.Equal(Vector3.up.ToString(), GameObject.Find("Camera").transform.forward.ToString());

        Press("Jump");
        Run(0.2f);
        Assert.True(player.transform.position.y > 1.8f);
        Run(2);
        Assert.Equal(1f, player.transform.position.y, 2);
        Press("Escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void JumpingNeedsTheTerrainUnderfoot()
    {
        Rigidbody body = player.GetComponent<Rigidbody>();
        // The second press comes 0.1 s into the air; a vertical speed still within 0 to 5 shows it
        // gave no new jump.
        Press("Jump");
        Run(0.1f);
        Press("Jump");
        Run(0.02f);
        Assert.InRange(body.velocity.y, 0f, 5f);
    }

    [Fact]
    public void MeleeHitsAQuarterSecondIntoTheSwingAndLocksFire()
    {
        Enemy zombie = Zombie(2);
        string output = Output(() =>
        {
            // Health is still 100 at 0.2 s and 50 after 0.1 s more, and the second press, made
            // inside the lock, adds no Melee trigger.
            Press("Fire1");
            Run(0.2f);
            Assert.Equal(100f, Get<float>(zombie, "_health"));
            Press("Fire1");
            Run(0.1f);
        });
        Assert.Equal(50f, Get<float>(zombie, "_health"));
        Assert.True(zombie.transform.position.z > 2, "knocked back");
        Assert.Contains("sound: whoosh", output);
        Assert.Equal(new[] { "Melee" }, playerTriggers);

        Run(0.5f);
        Press("Fire1");
        Assert.Equal(2, playerTriggers.Count);
    }

    [Fact]
    public void ThrowsAtTheCrosshairAndTheRockBreaksOnTheZombie()
    {
        Press("Change2");
        Run(1.1f);
        Enemy zombie = Zombie(4);
        Press("Fire1");
        Run(0.5f);
        // The rock did 40 damage and broke on the hit.
        Assert.Equal(60f, Get<float>(zombie, "_health"));
        Assert.Empty(Thrown());

        Hold("Mouse Y", 30, Engine.FrameTime);
        Press("Fire1");
        Run(0.04f);
        Assert.True(Thrown().Single().GetComponent<Rigidbody>().velocity.y > 15, "thrown at the sky");

        // With _ammo1 at 0 and one round in _ammo2, two presses in a row must leave two thrown
        // projectiles in all.
        Set(player, "_ammo1", 0);
        Set(player, "_ammo2", 1);
        Press("Fire1");
        Press("Fire1");
        Assert.Equal(2, Thrown().Count);
    }

    [Fact]
    public void AStickingProjectileRidesTheZombie()
    {
        // Slot 2 now throws the _ammo1 projectile, the kind that sticks.
        Set(player, "_ammo2Prefab", Get<GameObject>(player, "_ammo1Prefab"));
        Press("Change2");
        Run(1.1f);
        Enemy zombie = Zombie(4);
        Press("Fire1");
        Run(0.5f);
        Projectile knife = Thrown().Single();
        Assert.Same(zombie.transform, knife.transform.parent);
        Assert.Null(knife.GetComponent<Rigidbody>());
        Assert.Equal(60f, Get<float>(zombie, "_health"));
        Vector3 offset = knife.transform.position - zombie.transform.position;
        Run(0.5f);
        // The same offset 0.5 s later shows that the knife moves with the zombie.
        Assert.Equal(offset.ToString(), (knife.transform.position - zombie.transform.position).ToString());
    }

    [Fact]
    public void AProjectileAtRestDoesNoDamageAndDespawns()
    {
        Press("Change2");
        Run(1.1f);
        Hold("Mouse Y", -30, Engine.FrameTime);
        Press("Fire1");
        Run(2);
        Projectile rock = Thrown().Single();
        Assert.Equal(0f, rock.GetComponent<Rigidbody>().velocity.sqrMagnitude);
        // A zombie standing on the resting rock takes no damage; the bare rock in an assert is
        // true only while the object lives.
        Enemy zombie = Zombie(rock.transform.position.z, rock.transform.position.x);
        Run(0.2f);
        Assert.Equal(100f, Get<float>(zombie, "_health"));
        Assert.True(rock);
        Run(0.5f);
        Assert.False(rock);
    }

    [Fact]
    public void SwitchingSlotsEquipsHalfwayThroughTheLock()
    {
        // The equip lands between 0.4 s and 0.6 s, and the lock lasts past 0.6 s, so the first
        // Change1 is ignored and only two changes leave a Reload.
        Press("Change2");
        Run(0.4f);
        Assert.True(Get<Weapon>(player, "_activeWeapon").isMelee);
        Run(0.2f);
        Assert.False(Get<Weapon>(player, "_activeWeapon").isMelee);
        Press("Change1");
        Run(0.6f);
        Assert.False(Get<Weapon>(player, "_activeWeapon").isMelee);
        Press("Change1");
        Run(0.6f);
        Assert.True(Get<Weapon>(player, "_activeWeapon").isMelee);
        Assert.Equal(new[] { "Reload", "Reload" }, playerTriggers);
    }

    [Fact]
    public void AnEmptySlotLogsAnError()
    {
        Set(player, "_slot2Prefab", null);
        string output = Output(() =>
        {
            Press("Change2");
            Run(0.6f);
        });
        Assert.Contains("error: No prefab for slot 2", output);
    }

    [Fact]
    public void PickupsShowTheirPrefabAndSwapTheEquippedSlot()
    {
        PickupSpawner spawner = GameObject.Find("Pickup Spawner").GetComponent<PickupSpawner>();
        Pickup first = All<Pickup>().Single();
        // A chance of 1 per second with no weapon pickups means the next pickup is ammo; 2.1 s add
        // none while the first pickup exists.
        Set(spawner, "_chancePerSecond", 1f);
        Set(spawner, "_weaponPickups", new GameObject[0]);
        Run(2.1f);
        Assert.Same(first, All<Pickup>().Single());
        UnityEngine.Object.Destroy(first.gameObject);
        Run(1.1f);

        Pickup ammo = All<Pickup>().Single();
        Transform attach = Get<GameObject>(ammo, "_attachPoint").transform;
        Assert.Equal(PickupType.Ammo, ammo.pickupType);
        Assert.Equal(4f, attach.localScale.x);
        Projectile copy = attach.Cast<Transform>().Single().GetComponent<Projectile>();
        Assert.True(copy.keepAlive);
        Assert.Null(copy.GetComponent<Rigidbody>());
        float height = attach.position.y;
        Quaternion turn = attach.rotation;
        // Half a second later the attach point has moved vertically and turned.
        Run(0.5f);
        Assert.NotEqual(height, attach.position.y);
        Assert.NotEqual(turn, attach.rotation);

        // 1.2 s at 5 units a second reaches the pickup, which is used up and gives its prefab to
        // _ammo1Prefab.
        Hold("Vertical", 1, 1.2f);
        Assert.False(ammo);
        Assert.Same(ammo.pickupPrefab, Get<GameObject>(player, "_ammo1Prefab"));

        // A weapon pickup replaces the equipped slot 1 with slot 2's prefab and sends one Reload.
        Set(spawner, "_ammoPickups", new GameObject[0]);
        Set(spawner, "_weaponPickups", new[] { Get<GameObject>(player, "_slot2Prefab") });
        Run(0.7f);
        Assert.Equal("Reload", playerTriggers.Single());
        Assert.Same(Get<GameObject>(player, "_slot2Prefab"), Get<GameObject>(player, "_slot1Prefab"));
        Assert.False(Get<Weapon>(player, "_activeWeapon").isMelee);
    }

    [Fact]
    public void SpawnersSendZombiesThatTurnAndWalkToThePlayer()
    {
        string output = Output(() =>
        {
            // The first spawn falls at 10 s, between 9.98 s and 10.02 s.
            Run(9.98f);
            Assert.Empty(All<Enemy>());
            Run(0.04f);
            Enemy zombie = All<Enemy>().Single();
            Assert.Same(player, zombie.player);
            Run(5);
            Assert.Equal(2, All<Enemy>().Count);
            Assert.Equal(new[] { "start" }, Get<Animator>(zombie, "_anim").triggers);
            Assert.True(Get<Animator>(zombie, "_anim").bools["playerInSights"]);
            // The zombie closes 2 units in 2 s, matching the walk speed of 1 that the threshold
            // test reads.
            float distance = (zombie.transform.position - player.transform.position).magnitude;
            Run(2);
            Assert.Equal(distance - 2, (zombie.transform.position - player.transform.position).magnitude, 1);
        });
        Assert.Contains("sound: moan", output);
    }

    [Fact]
    public void AZombieDiesOnceAndItsBodyGoesTwoSecondsLater()
    {
        Enemy zombie = Zombie(5);
        // 60 damage leaves it alive; the next 60 takes it past its 100 health; the third hit on a
        // dead zombie adds no kill.
        zombie.TakeDamage(60);
        Assert.False(Get<Animator>(zombie, "_anim").bools.ContainsKey("die"));
        zombie.TakeDamage(60);
        zombie.TakeDamage(60);
        Assert.True(Get<Animator>(zombie, "_anim").bools["die"]);
        Assert.Equal("kills: 1", Get<Text>(manager, "_killText").text);
        Run(1.9f);
        Assert.True(zombie);
        Run(0.2f);
        Assert.False(zombie);
    }

    [Fact]
    public void KillsPastTheThresholdsFlickerTheLightsAndSpeedUpNewZombies()
    {
        GameObject lights = manager.lightsContainer;
        Run(10.1f);
        Enemy before = All<Enemy>().Single();
        // Three kills leave the lights on; after the fourth they are dark at 2.1 s and back on 0.3
        // s later.
        Kill(3);
        Run(2.1f);
        Assert.True(lights.activeSelf);
        Kill(1);
        Run(2.1f);
        Assert.False(lights.activeSelf);
        Run(0.3f);
        Assert.True(lights.activeSelf);

        // After five kills _doubleSpeed is still off; after six, a newly spawned zombie walks and
        // animates at 2 while the earlier one keeps 1.
        Kill(1);
        Assert.False(Get<bool>(GameObject.Find("Spawner 1").GetComponent<EnemySpawner>(), "_doubleSpeed"));
        Kill(1);
        Run(6);
        Enemy spawned = All<Enemy>().Last();
        Assert.Equal(2f, Get<float>(spawned, "_walkSpeed"));
        Assert.Equal(2f, Get<Animator>(spawned, "_anim").speed);
        Assert.Equal(1f, Get<float>(before, "_walkSpeed"));

        Run(15);
        Assert.False(lights.activeSelf);
        Kill(1);
        Run(2.4f);
        Assert.False(lights.activeSelf);
    }

    [Fact]
    public void AZombieReachingThePlayerEndsTheGameAndSpaceRestarts()
    {
        Kill(1);
        Press("Space");
        Assert.Same(player, GameObject.Find("Player").GetComponent<Player>());
        Zombie(1.5f);
        Run(1);
        // Once caught, the player is frozen and tipped so that its up axis lies level, and walking
        // no longer moves it.
        Assert.Equal(RigidbodyConstraints.FreezeAll, player.GetComponent<Rigidbody>().constraints);
        Assert.Equal(0f, player.transform.up.y, 3);
        Assert.True(GameObject.Find("Game Over Text"));
        Vector3 position = player.transform.position;
        Hold("Vertical", 1, 0.5f);
        Assert.Equal(position, player.transform.position);

        Press("Space");
        Assert.NotSame(player, GameObject.Find("Player").GetComponent<Player>());
        Assert.Null(GameObject.Find("Game Over Text"));
        // The restart builds a new scene, so the kill made before game over no longer counts.
        Assert.Equal("kills: 0", GameObject.Find("Kill Text").GetComponent<Text>().text);
    }
}
