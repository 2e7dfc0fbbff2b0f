// Stand-in of SimpleJSON for the game's Facebook code: JSON.Parse gives a node to read; the parsing is
// System.Text.Json's. A missing key or index gives an empty node (Value "", Count 0).
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string aJSON){return new JSONNode(JsonDocument.Parse(aJSON).RootElement);}
	}

	public class JSONNode {
		JsonElement? element;

		internal JSONNode(JsonElement? element){this.element = element;}

		JsonValueKind Kind { get { return element == null ? JsonValueKind.Undefined : element.Value.ValueKind; } }

		public JSONNode this[string aKey] { get {
			return new JSONNode(Kind == JsonValueKind.Object && element.Value.TryGetProperty(aKey, out JsonElement v) ? v : null);
		} }

		public JSONNode this[int aIndex] { get {
			return new JSONNode(aIndex < Count ? element.Value[aIndex] : null);
		} }

		public int Count { get { return Kind == JsonValueKind.Array ? element.Value.GetArrayLength() : 0; } }

		public string Value { get {
			if(Kind == JsonValueKind.Undefined){return "";}
			return Kind == JsonValueKind.String ? element.Value.GetString() : element.Value.GetRawText();
		} }

		public static implicit operator string(JSONNode d){return d.Value;}
		public override string ToString(){return Value;}
	}
}
