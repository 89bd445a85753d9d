// Stand-in for Enter the Gungeon's own classes: only what HexTweaks.cs calls, and the host's state. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public enum GameMode { NORMAL, BOSSRUSH }
    public enum LevelOverrideState { NONE, CHARACTER_PAST, END_TIMES, TUTORIAL }

    public static GameManager Instance = new GameObject("GameManager").AddComponent<GameManager>();
    public static bool HasInstance => Instance;

    // The host raises it with the floor number.
    public Action<int> OnNewLevelFullyLoaded;
    public PlayerController[] AllPlayers = new PlayerController[0];
    public PlayerController PrimaryPlayer => AllPlayers.FirstOrDefault();
    public PlayerController SecondaryPlayer => AllPlayers.Skip(1).FirstOrDefault();
    public GameMode CurrentGameMode;
    public LevelOverrideState CurrentLevelOverrideState;
}

public class GameActor : MonoBehaviour
{
    public SpeculativeRigidbody specRigidbody = new SpeculativeRigidbody();
}

public class AIActor : GameActor { }

public class PlayerController : GameActor
{
    public bool CharacterUsesRandomGuns, HasReceivedNewGunThisFloor, IsInCombat, IsGhost;
    public HealthHaver healthHaver = new HealthHaver();
    public RoomHandler CurrentRoom = new RoomHandler();
    public GunInventory inventory;
    public Vector2 unadjustedAimPoint;

    public PlayerController() { inventory = new GunInventory(this); }
    public Gun CurrentGun => inventory.CurrentGun;
    /// <summary>
    /// In this stub the body is empty, so no effect appears, unlike the game, which plays the
    /// effect on the actor.
    /// </summary>
    public void PlayEffectOnActor(GameObject effect, Vector3 offset, bool attached, bool alreadyMiddleCenter, bool useHitbox) { }
}

public class HealthHaver
{
    public float currentHealth = 3f;
    public float GetCurrentHealth() => currentHealth;
}

public class RoomHandler { public CellArea area = new CellArea(); }
public class CellArea { public PrototypeDungeonRoom.RoomCategory PrototypeRoomCategory; }
public class PrototypeDungeonRoom { public enum RoomCategory { NORMAL, BOSS } }

public class GunInventory
{
    private readonly PlayerController owner;
    private readonly List<Gun> guns = new List<Gun>();
    public Gun CurrentGun;

    public GunInventory(PlayerController owner) { this.owner = owner; }

    public Gun AddGunToInventory(Gun gun)
    {
        Gun copy = UnityEngine.Object.Instantiate(gun.gameObject).GetComponent<Gun>();
        copy.CurrentOwner = owner;
        guns.Add(copy);
        if (!CurrentGun) CurrentGun = copy;
        return copy;
    }

    public void RemoveGunFromInventory(Gun gun)
    {
        guns.Remove(gun);
        if (gun == CurrentGun) CurrentGun = guns.LastOrDefault();
    }
}

public class PickupObject : MonoBehaviour { public string longDescription; }
public class HealthPickup : PickupObject { public float healAmount; }
public class KeyBulletPickup : PickupObject { }
public class EyeOfTheTigerItem : PickupObject { public float ChanceToIgnoreDamage, DamageMultiplier; }
public class BulletStatusEffectItem : PickupObject { public float chanceOfActivating; }
public class PlayerOrbitalItem : PickupObject { public PlayerOrbital OrbitalPrefab; }

public class PlayerOrbital : MonoBehaviour
{
    public float shootCooldown;
    public Projectile shootProjectile;
}

public class Projectile : MonoBehaviour { public ProjectileData baseData = new ProjectileData(); }
public class ProjectileData { public float damage; }

public class Gun : PickupObject
{
    public bool IsFiring, LaserSightIsGreen, DoubleWideLaserSight;
    public GameActor CurrentOwner;
    public tk2dTiledSprite LaserSight;
    public Transform barrelOffset;
    public float CurrentAngle;
    /// <summary>
    /// In this stub it only clears IsFiring and ignores canTriggerShotgunReload.
    /// </summary>
    public void CeaseAttack(bool canTriggerShotgunReload) { IsFiring = false; }
}

public class GunBehaviour : MonoBehaviour
{
    public virtual void PostProcessProjectile(Projectile projectile) { }
}

public class PierceProjModifier : MonoBehaviour { public int penetration; }

public class PlayerStats { public enum StatType { Damage } }

public class StatModifier
{
    public enum ModifyMethod { ADDITIVE, MULTIPLICATIVE }
    public PlayerStats.StatType statToBoost;
    public ModifyMethod modifyType;
    public float amount;
}

public class SynergyEntry { }

