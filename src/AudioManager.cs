/*
 * Plays sound effects and background music through two AudioSources on one object that survives
 * scene loads, loading clips by enum name from Resources/Sounds. Prepare must run before any other
 * member, because they all use the static sources it creates; calling it a second time does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// 効果音とBGMの再生。音源はResources/Soundsから名前で読み込む
/// </summary>
public class AudioManager {

	public enum SE {
		Select,
		BlockHit,
		BlockThrough,
		Hint,
		GameClear1,
		GameClear2,
		GameClear3
	}

	public enum BGM {
		Menu,
		Game
	}

	private static AudioSource seSource;
	private static AudioSource bgmSource;

	public static float BGMVolume {
		get { return bgmSource.volume; }
		set { bgmSource.volume = value; }
	}

	// シーンをまたいで残るAudioSourceを作る
	public static void Prepare() {
		if (seSource != null) {
			return;
		}
		var go = new GameObject("~AudioManager");
		Object.DontDestroyOnLoad(go);
		seSource = go.AddComponent<AudioSource>();
		bgmSource = go.AddComponent<AudioSource>();
		bgmSource.loop = true;
	}

	public static void PlaySE(SE se) {
		// PlayOneShot lets effects overlap on the single source without cutting each other off.
		seSource.PlayOneShot(load(se.ToString()));
	}

	// 再生中の曲ならそのまま続ける
	public static void PlayBGM(BGM bgm) {
		// Compares the clip's asset name with the enum name: for example, BGM.Menu matches the
		// clip loaded from Sounds/Menu.
		if (bgmSource.isPlaying && bgmSource.clip.name == bgm.ToString()) {
			return;
		}
		bgmSource.clip = load(bgm.ToString());
		bgmSource.Play();
	}

	public static void StopBGM() {
		bgmSource.Stop();
	}

	private static AudioClip load(string name) {
		return Resources.Load<AudioClip>("Sounds/" + name);
	}
}
