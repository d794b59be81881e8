/*
 * Loads as a BepInEx plugin that depends on UnboundLib, applies this assembly's Harmony patches,
 * attaches a CursedBurnNetwork component, then registers nine custom cards, logging after each
 * one.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;
using BepInEx;
using HarmonyLib;
using TerrariaCards.Cards;

namespace TerrariaCards
{
    /// <summary>
    /// BepInEx loads this plugin only after the plugin with this id, which supplies CustomCard.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInPlugin(ModId, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private const string ModId = "com.terrariacards.rounds";
        private const string ModName = "Terraria Cards";
        private const string ModVersion = "0.1.2";

        void Start()
        {
            // The Harmony instance reuses ModId as its id, and PatchAll applies every Harmony
            // patch class in this assembly.
            new Harmony(ModId).PatchAll();

            // The component sits on the plugin's own GameObject.
            gameObject.AddComponent<Projectiles.CursedBurnNetwork>();

            Logger.LogInfo($"{ModName} v{ModVersion} loaded successfully.");
            // Each log line runs only if the BuildCard call before it returns without throwing.
            CustomCard.BuildCard<TerraBlade>();
            Logger.LogInfo("Terra Blade registered!");
            CustomCard.BuildCard<Minishark>();
            Logger.LogInfo("Minishark registered!");
            CustomCard.BuildCard<Megashark>();
            Logger.LogInfo("Megashark registered!");
            CustomCard.BuildCard<LastPrism>();
            Logger.LogInfo("Last Prism registered!");
            CustomCard.BuildCard<MeteorShot>();
            Logger.LogInfo("Meteor Shot registered!");
            CustomCard.BuildCard<CrystalBullets>();
            Logger.LogInfo("Crystal Bullets registered!");
            CustomCard.BuildCard<CursedBullets>();
            Logger.LogInfo("Cursed Bullets registered!");
            CustomCard.BuildCard<ChlorophyteBullets>();
            Logger.LogInfo("Chlorophyte Bullets registered!");
            CustomCard.BuildCard<DaedalusStormbow>();
            Logger.LogInfo("Daedalus Stormbow registered!");
        }
    }
}
