// Stand-in for UnityEngine.ParticleSystem: plays for its duration (again when it loops); emitted particles live for their start lifetime and can be read and written back; nothing is drawn or emitted by itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			internal float RemainingLifetime;

			public Vector3 velocity { get; set; }
		}

		List<Particle> Particles = new List<Particle>();
		bool Playing;
		float PlayedTime;

		public float duration = 5f;
		public bool loop { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
		public bool enableEmission { get; set; } = true;
		public int maxParticles { get; set; } = 1000;

		public bool isPlaying
		{
			get { return Playing; }
		}

		// Like Unity, Play and Stop reach the particle systems of the children too.
		public void Play()
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			{
				if (!system.Playing)
				{
					system.Playing = true;
					system.PlayedTime = 0f;
				}
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			ParticleSystem[] systems = withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
			foreach (ParticleSystem system in systems)
			{
				system.Playing = false;
			}
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count && Particles.Count < maxParticles; i++)
			{
				// An emitted particle gets only the start lifetime here. Unity also gives it the
				// system's start colour, size and speed, but in this stub its velocity starts at
				// zero.
				Particles.Add(new Particle { RemainingLifetime = startLifetime });
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, Particles.Count);
			Particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			Particles.Clear();
			Particles.AddRange(new ArraySegment<Particle>(particles, 0, Math.Min(Math.Min(size, particles.Length), maxParticles)));
		}

		internal override bool Ticks
		{
			get { return true; }
		}

		internal override void Tick()
		{
			for (int i = Particles.Count - 1; i >= 0; i--)
			{
				Particle particle = Particles[i];
				particle.RemainingLifetime -= Time.deltaTime;
				if (particle.RemainingLifetime <= 0f)
				{
					Particles.RemoveAt(i);
				}
				else
				{
					Particles[i] = particle;
				}
			}
			if (!Playing)
			{
				return;
			}
			PlayedTime += Time.deltaTime;
			if (PlayedTime >= duration)
			{
				PlayedTime = duration > 0f ? PlayedTime % duration : 0f;
				Playing = loop;
			}
		}
	}
}
