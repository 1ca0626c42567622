// Stand-in for Unity (with Addressables and Rendering): a plain stand-in of the engine, with only the members that the plug-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name { get; set; }
		/// <summary>
		/// True for any non-null reference in this stub, whereas Unity's operator also gives false
		/// for an object that has been destroyed.
		/// </summary>
		public static implicit operator bool(Object obj) {
			return obj != null;
		}
	}
	public class GameObject : Object {
		readonly List<Component> components = new List<Component>();
		public Transform transform { get; }
		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
		}
		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}
		public Component AddComponent(Type componentType) {
			Component component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			return component;
		}
		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}
		//The object itself, then its children depth first
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
	}
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
	}
	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		/// <summary>
		/// Only adds this transform to the new parent's children: unlike Unity, it neither takes it
		/// out of a former parent's list nor records a parent, so reparenting leaves it listed
		/// under both.
		/// </summary>
		public void SetParent(Transform parent) {
			parent.children.Add(this);
		}
	}
	public class MonoBehaviour : Component {
	}
	public class Renderer : Component {
	}
	public class Shader : Object {
	}
	public class Material : Object {
		public Shader shader { get; set; }
	}
	public class Mesh : Object {
	}
	public class Sprite : Object {
	}
	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject {
			T instance = Activator.CreateInstance<T>();
			typeof(T).GetMethod("Awake", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, null, null);
			return instance;
		}
	}
	//The placeholder bundle is a text file listing one asset path a line; each listed asset is blank
	public class AssetBundle : Object {
		readonly HashSet<string> assetPaths = new HashSet<string>();
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static AssetBundle LoadFromStream(Stream stream) {
			AssetBundle bundle = new AssetBundle();
			using (StreamReader reader = new StreamReader(stream)) {
				for (string line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
					bundle.assetPaths.Add(line.Trim());
				}
			}
			return bundle;
		}
		public T LoadAsset<T>(string name) where T : Object {
			if (!assetPaths.Contains(name)) {
				return null;
			}
			if (!assets.TryGetValue(name, out Object asset)) {
				asset = assets[name] = Activator.CreateInstance<T>();
				asset.name = name;
			}
			return asset as T;
		}
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode {
		Off,
		On
	}
}

namespace UnityEngine.AddressableAssets {
	public static class Addressables {
		static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();
		//The host's part: the game serves its assets under their keys
		public static void Register(object key, Object asset) {
			assets[key] = asset;
		}
		public static ResourceManagement.AsyncOperations.AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : Object {
			assets.TryGetValue(key, out Object asset);
			return new ResourceManagement.AsyncOperations.AsyncOperationHandle<TObject>(asset as TObject);
		}
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations {
	public struct AsyncOperationHandle<TObject> {
		readonly TObject result;
		internal AsyncOperationHandle(TObject result) {
			this.result = result;
		}
		public TObject WaitForCompletion() {
			return result;
		}
	}
}
