// Stand-in for UnityEngine's AudioClip and AudioSource: a silent source that plays for its clip's length in unscaled time.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		bool Playing;
		bool Paused;
		float PlayedTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;

		// As in Unity, a paused source is not playing; its time stands still until UnPause.
		public bool isPlaying
		{
			get { return Playing && !Paused; }
		}

		public void Play()
		{
			Playing = clip != null;
			Paused = false;
			PlayedTime = 0f;
		}

		public void Pause()
		{
			Paused = Playing;
		}

		public void UnPause()
		{
			Paused = false;
		}

		public void Stop()
		{
			Playing = false;
			Paused = false;
			PlayedTime = 0f;
		}

		internal override bool Ticks
		{
			get { return true; }
		}

		internal override void Tick()
		{
			if (!Enabled || !Playing || Paused)
			{
				return;
			}
			PlayedTime += Time.unscaledDeltaTime;
			if (clip == null || PlayedTime >= clip.length)
			{
				Stop();
			}
		}
	}
}
