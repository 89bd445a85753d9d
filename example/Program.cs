// The host's part: one Blessed player holding a gun, HexTweaks loaded, floor 1 loaded, then typed console commands.
using System;
using UnityEngine;

PlayerController player = new GameObject("PlayerGuide(Clone)").AddComponent<PlayerController>();
player.CharacterUsesRandomGuns = true;
player.inventory.AddGunToInventory((Gun)ETGMod.Databases.Items["Sawedoff_Shotgun"]);
GameManager.Instance.AllPlayers = new[] { player };

HexTweaks mod = new HexTweaks();
mod.Init();
mod.Start();
// Raises floor 1, so BlessedFix has already marked the player before the first typed command.
GameManager.Instance.OnNewLevelFullyLoaded(1);

string line;
while ((line = Console.ReadLine()) != null)
{
    ETGModConsole.Commands.Run(line);
    Console.WriteLine("Current gun: " + player.CurrentGun.name);
}
mod.Exit();
