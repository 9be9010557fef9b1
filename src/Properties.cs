/*
 * Holds app settings parsed from the bundled properties JSON into nested dictionaries, lists,
 * strings, longs, doubles and bools, and swaps in a downloaded copy once one parses. GetData walks
 * this tree along a path of keys. LoadData must run first; until the download succeeds, the
 * bundled values are served.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// アプリの設定値。同梱のproperties.jsonを読み、サーバーにある最新版が取れたら置き換える
/// </summary>
public class Properties {

	private const string URL = "https://cdn.example/unblock/properties.json";

	private static Dictionary<string, object> data = new Dictionary<string, object>();

	public static string ShareImageFilePath {
		get { return Path.Combine(Application.persistentDataPath, "share.png"); }
	}

	public static string ScreenShotImageFilePath {
		get { return Path.Combine(Application.persistentDataPath, "screenshot.png"); }
	}

	public static void LoadData() {
		data = parse(Resources.Load<TextAsset>("properties").text);
		// 最新版をダウンロード。取れなかったり壊れていたらリトライ
		DataDownload.Create(URL).SetLoadListener(text => {
			var downloaded = parse(text);
			if (downloaded == null) {
				// Returning false rejects this text, and the current data stays in place.
				return false;
			}
			data = downloaded;
			return true;
		});
	}

	public static T GetData<T>(string key) {
		return GetData<T>(new[] {key});
	}

	// 入れ子のオブジェクトをキーの順に辿る。ないときはdefault
	public static T GetData<T>(string[] path) {
		object value = data;
		foreach (var key in path) {
			var dict = value as Dictionary<string, object>;
			// Any step that is not a dictionary ends the walk: for example, the path {"a","b"} on
			// {"a": 5} gives default, because 5 has no keys.
			if (dict == null || !dict.TryGetValue(key, out value)) {
				return default(T);
			}
		}
		// The cast must match the parsed type: JSON integers come back as long, so GetData<int> on
		// one throws InvalidCastException.
		return (T)value;
	}

	// JSONのオブジェクトを読む。nullや不正な文書ならnull
	private static Dictionary<string, object> parse(string json) {
		if (json == null) {
			return null;
		}
		try {
			using (var doc = JsonDocument.Parse(json)) {
				// A root that is not an object, such as an array, gives null through the as cast.
				return toObject(doc.RootElement) as Dictionary<string, object>;
			}
		} catch (JsonException) {
			return null;
		}
	}

	private static object toObject(JsonElement element) {
		switch (element.ValueKind) {
		case JsonValueKind.Object:
			return element.EnumerateObject().ToDictionary(p => p.Name, p => toObject(p.Value));
		case JsonValueKind.Array:
			return element.EnumerateArray().Select(toObject).ToList();
		case JsonValueKind.String:
			return element.GetString();
		case JsonValueKind.Number:
			long l;
			// Integers that fit in 64 bits become long (3 becomes 3L); values with a fraction,
			// such as 3.5, become double.
			return element.TryGetInt64(out l) ? (object)l : element.GetDouble();
		case JsonValueKind.True:
		case JsonValueKind.False:
			return element.GetBoolean();
		default:
			// JSON null, and any other kind, maps to null.
			return null;
		}
	}
}
