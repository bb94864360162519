using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's helpers: JsonData reading and editing, prefab and component helpers, and small
/// string, number and list tools.
/// </summary>
public static class ExtensionMethods {

	#region JsonData
	static double ToNumber(JsonData data) {
		if (data.IsDouble) return (double)data;
		if (data.IsInt) return (int)data;
		if (data.IsLong) return (long)data;
		return double.Parse(data.ToString(), CultureInfo.InvariantCulture);
	}

	public static float ToFloat(this JsonData data) {
		return (float)ToNumber(data);
	}

	public static int ToInt(this JsonData data) {
		return (int)ToNumber(data);
	}

	public static bool ToBool(this JsonData data) {
		if (data.IsBoolean) return (bool)data;
		if (data.IsString) return bool.Parse((string)data);
		return ToNumber(data) != 0;
	}

	/// <summary>
	/// False for null and for anything that is not an object.
	/// </summary>
	public static bool ContainsKey(this JsonData data, string key) {
		return data != null && data.IsObject && data.ContainsKey(key);
	}

	/// <summary>
	/// The key at index in insertion order, null past the end.
	/// </summary>
	public static string GetKeyByIndex(this JsonData data, int index) {
		foreach (string key in data.Keys) {
			if (index-- == 0) return key;
		}
		return null;
	}

	public static int GetIndexByKey(this JsonData data, string key) {
		int index = 0;
		foreach (string k in data.Keys) {
			if (k == key) return index;
			index++;
		}
		return -1;
	}

	public static bool ContainsString(this JsonData data, string str) {
		for (int i = 0; i < data.Count; i++) {
			if (data[i].ToString() == str) return true;
		}
		return false;
	}

	/// <summary>
	/// Adds value to the number under key, or sets it when the key is absent. With removeIfEmpty a
	/// result of 0 or less removes the key instead.
	/// </summary>
	public static void AddOrSetFloat(this JsonData data, string key, float value, bool removeIfEmpty = false) {
		if (data.ContainsKey(key)) value += data[key].ToFloat();
		if (removeIfEmpty && value <= 0) data.Remove(key);
		else data[key] = value;
	}

	public static string ToFormatedJson(this JsonData data) {
		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = true;
		data.ToJson(writer);
		return writer.ToString();
	}

	/// <summary>
	/// Makes data an array with one {"label": label} object for each label, and returns it.
	/// </summary>
	public static JsonData ToListDataFromLabels(this JsonData data, params string[] labels) {
		data.SetJsonType(JsonType.Array);
		foreach (string label in labels) {
			JsonData item = new JsonData();
			item["label"] = label;
			data.Add(item);
		}
		return data;
	}

	public static string[] ToArrayString(this JsonData data) {
		string[] result = new string[data.Count];
		for (int i = 0; i < result.Length; i++) {
			result[i] = data[i].ToString();
		}
		return result;
	}

	public static void RemoveAt(this JsonData data, int index) {
		((IList)data).RemoveAt(index);
	}

	public static int IndexOf(this JsonData data, JsonData item) {
		return ((IList)data).IndexOf(item);
	}

	public static JsonData CloneData(this JsonData data) {
		return JsonMapper.ToObject(data.ToJson());
	}

	/// <summary>
	/// bounds are rising upper bounds: the index of the first one above value, the last index
	/// for anything beyond.
	/// </summary>
	public static int GetIndexInRangeJson(float value, JsonData bounds) {
		int i = 0;
		while (i < bounds.Count - 1 && value >= bounds[i].ToFloat()) i++;
		return i;
	}

	public static int GetIndexInRangeArray(float value, float[] bounds) {
		int i = 0;
		while (i < bounds.Length - 1 && value >= bounds[i]) i++;
		return i;
	}
	#endregion

	#region GameObject
	/// <summary>
	/// Instantiates prefab as a child of parent with the prefab's own local pose. resetPosition
	/// puts it at the parent's origin; parentLayer gives it the parent's layer.
	/// </summary>
	public static GameObject InstantiatePrefab(this GameObject parent, GameObject prefab, bool resetPosition = false, bool parentLayer = false) {
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = resetPosition ? Vector3.zero : prefab.transform.localPosition;
		t.localRotation = prefab.transform.localRotation;
		t.localScale = prefab.transform.localScale;
		if (parentLayer) go.layer = parent.layer;
		return go;
	}

	public static T InstantiatePrefab<T>(this GameObject parent, GameObject prefab, bool resetPosition = false, bool parentLayer = false) where T : Component {
		return parent.InstantiatePrefab(prefab, resetPosition, parentLayer).GetComponent<T>();
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
		T component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}

	public static void SetSortingOrder(this GameObject go, int order) {
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) {
			r.sortingOrder = order;
		}
	}

	/// <summary>
	/// Scales the sprite to a fraction of its pixel-perfect size.
	/// </summary>
	public static void SetSizePercent(this UISprite sprite, float percent) {
		sprite.MakePixelPerfect();
		sprite.width = Mathf.RoundToInt(sprite.width * percent);
		sprite.height = Mathf.RoundToInt(sprite.height * percent);
	}
	#endregion

	public static bool In<T>(this T value, params T[] values) {
		return System.Array.IndexOf(values, value) >= 0;
	}

	/// <summary>
	/// Fisher-Yates, in place.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Moves the count items from start so that they stand at index (counted in the list as it
	/// was): (Count, 0, n) sends the first n to the end, (0, Count - n, n) the last n to the front.
	/// </summary>
	public static List<T> MoveSection<T>(this List<T> list, int index, int start, int count) {
		List<T> result = new List<T>(list);
		result.RemoveRange(start, count);
		result.InsertRange(index > start ? index - count : index, list.GetRange(start, count));
		return result;
	}

	public static string ToUpperFirstLetter(this string str) {
		return char.ToUpper(str[0]) + str.Substring(1);
	}

	/// <summary>
	/// "goldBonusPercent" gives "Gold Bonus Percent".
	/// </summary>
	public static string ToUpperFirstLetterWithSpaces(this string str) {
		return Regex.Replace(str, "\\B([A-Z])", " $1").ToUpperFirstLetter();
	}

	/// <summary>
	/// Replaces each of the characters in chars: "TBLR".ReplaceIn("BR", "") gives "TL".
	/// </summary>
	public static string ReplaceIn(this string str, string chars, string with) {
		foreach (char c in chars) {
			str = str.Replace(c.ToString(), with);
		}
		return str;
	}

	/// <summary>
	/// From hex "RRGGBB" or "RRGGBBAA".
	/// </summary>
	public static Color ToColor(this string hex) {
		return new Color(HexByte(hex, 0), HexByte(hex, 2), HexByte(hex, 4), hex.Length > 6 ? HexByte(hex, 6) : 1f);
	}

	static float HexByte(string hex, int start) {
		return int.Parse(hex.Substring(start, 2), NumberStyles.HexNumber) / 255f;
	}

	/// <summary>
	/// Adds amount to the magnitude and keeps the sign.
	/// </summary>
	public static float PlusAbsolute(this float value, float amount) {
		return value < 0 ? value - amount : value + amount;
	}
}
