// The host's part, as BepInEx and Risk of Rain 2 do it, and no more: it loads the Dropitem plugin's assembly,
// adds DropItemAdditionMod to a GameObject, sets up a run with three players, then reads chat lines
// `<player> give <args…>` or `<player> drop <args…>` from standard input, calls Dropitem's command as its chat
// command does, and prints the reply and every player's items and equipment. At the end of input it destroys
// the plugin's GameObject, as the game does when it quits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DropItemAddition;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    public static void Main()
    {
        GameObject plugin = LoadPlugins();
        Dictionary<string, NetworkUser> players = SetUpRun();
        PrintInventories(players);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Chat(players, line));
            PrintInventories(players);
        }
        Object.Destroy(plugin);
    }

    public static GameObject LoadPlugins()
    {
        Assembly.Load("Dropitem"); // BepInEx loads every plugin's assembly before any plugin's Awake
        GameObject plugin = new GameObject("DropItemAddition");
        plugin.AddComponent<DropItemAdditionMod>();
        return plugin;
    }

    public static Dictionary<string, NetworkUser> SetUpRun()
    {
        string[] items = { "Soldier's Syringe", "Paul's Goat Hoof", "Tougher Times" };
        string[] equipment = { "Ocular HUD", "Disposable Missile Launcher" };
        ItemCatalog.SetItemDefs(items.Select(name => new ItemDef { nameToken = Token("ITEM", name) }).ToArray());
        EquipmentCatalog.SetEquipmentDefs(equipment.Select(name => new EquipmentDef { nameToken = Token("EQUIPMENT", name) }).ToArray());
        PlayerCharacterMasterController.instances.Clear();
        return new[]
        {
            Player("Alice", true, new Vector3(0f, 0f, 0f), (EquipmentIndex)0, 45, 5),
            Player("Bob", false, new Vector3(10f, 0f, 0f), EquipmentIndex.None, 2, 0, 1),
            Player("Carol", false, new Vector3(0f, 0f, 10f), (EquipmentIndex)1, 0, 1, 3),
        }.ToDictionary(user => user.userName.ToLowerInvariant());
    }

    private static string Token(string kind, string name)
    {
        string token = kind + "_" + Regex.Replace(name.ToUpperInvariant(), "[^A-Z]", "") + "_NAME";
        Language.SetStringByToken(token, name);
        return token;
    }

    private static NetworkUser Player(string name, bool host, Vector3 position, EquipmentIndex equipment, params int[] itemCounts)
    {
        NetworkUser user = new GameObject(name).AddComponent<NetworkUser>();
        user.userName = name;
        user.id = new NetworkUserId { value = (ulong)PlayerCharacterMasterController.instances.Count + 1 };
        user.isLocalPlayer = host;
        GameObject masterObject = new GameObject(name + "Master");
        user.masterController = masterObject.AddComponent<PlayerCharacterMasterController>();
        user.masterController.networkUser = user;
        CharacterMaster master = user.masterController.master = masterObject.AddComponent<CharacterMaster>();
        master.inventory = masterObject.AddComponent<Inventory>();
        master.inventory.SetEquipmentIndex(equipment);
        for (int i = 0; i < itemCounts.Length; i++)
            if (itemCounts[i] > 0)
                master.inventory.GiveItemPermanent((ItemIndex)i, itemCounts[i]);
        master.body = new GameObject(name + "Body").AddComponent<CharacterBody>();
        master.body.coreTransform.position = position;
        master.body.inputBank.aimDirection = new Vector3(0f, 0f, 1f);
        return user;
    }

    // A chat line `<player> give <args…>` or `<player> drop <args…>`; the reply as the chat shows it, without its colour tags.
    public static string Chat(Dictionary<string, NetworkUser> players, string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 3 || !players.TryGetValue(words[0].ToLowerInvariant(), out NetworkUser sender) ||
            !(words[1] == "drop" || words[1] == "give" && words.Length >= 4))
            return "Usage: <player> give <item|e> <player>, or <player> drop <item|e|all> [player [count]]";
        string[] args = words.Skip(2).ToArray();
        string reply = words[1] == "give" ? Dropitem.Give.Give_Item(sender, args) : Dropitem.Drop.Drop_item(sender, args);
        return Regex.Replace(reply, "<[^>]*>", "");
    }

    private static void PrintInventories(Dictionary<string, NetworkUser> players)
    {
        foreach (NetworkUser user in players.Values)
        {
            Inventory inventory = user.master.inventory;
            EquipmentIndex equipment = inventory.GetEquipmentIndex();
            Console.WriteLine("  " + user.userName + ": " + string.Join(", ", inventory.itemAcquisitionOrder.Select(item =>
                inventory.GetItemCountPermanent(item) + " " + Language.GetString(ItemCatalog.GetItemDef(item).nameToken))) +
                "; equipment: " + (equipment == EquipmentIndex.None ? "none" : Language.GetString(EquipmentCatalog.GetEquipmentDef(equipment).nameToken)));
        }
    }
}
