// Replacement for the Dropitem mod (Dropitem.dll), which DropItemAddition patches and reaches by reflection:
// written from those callers, with just the members that they name.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace Dropitem
{
    public static class Config
    {
        public static ConfigEntry<bool> applyAllowToGive = new ConfigEntry<bool>(false);
        public static ConfigEntry<bool> dropFromDisconnected = new ConfigEntry<bool>(false);
        public static ConfigEntry<bool> hostOnly = new ConfigEntry<bool>(false);

        // Display names, comma-separated.
        public static ConfigEntry<string> blacklist = new ConfigEntry<string>("");
    }

    public static class Users
    {
        public static Dictionary<PlayerCharacterMasterController, string> cachedPlayerNames =
            new Dictionary<PlayerCharacterMasterController, string>();

        public static HashSet<NetworkUserId> lockedUserIds = new HashSet<NetworkUserId>();

        public static bool CheckUserPerms(NetworkUser sender, out string text)
        {
            text = null;
            if (!Config.hostOnly.Value || sender.isLocalPlayer)
                return true;
            text = "<color=#ff4646>Only the host can use this command</color>";
            return false;
        }
    }

    public static class StringParsers
    {
        public static string ReformatString(string input) =>
            new string(input.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

        public static PlayerCharacterMasterController GetNetUserFromString(string playerString)
        {
            foreach (var pcmc in PlayerCharacterMasterController.instances.Where(pcmc => pcmc.networkUser))
                Users.cachedPlayerNames[pcmc] = pcmc.networkUser.userName;

            string wanted = ReformatString(playerString);
            return PlayerCharacterMasterController.instances.FirstOrDefault(pcmc =>
                Users.cachedPlayerNames.TryGetValue(pcmc, out string name) && ReformatString(name) == wanted);
        }

        public static ItemIndex FindItemInInventroy(string input, Inventory inventory)
        {
            string wanted = ReformatString(input);
            foreach (ItemIndex itemIndex in inventory.itemAcquisitionOrder)
                if (ReformatString(Language.GetString(ItemCatalog.GetItemDef(itemIndex).nameToken)).Contains(wanted))
                    return itemIndex;
            return ItemIndex.None;
        }
    }

    public static class Give
    {
        public static string Give_Item(NetworkUser sender, string[] args)
        {
            if (!Users.CheckUserPerms(sender, out string text))
                return text;
            PlayerCharacterMasterController recipient = StringParsers.GetNetUserFromString(args[1]);
            if (!recipient)
                return "Could not find player '" + args[1] + "'";
            ItemIndex itemIndex = StringParsers.FindItemInInventroy(args[0], sender.master.inventory);
            if (itemIndex == ItemIndex.None)
                return "Could not find item '" + args[0] + "'";

            sender.master.inventory.RemoveItemPermanent(itemIndex);
            recipient.master.inventory.GiveItemPermanent(itemIndex);
            return sender.userName + " gave " + Language.GetString(ItemCatalog.GetItemDef(itemIndex).nameToken) +
                   " to " + recipient.GetDisplayName();
        }
    }

    public static class Drop
    {
        public static string Drop_item(NetworkUser sender, string[] args)
        {
            if (!Users.CheckUserPerms(sender, out string text))
                return text;
            CharacterBody body = sender.GetCurrentBody();
            if (!body)
                return "Must be alive to drop items";
            ItemIndex itemIndex = StringParsers.FindItemInInventroy(args[0], sender.master.inventory);
            if (itemIndex == ItemIndex.None)
                return "Could not find item '" + args[0] + "'";

            MakePickupDroplets(PickupCatalog.FindPickupIndex(itemIndex), body.corePosition,
                body.inputBank.aimDirection * 8f + Vector3.up * 15f, sender.master.inventory, 1);
            sender.master.inventory.RemoveItemPermanent(itemIndex);
            return sender.userName + " dropped " + Language.GetString(ItemCatalog.GetItemDef(itemIndex).nameToken);
        }

        public static bool IsBlacklisted(ItemDef itemDef, bool invertAllow, bool isItem, bool defaultArg) =>
            !invertAllow && OnBlacklist(itemDef.nameToken);

        public static bool IsBlacklisted(EquipmentDef equipmentDef, bool invertAllow, bool defaultArg) =>
            !invertAllow && OnBlacklist(equipmentDef.nameToken);

        private static bool OnBlacklist(string nameToken)
        {
            string name = StringParsers.ReformatString(Language.GetString(nameToken));
            return Config.blacklist.Value.Split(',').Any(entry => StringParsers.ReformatString(entry) == name);
        }

        public static void MakePickupDroplets(PickupIndex pickupIndex, Vector3 position, Vector3 velocity,
            Inventory inventory, int amount)
        {
            for (int i = 0; i < amount; i++)
                PickupDropletController.CreatePickupDroplet(pickupIndex, position, velocity);
        }
    }

    public class DropAll : MonoBehaviour
    {
        public void Assign(Inventory inventory, NetworkUser sender, Transform transform)
        {
            Vector3 velocity = Vector3.up * 15f;
            foreach (ItemIndex itemIndex in inventory.itemAcquisitionOrder.ToArray())
            {
                int count = inventory.GetItemCountPermanent(itemIndex);
                Drop.MakePickupDroplets(PickupCatalog.FindPickupIndex(itemIndex), transform.position, velocity, inventory, count);
                inventory.RemoveItemPermanent(itemIndex, count);
            }

            EquipmentIndex equipmentIndex = inventory.GetEquipmentIndex();
            if (equipmentIndex != EquipmentIndex.None)
            {
                Drop.MakePickupDroplets(PickupCatalog.FindPickupIndex(equipmentIndex), transform.position, velocity, inventory, 1);
                inventory.SetEquipmentIndex(EquipmentIndex.None, true);
            }

            Destroy(gameObject);
        }
    }
}
