// Stand-in for UnityEngine.MovieTexture: a movie without pictures that plays for its duration, then stops (or starts again when it loops).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class MovieTexture : Texture
	{
		internal static readonly List<MovieTexture> PlayingMovies = new List<MovieTexture>();
		float PlayedTime;

		/// <summary>
		/// Defaults to 1 here; Unity reads the movie's length.
		/// </summary>
		public float duration = 1f;
		public bool loop { get; set; }

		public bool isPlaying
		{
			get { return PlayingMovies.Contains(this); }
		}

		public void Play()
		{
			if (!isPlaying)
			{
				PlayingMovies.Add(this);
			}
		}

		public void Pause()
		{
			PlayingMovies.Remove(this);
		}

		public void Stop()
		{
			PlayingMovies.Remove(this);
			PlayedTime = 0f;
		}

		internal static void TickAll()
		{
			foreach (MovieTexture movie in PlayingMovies.ToArray())
			{
				movie.PlayedTime += Time.unscaledDeltaTime;
				if (movie.PlayedTime >= movie.duration)
				{
					movie.PlayedTime = 0f;
					if (!movie.loop)
					{
						PlayingMovies.Remove(movie);
					}
				}
			}
		}
	}
}