public static class dfNumberExtensions
{
    public static float RoundToNearest(this float value, float nearest) => (float)Math.Round(value / nearest) * nearest;
}

public static class ResourceCache
{
    public static UnityEngine.Object Acquire(string resourceName) => Resources.Load(resourceName);
}

public static class LootEngine
{
    // Copies the item into the world, then calls its components' Start, as Unity does.
    public static GameObject SpawnItem(GameObject item, Vector3 spawnPosition, Vector2 spawnDirection, float force, bool invalidUntilGrounded, bool doDefaultItemPoof)
    {
        GameObject copy = UnityEngine.Object.Instantiate(item);
        copy.transform.position = spawnPosition;
        foreach (Component component in copy.components)
        {
            component.GetType().GetMethod("Start")?.Invoke(component, null);
        }
        return copy;
    }
}

public static class SpawnManager
{
    /// <summary>
    /// This stub ignores ignoresPools and always makes a new copy, unlike the game, which can reuse
    /// pooled effects.
    /// </summary>
    public static GameObject SpawnVFX(GameObject prefab, bool ignoresPools) => UnityEngine.Object.Instantiate(prefab);
}

public class tk2dTiledSprite : MonoBehaviour
{
    public bool IsPerpendicular;
    public float HeightOffGround;
    public Vector2 dimensions;
    public void ForceRotationRebuild() { }
    public void UpdateZDepth() { }
}

public static class BraveMathCollege
{
    public static Vector2 DegreesToVector(float angle, float magnitude = 1f)
    {
        double radians = angle * Math.PI / 180.0;
        return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)) * magnitude;
    }
}

public static class VectorExtensions
{
    public static Vector2 XY(this Vector3 v) => new Vector2(v.x, v.y);
    public static float ToAngle(this Vector2 v) => (float)(Math.Atan2(v.y, v.x) * 180.0 / Math.PI);
}

public enum CollisionLayer { PlayerHitBox, EnemyHitBox, HighObstacle, BulletBlocker, BulletBreakable }

public static class CollisionMask
{
    public static int LayerToMask(params CollisionLayer[] layers) => layers.Aggregate(0, (mask, layer) => mask | 1 << (int)layer);
}

public struct IntVector2
{
    public int x, y;
    public IntVector2(int x, int y) { this.x = x; this.y = y; }
}

public class PixelCollider { public Vector2 UnitCenter; }
public class MinorBreakable { public bool stopsBullets; }

// A wall has a flat face: a point on it and its outward normal.
public class SpeculativeRigidbody
{
    public PixelCollider HitboxPixelCollider = new PixelCollider();
    public MinorBreakable minorBreakable;
    public Vector2 facePoint, faceNormal;
}

public struct RaycastResult
{
    public IntVector2 LastRayPixel;
    public Vector2 Normal;
    public float Distance;

    public static class Pool
    {
        public static void Free(ref RaycastResult result) { result = default(RaycastResult); }
    }
}

public class PhysicsEngine
{
    public static PhysicsEngine Instance = new PhysicsEngine();
    public List<SpeculativeRigidbody> Walls = new List<SpeculativeRigidbody>();

    public static Vector2 PixelToUnitMidpoint(IntVector2 pixel) => new Vector2(pixel.x + 0.5f, pixel.y + 0.5f) * (1f / 16f);

    /// <summary>
    /// This stub ignores collideWithTiles, collideWithRigidbodies, rayMask, sourceLayer and
    /// collideWithTriggers. It tests the ray only against each wall's face as an unbounded line,
    /// unlike the game, which casts against tiles and colliders filtered by mask.
    /// </summary>
    public bool Raycast(Vector2 origin, Vector2 direction, float distance, out RaycastResult result, bool collideWithTiles, bool collideWithRigidbodies, int rayMask, CollisionLayer? sourceLayer, bool collideWithTriggers, Func<SpeculativeRigidbody, bool> rigidbodyExcluder)
    {
        result = default(RaycastResult);
        bool hit = false;
        foreach (SpeculativeRigidbody wall in Walls.Where(body => !rigidbodyExcluder(body)))
        {
            float facing = Vector2.Dot(direction, wall.faceNormal);
            float along = Vector2.Dot(wall.facePoint - origin, wall.faceNormal) / facing;
            if (facing >= 0f || along < 0f || along > distance || hit && along >= result.Distance) continue;
            Vector2 lastPixel = (origin + direction * (along - 0.001f)) * 16f;
            result = new RaycastResult { Distance = along, Normal = wall.faceNormal, LastRayPixel = new IntVector2((int)Math.Floor(lastPixel.x), (int)Math.Floor(lastPixel.y)) };
            hit = true;
        }
        return hit;
    }
}
