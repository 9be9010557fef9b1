/*
 * Keeps saved values in a static dictionary keyed by full file path and writes each key to its own
 * file with BinaryFormatter. GetData reads a file only when its path is not yet cached. SetData
 * updates memory and either writes at once or queues the path, and Apply writes every queued path.
 * A write always takes the current cached value, so several deferred sets of one key end in one
 * write of the last value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// キーごとのデータ保存。値はメモリに持ち、キーごとのファイルにBinaryFormatterで書き出す。
/// メモリはファイルパスで引くので、データフォルダが変わると読み直しになる。
/// </summary>
public class DataSerializer {

	private static Dictionary<string, object> cache = new Dictionary<string, object>();

	// 次のApplyで書き出すファイル
	private static HashSet<string> unsavedPaths = new HashSet<string>();

	public static T GetData<T>(string key, T defaultValue = default(T)) {
		var path = GetFilePath(key);
		if (!cache.ContainsKey(path)) {
			if (!File.Exists(path)) {
				// The default value is returned but not cached, so ExistsData stays false for this
				// key.
				return defaultValue;
			}
			cache[path] = read(path);
		}
		return (T)cache[path];
	}

	public static void SetData(string key, object value, bool save = true) {
		var path = GetFilePath(key);
		cache[path] = value;
		if (save) {
			write(path);
		} else {
			unsavedPaths.Add(path);
		}
	}

	public static bool ExistsData(string key) {
		var path = GetFilePath(key);
		return cache.ContainsKey(path) || File.Exists(path);
	}

	// ファイルを先に読み込んでおく
	public static void PreLoad(string[] keys) {
		foreach (var key in keys) {
			GetData<object>(key);
		}
	}

	// 保存を後回しにしたデータを書き出す
	public static void Apply(Action onComplete = null) {
		// Iterates over a copy because write removes each path from the set.
		foreach (var path in new List<string>(unsavedPaths)) {
			write(path);
		}
		if (onComplete != null) {
			onComplete();
		}
	}

	public static string GetFilePath(string key) {
		return Path.Combine(Application.persistentDataPath, key);
	}

	private static object read(string path) {
		using (var stream = File.OpenRead(path)) {
			return new BinaryFormatter().Deserialize(stream);
		}
	}

	private static void write(string path) {
		using (var stream = File.Create(path)) {
			new BinaryFormatter().Serialize(stream, cache[path]);
		}
		unsavedPaths.Remove(path);
	}
}
