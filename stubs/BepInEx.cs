// Stand-in for the BepInEx mod loader, which no package registry serves: the plug-in attribute,
// the plug-in base class with its logger, and the string helper that Patches.cs calls.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public readonly string Name;
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.Name = Name;
		}
	}
	public class BaseUnityPlugin : MonoBehaviour
	{
		protected BepInEx.Logging.ManualLogSource Logger { get; }
		protected BaseUnityPlugin()
		{
			Logger = new BepInEx.Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}
	}
	public static class StringExtensions
	{
		public static bool IsNullOrWhiteSpace(this string self)
		{
			return string.IsNullOrWhiteSpace(self);
		}
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string SourceName;
		public ManualLogSource(string sourceName)
		{
			SourceName = sourceName;
		}
		public void LogDebug(object data)
		{
			Log("Debug", data);
		}
		public void LogInfo(object data)
		{
			Log("Info", data);
		}
		private void Log(string level, object data)
		{
			Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
		}
	}
}
