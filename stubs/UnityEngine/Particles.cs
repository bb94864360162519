// Stands in for UnityEngine.ParticleSystem: settings are stored and given back, nothing is emitted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startDelay { get; set; }
		public float emissionRate { get; set; } = 10f;

		public void Play(bool withChildren = true) { }
		public void Stop() { }
		public void Simulate(float t, bool withChildren, bool restart) { }
	}
}
