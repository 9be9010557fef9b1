/*
 * Stand-in for Google Play Games, the sign-in service: once activated, the engine's Social answers
 * as this platform (see UnityEngine/Social.cs).
 */
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi {

	public class PlayGamesClientConfiguration {

		public class Builder {
			public PlayGamesClientConfiguration Build() {
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames {

	public class PlayGamesPlatform : UnityEngine.SocialPlatforms.Local {

		public static PlayGamesPlatform Instance { get; private set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
			if (Instance == null) {
				Debug.Log("PlayGamesPlatform: InitializeInstance");
				Instance = new PlayGamesPlatform();
			}
		}

		public static PlayGamesPlatform Activate() {
			if (Social.Active != Instance) {
				Debug.Log("PlayGamesPlatform: Activate");
				Social.Active = Instance;
			}
			return Instance;
		}
	}
}
