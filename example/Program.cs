// The start: does BepInEx's part and no more. It puts the real plugin on its own object, runs
// frames of the engine stand-in so that Unity would call Plugin.Start, then prints the cards that
// UnboundLib registered.
using System;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

GameObject pluginObject = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(pluginObject);
pluginObject.AddComponent<TerrariaCards.Plugin>();

for (int frame = 0; frame < 3; frame++)
    EngineLoop.RunFrame(1f / 60f);

Console.WriteLine();
Console.WriteLine($"{CardRegistry.Cards.Count} cards registered:");
foreach (CardInfo card in CardRegistry.Cards)
{
    Image art = card.cardArt != null ? card.cardArt.GetComponent<Image>() : null;
    string artState = art != null && art.sprite != null ? $"{art.sprite.rect.width}x{art.sprite.rect.height} loaded" : "missing";
    string stats = string.Join(", ", card.cardStats.Select(stat => $"{stat.stat} {stat.amount}"));
    string modName = card.GetComponent<CustomCard>().GetModName();
    Console.WriteLine($"- {card.cardName} ({modName}) [{card.rarity}, {card.colorTheme}] {stats}; art {artState}");
}
