// Stand-in for the game, Risk of Rain 2 (RoR2): a plain stand-in with no game content in it, and only the members that the plug-in, the example and the tests call.
// The bodies, their default skins, the unlockables and the language come from the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2 {
	public struct ResourceAvailability {
		bool available;
		event Action onAvailable;
		public void CallWhenAvailable(Action callback) {
			if (available) {
				callback();
			} else {
				onAvailable += callback;
			}
		}
		public void MakeAvailable() {
			if (available) {
				return;
			}
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}
	public enum BodyIndex {
	}
	public static class BodyCatalog {
		public static ResourceAvailability availability;
		public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
		static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
		//The host's part: the game gives the catalog its bodies, which makes it available
		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) {
			bodyPrefabs = newBodyPrefabs;
			skins = bodyPrefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
			availability.MakeAvailable();
		}
		public static GameObject FindBodyPrefab(string bodyName) {
			return bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);
		}
		public static BodyIndex FindBodyIndex(GameObject bodyPrefab) {
			return (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
		}
	}
	public class ModelLocator : MonoBehaviour {
		public Transform modelTransform;
	}
	public class ModelSkinController : MonoBehaviour {
		public SkinDef[] skins;
	}
	public class CharacterModel : MonoBehaviour {
		public struct RendererInfo {
			public Renderer renderer;
			public Material defaultMaterial;
			public ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
		}
	}
	public class UnlockableDef : ScriptableObject {
		public string cachedName;
	}
	public class SkinDef : ScriptableObject {
		public SkinDef[] baseSkins;
		public Sprite icon;
		public string nameToken;
		public UnlockableDef unlockableDef;
		public GameObject rootObject;
		public CharacterModel.RendererInfo[] rendererInfos;
		public GameObjectActivation[] gameObjectActivations;
		public MeshReplacement[] meshReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;
		Renderer[] bakedRenderers;
		//The game bakes a skin as it is made: it reads the skin's fields, so it fails on one whose fields are not set yet
		void Awake() {
			bakedRenderers = rendererInfos.Select(info => info.renderer).Concat(meshReplacements.Select(replacement => replacement.renderer)).ToArray();
		}
		public struct GameObjectActivation {
		}
		public struct MeshReplacement {
			public Renderer renderer;
			public Mesh mesh;
		}
		public struct MinionSkinReplacement {
		}
		public struct ProjectileGhostReplacement {
		}
	}
	public class Language {
		readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();
		//The game reads the language's strings from its files here; the stand-in has none, so the language starts afresh
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings() {
			stringsByToken.Clear();
		}
		public void SetStringByToken(string token, string localizedString) {
			stringsByToken[token] = localizedString;
		}
		public string GetLocalizedStringByToken(string token) {
			return stringsByToken.TryGetValue(token, out string localizedString) ? localizedString : token;
		}
	}
}

namespace RoR2.ContentManagement {
	public static class ContentManager {
		public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
	}
}
