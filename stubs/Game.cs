// Stand-in for the card game's own classes that Patches.cs patches or calls: its managers, its
// characters and its data, with the plain game behaviour that the plug-in's patches rest on. The
// methods that Patches.cs patches are kept from inlining, so that callers reach the patched code
// as they do in the game's runtime. Also the PrestigeDeck of the plug-in that this one depends on,
// and the Photon namespace that Patches.cs imports.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Several methods do nothing or almost nothing here: DoItemData, CheckForCorruptableCards and
/// GetCardFromDeckToHandNPC have empty bodies, and GlobalAuraCurseModificationByTraitsAndItems
/// returns a bare AuraCurseData with only its Id set. Any gold paid, lock shown, aura edit or NPC
/// card drawn in the example and tests therefore comes from the plug-in's patches, not from this
/// code. The unpatched helpers, such as the requirement list, the trait checks and KillNPC, which
/// frees an NPC's slot and finishes the combat once all slots are empty, give those patches the
/// state they work on.
/// </summary>
public static class Enums
{
	public enum EventActivation { None }
	public enum ItemTarget { Self, SelfAlly, Hero, NPC, AnyChar, AllHeroes, AllNPCs, Target, AllyHp, AllyHpRandom, EnemyHp, EnemyHpRandom }
	public enum CombatScrollEffectType { DamageReceived, OutOfCharges }
	public enum DamageType { None, Dark }
	public enum CardClass { None, Warrior, Injury, Boon }
	public enum CardUpgraded { No, A, B, Injured }
}

public static class ListExtensions
{
	public static List<T> ShuffleList<T>(this List<T> list)
	{
		List<T> shuffled = new List<T>(list);
		for (int i = shuffled.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			(shuffled[i], shuffled[j]) = (shuffled[j], shuffled[i]);
		}
		return shuffled;
	}
}

public class CardData
{
	public string Id;
	public Enums.CardClass CardClass;
	public Enums.CardUpgraded CardUpgraded;
	public string UpgradedFrom;
	public int GoldGainQuantity;
	public int ShardsGainQuantity;
	public float SelfKillHiddenSeconds;
	public NPCData SummonUnit;
	public int SummonUnitNum;
	public string EffectTarget;
}

public class ItemData
{
	public Enums.ItemTarget ItemTarget;
}

public class NPCData
{
	public string Id;
}

public class AuraCurseData
{
	public string Id;
	public bool GainCharges;
	public bool Removable = true;
	public float AuraDamageIncreasedPerStack;
	public float AuraDamageIncreasedPercentPerStack;
	public Enums.DamageType AuraDamageType;
}

public class EventRequirementData
{
	public string RequirementId;
}

public class HeroItem
{
	public List<(string text, Enums.CombatScrollEffectType type)> scrolled = new List<(string, Enums.CombatScrollEffectType)>();
	public void ScrollCombatText(string text, Enums.CombatScrollEffectType type)
	{
		scrolled.Add((text, type));
	}
}

public class Character
{
	public string Id;
	public string Owner;
	public string SubclassName;
	public int HpCurrent;
	public bool Alive = true;
	public HeroItem HeroItem;
	public List<string> Cards = new List<string>();
	public List<string> Traits = new List<string>();
	public List<string> Effects = new List<string>();
	public bool IsHero => this is Hero;
	public bool HaveTrait(string trait)
	{
		return Traits.Contains(trait);
	}
	public bool HasEffect(string effect)
	{
		return Effects.Contains(effect);
	}
	// An NPC dies through the combat's KillNPC; a hero just dies.
	public void KillCharacterFromOutside()
	{
		if (this is NPC npc)
			MatchManager.Instance.KillNPC(npc);
		else
			Alive = false;
	}
}

public class Hero : Character
{
}

public class NPC : Character
{
}

public class Item
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DoItemData(Character target, string itemName, int auxInt, CardData cardItem, string itemType, ItemData itemData, Character character, int order, string castedCardId = "", Enums.EventActivation theEvent = Enums.EventActivation.None)
	{
	}
	private List<Character> GetAllHeroList()
	{
		return MatchManager.Instance.TeamHero.Where(c => c != null && c.Alive).ToList<Character>();
	}
	private List<Character> GetAllNPCList()
	{
		return MatchManager.Instance.TeamNPC.Where(c => c != null && c.Alive).ToList<Character>();
	}
	private Character GetRandomHero()
	{
		return PickRandom(GetAllHeroList());
	}
	private Character GetRandomNPC()
	{
		return PickRandom(GetAllNPCList());
	}
	private Character GetRandomCharacter()
	{
		return PickRandom(GetAllHeroList().Concat(GetAllNPCList()).ToList());
	}
	// The living hero or NPC with the least HP, or a random one.
	private Character GetFlatHPCharacter(bool _hero, bool _lowest)
	{
		List<Character> characters = _hero ? GetAllHeroList() : GetAllNPCList();
		return _lowest ? characters.OrderBy(c => c.HpCurrent).FirstOrDefault() : PickRandom(characters);
	}
	private static Character PickRandom(List<Character> characters)
	{
		return characters.Count == 0 ? null : characters[Random.Range(0, characters.Count)];
	}
}

