// Starts the plug-in as the game would, then prints each body's skins.
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxvaVan.Example {
	static class Program {
		static void Main() {
			Host.Start();
			BodyCatalog.SetBodyPrefabs(Host.BuildBodies());
			Language english = new Language();
			english.LoadStrings();
			// Only the body name in each survivor tuple is used.
			foreach ((string body, _, _) in Host.survivors) {
				Console.WriteLine(body);
				// Resolves the name to its prefab, then to its index, to select that body's skins.
				foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(BodyCatalog.FindBodyPrefab(body))]) {
					// A null name token is looked up as an empty string, and missing base skins
					// print "none".
					Console.WriteLine($"\t{skin.name}: \"{english.GetLocalizedStringByToken(skin.nameToken ?? "")}\", icon {Name(skin.icon)}, base skin {Name(skin.baseSkins?.FirstOrDefault())}, unlockable {Name(skin.unlockableDef)}");
					foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? Array.Empty<CharacterModel.RendererInfo>()) {
						Console.WriteLine($"\t\trenderer {Name(info.renderer)}: material {Name(info.defaultMaterial)}, shader {Name(info.defaultMaterial?.shader)}, shadows {info.defaultShadowCastingMode}");
					}
					foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? Array.Empty<SkinDef.MeshReplacement>()) {
						Console.WriteLine($"\t\tmesh replacement {Name(replacement.renderer)}: mesh {Name(replacement.mesh)}");
					}
				}
			}
		}
		static string Name(Object obj) {
			// Unity's implicit bool test counts destroyed objects as well as null ones as false,
			// so both print "none".
			return obj ? obj.name : "none";
		}
	}
}
