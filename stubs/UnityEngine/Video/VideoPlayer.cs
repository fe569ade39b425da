// Stand-in for UnityEngine.Video: a clip plays for its length in game time, then loopPointReached is raised; no frames are decoded.
namespace UnityEngine.Video
{
	public enum VideoSource
	{
		VideoClip = 0,
	}

	public enum VideoAudioOutputMode
	{
		None = 0,
	}

	public class VideoClip : Object
	{
		// A blank clip stands for 3 s of video.
		public double length { get; set; } = 3.0;
	}

	public class VideoPlayer : MonoBehaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler loopPointReached;

		public bool playOnAwake { get; set; } = true;

		public VideoAudioOutputMode audioOutputMode { get; set; }

		public VideoSource source { get; set; }

		public VideoClip clip { get; set; }

		public bool isLooping { get; set; }

		public bool isPrepared { get; private set; }

		public bool isPlaying { get; private set; }

		public double time { get; private set; }

		public Texture texture { get; private set; }

		public void Prepare()
		{
			// This stub sets isPrepared at once; Unity prepares asynchronously and sets isPrepared
			// only when preparation completes.
			isPrepared = clip != null;
		}

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			isPrepared = true;
			isPlaying = true;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void Stop()
		{
			isPlaying = false;
			isPrepared = false;
			time = 0.0;
		}

		private void Update()
		{
			if (!isPlaying || clip == null)
			{
				return;
			}
			time += Time.deltaTime;
			if (time < clip.length)
			{
				return;
			}
			if (isLooping)
			{
				time = clip.length > 0.0 ? time % clip.length : 0.0;
			}
			else
			{
				time = clip.length;
				isPlaying = false;
			}
			if (loopPointReached != null)
			{
				loopPointReached(this);
			}
		}
	}
}
