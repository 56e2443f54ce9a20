/*
 * Replaces Dropitem's give and drop chat commands: the Harmony prefixes in GiveItemPatch hand each
 * call to DropReplacement. DropReplacement checks the caller, the target player and the requested
 * item or equipment, then moves it between inventories or spawns pickup droplets, and returns a
 * rich-text status line as the command's result. Everything it needs from the Dropitem assembly
 * goes through DI, which resolves Dropitem's types, methods and fields by name via reflection.
 * DI.InitializeDI has to run before the commands are used; until then, and for any member that
 * fails to resolve, most DI wrappers return a fixed default such as true for permissions, false
 * for blacklists, ItemIndex.None or null.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using RoR2.Orbs;
using ShrineClamper.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Type = System.Type;

namespace DropItemAddition
{
    /// <summary>
    /// Harmony binds sender and args by name to the patched method's parameters and __result to its
    /// return value, so the replacement's message becomes the command's output.
    /// </summary>
    public static class GiveItemPatch
    {
        public static bool PrefixGiveItem(NetworkUser sender, string[] args, ref string __result)
        {
            // Instance is set at the start of Awake, before the patches are installed, so it is
            // already assigned when a patched command runs.
            var mod = DropItemAdditionMod.Instance;
            __result = DropReplacement.GiveItem(sender, args, mod);
            return false; // skip original
        }

        public static bool PrefixDropItem(NetworkUser sender, string[] args, ref string __result)
        {
            var mod = DropItemAdditionMod.Instance;
            __result = DropReplacement.DropItem(sender, args, mod);
            return false; // skip original
        }
    }

    /// <summary>
    /// Results are player-facing rich text, and each refusal returns its message before either
    /// inventory has been changed.
    /// </summary>
    internal static class DropReplacement
    {
        /// <summary>
        /// Expects args[0] to name an item or an equipment keyword and args[1] to name the
        /// recipient; the caller's whole matching stack, up to 30, or their single equipment moves
        /// to the recipient.
        /// </summary>
        public static string GiveItem(NetworkUser sender, string[] args, DropItemAdditionMod mod)
        {
            string permissionText;
            // Dropitem's permission check supplies the denial text through its out parameter; when
            // that method was not resolved, DI reports every user as permitted.
            if (!DI.Users_CheckUserPerms(sender, out permissionText))
                return permissionText;

            Inventory senderInventory = sender.master.inventory;
            PlayerCharacterMasterController recipientPCMC =
                DI.StringParsers_GetNetUserFromString(args[1]);

            // PlayerCharacterMasterController is a Unity object, so this implicit bool test also
            // catches the null returned for an unknown name.
            if (!recipientPCMC)
            {
                return "<color=#FF8282>Could not find specified </color>player<color=#FF8282> '<color=#ff4646>" +
                       args[1] + "</color>'</color>";
            }

            Inventory recipientInventory = recipientPCMC.master.inventory;

            if (!senderInventory || !recipientInventory)
                return "<color=#ff4646>ERROR: null inventory</color>";

            // Matching inventories mean the caller named themselves.
            if (senderInventory == recipientInventory)
                return "<color=#FF8282>Target can not be the sender</color>";


            string recipientName = null;

            // A connected recipient uses its live user name; a disconnected one is accepted only
            // when Dropitem's dropFromDisconnected option is on, and then uses the cached name,
            // which stays null when none is cached, leaving an empty name in messages.
            if (recipientPCMC.networkUser)
            {
                recipientName = recipientPCMC.networkUser.userName;
            }
            else if (DI.Config_DropFromDisconnected())
            {
                DI.Users_TryGetCachedName(recipientPCMC, out recipientName);
            }
            else
            {
                return "<color=#FF8282>Giving to disconnected players is disabled</color>";
            }

            recipientName = "<color=#AAE6F0>" + recipientName + "</color>";

            string senderName = "<color=#AAE6F0>" + sender.masterController.GetDisplayName() + "</color>";

            // Only connected recipients are checked for a lock, since a disconnected one has no
            // NetworkUser to look up.
            if (recipientPCMC.networkUser &&
                DI.Users_IsLocked(recipientPCMC.networkUser))
            {
                return "<color=#FF8282>" + recipientName +
                       " has their inventory locked, failed to give item</color>";
            }

            EquipmentIndex equipmentIndex = EquipmentIndex.None;
            ItemIndex itemIndex = ItemIndex.None;
            PickupIndex pickupIndex;

            // The keywords e, equip and equipment, in any case, select the sender's equipment
            // slot; any other text is matched against the sender's items.
            if (args[0].ToLower() == "e" || args[0].ToLower() == "equip" || args[0].ToLower() == "equipment")
            {
                equipmentIndex = senderInventory.GetEquipmentIndex();

                if (equipmentIndex == EquipmentIndex.None)
                    return "<color=#FF8282>Sender does not have an </color><color=#ff7d00>equipment</color>";
            }
            else
            {
                itemIndex = DI.StringParsers_FindItemInInventroy(args[0], senderInventory);
            }

            // Reached both for the equipment keywords and when no item matched; in the latter case
            // the argument is tried as part of the sender's equipment name, comparing both after
            // ReformatString, so a partial name can still select the equipment.
            if (itemIndex == ItemIndex.None)
            {
                if (equipmentIndex == EquipmentIndex.None)
                {
                    equipmentIndex = senderInventory.GetEquipmentIndex();

                    if (equipmentIndex == EquipmentIndex.None ||
                        !DI.StringParsers_ReformatString(
                                Language.GetString(EquipmentCatalog.GetEquipmentDef(equipmentIndex).nameToken))
                            .Contains(DI.StringParsers_ReformatString(args[0])))
                        return "<color=#FF8282>Could not find item '<color=#ff4646>" + args[0] +
                               "</color>' in " + senderName + "<color=#AAE6F0>'s</color> inventory</color>";
                }

                // The recipient's single equipment slot must be empty; equipment is never swapped.
                if (recipientInventory.GetEquipmentIndex() != EquipmentIndex.None)
                    return "<color=#FF8282>Target already has an equipment</color>";

                pickupIndex = PickupCatalog.FindPickupIndex(equipmentIndex);
                string equipmentName = Util.GenerateColoredString(
                    Language.GetString(EquipmentCatalog.GetEquipmentDef(equipmentIndex).nameToken),
                    PickupCatalog.GetPickupDef(pickupIndex).baseColor);

                if (equipmentIndex != senderInventory.GetEquipmentIndex())
                    return "<color=#FF8282>Sender does not have </color><color=#ff4646>" + equipmentName + "</color>";

                // invertAllow here is the negation of Dropitem's applyAllowToGive option; if that
                // option can't be read, the option counts as false and invertAllow becomes true.
                if (DI.Drop_IsBlacklisted(EquipmentCatalog.GetEquipmentDef(equipmentIndex), !DI.Config_ApplyAllowToGive()))
                    return equipmentName + "<color=#FF8282> is not dropable</color>";

                // The recipient gets the equipment before the sender's slot is cleared.
                recipientInventory.SetEquipmentIndex(equipmentIndex);
                senderInventory.SetEquipmentIndex(EquipmentIndex.None);

                return "<color=#96EBAA>" + senderName + " gave " + equipmentName + " to </color>" +
                       recipientName;
            }

            ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);
            pickupIndex = PickupCatalog.FindPickupIndex(itemIndex);
            string str = Util.GenerateColoredString(Language.GetString(itemDef.nameToken),
                PickupCatalog.GetPickupDef(pickupIndex).baseColor);

            if (DI.Drop_IsBlacklisted(itemDef, !DI.Config_ApplyAllowToGive(), true))
                return str + "<color=#FF8282> is not dropable</color>";

            // Checking if we can give what we want
            int itemCount = senderInventory.GetItemCountPermanent(itemIndex);

            // Zero permanent copies means there is nothing to give.
            if (itemCount == 0)
                return "<color=#FF8282>Sender does not have </color>" + str;

            // The plural s is decided from the uncapped count.
            if (itemCount > 1)
                str += Util.GenerateColoredString("s", PickupCatalog.GetPickupDef(pickupIndex).baseColor);

            // Caps one transfer at 30: with 45 copies, 30 move, 15 stay with the sender, and the
            // message reports 30.
            if (itemCount > 30)
                itemCount = 30;

            // The recipient is credited before the sender is debited.
            recipientInventory.GiveItemPermanent(itemIndex, itemCount);
            senderInventory.RemoveItemPermanent(itemIndex, itemCount);

            // The orb is only a visual and is spawned only when both players have a body; it
            // starts at the sender's core position and targets the recipient's body object.
            if (sender.master.GetBody() && recipientPCMC.master.GetBody())
            {
                Vector3 senderPosition = sender.master.GetBody().corePosition;
                GameObject recipientGameObject =
                    recipientPCMC.master.GetBody().gameObject;

                // genericUInt carries the item index shifted up by one.
                EffectData effectData = new EffectData
                {
                    origin = senderPosition,
                    genericFloat = 1f,
                    genericUInt = (uint)(itemIndex + 1)
                };
                effectData.SetNetworkedObjectReference(recipientGameObject);
                // The third argument true asks EffectManager to transmit the effect over the
                // network.
                EffectManager.SpawnEffect(mod.gameObjectTransferOrb, effectData, true);
            }

            return "<color=#96EBAA>" + senderName + " gave " + itemCount + " " + str + " to </color>" +
                   recipientName;
        }

        /// <summary>
        /// With one argument the caller drops from their own inventory at their own position. With
        /// a player name in args[1] the caller acts on that player's inventory instead, and the
        /// item or equipment is taken into the caller's inventory rather than dropped. The word all
        /// hands the targeted inventory to Dropitem's DropAll component, and an optional count in
        /// args[2] limits item drops and takes.
        /// </summary>
        public static string DropItem(NetworkUser sender, string[] args, DropItemAdditionMod mod)
        {
            string permissionText;
            if (!DI.Users_CheckUserPerms(sender, out permissionText))
                return permissionText;

            // recipientPCMC is the player whose inventory is affected, and senderInventory holds
            // that player's inventory until the take branches point it back at the caller's.
            PlayerCharacterMasterController recipientPCMC = sender.masterController;
            Inventory senderInventory = sender.master.inventory;

            if (args.Length >= 2)
            {
                recipientPCMC = DI.StringParsers_GetNetUserFromString(args[1]);

                if (!recipientPCMC)
                    return "<color=#FF8282>Could not find specified </color>player<color=#FF8282> '<color=#ff4646>" +
                           args[1] + "</color>'</color>";

                senderInventory = recipientPCMC.master.inventory;
            }

            if (!senderInventory)
                return "<color=#ff4646>ERROR: null inventory</color>";

            // Gets the player's position to drop at
            var senderBody = sender.GetCurrentBody();
            // The drop position always comes from the caller's body, even when another player's
            // inventory is targeted; a caller without a body is refused.
            Transform senderPosition = senderBody != null ? senderBody.coreTransform : null;
            if (!senderPosition) return "<color=#FF8282>Must be alive to drop items</color>";

            // Gets the receiver's name
            string recipientName = null;

            // Same naming rule as in GiveItem, applied to the targeted player.
            if (recipientPCMC.networkUser)
            {
                recipientName = recipientPCMC.networkUser.userName;
            }
            else if (DI.Config_DropFromDisconnected())
            {
                DI.Users_TryGetCachedName(recipientPCMC, out recipientName);
            }
            else
            {
                return "<color=#FF8282>Dropping from disconnected players is disabled</color>";
            }

            recipientName = "<color=#AAE6F0>" + recipientName + "</color>";

            string senderName = "<color=#AAE6F0>" + sender.masterController.GetDisplayName() + "</color>";

            // The lock is not checked when callers target themselves, so a locked player can still
            // drop their own items.
            if (recipientPCMC.networkUser && recipientPCMC.networkUser != sender &&
                DI.Users_IsLocked(recipientPCMC.networkUser))
                return "<color=#FF8282>" + recipientName + " has their inventory locked</color>";

            // Gets the direction to drop in
            Vector3 velocity = sender.GetCurrentBody().inputBank.aimDirection;
            // Flattens the aim onto the horizontal plane, then gives 8 units of forward speed and
            // 15 upward: aim (0.6, 0.8, 0) becomes (1, 0, 0) and the result is (8, 15, 0); aiming
            // straight up normalizes to zero and gives (0, 15, 0).
            velocity.y = 0;
            velocity = (velocity.normalized * 8f) + (Vector3.up * 15f);


            EquipmentIndex equipmentIndex = EquipmentIndex.None;
            ItemIndex itemIndex = ItemIndex.None;
            PickupIndex pickupIndex;

            // Drop all elements in the inventory
            if (args[0].Equals("all", StringComparison.InvariantCultureIgnoreCase))
            {
                // Assign Component to AddComponent
                GameObject gameObject = new GameObject("DropAll");

                // TryAddDropAll sets up Dropitem's DropAll component on the new object with the
                // targeted inventory, the caller and the caller's transform; this method returns
                // as soon as that setup succeeds.
                if (!DI.TryAddDropAll(gameObject, senderInventory, sender, senderPosition))
                {
                    return "<color=#ff4646>Could not start dropping items</color>";
                }

                // The message names only the targeted player when callers drop from themselves.
                if (recipientPCMC.networkUser == sender)
                    return "<color=#96EBAA>Dropping all items from </color>" + recipientName;
                return "<color=#96EBAA>" + senderName + " is dropping all items from </color>" + recipientName;
            }

            if (args[0].Equals("e", StringComparison.InvariantCultureIgnoreCase) ||
                args[0].Equals("equip", StringComparison.InvariantCultureIgnoreCase) ||
                args[0].Equals("equipment", StringComparison.InvariantCultureIgnoreCase))
            {
                equipmentIndex = senderInventory.GetEquipmentIndex();

                if (equipmentIndex == EquipmentIndex.None)
                    return "<color=#FF8282>Target does not have an </color><color=#ff7d00>equipment</color>";
            }
            else
            {
                itemIndex = DI.StringParsers_FindItemInInventroy(args[0], senderInventory);
            }

            // Same fallback as in GiveItem: an unmatched argument is tried as part of the targeted
            // player's equipment name.
            if (itemIndex == ItemIndex.None)
            {
                if (equipmentIndex == EquipmentIndex.None)
                {
                    equipmentIndex = senderInventory.GetEquipmentIndex();

                    if (equipmentIndex == EquipmentIndex.None ||
                        !DI.StringParsers_ReformatString(
                                Language.GetString(EquipmentCatalog.GetEquipmentDef(equipmentIndex).nameToken))
                            .Contains(DI.StringParsers_ReformatString(args[0])))
                        return "<color=#FF8282>Could not find item '<color=#ff4646>" + args[0] +
                               "</color>' in " + recipientName + "<color=#AAE6F0>'s</color> inventory</color>";
                }

                pickupIndex = PickupCatalog.FindPickupIndex(equipmentIndex);
                string equipmentName = Util.GenerateColoredString(
                    Language.GetString(EquipmentCatalog.GetEquipmentDef(equipmentIndex).nameToken),
                    PickupCatalog.GetPickupDef(pickupIndex).baseColor);

                if (equipmentIndex != senderInventory.GetEquipmentIndex())
                    return "<color=#FF8282>Target does not have </color><color=#ff4646>" + equipmentName + "</color>";

                // Drop and take pass false for invertAllow, unlike GiveItem, which derives it from
                // the config.
                if (DI.Drop_IsBlacklisted(EquipmentCatalog.GetEquipmentDef(equipmentIndex), false))
                    return equipmentName + "<color=#FF8282> is not dropable</color>";

                // Handles dropping when equipment exists
                if (recipientPCMC.networkUser == sender)
                {
                    DI.Drop_MakePickupDroplets(pickupIndex, senderPosition.position, velocity,
                        senderInventory, 1);
                    senderInventory.SetEquipmentIndex(EquipmentIndex.None, true);

                    return "<color=#96EBAA>Dropped " + equipmentName + " from </color>" +
                           recipientName;
                }

                // Taking from another player: senderInventory now refers to the caller, whose slot
                // must be empty, and the equipment moves from the target to the caller.
                senderInventory = sender.master.inventory;
                Inventory itemInventory = recipientPCMC.master.inventory;

                if (itemInventory != null)
                {
                    if (senderInventory.GetEquipmentIndex() != EquipmentIndex.None)
                        return "<color=#FF8282>Target already has an equipment</color>";

                    senderInventory.SetEquipmentIndex(equipmentIndex);
                    itemInventory.SetEquipmentIndex(EquipmentIndex.None);

                    return "<color=#96EBAA>" + senderName + " is dropping " + equipmentName + " from </color>" +
                           recipientName;
                }
                else
                {
                    return "<color=#ff4646>ERROR: null inventory</color>";
                }
            }

            ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);
            pickupIndex = PickupCatalog.FindPickupIndex(itemIndex);
            string itemName = Util.GenerateColoredString(Language.GetString(itemDef.nameToken),
                PickupCatalog.GetPickupDef(pickupIndex).baseColor);

            if (DI.Drop_IsBlacklisted(itemDef, false, true))
                return itemName + "<color=#FF8282> is not dropable</color>";

            // Self-drop of items allows at most 20 per call, lowered by a numeric args[2]: with 25
            // held, args[2] = 5 drops 5 and args[2] = 50 drops 20; a non-numeric args[2] is
            // ignored, and zero or negative values end at the does-not-have message.
            if (recipientPCMC.networkUser == sender)
            {
                // Checking if we can drop what we want

                int itemCount = Math.Min(senderInventory.GetItemCountPermanent(itemIndex), 20);

                int tmpvar;
                if (args.Length > 2 && int.TryParse(args[2], out tmpvar))
                    itemCount = Math.Min(itemCount, tmpvar);

                if (itemCount <= 0)
                    return "<color=#FF8282>Target does not have </color>" + itemName;

                if (itemCount > 1)
                    itemName += Util.GenerateColoredString("s", PickupCatalog.GetPickupDef(pickupIndex).baseColor);

                // Droplets are spawned before the items are removed from the inventory.
                DI.Drop_MakePickupDroplets(pickupIndex, senderPosition.position, velocity,
                    senderInventory, itemCount);
                senderInventory.RemoveItemPermanent(itemIndex, itemCount);

                return "<color=#96EBAA>" + recipientName + " dropped " + itemCount + " " + itemName + "</color>";
            }
            else
            {
                // Taking items reads the count from the target, caps it at 20 and limits it by
                // args[2] as above, then credits the caller before debiting the target.
                senderInventory = sender.master.inventory;
                Inventory itemInventory = recipientPCMC.master.inventory;

                if (itemInventory != null)
                {
                    // Checking if we can take what we want

                    int itemCount = Math.Min(itemInventory.GetItemCountPermanent(itemIndex), 20);

                    int tmpvar;
                    if (args.Length > 2 && int.TryParse(args[2], out tmpvar))
                        itemCount = Math.Min(itemCount, tmpvar);

                    if (itemCount <= 0)
                        return "<color=#FF8282>Target does not have </color>" + itemName;

                    if (itemCount > 1)
                        itemName += Util.GenerateColoredString("s", PickupCatalog.GetPickupDef(pickupIndex).baseColor);

                    senderInventory.GiveItemPermanent(itemDef, itemCount);
                    itemInventory.RemoveItemPermanent(itemIndex, itemCount);

                    // The orb flies from the target's body to the caller's body and is skipped
                    // when the target has no body.
                    if (recipientPCMC.master.GetBody())
                    {
                        Vector3 recipientPosition = recipientPCMC.master.GetBody().corePosition;
                        GameObject senderGameObject = sender.GetCurrentBody().gameObject;

                        EffectData effectData = new EffectData
                        {
                            origin = recipientPosition,
                            genericFloat = 1f,
                            genericUInt = (uint)(itemIndex + 1)
                        };
                        effectData.SetNetworkedObjectReference(senderGameObject);
                        EffectManager.SpawnEffect(mod.gameObjectTransferOrb, effectData, true);
                    }

                    return "<color=#96EBAA>" + senderName + " is taking " + itemCount + " " +
                           itemName + " from </color>" + recipientName;
                }
                else
                {
                    return "<color=#ff4646>ERROR: null inventory</color>";
                }
            }
        }
    }

    /// <summary>
    /// Reflection bridge to Dropitem's internal types. Most wrappers check their resolved member
    /// and return a fixed default when it is null, so an unresolved Dropitem member turns that
    /// feature off.
    /// </summary>
    internal static class DI
    {
        private static Type _tUsers, _tConfig, _tStringParsers, _tDrop;
        private static MethodInfo _miCheckUserPerms;
        private static FieldInfo _fiCachedPlayerNames, _fiLockedUserIds, _fiApplyAllowToGive, _fiDropFromDisconnected;
        private static PropertyInfo _piConfigValue;
        private static MethodInfo _miGetNetUserFromString, _miFindItemInInventroy, _miReformatString, _miIsBlacklistedItem, _miIsBlacklistedEquip, _miMakeItemDroplets;
        private static FieldInfo _fiOrbEffectPrefab;

        /// <summary>
        /// Resolved by name on first access; a null result is not kept, so a failed lookup is tried
        /// again on the next access.
        /// </summary>
        private static Type TUsers => _tUsers ??= AccessTools.TypeByName("Dropitem.Users");
        private static Type TConfig => _tConfig ??= AccessTools.TypeByName("Dropitem.Config");
        private static Type TStringParsers => _tStringParsers ??= AccessTools.TypeByName("Dropitem.StringParsers");
        private static Type TDrop => _tDrop ??= AccessTools.TypeByName("Dropitem.Drop");

        /// <summary>
        /// Reflection writes the out argument back into the parameters array, so the denial text is
        /// read from slot 1 after Invoke.
        /// </summary>
        public static bool Users_CheckUserPerms(NetworkUser sender, out string text)
        {
            text = null;
            if (_miCheckUserPerms == null) return true;
            var parameters = new object[] { sender, null };
            bool ok = (bool)_miCheckUserPerms.Invoke(null, parameters);
            text = (string)parameters[1];
            return ok;
        }

        /// <summary>
        /// cachedPlayerNames is read as a static field, and TryGetValue is found on its runtime
        /// type and keyed by the controller, with the name written into args[1]; a missing or unset
        /// field gives false.
        /// </summary>
        public static bool Users_TryGetCachedName(PlayerCharacterMasterController pcmc, out string name)
        {
            name = null;
            var dict = _fiCachedPlayerNames?.GetValue(null);
            if (dict == null || pcmc == null) return false;

            var MI = dict.GetType().GetMethod("TryGetValue");
            var args = new object[] { pcmc, null };
            bool ok = (bool)MI.Invoke(dict, args);
            name = ok ? (string)args[1] : null;
            return ok;
        }

        /// <summary>
        /// Looks up the user's id in Dropitem's static lockedUserIds collection through its
        /// Contains method; no collection counts as unlocked.
        /// </summary>
        public static bool Users_IsLocked(NetworkUser target)
        {
            if (target == null) return false;
            var set = _fiLockedUserIds?.GetValue(null);
            if (set == null) return false;
            return (bool)set.GetType().GetMethod("Contains").Invoke(set, new object[] { target.id });
        }

        /// <summary>
        /// _piConfigValue is shared with Config_DropFromDisconnected and taken from whichever
        /// config entry is read first, so both entries are read through that one property.
        /// </summary>
        public static bool Config_ApplyAllowToGive()
        {
            var opt = _fiApplyAllowToGive?.GetValue(null);
            if (opt == null) return false;
            _piConfigValue ??= opt.GetType().GetProperty("Value");
            return (bool)(_piConfigValue?.GetValue(opt) ?? false);
        }

        public static bool Config_DropFromDisconnected()
        {
            var opt = _fiDropFromDisconnected?.GetValue(null);
            if (opt == null) return false;
            _piConfigValue ??= opt.GetType().GetProperty("Value");
            return (bool)(_piConfigValue?.GetValue(opt) ?? false);
        }

        /// <summary>
        /// Returns null when the method was not resolved, which callers report as an unknown
        /// player.
        /// </summary>
        public static PlayerCharacterMasterController StringParsers_GetNetUserFromString(string s)
            => (PlayerCharacterMasterController)_miGetNetUserFromString?.Invoke(null, new object[] { s });

        /// <summary>
        /// ItemIndex.None when unresolved, which callers handle as no item matched.
        /// </summary>
        public static ItemIndex StringParsers_FindItemInInventroy(string s, Inventory inv)
            => _miFindItemInInventroy != null
                ? (ItemIndex)_miFindItemInInventroy.Invoke(null, new object[] { s, inv })
                : ItemIndex.None;

        public static string StringParsers_ReformatString(string s)
            => (string)_miReformatString?.Invoke(null, new object[] { s });

        /// <summary>
        /// Forwards itemDef, invertAllow and defaultArg with the third argument fixed to true;
        /// returns false, meaning not blacklisted, when the overload was not resolved.
        /// </summary>
        public static bool Drop_IsBlacklisted(ItemDef itemDef, bool invertAllow, bool isItem, bool defaultArg = false)
        {
            if (_miIsBlacklistedItem == null) return false;
            return (bool)_miIsBlacklistedItem.Invoke(null, new object[] { itemDef, invertAllow, true, defaultArg });
        }

        /// <summary>
        /// Equipment overload: the third argument is fixed to false, and false is returned when it
        /// was not resolved.
        /// </summary>
        public static bool Drop_IsBlacklisted(EquipmentDef equipDef, bool invertAllow, bool defaultArg = false)
        {
            if (_miIsBlacklistedEquip == null) return false;
            return (bool)_miIsBlacklistedEquip.Invoke(null, new object[] { equipDef, invertAllow, false });
        }

        /// <summary>
        /// Passes all five arguments straight to Dropitem's MakePickupDroplets.
        /// </summary>
        public static void Drop_MakePickupDroplets(
            PickupIndex pickupIndex, Vector3 position, Vector3 velocity, Inventory inventory, int amount = 1)
        {
            _miMakeItemDroplets.Invoke(null, new object[] { pickupIndex, position, velocity, inventory, amount });
        }

        /// <summary>
        /// Reads ItemTransferOrb's static orbEffectPrefab field and returns null when that field
        /// was not found.
        /// </summary>
        public static GameObject GetItemTransferOrbPrefab()
        {
            if (_fiOrbEffectPrefab == null)
                return null;
            return _fiOrbEffectPrefab.GetValue(null) as GameObject;
        }

        /// <summary>
        /// The steps run in order: the DropAll type must exist, the component must attach, then
        /// Assign receives the inventory, the caller and the position transform. When Assign is
        /// missing, the new GameObject is destroyed before returning false.
        /// </summary>
        public static bool TryAddDropAll(GameObject gameObject, Inventory inventory, NetworkUser sender,
            Transform transform)
        {
            if (_tDropAll == null)
            {
                DropItemAdditionMod.Log?.LogError("Could not find Dropitem.DropAll.");
                return false;
            }

            Component component = gameObject.AddComponent(_tDropAll);
            if (component == null)
            {
                DropItemAdditionMod.Log?.LogError("Could not add Dropitem.DropAll component.");
                return false;
            }

            if (_miDropAllAssign == null)
            {
                DropItemAdditionMod.Log?.LogError("Could not find DropAll.Assign method.");
                Object.Destroy(gameObject);
                return false;
            }

            _miDropAllAssign.Invoke(component, new object[] { inventory, sender, transform });
            return true;
        }

        /// <summary>
        /// Resolved during DI's static initialization, before any DI member runs, and needed by the
        /// Assign lookup in InitializeDI.
        /// </summary>
        private static readonly Type _tDropAll = AccessTools.TypeByName("Dropitem.DropAll");
        private static MethodInfo _miDropAllAssign;

        /// <summary>
        /// Resolves the Dropitem members; ??= keeps those already found, so a second call only
        /// retries members that came back null. The two IsBlacklisted overloads are told apart by
        /// their parameter lists.
        /// </summary>
        public static void InitializeDI()
        {
            // Users
            _miCheckUserPerms ??= AccessTools.Method(TUsers, "CheckUserPerms",
                new[] { typeof(NetworkUser), typeof(string).MakeByRefType() });
            _fiCachedPlayerNames ??= AccessTools.Field(TUsers, "cachedPlayerNames");
            _fiLockedUserIds ??= AccessTools.Field(TUsers, "lockedUserIds");

            // StringParsers
            _miGetNetUserFromString ??= AccessTools.Method(TStringParsers, "GetNetUserFromString",
                new[] { typeof(string) });
            _miFindItemInInventroy ??= AccessTools.Method(TStringParsers, "FindItemInInventroy",
                new[] { typeof(string), typeof(Inventory) });
            _miReformatString ??= AccessTools.Method(TStringParsers, "ReformatString", new[] { typeof(string) });

            // Drop
            _miIsBlacklistedItem ??= AccessTools.Method(TDrop, "IsBlacklisted",
                new[] { typeof(ItemDef), typeof(bool), typeof(bool), typeof(bool) });
            _miIsBlacklistedEquip ??= AccessTools.Method(TDrop, "IsBlacklisted",
                new[] { typeof(EquipmentDef), typeof(bool), typeof(bool) });
            _miMakeItemDroplets ??= AccessTools.Method(TDrop, "MakePickupDroplets",
                new[] { typeof(PickupIndex), typeof(Vector3), typeof(Vector3), typeof(Inventory), typeof(int) });
            _fiOrbEffectPrefab ??= AccessTools.Field(typeof(ItemTransferOrb), "orbEffectPrefab");
            _miDropAllAssign ??= AccessTools.Method(_tDropAll, "Assign",
                new[] { typeof(Inventory), typeof(NetworkUser), typeof(Transform) });

            // Config options
            _fiApplyAllowToGive ??= AccessTools.Field(TConfig, "applyAllowToGive");
            _fiDropFromDisconnected ??= AccessTools.Field(TConfig, "dropFromDisconnected");
        }
    }
}
