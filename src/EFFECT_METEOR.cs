/*
 * Moves a meteor toward DestinationTransform once Hit starts it, accelerating each frame while a
 * falling sound follows its position. Awake aims the object at the destination and collects the
 * strike fire and the child particle systems named fx_Meteor. Near the target, Update stops and
 * releases the sound, plays the impact one-shot and calls Die, which detaches the particles so
 * they outlive the meteor.
 */
using UnityEngine;
using System.Collections.Generic;
using FMOD.Studio;
public class EFFECT_METEOR : EFFECT_BASE {
	public Transform DestinationTransform;
	
	public float BaseSpeed;
	public float Acceleration;
	
	bool ItIsActive;
	
	
	List<ParticleSystem> OtherParticles;
	ParticleSystem StrikeFire;
	
	private EventInstance FallingSound;

	Vector3 Direction;
	
	public override void Die(bool after_reload)
	{
		StrikeFire.Play();
		// Moved under the root object so it keeps playing after this meteor is destroyed one
		// second later.
		StrikeFire.transform.parent=GAMEOBJECT_MANAGER.RootObject.transform;
		Destroy(StrikeFire.gameObject,5f);
		
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(2f,0.7f);
		
		foreach(ParticleSystem P in OtherParticles)
		{
			P.transform.SetParent(GAMEOBJECT_MANAGER.RootObject.transform);
			P.Stop();
			Destroy (P.gameObject,10f);
		}
		
		
		
		
		Destroy(this.gameObject,1f);
	}
	
	public override void Hit()
	{
		ItIsActive=true;
		FallingSound.start();
		FallingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
	}
	
	
	// Use this for initialization
	void Awake () 
	{
		StrikeFire=this.transform.Find("fx_strike_fire").GetComponent<ParticleSystem>();
		
		ItIsActive=false;
		
		OtherParticles=new List<ParticleSystem>();
		foreach(Transform T in this.transform)
		{
			if(T.name.StartsWith("fx_Meteor"))
			{
				OtherParticles.Add(T.GetComponent<ParticleSystem>());
			}
		}


		// The direction is fixed here, so DestinationTransform must be assigned before Awake, and
		// later moves of the target do not change the path.
		Direction=DestinationTransform.position-this.transform.position;
		Direction.Normalize();

		this.transform.rotation=Quaternion.LookRotation(Direction);
	}
	

	void Start(){
		FallingSound=FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Background/Meteor Fall");
	}
	
	// Update is called once per frame
	void Update () 
	{

		if(ItIsActive)
		{	
			FMOD.Studio.ATTRIBUTES_3D attributes=new FMOD.Studio.ATTRIBUTES_3D(); //struct containing velocity and 3d position
			attributes.position.x=this.transform.position.x;
			attributes.position.y=this.transform.position.y;
			attributes.position.z=this.transform.position.z;
			FallingSound.set3DAttributes(attributes);
			this.transform.position+=Direction*BaseSpeed*Time.deltaTime;
			BaseSpeed+=Acceleration*Time.deltaTime;
			
	
			
			// A squared distance below 10 means within about 3.16 units; comparing squares avoids
			// a square root.
			if((DestinationTransform.position-this.transform.position).sqrMagnitude < 10)
			{
				FallingSound.stop(STOP_MODE.ALLOWFADEOUT);
				FallingSound.release();
				FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Meteor Impact", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
				ItIsActive=false;
				Die(false);
			}
		}
	}
}
