// Stand-in for UnityEngine.GameObject: components, active flag, tag, Find, SendMessage.
// Placeholder objects (standing for prefab/scene content that is not here) grow a blank T on GetComponent<T> (and its InChildren/InParent forms).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, keep, asset, placeholder;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			asset = isAsset;
			tr = (Transform)Engine.NewComponent(this, typeof(Transform));
			if (!asset) Engine.Register(this);
		}

		public GameObject gameObject => this;
		public Transform transform => tr;
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
		/// defined in the project is set.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
		internal bool Live => !destroyed && !asset;

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Engine.SyncTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)Engine.Attach(this, typeof(T));

		public T GetComponent<T>()
		{
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return placeholder ? Grow<T>() : default;
		}

		public T GetComponentInChildren<T>()
		{
			var found = InTree<T>(true).FirstOrDefault();
			return found != null || !placeholder ? found : Grow<T>();
		}

		public T[] GetComponentsInChildren<T>() => InTree<T>(true).ToArray();

		public T GetComponentInParent<T>()
		{
			for (var t = tr; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.components) if (c is T found && !c.destroyed) return found;
			return placeholder ? Grow<T>() : default;
		}

		internal IEnumerable<T> InTree<T>(bool activeOnly)
		{
			if (activeOnly && !activeInHierarchy) yield break;
			foreach (var c in components.ToArray()) if (c is T t && !c.destroyed) yield return t;
			foreach (var child in tr.children.ToArray())
				foreach (var t in child.gameObject.InTree<T>(activeOnly)) yield return t;
		}

		T Grow<T>()
		{
			var type = typeof(T);
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return default;
			return (T)(object)Engine.AttachFilled(this, type, 1);
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null);
		// With a value (NGUI's OnPress(bool)): a one-parameter method of that name is called with it.
		public void SendMessage(string methodName, object value)
		{
			if (!activeInHierarchy) return;
			bool any = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) any |= value == null ? Engine.Call(mb, methodName) : Engine.Call(mb, methodName, value);
			if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (var go in Engine.LiveObjects())
				if (go.name == parts[0] && go.activeInHierarchy && (!rooted || go.tr.parent == null))
				{
					var t = parts.Length > 1 ? go.tr.Find(parts[1]) : go.tr;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// A tag that is not defined gives an empty array here, whereas Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.LiveObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
	}
}
