/*
 * Base for UI panels that show and hide by fading the alpha of every child CanvasRenderer, or by
 * plain activation when cross-fading is off. Toggle flips ItIsActive and then raises OnToggle, so
 * subscribers see the new state. The CurrentInterface property keeps one sub-panel open at a time
 * by toggling the old one off and the new one on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class INTERFACE_BASE : MonoBehaviour 
{
    public bool ItMustCrossFade = true;
    public float FadeInTime = 0.25f;
    public float FadeOutTime = 0.25f;

    /// <summary>
    /// Collected once in Awake, inactive children included; renderers added later are not faded.
    /// </summary>
    protected CanvasRenderer[] ChildRendererArray;
    protected bool ItIsActive;

    public void Toggle()
    {
        if (ItMustCrossFade)
        {
            // Cancels any fade still running, so an earlier fade-out cannot deactivate the panel
            // after it reopens.
            StopAllCoroutines();
            if (!ItIsActive)
            {
                // Activated first because a coroutine cannot start on an inactive object.
                gameObject.SetActive(true);
                StartCoroutine(FadeIn());
            }
            else
            {
                StartCoroutine(FadeOut());
            }
        }
        else
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        ItIsActive = !ItIsActive;
        if (OnToggle != null)
        {
            OnToggle();
        }
    }
    
    public delegate void VoidHandler();
    public event VoidHandler OnToggle;

	INTERFACE_BASE _CurrentInterface;

	protected INTERFACE_BASE CurrentInterface
	{
		get
		{
			return _CurrentInterface;
		}
		set
		{
			// Setting the same panel again does nothing; otherwise the old panel is toggled before
			// the new one.
			if (_CurrentInterface == value)
			{
				return;
			}

			if (_CurrentInterface != null)
			{
				_CurrentInterface.Toggle();
			}
			_CurrentInterface = value;
			if (value != null)
			{
				_CurrentInterface.Toggle();
			}
		}
	}

	public virtual void RemoveSubInterface()
	{
		CurrentInterface = null;
	}

    /// <summary>
    /// Raises alpha linearly over FadeInTime and then snaps it to 1: with 0.25 seconds, alpha is
    /// 0.5 at 0.125 seconds. A zero time skips the loop.
    /// </summary>
    IEnumerator FadeIn()
    {
        float alpha_timer = 0;
        while (alpha_timer < FadeInTime)
        {
            for (int i = 0; i < ChildRendererArray.Length; i++)
            {
                ChildRendererArray[i].SetAlpha(Mathf.Lerp(0, 1, alpha_timer/FadeInTime));
            }
            alpha_timer += Time.deltaTime;
            yield return null;
        }

        for (int i = 0; i < ChildRendererArray.Length; i++)
        {
            ChildRendererArray[i].SetAlpha(1);
        }
    }

    /// <summary>
    /// Deactivates the panel only after alpha reaches 0.
    /// </summary>
    IEnumerator FadeOut()
    {
        float alpha_timer = 0;
        while (alpha_timer < FadeOutTime)
        {
            for (int i = 0; i < ChildRendererArray.Length; i++)
            {
                ChildRendererArray[i].SetAlpha(Mathf.Lerp(1, 0, alpha_timer / FadeOutTime));
            }
            alpha_timer += Time.deltaTime;
            yield return null;
        }

        for (int i = 0; i < ChildRendererArray.Length; i++)
        {
            ChildRendererArray[i].SetAlpha(0);
        }

        gameObject.SetActive(false);
    }
    
    protected virtual void Awake () 
    {
        ChildRendererArray = GetComponentsInChildren<CanvasRenderer>(true);
        ItIsActive = false;
    }
} 
