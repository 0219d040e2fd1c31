/*
 * Tests each patched feature by calling the game's patched methods on the managers and characters
 * and checking the state left behind. A static constructor loads the plug-in once, because Harmony
 * patches are global. Each test then gets a new instance whose fields build fresh managers; their
 * Awake repoints each static Instance at them. The instance constructor seats the ranger and
 * cleric as heroes and the cultist in NPC slot 0. It also empties Content's static tables and the
 * coroutine queue, so one test's registered content or waiting routine never reaches another.
 * Small helpers wrap each feature's patched call and read its result back.
 */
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
	/// <summary>
	/// Runs before the first instance and its field initializers, so the patches are in place
	/// before any test calls a patched method.
	/// </summary>
	static PatchTests()
	{
		// Loaded once, as the mod loader does: Content's Awake applies the patches.
		new GameObject("BepInEx_Manager").AddComponent<Content>();
	}

	/// <summary>
	/// AddComponent runs Awake, which points AtOManager.Instance, MatchManager.Instance and the
	/// rest at this test's objects, so code that reads them, such as Item's hero and NPC lists,
	/// sees only this test's characters.
	/// </summary>
	private readonly AtOManager atO = new GameObject("AtOManager").AddComponent<AtOManager>();
	private readonly Globals globals = new GameObject("Globals").AddComponent<Globals>();
	private readonly MatchManager match = new GameObject("MatchManager").AddComponent<MatchManager>();
	private readonly MapManager map = new GameObject("MapManager").AddComponent<MapManager>();
	/// <summary>
	/// Both heroes have owner "player1", so currency paid through either lands under the same key.
	/// </summary>
	private readonly Hero ranger = new Hero { Id = "ranger", Owner = "player1", SubclassName = "ranger", HeroItem = new HeroItem() };
	private readonly Hero cleric = new Hero { Id = "cleric", Owner = "player1", SubclassName = "cleric", HeroItem = new HeroItem() };
	private readonly NPC cultist = new NPC { Id = "cultist", Owner = "player1" };
	private readonly CardData pouch = new CardData { Id = "pouch", GoldGainQuantity = 25, ShardsGainQuantity = -10 };
	/// <summary>
	/// SummonUnitNum stays 0, yet the enchantment test expects three imps.
	/// </summary>
	private readonly CardData pact = new CardData { Id = "pact", SelfKillHiddenSeconds = 1f, SummonUnit = new NPCData { Id = "imp" } };

	public PatchTests()
	{
		// One array serves both managers, so a hero index means the same hero to
		// AtOManager.GetHero and MatchManager.TeamHero; it also replaces the default four-slot
		// TeamHero with two slots.
		atO.Heroes = match.TeamHero = new Hero[] { ranger, cleric };
		match.TeamNPC[0] = cultist;
		// These tables are static and outlive the test instance; the pact is registered again
		// under its id so DoItemData treats it as an extended enchantment.
		Content.medsExtendedEnchantments.Clear();
		Content.medsExtendedEnchantments[pact.Id] = pact;
		Content.medsPrestigeDecks.Clear();
		Content.medsCustomZones.Clear();
		Content.medsCustomZoneGOs.Clear();
		Content.medsDoNotLetCombatFinish = false;
		Content.medsAwaitingKill = "";
		// Clear drops routines an earlier test left waiting, such as a pact kill that never came
		// due; the clock itself is not reset, but Resume schedules from the current time, so
		// relative waits still hold.
		Time.Clear();
	}

	[Fact]
	public void LoadingThePluginPatchesTheTenGameMethods()
	{
		// Collects every method whose patch owners include Content.GUID as "Type.Method" and sorts
		// them ordinally, so the expected order is fixed; the private MatchManager.CreateNPC
		// counts too.
		Assert.Equal(new[] { "AtOManager.AddPlayerRequirement", "AtOManager.GlobalAuraCurseModificationByTraitsAndItems", "AtOManager.RemovePlayerRequirement", "CardCraftManager.CheckForCorruptableCards", "Item.DoItemData", "MatchManager.CreateNPC", "MatchManager.FinishCombat", "MatchManager.GetCardFromDeckToHandNPC", "MatchManager.KillNPC", "MatchManager.ResignCombatActionExecute" },
			Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Content.GUID)).Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal));
	}

	// Item currency

	private void UseItem(CardData card, Character holder, Enums.ItemTarget target = Enums.ItemTarget.Self)
	{
		// The ranger is always the target; holder goes in as the item's character, and only the
		// ItemTarget varies.
		new Item().DoItemData(ranger, card.Id, 0, card, "", new ItemData { ItemTarget = target }, holder, 0);
	}

	[Fact]
	public void ItemPaysGoldAndTakesShardsFromTheHoldersOwner()
	{
		UseItem(pouch, ranger);
		// GivePlayer adds to GetValueOrDefault, so a player with no shards yet goes from 0 to -10
		// rather than being refused.
		Assert.Equal(25, atO.PlayerCurrency[0]["player1"]);
		Assert.Equal(-10, atO.PlayerCurrency[1]["player1"]);
		// Gold scrolls with a plus sign as DamageReceived; shards scroll as a minus sign with the
		// absolute amount 10, as OutOfCharges.
		Assert.Equal(new[] { ("+   <sprite name=gold> 25", Enums.CombatScrollEffectType.DamageReceived), ("-   <sprite name=dust> 10", Enums.CombatScrollEffectType.OutOfCharges) }, ranger.HeroItem.scrolled);
	}

	[Fact]
	public void ItemPaysNothingToANonHeroOrAHeroWithoutHeroItem()
	{
		UseItem(pouch, cultist);
		cleric.HeroItem = null;
		UseItem(pouch, cleric);
		// Empty means neither call added a "player1" key, not even one worth 0.
		Assert.Empty(atO.PlayerCurrency[0]);
	}

	[Fact]
	public void EveryItemTargetResolves()
	{
		// With twelve ItemTarget values the total is 12 × 25 = 300, which holds only if each
		// target pays the holder's owner exactly once and none throws.
		foreach (Enums.ItemTarget target in Enum.GetValues<Enums.ItemTarget>())
			UseItem(pouch, ranger, target);
		Assert.Equal(25 * Enum.GetValues<Enums.ItemTarget>().Length, atO.PlayerCurrency[0]["player1"]);
	}

	// Enchantment self-kill and summon

	private List<string> NPCIds()
	{
		// KillNPC nulls a dead NPC's slot, so the killed cultist drops out of this list.
		return match.TeamNPC.Where(n => n != null).Select(n => n.Id).ToList();
	}

	[Fact]
	public void EnchantmentKillsItsBearerThenSummonsThreeWhileCombatIsHeld()
	{
		UseItem(pact, cultist);
		// At 0.5 s the one-second kill is still waiting, so the FinishCombat call does not kill
		// the cultist.
		Time.Advance(0.5f);
		match.FinishCombat();
		Assert.True(cultist.Alive);
		// At 1.05 s the kill has run; its KillNPC leaves every slot empty, which calls
		// FinishCombat, yet combat stays unfinished while the summon is pending.
		Time.Advance(0.55f);
		Assert.False(cultist.Alive);
		Assert.False(match.CombatFinished);
		Time.Advance(1f);
		// CreateNPC with position -1 takes the first free slot and names the NPC id plus "_" plus
		// slot, giving imp_0 to imp_2.
		Assert.Equal(new[] { "imp_0", "imp_1", "imp_2" }, NPCIds());
		// Once the imps are in, the hold has ended, so FinishCombat goes through.
		match.FinishCombat();
		Assert.True(match.CombatFinished);
	}

	[Fact]
	public void PartyWipeFinishesAHeldCombat()
	{
		UseItem(pact, cultist);
		// With no hero alive, FinishCombat finishes the combat even though the pact is holding it.
		ranger.Alive = cleric.Alive = false;
		match.FinishCombat();
		Assert.True(match.CombatFinished);
	}

	[Fact]
	public void ResigningClearsTheHold()
	{
		UseItem(pact, cultist);
		match.ResignCombatActionExecute();
		Assert.True(match.CombatFinished);
	}

	[Fact]
	public void KillingAnotherNPCLeavesTheWait()
	{
		NPC guard = match.TeamNPC[1] = new NPC { Id = "guard" };
		UseItem(pact, cultist);
		// Killing the guard frees slot 1 but neither satisfies nor cancels the wait;
		// medsAwaitingKill still names the cultist and nothing is summoned.
		match.KillNPC(guard);
		Time.Advance(0.5f);
		Assert.Equal("cultist", Content.medsAwaitingKill);
		Assert.Equal(new[] { "cultist" }, NPCIds());
	}

	// Trait rules

	[Fact]
	public void SetLookupGetsTheTraitEdits()
	{
		ranger.Traits.AddRange(new[] { "binksgottagofast", "tulataunting", "randomalityzealotry" });
		// The stub returns a fresh AuraCurseData with defaults (Removable true, no damage), so
		// each field that differs here was set by a trait edit; Assert.Equivalent compares the
		// public fields.
		Assert.Equivalent(new AuraCurseData { Id = "fast", Removable = false, AuraDamageIncreasedPerStack = 2f, AuraDamageType = Enums.DamageType.Dark }, atO.GlobalAuraCurseModificationByTraitsAndItems("set", "fast", null, ranger));
		Assert.Equivalent(new AuraCurseData { Id = "taunt", GainCharges = true }, atO.GlobalAuraCurseModificationByTraitsAndItems("set", "taunt", null, ranger));
		Assert.Equivalent(new AuraCurseData { Id = "zeal", GainCharges = true, AuraDamageIncreasedPercentPerStack = 1.5f }, atO.GlobalAuraCurseModificationByTraitsAndItems("set", "zeal", null, ranger));
	}

	[Fact]
	public void TraitEditsSkipOtherLookupsNonHeroesAndOtherSubclasses()
	{
		ranger.Traits.AddRange(new[] { "binksfleetfeet", "binksgottagofast" });
		cultist.SubclassName = "ranger";
		// A "gain" lookup, an NPC with the ranger subclass name and the traitless cleric are
		// checked. For the cleric, fast still gains charges and becomes non-removable but gets no
		// per-stack damage.
		Assert.Equivalent(new AuraCurseData { Id = "fast" }, atO.GlobalAuraCurseModificationByTraitsAndItems("gain", "fast", null, ranger));
		Assert.Equivalent(new AuraCurseData { Id = "fast" }, atO.GlobalAuraCurseModificationByTraitsAndItems("set", "fast", null, cultist));
		Assert.Equivalent(new AuraCurseData { Id = "fast", GainCharges = true, Removable = false }, atO.GlobalAuraCurseModificationByTraitsAndItems("set", "fast", null, cleric));
	}

	// Prestige deck locks

	private bool LockShown(string id, Enums.CardClass cardClass, Enums.CardUpgraded upgraded = Enums.CardUpgraded.No, string upgradedFrom = "")
	{
		// Hero index 0 selects the ranger, whose traits decide which prestige deck applies.
		CardVertical card = new CardVertical { cardData = new CardData { Id = id, CardClass = cardClass, CardUpgraded = upgraded, UpgradedFrom = upgradedFrom } };
		new CardCraftManager { heroIndex = 0 }.CheckForCorruptableCards(card);
		return card.lockShown;
	}

	[Fact]
	public void BoonInTheHerosPrestigeDeckIsUnlockedAnotherLocked()
	{
		ranger.Traits.Add("rangerprestige");
		Content.medsPrestigeDecks["ranger"] = new PrestigeDeck { Traits = { "rangerprestige" }, Cards = { "blessedarrow" } };
		Assert.False(LockShown("blessedarrow", Enums.CardClass.Boon));
		// A boon is unlocked only when its id is in the matching prestige deck's Cards.
		Assert.True(LockShown("holyshield", Enums.CardClass.Boon));
	}

	[Fact]
	public void ClassCardsAreUnlockedAndUpgradesFollowTheirBaseCard()
	{
		ranger.Traits.Add("rangerprestige");
		Content.medsPrestigeDecks["ranger"] = new PrestigeDeck { Traits = { "rangerprestige" }, Cards = { "blessedarrow" } };
		// A card from a hero class is never locked.
		Assert.False(LockShown("slash", Enums.CardClass.Warrior));
		Assert.False(LockShown("blessedarrowa", Enums.CardClass.Boon, Enums.CardUpgraded.A, "blessedarrow"));
		// This card's own id is in the deck, yet it is locked because its base card, holyshield,
		// is not; the lock follows UpgradedFrom when the card is an upgrade.
		Assert.True(LockShown("blessedarrow", Enums.CardClass.None, Enums.CardUpgraded.B, "holyshield"));
	}

	// Zone backgrounds

	private GameObject world;

	/// <summary>
	/// Builds a zone with one child named "Background_Bg" whose renderer starts on the "base"
	/// sprite; a null parent keeps the zone outside the world tree.
	/// </summary>
	private GameObject Zone(string name, Transform parent)
	{
		GameObject zone = new GameObject(name);
		if (parent != null)
			zone.transform.SetParent(parent);
		GameObject background = new GameObject("Background_Bg");
		background.transform.SetParent(zone.transform);
		background.AddComponent<SpriteRenderer>().sprite = Content.medsSprites["base"];
		return zone;
	}

	private static string Background(GameObject zone)
	{
		// Reads the sprite of the zone's first child, which Zone makes the background.
		return zone.transform.Cast<Transform>().First().gameObject.GetComponent<SpriteRenderer>().sprite.name;
	}

	private void WorldZone(CustomZone zone)
	{
		// medsSprites is not among the tables the constructor empties, so each zone test puts
		// fresh sprites under these names.
		foreach (string name in new[] { "base", "two", "three" })
			Content.medsSprites[name] = new Sprite { name = name };
		map.worldTransform = new GameObject("World").transform;
		world = Zone("Vale", map.worldTransform);
		// The key is lower case while the object is named "Vale", matching Content's lower-cased
		// keys.
		Content.medsCustomZones["vale"] = zone;
	}

	private string SetRequirement(string id, bool met)
	{
		// The requirement is registered in Globals so lookups by id find it, then added or
		// removed; the return value is the world zone's background afterwards.
		EventRequirementData requirement = globals.Requirements[id] = new EventRequirementData { RequirementId = id };
		if (met)
			atO.AddPlayerRequirement(requirement);
		else
			atO.RemovePlayerRequirement(requirement);
		return Background(world);
	}

	[Fact]
	public void RequirementSwitchesTheZoneBackgroundAndBack()
	{
		WorldZone(new CustomZone { BackgroundImg = "base", BackgroundImg2 = "two", BackgroundImg2Req = "r2" });
		Assert.Equal("two", SetRequirement("r2", true));
		Assert.Equal("base", SetRequirement("r2", false));
	}

	[Fact]
	public void BackgroundSkipsAnEmptyRequirementTakesImage3AndKeepsAnUnresolvedSprite()
	{
		WorldZone(new CustomZone { BackgroundImg = "base", BackgroundImg2 = "two", BackgroundImg3 = "three", BackgroundImg3Req = "r3" });
		// r2 is met, but no BackgroundImg2Req is set, so image 2 is never chosen and the
		// background stays base.
		Assert.Equal("base", SetRequirement("r2", true));
		Assert.Equal("three", SetRequirement("r3", true));
		// With r3 removed the zone would go back to BackgroundImg, but "missing" has no sprite, so
		// the renderer keeps "three".
		Content.medsCustomZones["vale"].BackgroundImg = "missing";
		Assert.Equal("three", SetRequirement("r3", false));
	}

	[Fact]
	public void MapListAndZoneObjectsSwitchToo()
	{
		WorldZone(new CustomZone { BackgroundImg = "base", BackgroundImg2 = "two", BackgroundImg2Req = "r2" });
		// A same-named zone in mapList and a zone object in medsCustomZoneGOs under "Vale" must
		// switch along with the world's zone.
		GameObject listed = Zone("Vale", null);
		map.mapList.Add(listed);
		Content.medsCustomZoneGOs["Vale"] = Zone("zoneobject", null);
		SetRequirement("r2", true);
		Assert.Equal("two", Background(listed));
		Assert.Equal("two", Background(Content.medsCustomZoneGOs["Vale"]));
	}

	// NPC draw

	private List<string>[] Pile(string field)
	{
		// Traverse reaches the private pile arrays by field name and returns the manager's own
		// lists, so adding to them changes what the draw sees.
		return Traverse.Create(match).Field(field).GetValue<List<string>[]>();
	}

	[Fact]
	public void NPCDrawsTheTopCardOfItsDeck()
	{
		Pile("NPCDeck")[0].AddRange(new[] { "hex", "curse" });
		match.GetCardFromDeckToHandNPC(0);
		// NPCHand slots start null, so this passing shows that the draw creates the hand.
		Assert.Equal(new[] { "hex" }, Pile("NPCHand")[0]);
		Assert.Equal(new[] { "curse" }, Pile("NPCDeck")[0]);
	}

	[Fact]
	public void EmptyDeckTakesTheDiscardAndAnEmptyDiscardDrawsNothing()
	{
		Pile("NPCDeckDiscard")[0].Add("hex");
		// With the deck empty, the discard moves into the deck and its card is drawn; a second
		// draw with both empty neither throws nor adds a card.
		match.GetCardFromDeckToHandNPC(0);
		Assert.Equal(new[] { "hex" }, Pile("NPCHand")[0]);
		Assert.Empty(Pile("NPCDeckDiscard")[0]);
		match.GetCardFromDeckToHandNPC(0);
		Assert.Equal(new[] { "hex" }, Pile("NPCHand")[0]);
	}

	[Fact]
	public void JankPullsTheFirstOwnedCytokinesisUnlessInHand()
	{
		cultist.Cards.AddRange(new[] { "mccytokinesis2b", "mccytokinesis2a" });
		cultist.Effects.Add("jank");
		Pile("NPCDeck")[0].AddRange(new[] { "hex", "mccytokinesis2b", "mccytokinesis2a", "mccytokinesis2a" });
		match.GetCardFromDeckToHandNPC(0);
		match.GetCardFromDeckToHandNPC(0);
		// The first draw pulls a mccytokinesis2a from below hex; the second, with a 2a already in
		// hand, takes hex from the top.
		Assert.Equal(new[] { "mccytokinesis2a", "hex" }, Pile("NPCHand")[0]);
	}

	[Fact]
	public void WithoutJankACytokinesisOnTopIsDiscardedAndALoneOneDrawsNothing()
	{
		Pile("NPCDeck")[0].AddRange(new[] { "mccytokinesis2", "hex" });
		// Without jank, the cytokinesis on top goes to the discard and the next card, hex, is
		// drawn, which leaves the deck empty.
		match.GetCardFromDeckToHandNPC(0);
		Assert.Equal(new[] { "hex" }, Pile("NPCHand")[0]);
		Assert.Empty(Pile("NPCDeck")[0]);
		Assert.Equal(new[] { "mccytokinesis2" }, Pile("NPCDeckDiscard")[0]);
		Pile("NPCDeck")[0].Add("mccytokinesis2");
		// A cytokinesis that is the only card is discarded and no card is drawn, so the hand keeps
		// its one hex.
		match.GetCardFromDeckToHandNPC(0);
		Assert.Equal(new[] { "hex" }, Pile("NPCHand")[0]);
		Assert.Equal(new[] { "mccytokinesis2", "mccytokinesis2" }, Pile("NPCDeckDiscard")[0]);
	}
}
