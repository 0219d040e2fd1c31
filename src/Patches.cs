/*
 * Harmony patches that add gold, shard, self-kill and summon effects to item activations, change
 * aura and curse results by trait, replace the corruption lock check and the NPC card draw, and
 * refresh custom zone backgrounds. The item postfix shares static state in Content with the combat
 * patches. It sets medsDoNotLetCombatFinish so FinishCombat is held open until a CreateNPC call or
 * a resign clears it. It stores medsAwaitingKill so medsCreateNPC waits until KillNPCPostfix sees
 * that NPC die. Prefixes that return false skip the original method entirely.
 */
using HarmonyLib;
using System.Reflection;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Logging;
using System;
using UnityEngine;
using BepInEx;
using Photon.Pun;
using Random = UnityEngine.Random;


namespace Obeliskial_Content
{
	partial class Patches
    {
        /// <summary>
        /// Runs after Item.DoItemData with the same arguments. It adds gold and shard gains, plus
        /// the self-kill and summon effects of cards listed in Content.medsExtendedEnchantments.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(Item), "DoItemData")]
		public static void DoItemDataPostfix(ref Item __instance, Character target, string itemName, int auxInt, CardData cardItem, string itemType, ItemData itemData, Character character, int order, string castedCardId = "", Enums.EventActivation theEvent = Enums.EventActivation.None)
		{
			Content.LogDebug("Obeliskial_Content.Item.DoItemData.Postfix");
			if (cardItem != null && (cardItem.GoldGainQuantity != 0 || cardItem.ShardsGainQuantity != 0))
			{
				List<Character> characterList = new List<Character>();
				if (itemData.ItemTarget == Enums.ItemTarget.Self || itemData.ItemTarget == Enums.ItemTarget.SelfAlly)
					characterList.Add(character);
				else if (itemData.ItemTarget == Enums.ItemTarget.Hero)
					characterList.Add((Character)__instance.GetType().GetMethod("GetRandomHero", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{}));
				else if (itemData.ItemTarget == Enums.ItemTarget.NPC)
					characterList.Add((Character)__instance.GetType().GetMethod("GetRandomNPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{}));
				else if (itemData.ItemTarget == Enums.ItemTarget.AnyChar)
					characterList.Add((Character)__instance.GetType().GetMethod("GetRandomCharacter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{}));
				else if (itemData.ItemTarget == Enums.ItemTarget.AllHeroes)
					characterList = (List<Character>)__instance.GetType().GetMethod("GetAllHeroList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{});
				else if (itemData.ItemTarget == Enums.ItemTarget.AllNPCs)
					characterList = (List<Character>)__instance.GetType().GetMethod("GetAllNPCList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{});
				else if (itemData.ItemTarget == Enums.ItemTarget.Target)
					characterList.Add(target);
				else if (itemData.ItemTarget == Enums.ItemTarget.AllyHp)
					characterList.Add((Character)__instance.GetType().GetMethod("GetFlatHPCharacter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{true, true}));
				else if (itemData.ItemTarget == Enums.ItemTarget.AllyHpRandom)
					characterList.Add((Character)__instance.GetType().GetMethod("GetFlatHPCharacter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{true, false}));
				else if (itemData.ItemTarget == Enums.ItemTarget.EnemyHp)
					characterList.Add((Character)__instance.GetType().GetMethod("GetFlatHPCharacter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{false, true}));
				else if (itemData.ItemTarget == Enums.ItemTarget.EnemyHpRandom)
					characterList.Add((Character)__instance.GetType().GetMethod("GetFlatHPCharacter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__instance, new object[]{false, false}));
				// Gains go to the owner of the acting character, and only when that character is a
				// hero with a HeroItem. The first GivePlayer argument picks the currency: 0 is
				// shown with the gold sprite and 1 with the dust sprite.
				if (character != null && character.IsHero && character.HeroItem != null)
				{
					if (cardItem.GoldGainQuantity != 0)
					{
						AtOManager.Instance.GivePlayer(0, cardItem.GoldGainQuantity, character.Owner, "", true, false);
						// The sign and the absolute value are shown separately. For example, -25
						// shows "-   <sprite name=gold> 25" in the OutOfCharges style, while a
						// positive amount uses the DamageReceived style.
						character.HeroItem.ScrollCombatText((cardItem.GoldGainQuantity > 0 ? "+" : "-") + "   <sprite name=gold> " + Math.Abs(cardItem.GoldGainQuantity).ToString(), cardItem.GoldGainQuantity > 0 ? Enums.CombatScrollEffectType.DamageReceived : Enums.CombatScrollEffectType.OutOfCharges);
					}
					if (cardItem.ShardsGainQuantity != 0)
					{
						AtOManager.Instance.GivePlayer(1, cardItem.ShardsGainQuantity, character.Owner, "", true, false);
						character.HeroItem.ScrollCombatText((cardItem.ShardsGainQuantity > 0 ? "+" : "-") + "   <sprite name=dust> " + Math.Abs(cardItem.ShardsGainQuantity).ToString(), cardItem.ShardsGainQuantity > 0 ? Enums.CombatScrollEffectType.DamageReceived : Enums.CombatScrollEffectType.OutOfCharges);
					}
				}
			}
			// Extended enchantments are looked up by the card item's Id. A card can both self-kill
			// and summon, and the two coroutines are coordinated through Content's static fields.
			if (cardItem != null && Content.medsExtendedEnchantments.ContainsKey(cardItem.Id))
			{
				CardData enchantment = Content.medsExtendedEnchantments[cardItem.Id];
				// When a card both self-kills and summons, combat must not end in the gap before
				// the summon appears. The flag holds FinishCombat back, and the stored Id makes
				// medsCreateNPC wait until KillNPCPostfix sees this character die.
				if (enchantment.SelfKillHiddenSeconds > 0f && enchantment.SummonUnit != null)
				{
					Content.medsDoNotLetCombatFinish = true;
					Content.medsAwaitingKill = character.Id;
				}
				// Both coroutines start in the same frame and run on MatchManager. The summon
				// coroutine polls medsAwaitingKill, so it still runs second.
				if (enchantment.SelfKillHiddenSeconds > 0f)
					MatchManager.Instance.StartCoroutine(medsSelfKill(character, enchantment.SelfKillHiddenSeconds));
				if (enchantment.SummonUnit != null)
					MatchManager.Instance.StartCoroutine(medsCreateNPC(enchantment));
			}
		}
        /// <summary>
        /// Runs after the aura/curse modification lookup and edits the returned data only when the
        /// aura is being set ("set") on a hero. binksfleetfeet is checked across the whole team,
        /// while the other traits are checked on the target's own subclass. Both "fast" traits can
        /// apply at once.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(AtOManager), "GlobalAuraCurseModificationByTraitsAndItems")]
		public static void GlobalAuraCurseModificationByTraitsAndItemsPostfix(ref AtOManager __instance, ref AuraCurseData __result, string _type, string _acId, Character _characterCaster, Character _characterTarget)
		{
			Content.LogDebug("Obeliskial_Content.AtOManager.GlobalAuraCurseModificationByTraitsAndItems.Postfix");
			if (_characterTarget != null && _characterTarget.IsHero && _acId == "fast" && _type == "set" && __instance.TeamHaveTrait("binksfleetfeet"))
			{
				__result.GainCharges = true;
				__result.Removable = false;
			}
			if (_characterTarget != null && _characterTarget.IsHero && _acId == "fast" && _type == "set" && __instance.CharacterHaveTrait(_characterTarget.SubclassName, "binksgottagofast"))
			{
				__result.AuraDamageIncreasedPerStack = 2f;
				__result.AuraDamageType = Enums.DamageType.Dark;
				__result.Removable = false;
			}
			if (_characterTarget != null && _characterTarget.IsHero && _acId == "taunt" && _type == "set" && __instance.CharacterHaveTrait(_characterTarget.SubclassName, "tulataunting"))
				__result.GainCharges = true;
			if (_characterTarget != null && _characterTarget.IsHero && _acId == "zeal" && _type == "set" && __instance.CharacterHaveTrait(_characterTarget.SubclassName, "randomalityzealotry"))
			{
				__result.GainCharges = true;
				__result.AuraDamageIncreasedPercentPerStack = 1.5f;
			}
		}
		/// <summary>
		/// Replaces CheckForCorruptableCards completely, because it always returns false. The
		/// result is a lock decision based on the Content.medsPrestigeDecks card lists.
		/// </summary>
		[HarmonyPrefix, HarmonyPatch(typeof(CardCraftManager), "CheckForCorruptableCards")]
		public static bool CheckForCorruptableCardsPrefix(ref CardCraftManager __instance, CardVertical _cardVertical)
		{
			Content.LogDebug("Obeliskial_Content.CardCraftManager.CheckForCorruptableCards.Prefix");
			// The prestige check applies when the card has class None or Injury, is in the Injured
			// upgrade state, or has class Boon. Every other card gets the same ShowLock(false,
			// true) call that a card found in a matching prestige deck gets.
			if (!(_cardVertical.cardData.CardClass != Enums.CardClass.None && _cardVertical.cardData.CardClass != Enums.CardClass.Injury && _cardVertical.cardData.CardUpgraded != Enums.CardUpgraded.Injured) || _cardVertical.cardData.CardClass == Enums.CardClass.Boon)
			{
				string theCardToUse = _cardVertical.cardData.Id;
				bool isInDeck = false;
				// Upgraded cards are matched by UpgradedFrom, so an upgraded card counts as its
				// base id in the prestige deck lists.
				if (_cardVertical.cardData.CardUpgraded != Enums.CardUpgraded.No)
					theCardToUse = _cardVertical.cardData.UpgradedFrom;
				// For each deck, the first of its traits that the hero has decides that deck, and
				// break skips the deck's remaining traits. Other decks are still checked, and
				// isInDeck never resets, so a match in any deck is enough.
				foreach (Obeliskial_Essentials.PrestigeDeck pdck in Content.medsPrestigeDecks.Values)
				{
					foreach (string trait in pdck.Traits)
					{
						if (AtOManager.Instance.GetHero(__instance.heroIndex).HaveTrait(trait))
						{
							if (pdck.Cards.Contains(theCardToUse))
								isInDeck = true;
							break;
						}
					}
				}
				if (isInDeck)
					_cardVertical.ShowLock(false, true);
				else
					_cardVertical.ShowLock(true, false);
			}
			else
				_cardVertical.ShowLock(false, true);
			// Returning false means the original CheckForCorruptableCards never runs.
			return false;
		}
		/// <summary>
		/// Zone backgrounds depend on player requirements, so gaining a requirement triggers a
		/// redraw.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch(typeof(AtOManager), "AddPlayerRequirement")]
		public static void AddPlayerRequirementPostfix()
		{
			Content.LogDebug("Obeliskial_Content.AtOManager.AddPlayerRequirement.Postfix");
			medsUpdateMapImage();
		}
		/// <summary>
		/// Losing a requirement can switch a zone back to a lower-priority image, so the redraw is
		/// repeated here.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch(typeof(AtOManager), "RemovePlayerRequirement")]
		public static void RemovePlayerRequirementPostfix()
		{
			Content.LogDebug("Obeliskial_Content.AtOManager.RemovePlayerRequirement.Postfix");
			medsUpdateMapImage();
		}
		/// <summary>
		/// Redraws custom zone backgrounds in three passes: world children, mapList, and the
		/// Content.medsCustomZoneGOs objects. Each zone is looked up by lowercased name. Each pass
		/// picks BackgroundImg2 if its requirement text is set, resolves to RequirementData and the
		/// player has it. Otherwise it picks BackgroundImg3 under the same test, and otherwise
		/// BackgroundImg. Img2 wins whenever both alternate requirements are met.
		/// </summary>
		public static void medsUpdateMapImage()
		{
			// Without a MapManager instance nothing is redrawn. The next AddPlayerRequirement or
			// RemovePlayerRequirement call tries again.
			if (MapManager.Instance != null)
			{
				foreach (Transform child in MapManager.Instance.worldTransform)
				{
					if (Content.medsCustomZones.ContainsKey(child.name.ToLower()))
					{
						Sprite newbg = null;
						if (!Content.medsCustomZones[child.name.ToLower()].BackgroundImg2Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[child.name.ToLower()].BackgroundImg2.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[child.name.ToLower()].BackgroundImg2Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[child.name.ToLower()].BackgroundImg2Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[child.name.ToLower()].BackgroundImg2, "");
						else if (!Content.medsCustomZones[child.name.ToLower()].BackgroundImg3Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[child.name.ToLower()].BackgroundImg3.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[child.name.ToLower()].BackgroundImg3Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[child.name.ToLower()].BackgroundImg3Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[child.name.ToLower()].BackgroundImg3, "");
						else
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[child.name.ToLower()].BackgroundImg, "");
						// If GetSprite returns null, the existing background stays. Only the first
						// child named "Background_Bg" receives the new sprite.
						if (newbg != null)
						{
							foreach (Transform child2 in child)
							{
								if (child2.gameObject.name == "Background_Bg")
								{
									child2.gameObject.GetComponent<SpriteRenderer>().sprite = newbg;
									break;
								}
							}
						}
					}
				}
				// Same selection for the objects in mapList, keyed by the lowercased transform
				// name.
				foreach (GameObject map in MapManager.Instance.mapList)
				{
					if (Content.medsCustomZones.ContainsKey(map.transform.name.ToLower()))
					{
						Sprite newbg = null;
						if (!Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg2Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg2.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg2Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg2Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg2, "");
						else if (!Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg3Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg3.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg3Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg3Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg3, "");
						else
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[map.transform.name.ToLower()].BackgroundImg, "");
						if (newbg != null)
						{
							foreach (Transform child2 in map.transform)
							{
								if (child2.gameObject.name == "Background_Bg")
								{
									child2.gameObject.GetComponent<SpriteRenderer>().sprite = newbg;
									break;
								}
							}
						}
					}
				}
				// Same selection for the custom zone objects, keyed by the lowercased dictionary
				// key.
				foreach (KeyValuePair<string, GameObject> obj in Content.medsCustomZoneGOs)
				{
					if (Content.medsCustomZones.ContainsKey(obj.Key.ToLower()))
					{
						Sprite newbg = null;
						if (!Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg2Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg2.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg2Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg2Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg2, "");
						else if (!Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg3Req.IsNullOrWhiteSpace() && !Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg3.IsNullOrWhiteSpace() && Globals.Instance.GetRequirementData(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg3Req) != null && AtOManager.Instance.PlayerHasRequirement(Globals.Instance.GetRequirementData(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg3Req)))
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg3, "");
						else
							newbg = DataTextConvert.GetSprite(Content.medsCustomZones[obj.Key.ToLower()].BackgroundImg, "");
						if (newbg != null)
						{
							foreach (Transform child2 in obj.Value.transform)
							{
								if (child2.gameObject.name == "Background_Bg")
								{
									child2.gameObject.GetComponent<SpriteRenderer>().sprite = newbg;
									break;
								}
							}
						}
					}
				}
			}
		}
        /// <summary>
        /// Holds FinishCombat back only while a hero is alive and the flag is set. If every hero is
        /// dead, combat finishes regardless of the flag.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(MatchManager), "FinishCombat")]
		public static bool FinishCombatPrefix(ref MatchManager __instance)
		{
			Content.LogDebug("Obeliskial_Content.MatchManager.FinishCombat.Prefix");
			if (__instance.AnyHeroAlive() && Content.medsDoNotLetCombatFinish)
				return false;
			return true;
		}
		/// <summary>
		/// Resigning clears the hold so the resigned combat can finish.
		/// </summary>
		[HarmonyPrefix, HarmonyPatch(typeof(MatchManager), "ResignCombatActionExecute")]
		public static void ResignCombatActionExecutePrefix()
		{
			Content.LogDebug("Obeliskial_Content.MatchManager.ResignCombatActionExecute.Prefix");
			Content.medsDoNotLetCombatFinish = false;
		}
		/// <summary>
		/// Any completed CreateNPC clears the hold, including the reflected calls from
		/// medsCreateNPC. The first summoned unit is therefore enough to let combat end normally.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch(typeof(MatchManager), "CreateNPC")]
		public static void CreateNPCPostfix()
		{
			Content.LogDebug("Obeliskial_Content.MatchManager.CreateNPC.Postfix");
			Content.medsDoNotLetCombatFinish = false;
		}
		/// <summary>
		/// Only NPC deaths clear medsAwaitingKill. An empty string is the "nothing awaited" state
		/// that medsCreateNPC polls for.
		/// </summary>
		[HarmonyPostfix, HarmonyPatch(typeof(MatchManager), "KillNPC")]
		public static void KillNPCPostfix(ref MatchManager __instance, NPC _npc)
		{
			Content.LogDebug("Obeliskial_Content.MatchManager.KillNPC.Postfix");
			if (_npc != null && _npc.Id == Content.medsAwaitingKill)
				Content.medsAwaitingKill = "";
		}
		/// <summary>
		/// Summons the enchantment's unit. When the card also self-kills, it first waits in 0.1 s
		/// steps until the awaited kill is recorded. It then creates SummonUnitNum units 0.1 s
		/// apart, with 0 treated as 3. For example, SummonUnitNum 2 creates two units and 0 creates
		/// three.
		/// </summary>
		public static IEnumerator medsCreateNPC(CardData _cardActive)
		{
			Content.LogDebug("START GetAvailableNPCPos: " + MatchManager.Instance.GetNPCAvailablePosition().ToString());
			// Without a self-kill the summon starts at once. Otherwise this loop never ends unless
			// KillNPCPostfix clears medsAwaitingKill.
			if (_cardActive.SelfKillHiddenSeconds > 0f)
				while (Content.medsAwaitingKill != "")
					yield return Globals.Instance.WaitForSeconds(0.1f);
			int unitCount = _cardActive.SummonUnitNum;
			if (unitCount == 0)
				unitCount = 3;
			for (int unitNum = 0; unitNum < unitCount; unitNum++)
			{
				// The object array must match the private CreateNPC parameters in count, order and
				// type, or Invoke throws. Each call also triggers CreateNPCPostfix, which clears
				// the combat hold.
				MatchManager.Instance.GetType().GetMethod("CreateNPC", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MatchManager.Instance, new object[]{_cardActive.SummonUnit, _cardActive.EffectTarget, -1, false, "", _cardActive});
				yield return Globals.Instance.WaitForSeconds(0.1f);
			}
		}
		/// <summary>
		/// Kills the character after a delay using KillCharacterFromOutside. A null character only
		/// waits, and nothing is killed.
		/// </summary>
		public static IEnumerator medsSelfKill(Character character, float secs)
		{
			// For example, SelfKillHiddenSeconds 1.5 kills the character 1.5 s after the item
			// effect fires.
			yield return Globals.Instance.WaitForSeconds(secs);
			if (character != null)
				character.KillCharacterFromOutside();
			yield return Globals.Instance.WaitForSeconds(0.1f);
		}
		/// <summary>
		/// Replaces the NPC draw entirely, because every path returns false. It reads the private
		/// per-NPC deck, discard and hand arrays through Traverse, changes the entries for
		/// npcIndex, and writes them back with SetValue before each return.
		/// </summary>
		[HarmonyPrefix, HarmonyPatch(typeof(MatchManager), "GetCardFromDeckToHandNPC")]
		//using __instance because I can't seem to manage Traverse correctly to pass a ref of MatchManager to this method
		public static bool GetCardFromDeckToHandNPCPrefix(ref MatchManager __instance, ref int npcIndex)
		{
			// Each array holds one list per NPC slot. An entry can be null, which the logging
			// below and the hand check allow for.
			List<string>[] NPCDeck = Traverse.Create(__instance).Field("NPCDeck").GetValue<List<string>[]>();
			List<string>[] NPCDeckDiscard = Traverse.Create(__instance).Field("NPCDeckDiscard").GetValue<List<string>[]>();
			List<string>[] NPCHand = Traverse.Create(__instance).Field("NPCHand").GetValue<List<string>[]>();
			Content.LogDebug("GetCardFromDeckToHandNPC START");
			// Dumps every NPC's deck, discard and hand to the debug log before the draw.
			foreach (List<string> lstr in NPCDeck)
				if (lstr != null)
					Content.LogDebug("NPCDeck: " + string.Join(",", lstr));
			foreach (List<string> lstr in NPCDeckDiscard)
				if (lstr != null)
					Content.LogDebug("NPCDeckDiscard: " + string.Join(",", lstr));
			foreach (List<string> lstr in NPCHand)
				if (lstr != null)
					Content.LogDebug("NPCHand: " + string.Join(",", lstr));
			// An empty deck is rebuilt from a copy of the discard, shuffled. The copy must be made
			// before Clear, or clearing the discard would also empty the new deck.
			if (__instance.CountNPCDeck(npcIndex) == 0)
			{
				NPCDeck[npcIndex] = new List<string>(NPCDeckDiscard[npcIndex]);
				NPCDeckDiscard[npcIndex].Clear();
				NPCDeck[npcIndex] = NPCDeck[npcIndex].ShuffleList<string>();
			}
			// If the discard was empty too, there is nothing to draw, and the hand is left
			// unchanged.
			if (NPCDeck[npcIndex].Count <= 0)
			{
				Traverse.Create(__instance).Field("NPCDeck").SetValue(NPCDeck);
				Traverse.Create(__instance).Field("NPCDeckDiscard").SetValue(NPCDeckDiscard);
				return false;
			}
			// A missing hand is created here so the Add calls below cannot fail.
			if (NPCHand[npcIndex] == null)
				NPCHand[npcIndex] = new List<string>();
			NPC[] teamNPC = __instance.GetTeamNPC();
			string target_type = "";
			string target_card = "";
			// With jank, the NPC's Cards are searched for the three cytokinesis ids in order: 2,
			// then 2a, then 2b. The first deck entry containing that id is pulled from any deck
			// position. Matching uses Contains, so target "mccytokinesis2" also matches
			// "mccytokinesis2a". A deck ["x", "mccytokinesis2a"] therefore yields
			// "mccytokinesis2a".
			if (npcIndex >= 0 && teamNPC.Length > npcIndex && teamNPC[npcIndex] != null && teamNPC[npcIndex].HasEffect("jank"))
			{
				if (teamNPC[npcIndex].Cards.Contains("mccytokinesis2"))
					target_type = "mccytokinesis2";
				else if (teamNPC[npcIndex].Cards.Contains("mccytokinesis2a"))
					target_type = "mccytokinesis2a";
				else if (teamNPC[npcIndex].Cards.Contains("mccytokinesis2b"))
					target_type = "mccytokinesis2b";
				if (target_type != "")
				{
					foreach (string str in NPCDeck[npcIndex])
					{
						if (str.Contains(target_type))
						{
							target_card = str;
							break;
						}
					}
					// If no matching card is found, or it is already in hand, the forced draw is
					// skipped and the normal top draw below runs instead.
					if (target_card != "" && !NPCHand[npcIndex].Contains(target_card))
					{
						if (NPCDeck[npcIndex].IndexOf(target_card) > -1)
						{
							NPCDeck[npcIndex].RemoveAt(NPCDeck[npcIndex].IndexOf(target_card));
							NPCHand[npcIndex].Add(target_card);
						}
						Traverse.Create(__instance).Field("NPCDeck").SetValue(NPCDeck);
						Traverse.Create(__instance).Field("NPCDeckDiscard").SetValue(NPCDeckDiscard);
						Traverse.Create(__instance).Field("NPCHand").SetValue(NPCHand);
						return false;
					}
				}
			}
			// Discards a cytokinesis card on top of the deck when the NPC lacks jank, so it is only
			// drawn through the forced path above; if it was the last card, nothing is drawn. The
			// check runs before npcIndex is range-checked and assumes the deck is non-empty, which
			// the earlier early return guarantees.
			if (NPCDeck[npcIndex][0].Contains("mccytokinesis2") && npcIndex >= 0 && teamNPC.Length > npcIndex && teamNPC[npcIndex] != null && !teamNPC[npcIndex].HasEffect("jank"))
			{
				// The skipped card goes to the discard, so it comes back at the next reshuffle.
				NPCDeckDiscard[npcIndex].Add(NPCDeck[npcIndex][0]);
				NPCDeck[npcIndex].RemoveAt(0);
				if (NPCDeck[npcIndex].Count <= 0)
				{
					Traverse.Create(__instance).Field("NPCDeck").SetValue(NPCDeck);
					Traverse.Create(__instance).Field("NPCDeckDiscard").SetValue(NPCDeckDiscard);
					return false;
				}
			}
			// The normal draw takes the top card at index 0 of the current deck order.
			string drawnCard = NPCDeck[npcIndex][0];
			NPCDeck[npcIndex].RemoveAt(0);
			Content.LogDebug("GetCardFromDeckToHandNPC str: " + drawnCard);
			NPCHand[npcIndex].Add(drawnCard);
			Traverse.Create(__instance).Field("NPCDeck").SetValue(NPCDeck);
			Traverse.Create(__instance).Field("NPCDeckDiscard").SetValue(NPCDeckDiscard);
			Traverse.Create(__instance).Field("NPCHand").SetValue(NPCHand);
			Content.LogDebug("GetCardFromDeckToHandNPC: " + npcIndex.ToString());
			// Returning false means the original GetCardFromDeckToHandNPC never runs, so only this
			// draw happens.
			return false;
		}
    }
}
