/*
 * Changes stats and text on several vanilla item prefabs when the module loads and puts them back
 * on exit. It also hooks a floor-load handler, adds a console command that swaps the Blessed
 * character's gun for a Pea Shooter, and attaches behaviours to item prefabs. Those behaviours
 * turn hearts into armor for the robot, replace keys in Boss Rush, add piercing, and draw a laser
 * sight reflected off the first obstacle. Init and Exit must stay paired: Exit undoes each edit by
 * reversing the arithmetic or by writing fixed values, so changing one side means changing the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Random = System.Random;

public class HexTweaks : ETGModule
{
    public SynergyEntry[] synergies;
    #region Read me
    public static List<string> adjustedItems = new List<string>();
    public static List<int> itemAdjustments = new List<int>();

    #endregion

    /// <summary>
    /// Edits here change the shared prefab objects held in the item database, so every later
    /// instance of these items sees the new values until Exit runs.
    /// </summary>
    public override void Init()
    {
        // BlessedFix is static, so the matching -= in Exit removes the same delegate.
        GameManager.Instance.OnNewLevelFullyLoaded += BlessedFix;
        ItemDB pickups = ETGMod.Databases.Items;
        // A component added to a prefab's gameObject is copied onto instances spawned from that
        // prefab, and its Start runs when each one spawns.
        pickups["SmallHeart"].gameObject.AddComponent<RobotFix>();
        pickups["FullHeart"].gameObject.AddComponent<RobotFix>();
        pickups["KeyBullet"].gameObject.AddComponent<BossRushFix>();

        EyeOfTheTigerItem tigerEye = (EyeOfTheTigerItem)ETGMod.Databases.Items["EyeOfTheTiger"];
        tigerEye.ChanceToIgnoreDamage *= 1.5f; //15% chance - ((0.1 * 1.5f)
        tigerEye.DamageMultiplier = 1.25f; //1.25x damage

        Gun vanillaShotgun = (Gun)pickups["Sawedoff_Shotgun"];
        vanillaShotgun.SetLongDescription("A shotgun modified for easy concealment. The shorter barrel widens the spread, but up-close, it's almost as deadly as its full-barreled cousin");

        // The console passes any words typed after the command name as the string array given to
        // ChangeToBadGun.
        ETGModConsole.Commands.AddUnit("desperate_gun_change", ChangeToBadGun);

        ItemDB items = ETGMod.Databases.Items;

        PlayerOrbitalItem orangestone = (PlayerOrbitalItem)items["IounStone_OrangeItem"];

        PlayerOrbital stoneEffect = orangestone.OrbitalPrefab;
        // Dividing the cooldown by 4 makes the stone fire four times as often: a 1 s cooldown
        // becomes 0.25 s, and Exit multiplies by 4 to get 1 s back.
        stoneEffect.shootCooldown /= 4f;
        ProjectileData vanillaProj = orangestone.OrbitalPrefab.shootProjectile.baseData;
        // Damage is doubled here, but Exit restores it by writing 1.5 rather than halving.
        vanillaProj.damage *= 2f;

        BulletStatusEffectItem vanillaMetronome = (BulletStatusEffectItem)items["Condenser"];
        // A 0.1 chance becomes 0.15; Exit multiplies by 2/3 and rounds to get 0.1 back.
        vanillaMetronome.chanceOfActivating *= 1.5f;

        items["ArtfulDodger_ChallengeGun"].gameObject.AddComponent<LaserSightBouncer>();
    }

    public override void Start()
    {

    }

    public override void Exit()
    {
        GameManager.Instance.OnNewLevelFullyLoaded -= BlessedFix;
        ItemDB pickups = ETGMod.Databases.Items;
        UnityEngine.Object.Destroy(pickups["SmallHeart"].gameObject.GetComponent<RobotFix>());
        UnityEngine.Object.Destroy(pickups["FullHeart"].gameObject.GetComponent<RobotFix>());
        UnityEngine.Object.Destroy(pickups["KeyBullet"].gameObject.GetComponent<BossRushFix>());
        EyeOfTheTigerItem tigerEye = (EyeOfTheTigerItem)ETGMod.Databases.Items["EyeOfTheTiger"];
        // Exit writes fixed values rather than dividing, so the result does not depend on what
        // Init's multiplication produced.
        tigerEye.ChanceToIgnoreDamage = 0.1f;
        tigerEye.DamageMultiplier = 1.05f;

        Gun vanillaShotgun = (Gun)pickups["Sawedoff_Shotgun"];
        vanillaShotgun.SetLongDescription("A shotgun modified for easy concealment. The shorter barrel widens the spread, but up-close, it's just as deadly as its full-barreled cousin");

        PlayerOrbitalItem orangestone = (PlayerOrbitalItem)ETGMod.Databases.Items["IounStone_OrangeItem"];

        PlayerOrbital stoneEffect = orangestone.OrbitalPrefab;
        stoneEffect.shootCooldown *= 4f;
        orangestone.OrbitalPrefab.shootProjectile.baseData.damage = 1.5f;

        BulletStatusEffectItem vanillaMetronome = (BulletStatusEffectItem)ETGMod.Databases.Items["Condenser"];
        vanillaMetronome.chanceOfActivating *= (2 / 3f);
        vanillaMetronome.chanceOfActivating = dfNumberExtensions.RoundToNearest(vanillaMetronome.chanceOfActivating, 0.001f); // gotta account for standard floating point errors

        // Removing the component from the prefab stops later spawned copies of the gun from
        // getting a bounced sight.
        UnityEngine.Object.Destroy(ETGMod.Databases.Items["ArtfulDodger_ChallengeGun"].gameObject.GetComponent<LaserSightBouncer>());
    }

    /// <summary>
    /// Runs after each level load with the floor number the event supplies; only floor 1 is acted
    /// on, and empty player slots are skipped.
    /// </summary>
    public static void BlessedFix(int floor)
    {
        if (floor == 1)
        {
            for (int i = 0; i < GameManager.Instance.AllPlayers.Length; i++)
            {
                if (GameManager.Instance.AllPlayers[i] != null && GameManager.Instance.AllPlayers[i].CharacterUsesRandomGuns == true)
                {
                    GameManager.Instance.AllPlayers[i].HasReceivedNewGunThisFloor = true;
                }
            }
        }
    }

    /// <summary>
    /// force is set only when the first argument is exactly the lowercase "true"; any other or
    /// missing argument falls back to the combat test.
    /// </summary>
    public static void ChangeToBadGun(string[] arglist)
    {
        var force = arglist.Length > 0 && arglist[0] == "true";

        if (GameManager.Instance != null && GameManager.Instance.PrimaryPlayer != null)
        {
            PlayerController primaryPlayer = GameManager.Instance.PrimaryPlayer;

            // Without force, the player must be in combat and either have at most 2 health or be
            // in a boss room. For example, 3 health in an ordinary combat room gets the "THAT
            // desperate" message.
            if (primaryPlayer.CharacterUsesRandomGuns && (force || (primaryPlayer.IsInCombat && (primaryPlayer.healthHaver.GetCurrentHealth() <= 2f
                || (primaryPlayer.CurrentRoom.area.PrototypeRoomCategory == PrototypeDungeonRoom.RoomCategory.BOSS)))))
            {
                if (primaryPlayer.IsGhost)
                {
                    ETGModConsole.Log("You can't do that while dead!", false);
                    return;
                }
                // The swap is refused in the character past, end times and tutorial override
                // states.
                if (GameManager.Instance.CurrentLevelOverrideState != GameManager.LevelOverrideState.CHARACTER_PAST && GameManager.Instance.CurrentLevelOverrideState != GameManager.LevelOverrideState.END_TIMES
                    && GameManager.Instance.CurrentLevelOverrideState != GameManager.LevelOverrideState.TUTORIAL)
                {
                    // The current gun is captured before the Pea Shooter is added, so previousGun
                    // still points at the old gun even if adding changes CurrentGun.
                    Gun previousGun = primaryPlayer.CurrentGun;

                    var gun = ETGMod.Databases.Items["Pea_Shooter"];

                    primaryPlayer.inventory.AddGunToInventory(gun as Gun);

                    primaryPlayer.PlayEffectOnActor(ResourceCache.Acquire("Global VFX/VFX_MagicFavor_Change") as GameObject, new Vector3(0f, -1f, 0f), true, false, false);

                    // Unity's bool conversion treats a missing or destroyed gun as false, so there
                    // is then nothing to remove.
                    if (previousGun)
                    {
                        if (previousGun.IsFiring) // ensures the gun you just switched to won't get stuck firing forever
                        {
                            previousGun.CeaseAttack(true);
                        }

                        primaryPlayer.inventory.RemoveGunFromInventory(previousGun);
                        // The gun is taken out of the inventory before its object is destroyed, so
                        // the inventory never holds a destroyed gun.
                        UnityEngine.Object.Destroy(previousGun.gameObject);
                    }
                }
                else
                    ETGModConsole.Log("Ser Manuel's words echoed...There's a time and place for everything. At least, he probably said something like that at some point.", false);
            }
            else if (primaryPlayer.CharacterUsesRandomGuns)
                ETGModConsole.Log("You can't really be THAT desperate. Probably.", false);
            else
                ETGModConsole.Log("You're not Blessed right now!", false);
        }
        else
            ETGModConsole.Log("Something important doesn't exist. Either you ran this command before you picked a player, or something SERIOUSLY screwed up your EtG!", false);
    }

    /// <summary>
    /// Each call returns a new modifier with only these three fields set; every other field keeps
    /// its default.
    /// </summary>
    public StatModifier StatModConstructor(PlayerStats.StatType statToBoost, StatModifier.ModifyMethod modifyType, float amount)
    {
        StatModifier tempStat = new StatModifier();
        tempStat.statToBoost = statToBoost;
        tempStat.modifyType = modifyType;
        tempStat.amount = amount;

        return tempStat;
    }

}

public class PierceAdder : GunBehaviour
{
    /// <summary>
    /// The base processing runs first; then each projectile gets a PierceProjModifier with
    /// penetration 1.
    /// </summary>
    public override void PostProcessProjectile(Projectile projectile)
    {
        base.PostProcessProjectile(projectile);

        projectile.gameObject.AddComponent<PierceProjModifier>().penetration = 1;
    }
}

public class BossRushFix : MonoBehaviour
{
    private PickupObject[] otherPickups;
    /// <summary>
    /// Outside Boss Rush nothing happens, the key stays, and otherPickups stays null.
    /// </summary>
    public void Start()
    {
        if (GameManager.Instance.CurrentGameMode == GameManager.GameMode.BOSSRUSH)
        {
            ItemDB itemDb = ETGMod.Databases.Items;
            // SmallHeart is listed twice, so a replacement is a small heart 2 times in 5, and each
            // of the other three pickups 1 time in 5.
            otherPickups = new PickupObject[]
            {
                itemDb["SmallHeart"],
                itemDb["SmallHeart"],
                itemDb["FullHeart"],
                itemDb["Ammo_Pickup"],
                itemDb["ArmorPiece"],
            };
            // The replacement is spawned before Destroy because its position is read from this
            // key's own KeyBulletPickup.
            LootEngine.SpawnItem(randomNonKeyPickup().gameObject, this.gameObject.GetComponent<KeyBulletPickup>().transform.position, Vector2.up, 0.0f, true, true);
            UnityEngine.Object.Destroy(this.gameObject);
            Debug.Log("Key replaced with alternate pickup!");
        }

    }
    public PickupObject randomNonKeyPickup()
    {
        // The integer overload of Range excludes its maximum, so the index is 0 to Length-1, here
        // 0 to 4.
        PickupObject actualItem = otherPickups[UnityEngine.Random.Range(0, otherPickups.Length)];
        return actualItem;
    }
}

public class RobotFix : MonoBehaviour
{
    public void Start()
    {
        ItemDB items = ETGMod.Databases.Items;
        // replaces pickups with armor
        if (GameManager.HasInstance && GameManager.Instance.AllPlayers.Length > 0)
        {
            // The robot is recognised only by the primary player's object name, so the check
            // ignores a robot second player.
            if (GameManager.Instance.PrimaryPlayer.name == "PlayerRobot(Clone)")
            {
                HealthPickup heart = this.gameObject.GetComponent<HealthPickup>();

                // The chance of armor is healAmount/1.5: a heal of 0.5 gives about 33%, 1 gives
                // about 67%, and 1.5 or more always gives armor.
                if (UnityEngine.Random.value < (heart.healAmount / 1.5f))
                {
                    LootEngine.SpawnItem(items["ArmorPiece"].gameObject, heart.transform.position, Vector2.up, 0.0f, true, true);
                    Debug.Log("Heart replaced with armor!");
                    UnityEngine.Object.Destroy(heart.gameObject);
                }
                else if (GameManager.Instance.AllPlayers.Length == 1 || GameManager.Instance.SecondaryPlayer == null)
                { // deletes the hearts in solo mode to give the illusion that gaining armor works
                    Debug.Log("Useless heart deleted!");
                    UnityEngine.Object.Destroy(heart.gameObject);
                }
            }
        }
    }
}

public class LaserSightBouncer : MonoBehaviour
{
    public Gun gun;
    private tk2dTiledSprite m_extantLaserSight;
    /// <summary>
    /// One pixel is 1/16 of a unit; this converts between sprite pixel sizes and world units.
    /// </summary>
    private static float pixel = 0.0625f;

    public void Start()
    {
        // When the object has no Gun, LateUpdate only cleans up.
        gun = this.GetComponent<Gun>();
    }

    public void LateUpdate()
    {
        if (gun != null && gun.LaserSight != null)
        {
            Bounce();
        }
        else
        {
            // After Destroy, Unity's null check makes the field compare equal to null, so Bounce
            // creates a new sight when the gun's laser sight returns.
            if (m_extantLaserSight != null)
            {
                UnityEngine.Object.Destroy(m_extantLaserSight.gameObject);
            }
        }
    }

    private static void SometimesLog(string msg)
    {
        // True only in the frame where the time since load crosses a whole second: at 5.01 s with
        // a 0.016 s frame, 0.01 < 0.016, so it logs about once a second.
        if (Time.timeSinceLevelLoad % 1f < Time.deltaTime)
        {
            Debug.Log(msg);
        }
    }

    /// <summary>
    /// Casts a ray along the gun's angle, reflects that direction off the surface it hits, and
    /// points a second sight sprite along the reflected direction. When the sight is visible it
    /// also sets the sprite's length from a second cast.
    /// </summary>
    public void Bounce()
    {
        RaycastResult rayCast;
        Vector3 unadjustedAimPoint = ((PlayerController)gun.CurrentOwner).unadjustedAimPoint;
        Vector2 origin = (this.gun.transform.position + Quaternion.Euler(0f, 0f, 0f) * this.gun.barrelOffset.localPosition).XY();

        //Check to see if the gun's position is close to the crosshair position.
        float distToCrosshair = Vector2.Distance(unadjustedAimPoint.XY(), origin);
        // A crosshair 2 or fewer units away gives t = 0, which puts the origin at the owner's
        // hitbox centre; 5 or more gives t = 1, the barrel; 3.5 gives the halfway point.
        float t = Mathf.Clamp01((distToCrosshair - 2f) / 3f);
        // I used these numbers because the laser source starts to move as soon as it gets within about 5 tiles away, and it looks pretty bad. most characters should be like this.
        origin = Vector2.Lerp(gun.CurrentOwner.specRigidbody.HitboxPixelCollider.UnitCenter, origin, t);

        // Get the originating vector
        Vector2 sourceVector = unadjustedAimPoint.XY() - origin;

        // The mask includes obstacles, bullet blockers and breakables, plus enemy hitboxes for a
        // player owner or player hitboxes for any other owner.
        int mask = CollisionMask.LayerToMask(CollisionLayer.HighObstacle, CollisionLayer.BulletBlocker, !(this.gun.CurrentOwner is PlayerController) ? CollisionLayer.PlayerHitBox : CollisionLayer.EnemyHitBox, CollisionLayer.BulletBreakable);
        // This is the world point 2 pixels short of the vanilla sight's end along the barrel: a
        // 100-pixel sight starts the ray 98/16 = 6.125 units out.
        Vector2 nudgeVector = this.gun.barrelOffset.transform.TransformPoint(new Vector2((this.gun.LaserSight.dimensions.x - 2f) * pixel, 0f));
        // The filter skips minor breakables that don't stop bullets. The call's bool result is not
        // checked, so rayCast is read whether or not the ray hit.
        PhysicsEngine.Instance.Raycast(nudgeVector, BraveMathCollege.DegreesToVector(gun.CurrentAngle, 1), 30f, out rayCast, true, true, mask, null, false, (SpeculativeRigidbody otherRigidbody) => otherRigidbody.minorBreakable != null && !otherRigidbody.minorBreakable.stopsBullets);

        Vector2 refractStart = PhysicsEngine.PixelToUnitMidpoint(rayCast.LastRayPixel);
        Vector2 normal = rayCast.Normal;
        // Reflect mirrors the aim direction about the surface normal: aiming (1,0) at a wall with
        // normal (-1,0) gives (-1,0).
        Vector2 targetAngle = Vector2.Reflect(BraveMathCollege.DegreesToVector(this.gun.CurrentAngle, 1), normal);

        float startangle = targetAngle.ToAngle();
        // The first result is freed before the same variable is reused by the casts below.
        RaycastResult.Pool.Free(ref rayCast); // returns the SpeculativeRigidbody object in the struct to its Pool.

        // Create and position the beam start
        if (this.m_extantLaserSight == null)
        {
            // Player owners use the standard sight; other owners get the green or red enemy
            // variant, depending on the gun's flag.
            string laserSightPath = "Global VFX/VFX_LaserSight";
            if (!(this.gun.CurrentOwner is PlayerController))
            {
                laserSightPath = this.gun.LaserSightIsGreen ? "Global VFX/VFX_LaserSight_Enemy_Green" : "Global VFX/VFX_LaserSight_Enemy";
            }

            this.m_extantLaserSight = SpawnManager.SpawnVFX((GameObject)Resources.Load(laserSightPath), false).GetComponent<tk2dTiledSprite>();
            this.m_extantLaserSight.IsPerpendicular = false;
            this.m_extantLaserSight.HeightOffGround = 0.25f;
            // Visibility is copied from the gun's mesh renderer only when the sight is created,
            // and AI owners always have it hidden.
            this.m_extantLaserSight.renderer.enabled = this.gun.transform.GetComponent<MeshRenderer>().enabled;
            // Parenting to the barrel makes the localPosition below relative to the barrel.
            this.m_extantLaserSight.transform.parent = this.gun.barrelOffset;
            if (this.gun.CurrentOwner is AIActor)
            {
                this.m_extantLaserSight.renderer.enabled = false;
            }
        }
        // Each frame the sprite is moved to the vanilla sight's length along the barrel and
        // rotated to the reflected angle in world space.
        this.m_extantLaserSight.transform.localPosition = new Vector3(this.gun.LaserSight.dimensions[0] * LaserSightBouncer.pixel, 0.0f, 0.0f);
        this.m_extantLaserSight.transform.rotation = Quaternion.Euler(0.0f, 0.0f, startangle);

        // Creates and positions the beam end. Does everything again, but from the bounce point, and in the new direction.
        // The math required to deal with noise on the beam end from the initial calculation was too hard for me to figure out so I just left it in.
        if (this.m_extantLaserSight.renderer.enabled)
        {
            bool hitSomething = false;
            // MaxValue is a starting point, so Mathf.Min keeps the nearer of the two hits in the
            // double-wide case.
            float hitDistance = float.MaxValue;
            if (!this.gun.DoubleWideLaserSight)
            {
                if (PhysicsEngine.Instance.Raycast(refractStart, targetAngle, 30f, out rayCast, true, true, mask, null, false, (SpeculativeRigidbody otherRigidbody) => otherRigidbody.minorBreakable != null && !otherRigidbody.minorBreakable.stopsBullets))
                {
                    hitSomething = true;
                    hitDistance = rayCast.Distance;
                }
                RaycastResult.Pool.Free(ref rayCast);
            }
            else
            {
                // unitV is perpendicular to the reflected direction, so the two casts below run
                // one pixel to either side of the centre line.
                Vector2 unitV = BraveMathCollege.DegreesToVector(targetAngle.ToAngle() + 90f);
                if (PhysicsEngine.Instance.Raycast(refractStart + unitV * LaserSightBouncer.pixel, targetAngle, 30f, out rayCast, true, true, mask, null, false, (SpeculativeRigidbody otherRigidbody) => otherRigidbody.minorBreakable != null && !otherRigidbody.minorBreakable.stopsBullets))
                {
                    hitSomething = true;
                    hitDistance = Mathf.Min(hitDistance, rayCast.Distance);
                }
                RaycastResult.Pool.Free(ref rayCast);
                if (PhysicsEngine.Instance.Raycast(refractStart - unitV * LaserSightBouncer.pixel, targetAngle, 30f, out rayCast, true, true, mask, null, false, (SpeculativeRigidbody otherRigidbody) => otherRigidbody.minorBreakable != null && !otherRigidbody.minorBreakable.stopsBullets))
                {
                    hitSomething = true;
                    hitDistance = Mathf.Min(hitDistance, rayCast.Distance);
                }
                RaycastResult.Pool.Free(ref rayCast);
            }
            // The length is in pixels: with no hit it is 480 pixels, which is 30 units and matches
            // the ray length; a hit at 4.5 units gives 72 pixels.
            this.m_extantLaserSight.dimensions = new Vector2(!hitSomething ? 480f : hitDistance / LaserSightBouncer.pixel, 1f);
            // The sprite is rebuilt after its size and rotation change so that the new geometry
            // and depth are drawn.
            this.m_extantLaserSight.ForceRotationRebuild();
            this.m_extantLaserSight.UpdateZDepth();
        }
    }
}