public class AtOManager : MonoBehaviour
{
	public static AtOManager Instance;
	public Hero[] Heroes = new Hero[0];
	// The players' totals, by currency (0 gold, 1 shards) and player.
	public Dictionary<string, int>[] PlayerCurrency = { new Dictionary<string, int>(), new Dictionary<string, int>() };
	private readonly List<string> playerRequirements = new List<string>();
	private void Awake()
	{
		Instance = this;
	}
	public void GivePlayer(int _type, int _quantity, string _player = "", string _auxString = "", bool _showScroll = true, bool _save = false)
	{
		PlayerCurrency[_type][_player] = PlayerCurrency[_type].GetValueOrDefault(_player) + _quantity;
	}
	public Hero GetHero(int index)
	{
		return Heroes[index];
	}
	public bool TeamHaveTrait(string trait)
	{
		return Heroes.Any(h => h != null && h.HaveTrait(trait));
	}
	public bool CharacterHaveTrait(string subclass, string trait)
	{
		return Heroes.Any(h => h != null && h.SubclassName == subclass && h.HaveTrait(trait));
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public AuraCurseData GlobalAuraCurseModificationByTraitsAndItems(string _type, string _acId, Character _characterCaster, Character _characterTarget)
	{
		return new AuraCurseData { Id = _acId };
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AddPlayerRequirement(EventRequirementData requirement)
	{
		playerRequirements.Add(requirement.RequirementId);
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void RemovePlayerRequirement(EventRequirementData requirement)
	{
		playerRequirements.Remove(requirement.RequirementId);
	}
	public bool PlayerHasRequirement(EventRequirementData requirement)
	{
		return playerRequirements.Contains(requirement.RequirementId);
	}
}

public class Globals : MonoBehaviour
{
	public static Globals Instance;
	public Dictionary<string, EventRequirementData> Requirements = new Dictionary<string, EventRequirementData>();
	private void Awake()
	{
		Instance = this;
	}
	public EventRequirementData GetRequirementData(string id)
	{
		return Requirements.GetValueOrDefault(id);
	}
	public WaitForSeconds WaitForSeconds(float seconds)
	{
		return new WaitForSeconds(seconds);
	}
}

public class MatchManager : MonoBehaviour
{
	public static MatchManager Instance;
	public Hero[] TeamHero = new Hero[4];
	public NPC[] TeamNPC = new NPC[4];
	public bool CombatFinished;
	private List<string>[] NPCDeck = { new List<string>(), new List<string>(), new List<string>(), new List<string>() };
	private List<string>[] NPCDeckDiscard = { new List<string>(), new List<string>(), new List<string>(), new List<string>() };
	private List<string>[] NPCHand = new List<string>[4];
	private void Awake()
	{
		Instance = this;
	}
	public NPC[] GetTeamNPC()
	{
		return TeamNPC;
	}
	public bool AnyHeroAlive()
	{
		return TeamHero.Any(h => h != null && h.Alive);
	}
	public int GetNPCAvailablePosition()
	{
		return System.Array.FindIndex(TeamNPC, n => n == null || !n.Alive);
	}
	public int CountNPCDeck(int npcIndex)
	{
		return NPCDeck[npcIndex].Count;
	}
	// The NPC's slot is freed; when no NPC is left, the fight is won.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void KillNPC(NPC _npc)
	{
		_npc.Alive = false;
		TeamNPC[System.Array.IndexOf(TeamNPC, _npc)] = null;
		if (TeamNPC.All(n => n == null))
			FinishCombat();
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void FinishCombat()
	{
		CombatFinished = true;
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void ResignCombatActionExecute()
	{
		FinishCombat();
	}
	// A new NPC from the data in the given slot or, with -1, the first free one.
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void CreateNPC(NPCData _npcData, string effectTarget = "", int _position = -1, bool generateFromReload = false, string internalId = "", CardData _cardActive = null)
	{
		int position = _position == -1 ? GetNPCAvailablePosition() : _position;
		if (position == -1)
			return;
		TeamNPC[position] = new NPC { Id = _npcData.Id + "_" + position };
	}
	// The game's own draw; the plug-in replaces it whole.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void GetCardFromDeckToHandNPC(int npcIndex)
	{
	}
}

public class MapManager : MonoBehaviour
{
	public static MapManager Instance;
	public Transform worldTransform;
	public List<GameObject> mapList = new List<GameObject>();
	private void Awake()
	{
		Instance = this;
	}
}

public class CardVertical
{
	public CardData cardData;
	public bool lockShown;
	public void ShowLock(bool _state, bool _hideLock)
	{
		lockShown = _state;
	}
}

public class CardCraftManager
{
	public int heroIndex;
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CheckForCorruptableCards(CardVertical _cardVertical)
	{
	}
}

namespace Obeliskial_Essentials
{
	public class PrestigeDeck
	{
		public List<string> Traits = new List<string>();
		public List<string> Cards = new List<string>();
	}
}

namespace Photon.Pun
{
	internal class PhotonNamespace
	{
	}
}
