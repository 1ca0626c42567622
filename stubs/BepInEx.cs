// Stand-in for BepInEx: the plug-in attribute, the plug-in's base class and its log, with only the members that the plug-in, the example and the tests call.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		public string Name { get; }
		/// <summary>
		/// Drops guid and version; BepInEx keeps both.
		/// </summary>
		public BepInPlugin(string guid, string name, string version) {
			Name = name;
		}
	}
	public abstract class BaseUnityPlugin : MonoBehaviour {
		protected ManualLogSource Logger { get; }
		protected BaseUnityPlugin() {
			Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
		}
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		public string SourceName { get; }
		public ManualLogSource(string sourceName) {
			SourceName = sourceName;
		}
		public void LogWarning(object data) {
			Log("Warning", data);
		}
		public void LogError(object data) {
			Log("Error", data);
		}
		void Log(string level, object data) {
			Console.WriteLine($"[{level}:{SourceName}] {data}");
		}
	}
}
