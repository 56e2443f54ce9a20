// Stand-in for RoR2 (Risk of Rain 2's game assembly): players, masters, bodies, inventories that really
// hold items and equipment, the item and equipment catalogs and language strings. What the game would show
// (an effect spawned, a droplet created) is printed to the console and kept in a list that a test can read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public struct NetworkUserId
    {
        public ulong value;
    }

    public class NetworkUser : MonoBehaviour
    {
        public string userName;
        public NetworkUserId id;
        public bool isLocalPlayer;
        public PlayerCharacterMasterController masterController;

        public CharacterMaster master => masterController ? masterController.master : null;

        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();

        public CharacterMaster master;
        public NetworkUser networkUser;

        /// <summary>
        /// Joins instances in Awake and never leaves the list, so a destroyed controller stays
        /// listed and SetUpRun has to clear it. The game adds a controller when it is enabled and
        /// removes it when it is disabled.
        /// </summary>
        private void Awake() => instances.Add(this);

        public string GetDisplayName() => networkUser ? networkUser.userName : "";
    }

    public class CharacterMaster : MonoBehaviour
    {
        public Inventory inventory;
        public CharacterBody body;

        public CharacterBody GetBody() => body ? body : null;
    }

    public class CharacterBody : MonoBehaviour
    {
        public Transform coreTransform = new Transform();
        public InputBankTest inputBank = new InputBankTest();

        public Vector3 corePosition => coreTransform.position;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection;
    }

    public enum ItemIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public class Inventory : MonoBehaviour
    {
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        private readonly Dictionary<ItemIndex, int> _itemStacks = new Dictionary<ItemIndex, int>();
        private EquipmentIndex _equipmentIndex = EquipmentIndex.None;

        public int GetItemCountPermanent(ItemIndex itemIndex) => _itemStacks.GetValueOrDefault(itemIndex);

        public void GiveItemPermanent(ItemIndex itemIndex, int count = 1)
        {
            if (!itemAcquisitionOrder.Contains(itemIndex))
                itemAcquisitionOrder.Add(itemIndex);
            _itemStacks[itemIndex] = GetItemCountPermanent(itemIndex) + count;
        }

        public void GiveItemPermanent(ItemDef itemDef, int count = 1) => GiveItemPermanent(itemDef.itemIndex, count);

        public void RemoveItemPermanent(ItemIndex itemIndex, int count = 1)
        {
            _itemStacks[itemIndex] = Math.Max(GetItemCountPermanent(itemIndex) - count, 0);
            if (_itemStacks[itemIndex] == 0)
                itemAcquisitionOrder.Remove(itemIndex);
        }

        public EquipmentIndex GetEquipmentIndex() => _equipmentIndex;

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex) => _equipmentIndex = newEquipmentIndex;

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex, bool isRemovingEquipment) =>
            _equipmentIndex = newEquipmentIndex;
    }

    public class ItemDef
    {
        public string nameToken;
        public ItemIndex itemIndex;
    }

    public class EquipmentDef
    {
        public string nameToken;
    }

    public static class ItemCatalog
    {
        private static ItemDef[] _itemDefs = new ItemDef[0];

        public static int itemCount => _itemDefs.Length;

        public static void SetItemDefs(ItemDef[] newItemDefs)
        {
            _itemDefs = newItemDefs;
            for (int i = 0; i < newItemDefs.Length; i++)
                newItemDefs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex itemIndex) => _itemDefs[(int)itemIndex];
    }

    public static class EquipmentCatalog
    {
        private static EquipmentDef[] _equipmentDefs = new EquipmentDef[0];

        public static void SetEquipmentDefs(EquipmentDef[] newEquipmentDefs) => _equipmentDefs = newEquipmentDefs;

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => _equipmentDefs[(int)equipmentIndex];
    }

    // Items come first, then the equipment.
    public struct PickupIndex
    {
        public int value;
    }

    public class PickupDef
    {
        public string nameToken;
        public Color baseColor;
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new PickupIndex { value = (int)itemIndex };

        public static PickupIndex FindPickupIndex(EquipmentIndex equipmentIndex) =>
            new PickupIndex { value = ItemCatalog.itemCount + (int)equipmentIndex };

        public static PickupDef GetPickupDef(PickupIndex pickupIndex)
        {
            int equipment = pickupIndex.value - ItemCatalog.itemCount;
            return equipment < 0
                ? new PickupDef { nameToken = ItemCatalog.GetItemDef((ItemIndex)pickupIndex.value).nameToken, baseColor = new Color(1f, 1f, 1f) }
                : new PickupDef { nameToken = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)equipment).nameToken, baseColor = new Color(1f, 0.5f, 0f) };
        }
    }

    public static class Language
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        public static void SetStringByToken(string token, string localizedString) => _strings[token] = localizedString;

        public static string GetString(string token) => _strings.GetValueOrDefault(token, token);
    }

    public static class Util
    {
        public static string GenerateColoredString(string str, Color color) =>
            $"<color=#{(int)Math.Round(color.r * 255):X2}{(int)Math.Round(color.g * 255):X2}{(int)Math.Round(color.b * 255):X2}>{str}</color>";
    }

    public class EffectData
    {
        public Vector3 origin;
        public float genericFloat;
        public uint genericUInt;
        private GameObject _networkedObject;

        public void SetNetworkedObjectReference(GameObject networkedObject) => _networkedObject = networkedObject;

        public override string ToString() => $"from {origin} to {_networkedObject.name}";
    }

    public static class EffectManager
    {
        public static readonly List<string> spawned = new List<string>();

        /// <summary>
        /// Only records and prints a line, and ignores transmit. The game instantiates the effect
        /// prefab and, when transmit is set, sends the effect to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Show(spawned, $"Effect {effectPrefab.name} {effectData}");

        internal static void Show(List<string> shown, string line)
        {
            shown.Add(line);
            Console.WriteLine("  [game] " + line);
        }
    }

    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// Makes a new GameObject named after the last path segment, where the game loads the asset
        /// at that path. A T that a GameObject cannot be cast to gives null.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object =>
            new GameObject(path.Substring(path.LastIndexOf('/') + 1)) as T;
    }

    public static class PickupDropletController
    {
        public static readonly List<string> created = new List<string>();

        /// <summary>
        /// Only records and prints the droplet, whereas the game spawns a networked droplet that
        /// flies off with the given velocity.
        /// </summary>
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) =>
            EffectManager.Show(created,
                $"Droplet {Language.GetString(PickupCatalog.GetPickupDef(pickupIndex).nameToken)} at {position}, velocity {velocity}");
    }
}

namespace RoR2.Orbs
{
    public class ItemTransferOrb
    {
        public static GameObject orbEffectPrefab;
    }
}
