/*
 * Runs the HexTweaks module against the stub world and checks the results. xUnit makes a new
 * instance for each test, so the field initialisers and the constructor give every test a fresh
 * item database, a new GameManager holding one Blessed player, an empty scene list and captured
 * console output, and then run Init and Start. The tests drive the mod by raising
 * OnNewLevelFullyLoaded, running typed console commands, spawning through LootEngine (which calls
 * the copied components' Start) and calling LaserSightBouncer's Start and LateUpdate by hand. They
 * read results back from item fields, the current gun's name, the console text and
 * GameObject.Scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using State = GameManager.LevelOverrideState;

// The stand-in's world is static: one test at a time, each in a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HexTweaksTests
{
    private readonly HexTweaks mod = new HexTweaks();
    /// <summary>
    /// The static database is replaced before the mod touches it, so Exit's restored values can be
    /// compared with ItemDB's starting values.
    /// </summary>
    private readonly ItemDB items = ETGMod.Databases.Items = new ItemDB();
    private readonly PlayerController player = Player("PlayerGuide(Clone)");
    private readonly StringWriter console = new StringWriter();

    public HexTweaksTests()
    {
        // A new GameManager drops level-load handlers left by earlier tests and resets the game
        // mode and level override to NORMAL and NONE. ETGModConsole.Commands is never reset, but
        // AddUnit overwrites a unit with the same name, so the newest registration runs.
        GameManager.Instance = new GameObject("GameManager").AddComponent<GameManager>();
        GameManager.Instance.AllPlayers = new[] { player };
        // Keeps SpawnedAt and Bounce from seeing objects that earlier tests copied into the scene.
        GameObject.Scene.Clear();
        // ETGModConsole.Log and Debug.Log both write to Console, so refusals land in this writer.
        Console.SetOut(console);
        mod.Init();
        mod.Start();
    }

    private static PlayerController Player(string name)
    {
        PlayerController player = new GameObject(name).AddComponent<PlayerController>();
        player.CharacterUsesRandomGuns = true;
        return player;
    }

    [Fact]
    public void InitChangesTheItemsAndExitRestoresThem()
    {
        var tigerEye = (EyeOfTheTigerItem)items["EyeOfTheTiger"];
        PlayerOrbital orbital = ((PlayerOrbitalItem)items["IounStone_OrangeItem"]).OrbitalPrefab;
        var condenser = (BulletStatusEffectItem)items["Condenser"];
        // Compared to 5 decimal places, so a float sum that is off in its last bits still passes;
        // the values after Exit must match exactly.
        Assert.Equal(0.15f, tigerEye.ChanceToIgnoreDamage, 5);
        Assert.Equal(1.25f, tigerEye.DamageMultiplier);
        Assert.Equal(0.25f, orbital.shootCooldown);
        Assert.Equal(3f, orbital.shootProjectile.baseData.damage);
        Assert.Equal(0.15f, condenser.chanceOfActivating, 5);
        Assert.Contains("almost as deadly", items["Sawedoff_Shotgun"].longDescription);
        Assert.True(items["SmallHeart"].GetComponent<RobotFix>() && items["FullHeart"].GetComponent<RobotFix>());
        Assert.True(items["KeyBullet"].GetComponent<BossRushFix>());
        Assert.True(items["ArtfulDodger_ChallengeGun"].GetComponent<LaserSightBouncer>());

        mod.Exit();
        Assert.Equal(0.1f, tigerEye.ChanceToIgnoreDamage);
        Assert.Equal(1.05f, tigerEye.DamageMultiplier);
        Assert.Equal(1f, orbital.shootCooldown);
        Assert.Equal(1.5f, orbital.shootProjectile.baseData.damage);
        Assert.Equal(0.1f, condenser.chanceOfActivating);
        Assert.Contains("just as deadly", items["Sawedoff_Shotgun"].longDescription);
        // The ?? reaches the second lookup only when the first is null, so this passes only if
        // both hearts lost RobotFix.
        Assert.Null(items["SmallHeart"].GetComponent<RobotFix>() ?? items["FullHeart"].GetComponent<RobotFix>());
        Assert.Null(items["KeyBullet"].GetComponent<BossRushFix>());
        Assert.Null(items["ArtfulDodger_ChallengeGun"].GetComponent<LaserSightBouncer>());
        Assert.Null(GameManager.Instance.OnNewLevelFullyLoaded);
    }

    [Fact]
    public void BlessedFixMarksBlessedPlayersOnFloorOneOnly()
    {
        PlayerController cultist = Player("PlayerCoopCultist(Clone)");
        cultist.CharacterUsesRandomGuns = false;
        GameManager.Instance.AllPlayers = new[] { player, cultist };

        // Floor 2 is checked first because nothing here clears the flag, so a later check could
        // not show that floor 2 leaves it unset.
        GameManager.Instance.OnNewLevelFullyLoaded(2);
        Assert.False(player.HasReceivedNewGunThisFloor);

        GameManager.Instance.OnNewLevelFullyLoaded(1);
        Assert.True(player.HasReceivedNewGunThisFloor);
        Assert.False(cultist.HasReceivedNewGunThisFloor);
    }

    /// <summary>
    /// Returns the inventory's copy, Sawedoff_Shotgun(Clone), which becomes current because the
    /// inventory starts empty.
    /// </summary>
    private Gun HoldGun() => player.inventory.AddGunToInventory((Gun)items["Sawedoff_Shotgun"]);

    [Fact]
    public void ForcedGunChangeSwapsToThePeaShooter()
    {
        Gun oldGun = HoldGun();
        oldGun.IsFiring = true;

        // The default player is out of combat at 3 health, which the theory below refuses, so the
        // true argument is what lets this change through.
        ETGModConsole.Commands.Run("desperate_gun_change true");

        Assert.Equal("Pea_Shooter(Clone)", player.CurrentGun.name);
        Assert.False(oldGun.IsFiring);
        // The Unity-style == is true for a destroyed object even though the reference is not null.
        Assert.True(oldGun == null);
    }

    /// <summary>
    /// Health 2 passes in a normal room, while health 3 passes only in a boss room. Out of combat,
    /// even 1 health in a boss room is refused. A player who is not Blessed, a ghost, or a past,
    /// End Times or tutorial level each gets its own refusal text.
    /// </summary>
    [Theory]
    [InlineData(true, true, 2f, false, false, State.NONE, null)]
    [InlineData(true, true, 3f, true, false, State.NONE, null)]
    [InlineData(true, true, 3f, false, false, State.NONE, "THAT desperate")]
    [InlineData(true, false, 1f, true, false, State.NONE, "THAT desperate")]
    [InlineData(false, true, 1f, true, false, State.NONE, "not Blessed")]
    [InlineData(true, true, 1f, false, true, State.NONE, "while dead")]
    [InlineData(true, true, 1f, false, false, State.CHARACTER_PAST, "time and place")]
    [InlineData(true, true, 1f, false, false, State.END_TIMES, "time and place")]
    [InlineData(true, true, 1f, false, false, State.TUTORIAL, "time and place")]
    public void GunChangeNeedsADesperateBlessedPlayerInTheGungeon(bool blessed, bool inCombat, float health, bool bossRoom, bool ghost, State state, string refusal)
    {
        Gun oldGun = HoldGun();
        player.CharacterUsesRandomGuns = blessed;
        player.IsInCombat = inCombat;
        player.healthHaver.currentHealth = health;
        player.CurrentRoom.area.PrototypeRoomCategory = bossRoom ? PrototypeDungeonRoom.RoomCategory.BOSS : PrototypeDungeonRoom.RoomCategory.NORMAL;
        player.IsGhost = ghost;
        GameManager.Instance.CurrentLevelOverrideState = state;

        ETGModConsole.Commands.Run("desperate_gun_change");

        Assert.Equal(refusal == null ? "Pea_Shooter(Clone)" : oldGun.name, player.CurrentGun.name);
        if (refusal != null) Assert.Contains(refusal, console.ToString());
    }

    [Fact]
    public void GunChangeWithoutAPlayerSaysSo()
    {
        GameManager.Instance.AllPlayers = new PlayerController[0];
        ETGModConsole.Commands.Run("desperate_gun_change true");
        Assert.Contains("Something important doesn't exist", console.ToString());
    }

    [Fact]
    public void StatModConstructorBuildsTheModifier()
    {
        StatModifier modifier = mod.StatModConstructor(PlayerStats.StatType.Damage, StatModifier.ModifyMethod.MULTIPLICATIVE, 1.2f);
        Assert.Equal(PlayerStats.StatType.Damage, modifier.statToBoost);
        Assert.Equal(StatModifier.ModifyMethod.MULTIPLICATIVE, modifier.modifyType);
        Assert.Equal(1.2f, modifier.amount);
    }

    /// <summary>
    /// Matches by name plus (Clone), because every spawn goes through Instantiate. Only x is
    /// compared, so any object at x=4 counts.
    /// </summary>
    private readonly Vector3 place = new Vector3(4f, 2f, 0f);
    private static bool SpawnedAt(string name, Vector3 place) => GameObject.Scene.Any(o => o.name == name + "(Clone)" && o.transform.position.x == place.x);

    [Theory]
    [InlineData(true, false, 1.5f, true, false)]
    [InlineData(true, false, 0f, false, false)]
    [InlineData(true, true, 0f, false, true)]
    [InlineData(false, false, 1.5f, false, true)]
    public void RobotFixTurnsHeartsIntoArmor(bool robot, bool coop, float healAmount, bool armor, bool heartStays)
    {
        if (robot) player.name = "PlayerRobot(Clone)";
        if (coop) GameManager.Instance.AllPlayers = new[] { player, Player("PlayerCoopCultist(Clone)") };
        // Copying first lets each row set healAmount while the database heart stays at 1. The copy
        // keeps the components Init added, and SpawnItem calls their Start.
        GameObject heart = UnityEngine.Object.Instantiate(items["FullHeart"].gameObject);
        heart.GetComponent<HealthPickup>().healAmount = healAmount;

        GameObject spawned = LootEngine.SpawnItem(heart, place, Vector2.up, 0f, true, true);

        Assert.Equal(heartStays, (bool)spawned);
        Assert.Equal(armor, SpawnedAt("ArmorPiece", place));
    }

    [Theory]
    [InlineData(GameManager.GameMode.BOSSRUSH, false)]
    [InlineData(GameManager.GameMode.NORMAL, true)]
    public void BossRushFixReplacesKeys(GameManager.GameMode mode, bool keyStays)
    {
        GameManager.Instance.CurrentGameMode = mode;

        // The replacement can be any of the four names, so the test does not depend on which one
        // appears.
        GameObject key = LootEngine.SpawnItem(items["KeyBullet"].gameObject, place, Vector2.up, 0f, true, true);

        Assert.Equal(keyStays, (bool)key);
        Assert.Equal(!keyStays, new[] { "SmallHeart", "FullHeart", "Ammo_Pickup", "ArmorPiece" }.Any(name => SpawnedAt(name, place)));
    }

    [Fact]
    public void PierceAdderGivesProjectilesPierce()
    {
        Projectile projectile = new GameObject("Projectile").AddComponent<Projectile>();
        new GameObject("Gun").AddComponent<PierceAdder>().PostProcessProjectile(projectile);
        Assert.Equal(1, projectile.GetComponent<PierceProjModifier>().penetration);
    }

    /// <summary>
    /// Each face passes through (x, 0). The stub raycast hits it only when the ray runs against its
    /// normal. A breakable wall's MinorBreakable has stopsBullets false.
    /// </summary>
    private static SpeculativeRigidbody Wall(float x, float normalX, float normalY, bool breakable = false) =>
        new SpeculativeRigidbody { facePoint = new Vector2(x, 0f), faceNormal = new Vector2(normalX, normalY), minorBreakable = breakable ? new MinorBreakable() : null };

    // The challenge gun held at the origin, aiming along +x at a wall 5 units away.
    private Gun ChallengeGun(bool doubleWide, params SpeculativeRigidbody[] walls)
    {
        // The x=5 face points along -x, so the laser from the barrel meets it 5 units out. The new
        // barrel Transform sits at the origin with zero rotation.
        PhysicsEngine.Instance.Walls = walls.Append(Wall(5f, -1f, 0f)).ToList();
        Gun gun = player.inventory.AddGunToInventory((Gun)items["ArtfulDodger_ChallengeGun"]);
        gun.barrelOffset = new GameObject("Barrel").transform;
        gun.LaserSight = new GameObject("LaserSight").AddComponent<tk2dTiledSprite>();
        gun.LaserSight.dimensions = new Vector2(2f, 1f);
        gun.DoubleWideLaserSight = doubleWide;
        gun.GetComponent<LaserSightBouncer>().Start();
        gun.GetComponent<LaserSightBouncer>().LateUpdate();
        return gun;
    }

    /// <summary>
    /// Destroyed sprites read false through the implicit bool. A second live sprite makes
    /// SingleOrDefault throw.
    /// </summary>
    private static tk2dTiledSprite Bounce => GameObject.Scene.Select(o => o.GetComponent<tk2dTiledSprite>()).SingleOrDefault(sprite => sprite);

    [Fact]
    public void LaserSightBouncesOffTheWall()
    {
        Gun gun = ChallengeGun(false, Wall(-3f, 1f, 0f));

        Assert.Same(gun.barrelOffset, Bounce.transform.parent);
        Assert.Equal(-1f, (Bounce.transform.rotation * new Vector3(1f, 0f, 0f)).x, 3);
        // The result is 7.96875 units × 16 pixels = 127.5. The raycast's last pixel before x=5 is
        // 79, and its midpoint, 79.5/16 = 4.96875, lies 7.96875 units from the x=-3 face.
        Assert.Equal(127.5f, Bounce.dimensions.x, 2);
    }

    [Theory]
    [InlineData(0, false, 480f)] // no wall within 30 units
    [InlineData(1, false, 127.5f)] // through a breakable that doesn't stop bullets
    [InlineData(2, false, 80f)] // a slanted wall
    [InlineData(2, true, 79f)] // a slanted wall: the nearer of the two rays
    public void BounceRunsToTheNextWall(int room, bool doubleWide, float length)
    {
        // Room 1's breakable faces +x, so only the bounce, heading -x, meets it. Room 2's face is
        // the line x+y=0, which lies 4.96875 + 0.03125 = 5 units (80 pixels) from the bounce's
        // start.
        SpeculativeRigidbody[][] rooms =
        {
            new SpeculativeRigidbody[0],
            new[] { Wall(0f, 1f, 0f, true), Wall(-3f, 1f, 0f) },
            new[] { Wall(0f, 0.70710677f, 0.70710677f) },
        };
        ChallengeGun(doubleWide, rooms[room]);
        Assert.Equal(length, Bounce.dimensions.x, 2);
    }

    [Fact]
    public void BounceGoesWithTheLaserSight()
    {
        Gun gun = ChallengeGun(false);
        tk2dTiledSprite bounce = Bounce;
        // The bounce is captured first because Bounce skips destroyed sprites. The check after
        // LateUpdate then uses the Unity-style == null.
        gun.LaserSight = null;

        gun.GetComponent<LaserSightBouncer>().LateUpdate();

        Assert.True(bounce == null);
    }
}
