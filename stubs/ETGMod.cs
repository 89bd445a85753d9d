// Stand-in for Mod the Gungeon (ETGMod): only what HexTweaks.cs calls, and the console's run of a typed line.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class ETGModule
{
    public abstract void Init();
    public abstract void Start();
    public abstract void Exit();
}

public static class ETGMod
{
    public static class Databases
    {
        public static ItemDB Items = new ItemDB();
    }

    public static void SetLongDescription(this PickupObject item, string text) { item.longDescription = text; }
}

// The items HexTweaks.cs names, at the vanilla values its Exit restores; other values are placeholders.
public class ItemDB
{
    private readonly Dictionary<string, PickupObject> items = new Dictionary<string, PickupObject>();
    public PickupObject this[string name] => items[name];

    public ItemDB()
    {
        Add<HealthPickup>("SmallHeart").healAmount = 0.5f;
        Add<HealthPickup>("FullHeart").healAmount = 1f;
        Add<KeyBulletPickup>("KeyBullet");
        EyeOfTheTigerItem tigerEye = Add<EyeOfTheTigerItem>("EyeOfTheTiger");
        tigerEye.ChanceToIgnoreDamage = 0.1f;
        tigerEye.DamageMultiplier = 1.05f;
        Add<Gun>("Sawedoff_Shotgun").longDescription = "A shotgun modified for easy concealment. The shorter barrel widens the spread, but up-close, it's just as deadly as its full-barreled cousin";
        Add<Gun>("ArtfulDodger_ChallengeGun");
        Add<Gun>("Pea_Shooter");
        PlayerOrbital orbital = Add<PlayerOrbitalItem>("IounStone_OrangeItem").OrbitalPrefab = new GameObject("IounStone_Orange").AddComponent<PlayerOrbital>();
        orbital.shootCooldown = 1f;
        orbital.shootProjectile = new GameObject("Projectile").AddComponent<Projectile>();
        orbital.shootProjectile.baseData.damage = 1.5f;
        Add<BulletStatusEffectItem>("Condenser").chanceOfActivating = 0.1f;
        Add<PickupObject>("Ammo_Pickup");
        Add<PickupObject>("ArmorPiece");
    }

    private T Add<T>(string name) where T : PickupObject, new()
    {
        T item = new GameObject(name).AddComponent<T>();
        if (item is Gun) item.gameObject.AddComponent<MeshRenderer>();
        items[name] = item;
        return item;
    }
}

public class ConsoleCommandGroup
{
    private readonly Dictionary<string, Action<string[]>> units = new Dictionary<string, Action<string[]>>();

    public ConsoleCommandGroup AddUnit(string name, Action<string[]> action)
    {
        units[name] = action;
        return this;
    }

    // A typed line: the command's name, then its arguments, split on spaces.
    public void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0 && units.TryGetValue(words[0], out Action<string[]> unit)) unit(words.Skip(1).ToArray());
    }
}

public static class ETGModConsole
{
    public static ConsoleCommandGroup Commands = new ConsoleCommandGroup();
    /// <summary>
    /// This stub writes every message to standard output and ignores debuglog, unlike ETGMod, which
    /// shows the text in its in-game console.
    /// </summary>
    public static void Log(string text, bool debuglog) { Console.WriteLine(text); }
}
