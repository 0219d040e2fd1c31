using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Obeliskial_Content;
using Obeliskial_Essentials;
using UnityEngine;
using Xunit;

// The patches are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PatchTests
{
	static PatchTests()
	{
		// Loaded once, as the mod loader does: Content's Awake applies the patches.
		new GameObject("BepInEx_Manager").AddComponent<Content>();
	}

	private readonly AtOManager atO = new GameObject("AtOManager").AddComponent<AtOManager>();
	private readonly Globals globals = new GameObject("Globals").AddComponent<Globals>();
	private readonly MatchManager match = new GameObject("MatchManager").AddComponent<MatchManager>();
	private readonly MapManager map = new GameObject("MapManager").AddComponent<MapManager>();
	private readonly Hero ranger = new Hero { Id = "ranger", Owner = "player1", SubclassName = "ranger", HeroItem = new HeroItem() };
	private readonly Hero cleric = new Hero { Id = "cleric", Owner = "player1", SubclassName = "cleric", HeroItem = new HeroItem() };
	private readonly NPC cultist = new NPC { Id = "cultist", Owner = "player1" };
	private readonly CardData pouch = new CardData { Id = "pouch", GoldGainQuantity = 25, ShardsGainQuantity = -10 };
	private readonly CardData pact = new CardData { Id = "pact", SelfKillHiddenSeconds = 1f, SummonUnit = new NPCData { Id = "imp" } };

	public PatchTests()
	{
		atO.Heroes = match.TeamHero = new Hero[] { ranger, cleric };
		match.TeamNPC[0] = cultist;
		Content.medsExtendedEnchantments.Clear();
		Content.medsExtendedEnchantments[pact.Id] = pact;
		Content.medsPrestigeDecks.Clear();
		Content.medsCustomZones.Clear();
		Content.medsCustomZoneGOs.Clear();
		Content.medsDoNotLetCombatFinish = false;
		Content.medsAwaitingKill = "";
		Time.Clear();
	}

	[Fact]
	public void LoadingThePluginPatchesTheTenGameMethods()
	{
		Assert.Equal(new[] { "AtOManager.AddPlayerRequirement", "AtOManager.GlobalAuraCurseModificationByTraitsAndItems", "AtOManager.RemovePlayerRequirement", "CardCraftManager.CheckForCorruptableCards", "Item.DoItemData", "MatchManager.CreateNPC", "MatchManager.FinishCombat", "MatchManager.GetCardFromDeckToHandNPC", "MatchManager.KillNPC", "MatchManager.ResignCombatActionExecute" },
			Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Content.GUID)).Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal));
	}
}
