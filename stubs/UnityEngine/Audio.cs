/*
 * Stand-in for the game engine's audio: nothing is heard, an AudioSource logs what it plays and
 * stops.
 */
namespace UnityEngine {

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }

		public void Play() {
			isPlaying = true;
			Debug.Log("AudioSource: play " + (clip != null ? clip.name : "nothing") + (loop ? " (loop)" : ""));
		}

		public void Stop() {
			isPlaying = false;
			Debug.Log("AudioSource: stop " + (clip != null ? clip.name : "nothing"));
		}

		public void PlayOneShot(AudioClip clip) {
			Debug.Log("AudioSource: play once " + clip.name);
		}
	}
}
