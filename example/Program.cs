/*
 * Does the host's part: the game's player and inventory, the plug-in added as BepInEx would, and
 * one frame played for each command read from standard input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FirstREPOPlugin;
using Photon.Pun;
using UnityEngine;

Host host = new Host();
string line;

while ((line = Console.ReadLine()) != null)
{
    host.Play(line);
}

public class Host
{
    public readonly PhysGrabber grabber;
    public readonly Inventory inventory;
    public readonly VirtualInventorySlotsPlugin plugin;

    // The player's hand with its network view, an inventory with three empty standard spots, and
    // the plug-in, whose Awake makes or reads its config file.
    public Host()
    {
        GameObject player = new GameObject("Player");
        player.AddComponent<PhotonView>().ViewID = 1001;
        grabber = player.AddComponent<PhysGrabber>();
        inventory = new GameObject("Inventory").AddComponent<Inventory>();

        for (int i = 0; i < 3; i++)
        {
            inventory.GetAllSpots().Add(inventory.gameObject.AddComponent<InventorySpot>());
        }

        plugin = new GameObject("BepInEx_Manager").AddComponent<VirtualInventorySlotsPlugin>();
    }

    // Carries out one command, then plays one frame.
    public void Play(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        float deltaTime = 0.02f;
        KeyCode[] keysDown = new KeyCode[0];
        List<InventorySpot> spots = inventory.GetAllSpots();
        int spot = spots.FindIndex(s => !s.IsOccupied());

        switch (words[0])
        {
            case "equip" when spot >= 0:
                ItemEquippable item = NewItem(argument);
                spots[spot].CurrentItem = item;
                item.RequestEquip(spot, grabber.photonView.ViewID);
                break;
            case "hold":
                grabber.GrabObject(NewItem(argument).GetComponent<PhysGrabObject>());
                break;
            case "press" when int.TryParse(argument, out int key):
                keysDown = new[] { KeyCode.Alpha0 + key };
                break;
            case "wait" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                deltaTime = seconds;
                break;
            default:
                Console.WriteLine("Commands: equip NAME, hold NAME, press K, wait S");
                break;
        }

        Engine.PlayFrame(deltaTime, keysDown);
    }

    // An item as the game has it: something to grab that can be equipped.
    public static ItemEquippable NewItem(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.AddComponent<PhysGrabObject>();
        return gameObject.AddComponent<ItemEquippable>();
    }
}
