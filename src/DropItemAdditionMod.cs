/*
 * BepInEx plugin that, on load, fetches RoR2's item transfer orb effect prefab and installs
 * Harmony prefixes that replace Dropitem's give and drop commands. It then has DI resolve, through
 * reflection, the Dropitem members those replacements call. The patches are removed again when the
 * plugin object is destroyed.
 */
using BepInEx;
using HarmonyLib;
using RoR2;
using System.Reflection;
using BepInEx.Logging;
using ShrineClamper.Utils;
using UnityEngine;

namespace DropItemAddition {

    [BepInPlugin("quadeno.dropItemAddition", "DropItemAddition", "1.1.0")]
    public class DropItemAdditionMod : BaseUnityPlugin {

        internal static ManualLogSource Log;

        private Harmony _harmony;

        internal static DropItemAdditionMod Instance { get; private set; }

        /// <summary>
        /// Instance and Log are set first because the patch prefixes read Instance and DI logs
        /// through Log.
        /// </summary>
        private void Awake() {
            Instance = this;
            Log = Logger;
            _harmony = new Harmony("quadeno.dropItemAddition");

            try {
                gameObjectTransferOrb =
                    LegacyResourcesAPI.Load<GameObject >("Prefabs/Effects/OrbEffects/ItemTransferOrbEffect");
                if (gameObjectTransferOrb == null) {
                    Log.LogError("Failed to load ItemTransferOrbEffect!");
                } else {
                    Log.LogInfo("Loaded transfer orb: " + gameObjectTransferOrb.name);
                }
            }
            catch (System.Exception ex) {
                Log.LogError($"Error loading transfer orb: {ex}");
            }

            // Resolve target methods from Dropitem.dll
            try {
                MethodInfo target = AccessTools.Method("Dropitem.Give:Give_Item", new[] { typeof(NetworkUser), typeof(string[]) });
                MethodInfo target2 = AccessTools.Method("Dropitem.Drop:Drop_item", new[] { typeof(NetworkUser), typeof(string[]) });

                // A missing target returns before any patch is made and before DI.InitializeDI, so
                // neither command is replaced.
                if (target == null) {
                    Log.LogError("Failed to find Dropitem.Give.Give_Item(NetworkUser, string[]). Is Dropitem loaded?");
                    return;
                }
                if (target2 == null) {
                    Log.LogError("Failed to find Dropitem.Drop.Drop_item(NetworkUser, string[]). Is Dropitem loaded?");
                    return;
                }

                _harmony.Patch(target, prefix: new HarmonyMethod(typeof(GiveItemPatch), nameof(GiveItemPatch.PrefixGiveItem)));
                _harmony.Patch(target2, prefix: new HarmonyMethod(typeof(GiveItemPatch), nameof(GiveItemPatch.PrefixDropItem)));

                Log.LogInfo("Patched Dropitem_Additions successfully.");
            }
            catch (System.Exception ex) {
                Log.LogError($"Error patching Dropitem.Give.Give_Item: {ex}");
            }

            DI.InitializeDI();
        }

        private void OnDestroy() {
            try {
                // UnpatchSelf removes only the patches made under this Harmony ID.
                _harmony?.UnpatchSelf();
            }
            catch (System.Exception ex) {
                Log?.LogError($"Error unpatching: {ex}");
            }
        }

        /// <summary>
        /// Prefab passed to EffectManager by DropReplacement for transfer effects; it stays null
        /// when loading fails in Awake.
        /// </summary>
        public GameObject gameObjectTransferOrb;
    }
}
