// Stand-in for SimpleJSON (the classic JSONNode / JSONClass / JSONArray / JSONData API): a small JSON reader and
// writer. Every scalar is kept as a string; a missing key or index reads as a lazy node that equals null and
// creates itself in its parent when something is assigned through it; index -1 appends.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		static readonly CultureInfo CI = CultureInfo.InvariantCulture;

		/// <summary>
		/// On a data node a missing key or index gives a lazy node here, which equals null but
		/// reads as empty; the library's base indexers return plain null.
		/// </summary>
		public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(this, null); } set { } }
		public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(this, aKey); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		internal virtual void Add(string aKey, JSONNode aItem) { }
		public virtual void Add(JSONNode aItem) { Add(null, aItem); }

		public JSONArray AsArray { get { return this as JSONArray; } }
		public JSONClass AsObject { get { return this as JSONClass; } }
		public int AsInt { get { int v; int.TryParse(Value, out v); return v; } set { Value = value.ToString(CI); } }
		public float AsFloat
		{
			get { float v; float.TryParse(Value, NumberStyles.Float, CI, out v); return v; }
			set { Value = value.ToString(CI); }
		}
		public double AsDouble
		{
			get { double v; double.TryParse(Value, NumberStyles.Float, CI, out v); return v; }
			set { Value = value.ToString(CI); }
		}
		public bool AsBool
		{
			get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
			set { Value = value ? "true" : "false"; }
		}

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator || (object)a == null && b is JSONLazyCreator) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return ""; }

		internal static string Quote(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.Append('"').ToString();
		}

		// Reads JSON text. Unquoted tokens (numbers, true, false, null) are kept as their text, so null reads as
		// the string "null"; an empty token (including a quoted "") adds nothing, as in the library.
		public static JSONNode Parse(string aJSON)
		{
			var stack = new Stack<JSONNode>();
			JSONNode ctx = null;
			var token = new StringBuilder();
			string name = null;
			bool quoted = false;
			for (int i = 0; i < aJSON.Length; i++)
			{
				char c = aJSON[i];
				if (quoted)
				{
					if (c == '"') quoted = false;
					else if (c != '\\' || i + 1 >= aJSON.Length) token.Append(c);
					else
					{
						char e = aJSON[++i];
						switch (e)
						{
							case 'n': token.Append('\n'); break;
							case 'r': token.Append('\r'); break;
							case 't': token.Append('\t'); break;
							case 'b': token.Append('\b'); break;
							case 'f': token.Append('\f'); break;
							case 'u':
								token.Append((char)int.Parse(aJSON.Substring(i + 1, 4), NumberStyles.HexNumber));
								i += 4;
								break;
							default: token.Append(e); break;
						}
					}
					continue;
				}
				switch (c)
				{
					case '{':
					case '[':
						JSONNode n = c == '{' ? (JSONNode)new JSONClass() : new JSONArray();
						if (ctx != null) ctx.Add(name, n);
						stack.Push(n);
						ctx = n;
						name = null;
						token.Length = 0;
						break;
					case '}':
					case ']':
						if (token.Length > 0 && ctx != null) ctx.Add(name, new JSONData(token.ToString()));
						name = null;
						token.Length = 0;
						JSONNode done = stack.Pop();
						// Returns as soon as the outermost object or array closes, so any text
						// after it is not read; the library keeps reading and throws on an extra
						// closing bracket.
						if (stack.Count == 0) return done;
						ctx = stack.Peek();
						break;
					case ':':
						name = token.ToString();
						token.Length = 0;
						break;
					case ',':
						if (token.Length > 0 && ctx != null) ctx.Add(name, new JSONData(token.ToString()));
						name = null;
						token.Length = 0;
						break;
					case '"': quoted = true; break;
					case ' ': case '\t': case '\r': case '\n': break;
					default: token.Append(c); break;
				}
			}
			// An unclosed quote ends the loop with no error, and the open node is returned; the
			// library throws on it.
			return ctx;
		}
	}

	public class JSONData : JSONNode
	{
		string data;
		public JSONData(string aData) { data = aData; }
		public override string Value { get { return data; } set { data = value; } }
		public override string ToString() { return Quote(data ?? ""); }
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> list = new List<JSONNode>();
		public override JSONNode this[int aIndex]
		{
			get { return aIndex < 0 || aIndex >= list.Count ? new JSONLazyCreator(this, null) : list[aIndex]; }
			set { if (aIndex < 0 || aIndex >= list.Count) list.Add(value); else list[aIndex] = value; }
		}
		public override int Count { get { return list.Count; } }
		internal override void Add(string aKey, JSONNode aItem) { list.Add(aItem); }
		public override string ToString() { return list.Count == 0 ? "[]" : "[ " + string.Join(", ", list) + " ]"; }
	}

	public class JSONClass : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();
		int Find(string key) { return items.FindIndex(p => p.Key == key); }
		public override JSONNode this[string aKey]
		{
			get { int i = Find(aKey); return i < 0 ? new JSONLazyCreator(this, aKey) : items[i].Value; }
			set { Add(aKey, value); }
		}
		public override JSONNode this[int aIndex]
		{
			// An index out of range gives a lazy node here, where the library returns null; its
			// setter also ignores such an index, while this one adds the value under a new random
			// key.
			get { return aIndex < 0 || aIndex >= items.Count ? new JSONLazyCreator(this, null) : items[aIndex].Value; }
			set { if (aIndex >= 0 && aIndex < items.Count) items[aIndex] = new KeyValuePair<string, JSONNode>(items[aIndex].Key, value); else Add(null, value); }
		}
		public override int Count { get { return items.Count; } }
		internal override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey)) aKey = System.Guid.NewGuid().ToString();
			int i = Find(aKey);
			if (i < 0) items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
			else items[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
		}
		public override string ToString()
		{
			var sb = new StringBuilder("{");
			for (int i = 0; i < items.Count; i++)
				sb.Append(i == 0 ? "" : ", ").Append(Quote(items[i].Key)).Append(':').Append(items[i].Value.ToString());
			return sb.Append('}').ToString();
		}
	}

	// What a missing key or index returns: equal to null, reads as empty; assigning through it adds it to its parent
	// (a new object or array is made for nested assignments).
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode parent;
		readonly string key;
		public JSONLazyCreator(JSONNode aParent, string aKey) { parent = aParent; key = aKey; }
		void Set(JSONNode node)
		{
			if ((object)parent == null) return;
			parent.Add(key, node);
			parent = null;
		}
		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { var a = new JSONArray(); a.Add(null, value); Set(a); }
		}
		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { var o = new JSONClass(); o.Add(aKey, value); Set(o); }
		}
		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
		internal override void Add(string aKey, JSONNode aItem)
		{
			JSONNode n = aKey == null ? (JSONNode)new JSONArray() : new JSONClass();
			n.Add(aKey, aItem);
			Set(n);
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}
}
