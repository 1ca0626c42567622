/*
 * Adds six extra character skins to the game at load time, using meshes, materials and icons read
 * from an asset bundle embedded in the plugin assembly. Start loads the bundle into a static
 * field, hooks language loading so the skins' name tokens resolve, and moves the bundle materials
 * onto a shader loaded through Addressables. It defers skin creation until the body catalog is
 * available. Each skin method looks up a body prefab, builds a SkinDef from bundle assets and
 * fixed renderer indices, then appends it both to the model's ModelSkinController and to the
 * catalog's skin table. While those methods run, SkinDef.Awake is hooked to an empty handler, and
 * TryCatchThrow tags any failing field assignment so the log names the field.
 */
using BepInEx;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace IxvaVan {
	/// <summary>
	/// BepInEx reads the three constants below from this attribute. The class is a Unity
	/// MonoBehaviour, so Unity drives Start.
	/// </summary>
	[BepInPlugin(MODGUID, MODNAME, MODVERSION)]
	public class IxvaVanPlugin : BaseUnityPlugin {
		/// <summary>
		/// Identifier passed to BepInPlugin, which BepInEx uses to tell loaded plugins apart.
		/// </summary>
		const string MODGUID = "com.Evrovik.IxvaVan";
		const string MODNAME = "Evrovik'sROR2Skins";
		const string MODVERSION = "1.0.1";
		/// <summary>
		/// Set in Start. Every log call in the skin methods goes through it, so it must be assigned
		/// before BodyCatalogInit can run.
		/// </summary>
		internal static IxvaVanPlugin Instance { get; private set; }
		/// <summary>
		/// Null-conditional, so it is null until Start stores Instance; the LogWarning calls below
		/// would throw a NullReferenceException in that state.
		/// </summary>
		internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;
		/// <summary>
		/// Shared by every loader below. It is filled once in Start and read by ReplaceShaders and
		/// by each skin method, so those must run after the bundle has been loaded.
		/// </summary>
		static AssetBundle assetBundle;
		/// <summary>
		/// Order matters: Instance is set first for logging, then the bundle is loaded, because
		/// both the shader swap and the later skin callbacks read assetBundle.
		/// </summary>
		private void Start() {
			Instance = this;
			//Load Assets
			using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(IxvaVan)}.foofixvavan")) {
				// Loads synchronously, so assets can be read from the bundle straight after this
				// line.
				assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
			}
			//Init
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
			// Installs a MonoMod hook on Language.LoadStrings, found by name through reflection.
			// The cast picks the hook delegate shape whose first parameter is the original method.
			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);
			// Runs synchronously inside Start and blocks on an Addressables load. The skin methods
			// later load materials by the same paths listed here.
			ReplaceShaders();
		}
		/// <summary>
		/// Collects each material whose shader was replaced and keeps a static reference to each
		/// one.
		/// </summary>
		static readonly List<Material> materialsWithRoRShader = new List<Material>();
		/// <summary>
		/// Every material path used in the Renderer Infos blocks below appears in this list, so a
		/// new skin material has to be added here to receive the game shader.
		/// </summary>
		static void ReplaceShaders() {
			// Addressable key of the game's standard shader. All six materials receive this one
			// shader.
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
				"Assets/Clove/Skin/clovetress_tex.mat",
				"Assets/Capra/caprammando.mat",
				"Assets/Snowflake/snowflaketex.mat",
				"Assets/Smiley_MULT/smileymat.mat",
				"Assets/Ulysses/UlysMat.mat",
				"Assets/Kaboom/kaboom.mat");
		}
		/// <summary>
		/// Because of params, callers can pass any number of material paths. With none, only the
		/// shader is loaded.
		/// </summary>
		static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths) {
			// WaitForCompletion blocks the calling thread until the Addressables load finishes,
			// turning the asynchronous handle into a direct result.
			Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
			foreach (string materialPath in materialPaths) {
				// LoadAsset returns null for a path that is not in the bundle. The next line would
				// then throw NullReferenceException, ending the loop, skipping the later paths,
				// and letting the exception leave Start.
				Material material = assetBundle.LoadAsset<Material>(materialPath);
				material.shader = shader;
				materialsWithRoRShader.Add(material);
			}
		}
		/// <summary>
		/// Hook body. orig loads the language's normal strings first, so these assignments come
		/// after that load and are not replaced by it. Each token matches a nameToken set in a skin
		/// method below, and the same English name is set whatever the language.
		/// </summary>
		static void LanguageLoadStrings(Action<Language> orig, Language self) {
			orig(self);
			self.SetStringByToken("EVROVIK_SKIN_CLOVE_HUNTRESS_NAME", "Clove");
			self.SetStringByToken("EVROVIK_SKIN_CAPRA_COMMANDO_NAME", "Capra");
			self.SetStringByToken("EVROVIK_SKIN_CAPTAIN_SNOWFLAKE_NAME", "Snowflake");
			self.SetStringByToken("EVROVIK_SKIN_SMILEY_MULT_NAME", "Smiley");
			self.SetStringByToken("EVROVIK_SKIN_ULYSSES_MERC_NAME", "Ulysses");
			self.SetStringByToken("EVROVIK_SKIN_KABOOM_ARTIFICER_NAME", "Kaboom");
		}
		/// <summary>
		/// Stands in for SkinDef.Awake while the hook is installed. It never calls orig, so the
		/// game's Awake body is skipped for any SkinDef that awakens during that window.
		/// </summary>
		static void Nothing(Action<SkinDef> orig, SkinDef self) {
		}
		/// <summary>
		/// Runs from the body catalog availability callback, when prefabs can be resolved through
		/// BodyCatalog.
		/// </summary>
		static void BodyCatalogInit() {
			// Awake is non-public, so it is found with the NonPublic and Instance binding flags.
			MethodInfo awake = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
			// ScriptableObject.CreateInstance runs Awake on the new object. With this hook in
			// place, each SkinDef created by the calls below skips Awake and gets its fields
			// assigned afterwards.
			HookEndpointManager.Add(awake, (Action<Action<SkinDef>, SkinDef>)Nothing);
			// Each Add method catches its own exceptions. A failing skin therefore lets the rest
			// run, and the hook removal below still happens.
			AddHuntressBodyClove_HuntressSkin();
			AddCommandoBodyCapra_CommandoSkin();
			AddCaptainBodyCaptain_SnowflakeSkin();
			AddToolbotBodySmiley_MulTSkin();
			AddMercBodyUlysses_MercSkin();
			AddMageBodyKaboom_ArtificerSkin();
			// Removal passes a new delegate for the same static method. Delegates compare equal by
			// method and target, so this matches the one added above, and SkinDefs created later
			// get their normal Awake.
			HookEndpointManager.Remove(awake, (Action<Action<SkinDef>, SkinDef>)Nothing);
		}
		/// <summary>
		/// Builds the first skin. The five methods after it follow the same steps and differ only
		/// in body name, assets, base skin index and renderer indices.
		/// </summary>
		static void AddHuntressBodyClove_HuntressSkin() {
			//Defines
			string forBody = "HuntressBody";
			// Used as the SkinDef name and in every log message.
			string skinName = "Clove_Huntress";
			// Exceptions not handled inside reach the catches at the end, which log them.
			// Appending is the last step, so any earlier failure leaves the controller's skin list
			// unchanged.
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				// Unity's overloaded bool test treats missing and destroyed objects as false. In
				// that case the method logs and returns without changing anything.
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				// If the locator has no modelTransform, this dereference throws, and the generic
				// catch below reports it.
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Passing true includes inactive children. The array follows hierarchy order,
				// which the fixed indices below rely on, so a change to the model hierarchy shifts
				// which renderer each index picks.
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				// CreateInstance triggers the hooked Awake here, so nothing in Awake initializes
				// this SkinDef.
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				// Each field assignment is wrapped so that a failure is rethrown as a
				// FieldException carrying the label, such as "Icon", which the first catch prints.
				TryCatchThrow("Icon", delegate () {
					// A missing sprite makes LoadAsset return null without throwing, so the skin
					// would just have no icon.
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Clove_HuntressIcon.png");
				});
				skin.name = skinName;
				// Must match the token set in LanguageLoadStrings for the display name to resolve.
				skin.nameToken = "EVROVIK_SKIN_CLOVE_HUNTRESS_NAME";
				// Root of the model that the renderer and mesh entries below belong to.
				skin.rootObject = characterModel;
				TryCatchThrow("Base Skins", delegate () {
					// The existing skin at index 0 serves as the base. If the controller had no
					// skins, this throws IndexOutOfRangeException, reported as "Base Skins".
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[0]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					// FirstOrDefault yields null when no unlockable has this cached name, leaving
					// unlockableDef null without an error. If there are duplicates, the first
					// match wins.
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Clove");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					// Array.Empty returns a shared zero-length array, so no new array is allocated
					// for each skin.
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// Two entries apply the same bundle material to renderers 10 and 11. With 11
					// renderers (indices 0 to 10), renderers[11] throws IndexOutOfRangeException,
					// labelled "Renderer Infos".
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    // Loaded by the same path that ReplaceShaders gave the game shader.
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Clove/Skin/clovetress_tex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[10]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Clove/Skin/clovetress_tex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[11]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					// Pairs each bundle mesh with a renderer index: Scarf.mesh goes to renderer 11
					// and Legs.mesh to 10, the same two renderers given the material above.
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    // The path string must match the asset's name inside the bundle for
 	 	 	  		    // LoadAsset to find it. Otherwise the entry gets a null mesh without
 	 	 	  		    // throwing.
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\Scarf.mesh"),
  	 	 	  		    renderer = renderers[11]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\Legs.mesh"),
  	 	 	  		    renderer = renderers[10]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					// Empty, so this skin declares no minion skin replacements.
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					// Empty, so this skin declares no projectile ghost replacements.
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				// Length - 1 is the slot just added, so the new skin goes last and the indices of
				// existing skins stay the same.
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Array.Resize made a new array, so any other reference to the old one is not
				// updated. The catalog's entry for this body is pointed at the new array to
				// include the added skin.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				// Handles failures from TryCatchThrow. The message is the field label, and the
				// inner exception holds the real error.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Same steps as the first skin, with one renderer entry: renderer 6 gets both the material
		/// and Head.mesh, so the model needs at least 7 renderers.
		/// </summary>
		static void AddCommandoBodyCapra_CommandoSkin() {
			//Defines
			string forBody = "CommandoBody";
			string skinName = "Capra_Commando";
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Indices into this array must agree with the model's hierarchy order, as in the
				// first skin.
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", delegate () {
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Capra_CommandoIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "EVROVIK_SKIN_CAPRA_COMMANDO_NAME";
				skin.rootObject = characterModel;
				// Uses the default skin at index 0 as the base.
				TryCatchThrow("Base Skins", delegate () {
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[0]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					// A null result, when no unlockable has this name, is accepted silently.
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Capra");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// Only renderer 6 is listed; every other renderer keeps what the base skin
					// gives it.
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Capra/caprammando.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[6]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					// Head.mesh replaces the mesh on the same renderer 6 that gets the material
					// above.
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\Head.mesh"),
  	 	 	  		    renderer = renderers[6]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Keeps the catalog's entry for this body on the resized array, as in the first
				// skin.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Same steps as the first skin, but with six renderer entries and seven mesh entries
		/// spread over renderers 0 to 6, so the model needs at least 7 renderers.
		/// </summary>
		static void AddCaptainBodyCaptain_SnowflakeSkin() {
			//Defines
			string forBody = "CaptainBody";
			string skinName = "Captain_Snowflake";
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Indices 0 to 6 are used below, so fewer than 7 renderers fails at the first
				// out-of-range index.
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", delegate () {
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Captain_SnowflakeIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "EVROVIK_SKIN_CAPTAIN_SNOWFLAKE_NAME";
				skin.rootObject = characterModel;
				// Uses the default skin at index 0 as the base.
				TryCatchThrow("Base Skins", delegate () {
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[0]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Snowflake");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// All entries use one material. Only the entry for renderer 3 sets
					// ShadowCastingMode.Off; the others cast shadows.
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[0]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[6]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[5]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[4]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.Off, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[3]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Snowflake/snowflaketex.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[0]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					// Renderers 6, 5 and 4 get meshes from the bundle, while the entries for
					// renderers 3, 2, 1 and 0 carry a null mesh.
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\z_Body.mesh"),
  	 	 	  		    renderer = renderers[6]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\z_Head.mesh"),
  	 	 	  		    renderer = renderers[5]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\z_Rifle.mesh"),
  	 	 	  		    renderer = renderers[4]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = null,
  	 	 	  		    renderer = renderers[3]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = null,
  	 	 	  		    renderer = renderers[2]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = null,
  	 	 	  		    renderer = renderers[1]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = null,
  	 	 	  		    renderer = renderers[0]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Catalog update for this body, done only after every field above was set without
				// error.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Same steps as the first skin, with one entry on renderer 5, so the model needs at least
		/// 6 renderers.
		/// </summary>
		static void AddToolbotBodySmiley_MulTSkin() {
			//Defines
			string forBody = "ToolbotBody";
			string skinName = "Smiley_MulT";
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", delegate () {
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Smiley_MulTIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "EVROVIK_SKIN_SMILEY_MULT_NAME";
				skin.rootObject = characterModel;
				TryCatchThrow("Base Skins", delegate () {
					// Takes the second existing skin, index 1, as the base. A controller with only
					// one skin throws here, reported as "Base Skins".
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[1]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Smiley");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// Renderer 5 gets both the material and the mesh below.
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Smiley_MULT/smileymat.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[5]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    // Mesh for renderer 5, loaded by its name inside the bundle.
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\smiley_body.000.mesh"),
  	 	 	  		    renderer = renderers[5]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Catalog entry for this body now points at the array that includes the new skin.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Same steps as the first skin, with entries on renderers 3 and 4, so the model needs at
		/// least 5 renderers.
		/// </summary>
		static void AddMercBodyUlysses_MercSkin() {
			//Defines
			string forBody = "MercBody";
			string skinName = "Ulysses_Merc";
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", delegate () {
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Ulysses_MercIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "EVROVIK_SKIN_ULYSSES_MERC_NAME";
				skin.rootObject = characterModel;
				TryCatchThrow("Base Skins", delegate () {
					// Base is the skin at index 1, so the controller must already hold two or more
					// skins.
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[1]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Ulysses");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// Both entries share one material: renderer 3 takes the body and renderer 4
					// the weapon, matching the mesh entries below.
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Ulysses/UlysMat.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[3]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Ulysses/UlysMat.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[4]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					// Ulysses.mesh goes on renderer 3 and UlyssesWeapon.mesh on renderer 4.
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\Ulysses.mesh"),
  	 	 	  		    renderer = renderers[3]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\UlyssesWeapon.mesh"),
  	 	 	  		    renderer = renderers[4]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Updates the catalog's skin entry for this body, as in the first skin.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Same steps as the first skin, with entries on renderers 7 and 6, so the model needs at
		/// least 8 renderers.
		/// </summary>
		static void AddMageBodyKaboom_ArtificerSkin() {
			//Defines
			string forBody = "MageBody";
			string skinName = "Kaboom_Artificer";
			try {
				//Body
				GameObject prefab = BodyCatalog.FindBodyPrefab(forBody);
				if (!prefab) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{forBody}\" doesn't exist");
					return;
				}
				//ModelLocator
				ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
				if (!modelLocator) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelLocator\" component");
					return;
				}
				GameObject characterModel = modelLocator.modelTransform.gameObject;
				//ModelSkinController
				ModelSkinController skinController = characterModel ? characterModel.GetComponent<ModelSkinController>() : null;
				if (!skinController) {
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				Renderer[] renderers = characterModel.GetComponentsInChildren<Renderer>(true);
				SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
				TryCatchThrow("Icon", delegate () {
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\IxvaVan\\Icons\\Kaboom_ArtificerIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "EVROVIK_SKIN_KABOOM_ARTIFICER_NAME";
				skin.rootObject = characterModel;
				TryCatchThrow("Base Skins", delegate () {
					// Base is the skin at index 1, so the controller must already hold two or more
					// skins.
					skin.baseSkins = new SkinDef[] {
 	 				    skinController.skins[1]
				};
				});
				TryCatchThrow("Unlockable Name", delegate () {
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((UnlockableDef def) => def.cachedName == "Kaboom");
				});
				TryCatchThrow("Game Object Activations", delegate () {
					skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate () {
					// Both renderers 7 and 6 receive the same material, and the mesh entries below
					// cover the same two renderers.
					skin.rendererInfos = new CharacterModel.RendererInfo[] {
						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Kaboom/kaboom.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[7]
 	 	 	 	 	},

						new CharacterModel.RendererInfo
 	 	 		    {
 	 	 	 		    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Kaboom/kaboom.mat"),
  	 	 	  		    defaultShadowCastingMode = ShadowCastingMode.On, ignoreOverlays = false,
  	 	 	 		    renderer = renderers[6]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Mesh Replacements", delegate () {
					// KaboomCloth.mesh goes on renderer 6 and Kaboom.mesh on renderer 7.
					skin.meshReplacements = new SkinDef.MeshReplacement[] {
						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\KaboomCloth.mesh"),
  	 	 	  		    renderer = renderers[6]
 	 	 	 	 	},

						new SkinDef.MeshReplacement
 	 	 	 	 	{
 	 	 	  		    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\IxvaVan\\Meshes\\Kaboom.mesh"),
  	 	 	  		    renderer = renderers[7]
 	 	 	 	 	},
				};
				});
				TryCatchThrow("Minion Skin Replacements", delegate () {
					skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate () {
					skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				//Add Skin
				Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				skinController.skins[skinController.skins.Length - 1] = skin;
				// Final step for this body: the catalog entry takes the resized skin array.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
			} catch (FieldException error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogWarning($"Field causing issue: {error.Message}");
				InstanceLogger.LogError(error.InnerException);
			} catch (Exception error) {
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{forBody}\"");
				InstanceLogger.LogError(error);
			}
		}
		/// <summary>
		/// Nested exception type that carries the field label as its Message and the original error
		/// as its InnerException. Only TryCatchThrow creates it.
		/// </summary>
		class FieldException : Exception {
			public FieldException(string message, Exception innerException) : base(message, innerException) { }
		}
		/// <summary>
		/// A null action does nothing because of the ?. call. Any exception becomes a
		/// FieldException, which the skin methods catch ahead of the general Exception catch, as C#
		/// requires the more specific type to come first.
		/// </summary>
		static void TryCatchThrow(string message, Action action) {
			try {
				action?.Invoke();
			} catch (Exception ex) {
				// The new exception's stack trace starts here, while the original error and its
				// stack stay on InnerException.
				throw new FieldException(message, ex);
			}
		}
	}
}
