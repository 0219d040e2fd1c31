// The example: plays the mod loader's and the game's part with the stand-ins in stubs/, registers
// one piece of content per patched feature and runs each once through the game's patched methods.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Obeliskial_Content;
using Obeliskial_Essentials;
using UnityEngine;

AtOManager atO = new GameObject("AtOManager").AddComponent<AtOManager>();
Globals globals = new GameObject("Globals").AddComponent<Globals>();
MatchManager match = new GameObject("MatchManager").AddComponent<MatchManager>();
MapManager map = new GameObject("MapManager").AddComponent<MapManager>();
Hero ranger = new Hero { Id = "ranger", Owner = "player1", SubclassName = "ranger", HeroItem = new HeroItem(), Traits = { "binksgottagofast", "tulataunting", "randomalityzealotry", "rangerprestige" } };
Hero cleric = new Hero { Id = "cleric", Owner = "player1", SubclassName = "cleric", HeroItem = new HeroItem() };
atO.Heroes = match.TeamHero = new Hero[] { ranger, cleric };
NPC cultist = new NPC { Id = "cultist" };
match.TeamNPC[0] = cultist;

// 1. The loader creates the plug-in, whose Awake applies the patches.
new GameObject("BepInEx_Manager").AddComponent<Content>();

// 2. An item that gives gold and takes shards.
Item item = new Item();
CardData pouch = new CardData { Id = "cursedpouch", GoldGainQuantity = 25, ShardsGainQuantity = -10 };
Console.WriteLine($"2. player1 before: gold {atO.PlayerCurrency[0].GetValueOrDefault("player1")}, shards {atO.PlayerCurrency[1].GetValueOrDefault("player1")}");
item.DoItemData(null, pouch.Id, 0, pouch, "", new ItemData { ItemTarget = Enums.ItemTarget.Self }, ranger, 0);
Console.WriteLine($"2. player1 after: gold {atO.PlayerCurrency[0]["player1"]}, shards {atO.PlayerCurrency[1]["player1"]}; scrolled on the ranger: {string.Join(" | ", ranger.HeroItem.scrolled)}");

// 3. An extended enchantment that kills its bearer after a second and summons three imps.
CardData pact = new CardData { Id = "bloodpact", SelfKillHiddenSeconds = 1f, SummonUnit = new NPCData { Id = "imp" } };
Content.medsExtendedEnchantments[pact.Id] = pact;
item.DoItemData(null, pact.Id, 0, pact, "", new ItemData(), cultist, 0);
Time.Advance(1.05f);
Console.WriteLine($"3. after 1.05 s: cultist alive {cultist.Alive}, combat finished {match.CombatFinished}, NPCs {string.Join(", ", match.TeamNPC.Where(n => n != null).Select(n => n.Id))}");
Time.Advance(1f);
Console.WriteLine($"3. after 2.05 s: summoned {string.Join(", ", match.TeamNPC.Where(n => n != null).Select(n => n.Id))}; combat finished {match.CombatFinished}, held {Content.medsDoNotLetCombatFinish}");

// 4. The aura/curse lookup for a hero whose subclass has the traits.
foreach (string acId in new[] { "fast", "taunt", "zeal" })
{
	AuraCurseData ac = atO.GlobalAuraCurseModificationByTraitsAndItems("set", acId, null, ranger);
	Console.WriteLine($"4. {acId}: GainCharges {ac.GainCharges}, Removable {ac.Removable}, damage per stack {ac.AuraDamageIncreasedPerStack} {ac.AuraDamageType}, percent per stack {ac.AuraDamageIncreasedPercentPerStack}");
}

// 5. Boons in and outside the ranger's prestige deck.
Content.medsPrestigeDecks["rangerdeck"] = new PrestigeDeck { Traits = { "rangerprestige" }, Cards = { "blessedarrow" } };
foreach (string cardId in new[] { "blessedarrow", "holyshield" })
{
	CardVertical card = new CardVertical { cardData = new CardData { Id = cardId, CardClass = Enums.CardClass.Boon } };
	new CardCraftManager { heroIndex = 0 }.CheckForCorruptableCards(card);
	Console.WriteLine($"5. boon {cardId}: {(card.lockShown ? "locked" : "unlocked")}");
}

// 6. A custom zone whose background follows the player's requirements.
map.worldTransform = new GameObject("World").transform;
GameObject zone = new GameObject("Frozenvale");
zone.transform.SetParent(map.worldTransform);
GameObject background = new GameObject("Background_Bg");
background.transform.SetParent(zone.transform);
SpriteRenderer renderer = background.AddComponent<SpriteRenderer>();
Content.medsSprites["vale"] = renderer.sprite = new Sprite { name = "vale" };
Content.medsSprites["valethawed"] = new Sprite { name = "valethawed" };
Content.medsCustomZones["frozenvale"] = new CustomZone { BackgroundImg = "vale", BackgroundImg2 = "valethawed", BackgroundImg2Req = "thaw" };
EventRequirementData thaw = globals.Requirements["thaw"] = new EventRequirementData { RequirementId = "thaw" };
Console.WriteLine($"6. background before: {renderer.sprite.name}");
atO.AddPlayerRequirement(thaw);
Console.WriteLine($"6. after AddPlayerRequirement: {renderer.sprite.name}");
atO.RemovePlayerRequirement(thaw);
Console.WriteLine($"6. after RemovePlayerRequirement: {renderer.sprite.name}");

// 7. An NPC draws from its deck, plain and then with jank.
NPC warlock = new NPC { Id = "warlock", Cards = { "hex", "mccytokinesis2a" } };
match.TeamNPC[3] = warlock;
Traverse.Create(match).Field("NPCDeck").GetValue<List<string>[]>()[3] = new List<string> { "hex", "curse", "mccytokinesis2a" };
match.GetCardFromDeckToHandNPC(3);
warlock.Effects.Add("jank");
match.GetCardFromDeckToHandNPC(3);
Console.WriteLine($"7. warlock's hand after a plain draw and a draw with jank: {string.Join(", ", Traverse.Create(match).Field("NPCHand").GetValue<List<string>[]>()[3])}");
