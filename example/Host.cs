// The host's part, and no more: what the game, BepInEx and Unity do around the plug-in, on the stand-ins in stubs/.
using BepInEx;
using RoR2;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace IxvaVan.Example {
	public static class Host {
		public static readonly Shader shader = new Shader { name = "HGStandard" };
		//The survivors, each with as many renderers as the plug-in's indices need and its default skins
		public static readonly (string name, int renderers, int defaultSkins)[] survivors = {
			("HuntressBody", 12, 1), ("CommandoBody", 7, 1), ("CaptainBody", 7, 1), ("ToolbotBody", 6, 2), ("MercBody", 5, 2), ("MageBody", 8, 2)
		};
		//The game serves its shader, then BepInEx puts the class marked BepInPlugin on a GameObject, and Unity calls its Start
		public static void Start() {
			// Registered before the plug-in starts, so a load during its Start finds it; the tests
			// expect this very instance on the skins' materials.
			Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", shader);
			// First throws if the assembly has no class marked BepInPlugin.
			Type type = Assembly.Load("IxvaVan").GetTypes().First(candidate => candidate.GetCustomAttribute<BepInPlugin>() != null);
			Component plugin = new GameObject(type.Name).AddComponent(type);
			// Start is private, hence NonPublic; exceptions from it arrive wrapped in
			// TargetInvocationException.
			type.GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
		}
		public static GameObject[] BuildBodies() {
			return survivors.Select(survivor => BuildBody(survivor.name, survivor.renderers, survivor.defaultSkins)).ToArray();
		}
		//A body prefab whose ModelLocator points at its model, which holds the ModelSkinController and a child object a renderer
		public static GameObject BuildBody(string name, int renderers, int defaultSkins) {
			GameObject prefab = new GameObject(name);
			// HuntressBody gives mdlHuntress, the model's name, which also prefixes its skins and
			// renderers.
			GameObject model = new GameObject("mdl" + name.Replace("Body", ""));
			model.transform.SetParent(prefab.transform);
			prefab.AddComponent<ModelLocator>().modelTransform = model.transform;
			//The game loads its default skins from its assets, already baked
			model.AddComponent<ModelSkinController>().skins = Enumerable.Range(0, defaultSkins).Select(index => new SkinDef { name = $"{model.name}Skin{index}" }).ToArray();
			for (int index = 0; index < renderers; index++) {
				GameObject child = new GameObject($"{model.name}Renderer{index}");
				child.transform.SetParent(model.transform);
				child.AddComponent<Renderer>();
			}
			return prefab;
		}
	}
}
