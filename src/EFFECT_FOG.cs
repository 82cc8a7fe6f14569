/*
 * Scatters fog on Die. Emission stops, and each live particle gains DispertionForce of velocity
 * pointing away from the player.
 */
using UnityEngine;

public class EFFECT_FOG : EFFECT_BASE 
{
	public float DispertionForce = 0.75f;
	private ParticleSystem FogParticleSystem;

	public override void Die(bool after_reload)
	{
		Vector3 Direction = transform.position - GAMEOBJECT_MANAGER.Player.transform.position;
		Direction.Normalize();
		FogParticleSystem.enableEmission = false;
		// The buffer holds up to maxParticles so GetParticles can copy every live particle; only
		// the returned count is changed and written back.
		ParticleSystem.Particle[] Particles = new ParticleSystem.Particle[FogParticleSystem.maxParticles];
		int InitialNumber = FogParticleSystem.GetParticles(Particles);
				
		for (int i = 0; i < InitialNumber; i++)
		{
			Particles[i].velocity += Direction * DispertionForce;
		}
				
		FogParticleSystem.SetParticles(Particles, InitialNumber);
	}

	private void Awake()
	{
		FogParticleSystem = GetComponentInChildren<ParticleSystem>();
	}
}
