// Stand-in for UnityEngine.ParticleSystem: keeps its play state and start values; no particles.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing;

		public Color startColor { get; set; } = Color.white;
		public float startSpeed { get; set; } = 5f;

		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// Just !isPlaying; in Unity a paused system is neither playing nor stopped.
		/// </summary>
		public bool isStopped { get { return !playing; } }

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.playing = true;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem ps in Targets(withChildren))
			{
				ps.playing = false;
			}
		}

		ParticleSystem[] Targets(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}
	}
}
