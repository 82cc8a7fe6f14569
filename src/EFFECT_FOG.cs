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
		ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[FogParticleSystem.maxParticles];
		int InitialNumber = FogParticleSystem.GetParticles(m_Particles);
				
		for (int i = 0; i < InitialNumber; i++)
		{
			m_Particles[i].velocity += Direction * DispertionForce;
		}
				
		FogParticleSystem.SetParticles(m_Particles, InitialNumber);
	}

	private void Awake()
	{
		FogParticleSystem = GetComponentInChildren<ParticleSystem>();
	}
}
