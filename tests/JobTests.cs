// The jobs of ../shared/JOBS.md, through the plug-in as the example's host starts it, then the error paths that they rest on.
// The plug-in and the game keep static state: the tests run one at a time, and each leaves no hook or available catalog behind.
using IxvaVan.Example;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace IxvaVan.Tests {
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so every test runs with
	/// console output, where the stub logger writes, captured in log.
	/// </summary>
	public class JobTests : IDisposable {
		readonly TextWriter console = Console.Out;
		readonly StringWriter log = new StringWriter();
		public JobTests() {
			Console.SetOut(log);
		}
		public void Dispose() {
			Console.SetOut(console);
			// The stub HookEndpointManager finds a hook by delegate equality, and a new delegate
			// of the same type over the same static method compares equal, so this removes the
			// plug-in's LoadStrings hook.
			MethodInfo languageLoadStrings = typeof(IxvaVanPlugin).GetMethod("LanguageLoadStrings", BindingFlags.NonPublic | BindingFlags.Static);
			HookEndpointManager.Remove(typeof(Language).GetMethod("LoadStrings"), Delegate.CreateDelegate(typeof(Action<Action<Language>, Language>), languageLoadStrings));
			// Resetting the struct drops both its flag and its queued callbacks, so a callback
			// left by this test's Start cannot run when the next test fills the catalog.
			BodyCatalog.availability = default;
			ContentManager.unlockableDefs = Array.Empty<UnlockableDef>();
		}
		static SkinDef[] SkinsOf(GameObject body) {
			return body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins;
		}
		[Fact]
		public void StartWaitsForTheBodyCatalogAndGivesTheMaterialsTheHostsShader() {
			GameObject[] bodies = Host.BuildBodies();
			Host.Start();
			// The catalog is not available yet, so no skin may have a name token, since the host's
			// default skins never set one.
			Assert.All(bodies, body => Assert.DoesNotContain(SkinsOf(body), skin => skin.nameToken != null));
			BodyCatalog.SetBodyPrefabs(bodies);
			// Each body's last skin is the added one, and across all six bodies their materials
			// come to six distinct ones, each on the shader that Host.Start registered.
			Material[] materials = bodies.SelectMany(body => SkinsOf(body).Last().rendererInfos).Select(info => info.defaultMaterial).Distinct().ToArray();
			Assert.Equal(6, materials.Length);
			Assert.All(materials, material => Assert.Same(Host.shader, material.shader));
		}
		[Fact]
		public void LoadingALanguagesStringsNamesTheSkins() {
			Host.Start();
			Language language = new Language();
			// The stub LoadStrings clears all strings, so each name must be set by the hook after
			// the original runs; a missing one reads back as its token.
			language.SetStringByToken("EVROVIK_SKIN_CLOVE_HUNTRESS_NAME", "stale");
			language.LoadStrings();
			string[] tokens = { "EVROVIK_SKIN_CLOVE_HUNTRESS_NAME", "EVROVIK_SKIN_CAPRA_COMMANDO_NAME", "EVROVIK_SKIN_CAPTAIN_SNOWFLAKE_NAME", "EVROVIK_SKIN_SMILEY_MULT_NAME", "EVROVIK_SKIN_ULYSSES_MERC_NAME", "EVROVIK_SKIN_KABOOM_ARTIFICER_NAME" };
			Assert.Equal(new[] { "Clove", "Capra", "Snowflake", "Smiley", "Ulysses", "Kaboom" }, tokens.Select(language.GetLocalizedStringByToken));
		}
		[Fact]
		public void EachBodyGetsItsSkinOnTheRenderersThatTheCodeNames() {
			UnlockableDef clove = ScriptableObject.CreateInstance<UnlockableDef>();
			clove.cachedName = "Clove";
			ContentManager.unlockableDefs = new[] { clove };
			Host.Start();
			GameObject[] bodies = Host.BuildBodies();
			BodyCatalog.SetBodyPrefabs(bodies);
			string[] added = bodies.Select(body => {
				SkinDef[] skins = SkinsOf(body);
				SkinDef skin = skins.Last();
				// BodyCatalog.skins was read before the catalog became available, so the grown
				// array can be this same instance only if it was also written back into the
				// catalog.
				Assert.Same(skins, BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)]);
				Assert.EndsWith(skin.name + "Icon.png", skin.icon.name);
				Assert.Same(body.GetComponent<ModelLocator>().modelTransform.gameObject, skin.rootObject);
				Assert.Empty(skin.gameObjectActivations);
				Assert.Empty(skin.minionSkinReplacements);
				Assert.Empty(skin.projectileGhostReplacements);
				// The model has no renderer of its own, so in the stub's depth-first order index n
				// is its nth child: Huntress's infos 10,11 are the last two of its 12.
				Renderer[] renderers = skin.rootObject.GetComponentsInChildren<Renderer>(true);
				string rendererInfos = string.Join(",", skin.rendererInfos.Select(info => Array.IndexOf(renderers, info.renderer) + (info.defaultShadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off ? " unshadowed" : "")));
				// Mesh names are bundle paths, cut after the last backslash; a null mesh leaves
				// just the index and a space, as in Captain's tail.
				string meshReplacements = string.Join(",", skin.meshReplacements.Select(replacement => $"{Array.IndexOf(renderers, replacement.renderer)} {replacement.mesh?.name.Split('\\').Last()}"));
				// Single demands exactly one base skin; index 1 is the second default skin of a
				// body built with two.
				return $"{skin.name} {skin.nameToken} base {Array.IndexOf(skins, skin.baseSkins.Single())} unlockable {skin.unlockableDef?.cachedName} infos {rendererInfos} meshes {meshReplacements}";
			}).ToArray();
			Assert.Equal(new[] {
				"Clove_Huntress EVROVIK_SKIN_CLOVE_HUNTRESS_NAME base 0 unlockable Clove infos 10,11 meshes 11 Scarf.mesh,10 Legs.mesh",
				"Capra_Commando EVROVIK_SKIN_CAPRA_COMMANDO_NAME base 0 unlockable  infos 6 meshes 6 Head.mesh",
				"Captain_Snowflake EVROVIK_SKIN_CAPTAIN_SNOWFLAKE_NAME base 0 unlockable  infos 0,6,5,4,3 unshadowed,0 meshes 6 z_Body.mesh,5 z_Head.mesh,4 z_Rifle.mesh,3 ,2 ,1 ,0 ",
				"Smiley_MulT EVROVIK_SKIN_SMILEY_MULT_NAME base 1 unlockable  infos 5 meshes 5 smiley_body.000.mesh",
				"Ulysses_Merc EVROVIK_SKIN_ULYSSES_MERC_NAME base 1 unlockable  infos 3,4 meshes 3 Ulysses.mesh,4 UlyssesWeapon.mesh",
				"Kaboom_Artificer EVROVIK_SKIN_KABOOM_ARTIFICER_NAME base 1 unlockable  infos 7,6 meshes 6 KaboomCloth.mesh,7 Kaboom.mesh"
			}, added);
			//SkinDef.Awake was held off while the skins were made, and bakes again afterwards
			Assert.Throws<ArgumentNullException>(() => ScriptableObject.CreateInstance<SkinDef>());
			Assert.Empty(log.ToString());
		}
		[Fact]
		public void ABrokenBodyIsSkippedWithAWarningAndTheOthersStillGetTheirSkins() {
			Host.Start();
			// The broken cases are no HuntressBody at all, a CommandoBody without ModelLocator, a
			// model without ModelSkinController, a ToolbotBody one renderer short and a MercBody
			// with no default skin to base on.
			GameObject withoutModelSkinController = new GameObject("CaptainBody");
			withoutModelSkinController.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlCaptain").transform;
			GameObject tooFewRenderers = Host.BuildBody("ToolbotBody", 5, 2);
			GameObject withoutDefaultSkins = Host.BuildBody("MercBody", 5, 0);
			GameObject mage = Host.BuildBody("MageBody", 8, 2);
			BodyCatalog.SetBodyPrefabs(new[] { new GameObject("CommandoBody"), withoutModelSkinController, tooFewRenderers, withoutDefaultSkins, mage });
			// Normalizing the platform's newline lets the expected messages end in \n on every
			// platform.
			string output = log.ToString().ReplaceLineEndings("\n");
			Assert.Contains("[Warning:Evrovik'sROR2Skins] Failed to add \"Clove_Huntress\" skin because \"HuntressBody\" doesn't exist\n", output);
			Assert.Contains("[Warning:Evrovik'sROR2Skins] Failed to add \"Capra_Commando\" skin to \"CommandoBody\" because it doesn't have \"ModelLocator\" component\n", output);
			Assert.Contains("[Warning:Evrovik'sROR2Skins] Failed to add \"Captain_Snowflake\" skin to \"CaptainBody\" because it doesn't have \"ModelSkinController\" component\n", output);
			Assert.Contains("Failed to add \"Smiley_MulT\" skin to \"ToolbotBody\"\n[Warning:Evrovik'sROR2Skins] Field causing issue: Renderer Infos\n[Error:Evrovik'sROR2Skins] System.IndexOutOfRangeException", output);
			Assert.Contains("Failed to add \"Ulysses_Merc\" skin to \"MercBody\"\n[Warning:Evrovik'sROR2Skins] Field causing issue: Base Skins\n[Error:Evrovik'sROR2Skins] System.IndexOutOfRangeException", output);
			// A failed skin leaves the body's skins as they were.
			Assert.Equal(2, SkinsOf(tooFewRenderers).Length);
			Assert.Empty(SkinsOf(withoutDefaultSkins));
			Assert.Equal("Kaboom_Artificer", SkinsOf(mage).Last().name);
		}
	}
}
