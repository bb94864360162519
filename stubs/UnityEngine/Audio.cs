// Stands in for UnityEngine's AudioSource and AudioListener: no sound; a source keeps its settings and whether it was told to play.
namespace UnityEngine
{
	public enum AudioRolloffMode { Linear = 1 }

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		bool playing, paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public float minDistance { get; set; }
		public float maxDistance { get; set; }
		public bool isPlaying { get { return playing && !paused; } }

		public void Play() { playing = true; paused = false; }
		public void Stop() { playing = paused = false; }
		public void Pause() { paused = true; }
		public void UnPause() { paused = false; }
	}
}
