/*
 * Abstract base that declares effect hooks as empty virtual methods, so a subclass overrides only
 * the hooks it needs and the rest do nothing.
 */
using System;
using UnityEngine;

public abstract class EFFECT_BASE : MonoBehaviour
{
	#region Public Methods

	public virtual void Change()
	{
	}

	public virtual void CountStat()
	{
	}

	public virtual void Die (Boolean after_reload)
	{
	}

	public virtual void DisplayEffect()
	{
	}

	public virtual void HideEffect()
	{
	}

	public virtual void Hit()
	{
	}

	public virtual void PlayLoop()
	{
	}

	#endregion
}
