// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.Events, CanvasRenderer, ICanvasRaycastFilter): graphics and controls that keep what the scripts set, and events that call their listeners (no canvas drawing).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
		/// <summary>
		/// Does nothing in this stub, so nothing fades; in Unity, SetAlpha changes the alpha of the
		/// vertices this renderer draws.
		/// </summary>
		public void SetAlpha(float alpha)
		{
		}
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public abstract class UnityEventBase
	{
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			Listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction listener in Listeners.ToArray())
			{
				listener();
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : EventSystems.UIBehaviour
	{
		Color GraphicColor = Color.white;
		Material GraphicMaterial = new Material(Shader.Find("UI/Default"));

		public virtual Color color
		{
			get { return GraphicColor; }
			set { GraphicColor = value; }
		}

		public virtual Material material
		{
			get { return GraphicMaterial; }
			set { GraphicMaterial = value; }
		}

		public virtual Texture mainTexture
		{
			// Gives null in this stub, and Image and Text do not override it; in Unity, Graphic
			// returns a white texture and Image returns its sprite's texture.
			get { return null; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		float FillAmount = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return FillAmount; }
			set { FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public override Texture mainTexture
		{
			get { return texture; }
		}
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : EventSystems.UIBehaviour
	{
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		readonly ButtonClickedEvent OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return OnClick; }
		}
	}

	public class Slider : Selectable
	{
		float Value;

		public float value
		{
			get { return Value; }
			// Clamps to a fixed 0 to 1 and raises no event; Unity's Slider clamps to its minValue
			// and maxValue, rounds when wholeNumbers is set, and fires onValueChanged.
			set { Value = Mathf.Clamp01(value); }
		}
	}
}
