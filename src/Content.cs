using HarmonyLib;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace Obeliskial_Content
{
	/// <summary>
	/// The plug-in that the mod loader creates. Its tables hold the content that the patches
	/// read; whoever loads the content registers it into them.
	/// </summary>
	[BepInPlugin(GUID, "Obeliskial Content", "1.0.0")]
	public class Content : BaseUnityPlugin
	{
		public const string GUID = "obeliskial.content";
		internal static ManualLogSource Log;
		public static Dictionary<string, CardData> medsExtendedEnchantments = new Dictionary<string, CardData>();
		public static bool medsDoNotLetCombatFinish = false;
		public static string medsAwaitingKill = "";
		public static Dictionary<string, Obeliskial_Essentials.PrestigeDeck> medsPrestigeDecks = new Dictionary<string, Obeliskial_Essentials.PrestigeDeck>();
		// Keyed by the zone's lower-cased name.
		public static Dictionary<string, CustomZone> medsCustomZones = new Dictionary<string, CustomZone>();
		public static Dictionary<string, GameObject> medsCustomZoneGOs = new Dictionary<string, GameObject>();
		public static Dictionary<string, Sprite> medsSprites = new Dictionary<string, Sprite>();
		private void Awake()
		{
			Log = Logger;
			new Harmony(GUID).PatchAll();
			Log.LogInfo("Obeliskial Content loaded: patches applied.");
		}
		internal static void LogDebug(string msg)
		{
			Log.LogDebug(msg);
		}
	}

	/// <summary>A custom zone's background images and the requirements that switch them.</summary>
	public class CustomZone
	{
		public string BackgroundImg;
		public string BackgroundImg2;
		public string BackgroundImg2Req;
		public string BackgroundImg3;
		public string BackgroundImg3Req;
	}

	public static class DataTextConvert
	{
		/// <summary>The sprite registered under the name, or null where there is none.</summary>
		public static Sprite GetSprite(string name, string type)
		{
			return Content.medsSprites.GetValueOrDefault(name);
		}
	}

	// PatchAll applies the method attributes of Patches.cs only in a class that carries one too.
	[HarmonyPatch]
	partial class Patches
	{
	}
}
