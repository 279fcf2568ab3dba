// Stand-in for UnityEngine.Transform: parent and ordered children; position, rotation and scale as plain
// values (world position = parent's world position + local position; rotation and scale move nothing).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform up;
		Quaternion rot = Quaternion.identity;
		Vector3 euler;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 position
		{
			get => up == null ? localPosition : up.position + localPosition;
			set => localPosition = up == null ? value : value - up.position;
		}
		public Quaternion localRotation { get => rot; set { rot = value; euler = value.eulerAngles; } }
		/// <summary>
		/// World rotation is just the local rotation here; Unity combines it with every parent's
		/// rotation.
		/// </summary>
		public Quaternion rotation { get => rot; set => localRotation = value; }
		public Vector3 localEulerAngles { get => euler; set { euler = value; rot = Quaternion.Euler(value); } }
		public Vector3 forward => rot.Rotate(new Vector3(0, 0, 1));
		internal Transform root => up == null ? this : up.root;

		public Transform parent { get => up; set => SetParent(value, true); }
		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == up) return;
			var world = position;
			up?.children.Remove(this);
			up = parent;
			up?.children.Add(this);
			if (worldPositionStays) position = world;
			Engine.SyncTree(gameObject);
		}

		public int childCount => children.Count;
		/// <summary>
		/// On a placeholder, a too-high index grows blank children named child plus their index
		/// until it exists.
		/// </summary>
		public Transform GetChild(int index)
		{
			while (index >= children.Count && gameObject.placeholder && !Engine.Filling) Find("child" + children.Count);
			return children[index];
		}
		public Transform FindChild(string name) => Find(name);
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				var next = t.children.Find(c => c.name == part);
				// A placeholder stands for prefab or scene content that had the child: a blank one grows.
				if (next == null && t.gameObject.placeholder && !Engine.Filling)
					(next = new GameObject(part, t.gameObject.asset) { placeholder = true }.transform).SetParent(t, false);
				if ((t = next) == null) return null;
			}
			return t;
		}

		public void Translate(Vector3 translation) => localPosition += translation;
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}
}
