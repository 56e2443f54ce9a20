/*
 * Drives the Dropitem plugin end to end through Host.Chat and checks the replies, the inventory
 * counts, and the effects and droplets that the RoR2 stub records. xUnit builds a new instance for
 * each test, so each test loads its own plugin GameObject and its own run of Alice, Bob and Carol.
 * The constructor resets the static state that outlives an instance: Dropitem's config, the locked
 * users and both recorded lists. Dispose destroys the plugin, which the first test expects to put
 * Dropitem's own behaviour back. Counts are read by item index: 0 Soldier's Syringe, 1 Paul's Goat
 * Hoof, 2 Tougher Times.
 */
using System;
using System.Collections.Generic;
using Dropitem;
using RoR2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Harmony's patches and Dropitem's config are the whole process's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the plugins and sets up a run as the example's host does, and sends chat lines through it.
public class DropItemAdditionTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the plugin is loaded before the
    /// config is reset. The plugin only reads the config later, when a chat line arrives.
    /// </summary>
    private readonly GameObject _plugin = Host.LoadPlugins();
    private readonly Dictionary<string, NetworkUser> _players = Host.SetUpRun();

    public DropItemAdditionTests()
    {
        // Statics keep the previous test's values, so every setting is put back to its default
        // before each test.
        Config.applyAllowToGive.Value = Config.dropFromDisconnected.Value = Config.hostOnly.Value = false;
        Config.blacklist.Value = "";
        Users.lockedUserIds.Clear();
        EffectManager.spawned.Clear();
        PickupDropletController.created.Clear();
    }

    public void Dispose() => Object.Destroy(_plugin);

    private string Chat(string line) => Host.Chat(_players, line);

    private Inventory InventoryOf(string player) => _players[player].master.inventory;

    private int Count(string player, int item) => InventoryOf(player).GetItemCountPermanent((ItemIndex)item);

    /// <summary>
    /// Alice starts with 5 hoofs and Bob with 2 syringes. With the plugin, the whole stack moves in
    /// one command and an orb effect starts at Alice's body at the origin. Once the plugin is
    /// destroyed, Dropitem's own command moves one item and names it without a count.
    /// </summary>
    [Fact]
    public void LoadPatchesDropitemAndUnloadRestoresIt()
    {
        Assert.Equal("Alice gave 5 Paul's Goat Hoofs to Bob", Chat("alice give hoof bob"));
        Assert.Contains("Effect ItemTransferOrbEffect from (0.0, 0.0, 0.0) to BobBody", EffectManager.spawned);
        Assert.Equal("Bob dropped 2 Soldier's Syringes", Chat("bob drop syringe"));

        Object.Destroy(_plugin);
        Assert.Equal("Bob gave Paul's Goat Hoof to Carol", Chat("bob give hoof carol"));
        Assert.Equal("Carol dropped Paul's Goat Hoof", Chat("carol drop hoof"));
    }

    [Fact]
    public void GiveMovesTheStackUpToThirtyAndTheEquipment()
    {
        // Alice has 45 syringes and Bob has 2. A give moves at most 30, so the counts become 45 −
        // 30 = 15 and 2 + 30 = 32.
        Assert.Equal("Alice gave 30 Soldier's Syringes to Bob", Chat("alice give soldiers_syringe bob"));
        Assert.Equal((15, 32), (Count("alice", 0), Count("bob", 0)));

        Assert.Equal("Alice gave Ocular HUD to Bob", Chat("alice give e bob"));
        Assert.Equal((EquipmentIndex.None, (EquipmentIndex)0), (InventoryOf("alice").GetEquipmentIndex(), InventoryOf("bob").GetEquipmentIndex()));
        // Bob now holds the Ocular HUD, so Carol's equipment cannot go to him.
        Assert.Equal("Target already has an equipment", Chat("carol give e bob"));

        // Dead players get and give items, without the orb.
        Object.Destroy(_players["bob"].GetCurrentBody().gameObject);
        // Only one effect is expected for the whole test, from the first syringe give. The
        // equipment give makes no orb, and neither do the gives where a body has been destroyed.
        Assert.Equal("Carol gave 1 Paul's Goat Hoof to Bob", Chat("carol give hoof bob"));
        Object.Destroy(_players["carol"].GetCurrentBody().gameObject);
        Assert.Equal("Carol gave 3 Tougher Timess to Alice", Chat("carol give tougher alice"));
        Assert.Equal((1, 3), (Count("bob", 1), Count("alice", 2)));
        Assert.Single(EffectManager.spawned);
    }

    [Fact]
    public void DropFromOwnInventoryMakesDropletsUpToTwentyOrTheCountAsked()
    {
        // Drop caps at 20, leaving 45 − 20 = 25 syringes. Asking for 2 hoofs leaves 5 − 2 = 3. The
        // equipment makes one droplet, and a negative count is refused. That gives 20 + 2 + 1 = 23
        // droplets, so index 22 is the HUD. Its velocity is aim (0,0,1) × 8 + up × 15 = (0,15,8).
        Assert.Equal("Alice dropped 20 Soldier's Syringes", Chat("alice drop syringe"));
        Assert.Equal("Alice dropped 2 Paul's Goat Hoofs", Chat("alice drop hoof alice 2"));
        Assert.Equal("Dropped Ocular HUD from Alice", Chat("alice drop e"));
        Assert.Equal("Target does not have Paul's Goat Hoof", Chat("alice drop hoof alice -3"));
        Assert.Equal(23, PickupDropletController.created.Count);
        Assert.Equal("Droplet Ocular HUD at (0.0, 0.0, 0.0), velocity (0.0, 15.0, 8.0)", PickupDropletController.created[22]);
        Assert.Equal((25, 3, EquipmentIndex.None), (Count("alice", 0), Count("alice", 1), InventoryOf("alice").GetEquipmentIndex()));
    }

    [Fact]
    public void DropNamingAnotherPlayerTakesTheirItemsAndEquipment()
    {
        // Naming another player moves their stack to the sender and makes no droplet. The orb
        // starts at Carol's position (0,0,10).
        Assert.Equal("Alice is taking 3 Tougher Timess from Carol", Chat("alice drop tougher carol"));
        Assert.Equal((3, 0), (Count("alice", 2), Count("carol", 2)));
        Assert.Contains("Effect ItemTransferOrbEffect from (0.0, 0.0, 10.0) to AliceBody", EffectManager.spawned);
        Assert.Equal("Target does not have Paul's Goat Hoof", Chat("alice drop hoof carol -2"));
        Object.Destroy(_players["carol"].GetCurrentBody().gameObject);
        // Carol's body is gone, so the item still moves but without a second effect. Alice ends
        // with 5 + 1 = 6 hoofs.
        Assert.Equal("Alice is taking 1 Paul's Goat Hoof from Carol", Chat("alice drop hoof carol"));
        Assert.Equal((6, 0), (Count("alice", 1), Count("carol", 1)));
        Assert.Single(EffectManager.spawned);

        // Bob had no equipment and takes Carol's Disposable Missile Launcher, which is index 1.
        Assert.Equal("Bob is dropping Disposable Missile Launcher from Carol", Chat("bob drop e carol"));
        Assert.Equal((EquipmentIndex)1, InventoryOf("bob").GetEquipmentIndex());
        Assert.Equal(EquipmentIndex.None, InventoryOf("carol").GetEquipmentIndex());
        Assert.Empty(PickupDropletController.created);
    }

    [Fact]
    public void DropAllEmptiesTheInventoryIntoDroplets()
    {
        // Carol holds 1 hoof, 3 Tougher Times and one equipment. Dropping all of them makes 1 + 3
        // + 1 = 5 droplets.
        Assert.Equal("Bob is dropping all items from Carol", Chat("bob drop all carol"));
        Assert.Equal(5, PickupDropletController.created.Count);
        Assert.Empty(InventoryOf("carol").itemAcquisitionOrder);
        Assert.Equal(EquipmentIndex.None, InventoryOf("carol").GetEquipmentIndex());
    }

    [Fact]
    public void UnknownPlayerMissingItemAndSelfAreRefused()
    {
        Assert.Equal("Could not find specified player 'dave'", Chat("alice give hoof dave"));
        Assert.Equal("Could not find specified player 'dave'", Chat("alice drop hoof dave"));
        Assert.Equal("Could not find item 'clover' in Alice's inventory", Chat("alice drop clover"));
        Assert.Equal("Could not find item 'clover' in Alice's inventory", Chat("alice give clover bob"));
        Assert.Equal("Target can not be the sender", Chat("alice give hoof alice"));
        // Every refused command leaves Alice's 45 syringes and 5 hoofs untouched.
        Assert.Equal((45, 5), (Count("alice", 0), Count("alice", 1)));
    }

    [Fact]
    public void LockedInventoryRefusesGivingAndTaking()
    {
        Users.lockedUserIds.Add(_players["bob"].id);
        Assert.Equal("Bob has their inventory locked, failed to give item", Chat("alice give hoof bob"));
        Assert.Equal("Bob has their inventory locked", Chat("alice drop syringe bob"));
        // A lock only stops others giving to or taking from Bob. He can still drop his own 2
        // syringes.
        Assert.Equal("Bob dropped 2 Soldier's Syringes", Chat("bob drop syringe"));
    }

    [Fact]
    public void BlacklistStopsDropsAndGivesOnlyWithApplyAllowToGive()
    {
        // Entries are compared after Dropitem's ReformatString, so "paul's goat hoof" matches
        // despite its case and punctuation.
        Config.blacklist.Value = "paul's goat hoof, Ocular HUD";
        Assert.Equal("Paul's Goat Hoof is not dropable", Chat("alice drop hoof"));
        Assert.Equal("Ocular HUD is not dropable", Chat("alice drop e"));
        Assert.Equal("Alice gave 5 Paul's Goat Hoofs to Bob", Chat("alice give hoof bob"));

        Config.applyAllowToGive.Value = true;
        Assert.Equal("Paul's Goat Hoof is not dropable", Chat("bob give hoof carol"));
        Assert.Equal("Ocular HUD is not dropable", Chat("alice give e bob"));
        // Bob keeps the 5 hoofs he was given earlier, and Carol keeps her 1.
        Assert.Equal((5, 1), (Count("bob", 1), Count("carol", 1)));
    }

    [Fact]
    public void HostOnlyAndDeadSendersAreRefused()
    {
        Config.hostOnly.Value = true;
        Assert.Equal("Only the host can use this command", Chat("bob drop syringe"));
        Assert.Equal("Only the host can use this command", Chat("bob give syringe alice"));
        Assert.Equal("Alice dropped 5 Paul's Goat Hoofs", Chat("alice drop hoof"));

        // With the body gone, the drop is refused and all 45 syringes stay.
        Object.Destroy(_players["alice"].GetCurrentBody().gameObject);
        Assert.Equal("Must be alive to drop items", Chat("alice drop syringe"));
        Assert.Equal(45, Count("alice", 0));
    }

    [Fact]
    public void DropFromDisconnectedPlayerFollowsItsSetting()
    {
        Chat("alice drop hoof dave"); // any lookup caches the names of the players in the run
        // Clearing networkUser makes Carol disconnected. She is then found only by the name cached
        // during the lookup above.
        _players["carol"].masterController.networkUser = null;

        Assert.Equal("Dropping from disconnected players is disabled", Chat("alice drop tougher carol"));
        Config.dropFromDisconnected.Value = true;
        Assert.Equal("Alice is taking 3 Tougher Timess from Carol", Chat("alice drop tougher carol"));
        Assert.Equal((3, 0), (Count("alice", 2), Count("carol", 2)));
    }
}
