// Stand-in for UnityEngine's renderers, materials, shaders, textures, sprites, lights, projector, render settings and camera: nothing is drawn; they keep what is set (material properties by name), and a camera projects points onto its screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		Shader()
		{
		}

		/// <summary>
		/// Every call makes a new Shader with the given name, so any name succeeds and two calls
		/// never return the same object. Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Texture : Object
	{
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public class Texture2D : Texture
	{
		internal int Width;
		internal int Height;
		internal TextureFormat Format;
		internal byte[] Data = new byte[0];

		Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Width = width;
			Height = height;
			Format = format;
		}

		public void LoadRawTextureData(byte[] data)
		{
			// Data of any length is kept as given. Unity checks the length against the texture's
			// size and format and fails when there is too little.
			Data = (byte[])data.Clone();
		}

		public void Apply()
		{
		}
	}

	public sealed class Sprite : Object
	{
		internal Texture2D Texture;
		internal Rect Rect;
		internal Vector2 Pivot;
		internal float PixelsPerUnit;

		Sprite()
		{
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.Texture = texture;
			sprite.Rect = rect;
			sprite.Pivot = pivot;
			sprite.PixelsPerUnit = pixelsPerUnit;
			return sprite;
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> Floats = new Dictionary<string, float>();
		Dictionary<string, Color> Colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
		internal int OwnerRenderer;

		public Shader shader { get; set; }

		Material() : this(Shader.Find("Standard"))
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			Colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			Floats = new Dictionary<string, float>(source.Floats);
			Colors = new Dictionary<string, Color>(source.Colors);
			Textures = new Dictionary<string, Texture>(source.Textures);
		}

		internal override Object CloneAsset()
		{
			return new Material(this);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public float GetFloat(string name)
		{
			float value;
			return Floats.TryGetValue(name, out value) ? value : 0f;
		}

		public void SetFloat(string name, float value)
		{
			Floats[name] = value;
		}

		public Color GetColor(string name)
		{
			Color value;
			return Colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string name, Color color)
		{
			Colors[name] = color;
		}

		public Texture GetTexture(string name)
		{
			Texture value;
			return Textures.TryGetValue(name, out value) ? value : null;
		}

		public void SetTexture(string name, Texture value)
		{
			Textures[name] = value;
		}
	}

	public class Renderer : Component
	{
		bool Enabled = true;
		Material[] Materials = { new Material(Shader.Find("Standard")) };

		// Stand-in only: the size of the drawn mesh before the transform's scale (bounds).
		public Vector3 size = Vector3.one;

		public bool enabled
		{
			get { return Enabled; }
			set { Enabled = value; }
		}

		public Bounds bounds
		{
			get
			{
				// Rotation is ignored here, and the box stays centred on the transform's position.
				// Unity's bounds enclose the mesh as it is actually turned and placed.
				Vector3 scaled = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.position, new Vector3(Math.Abs(scaled.x), Math.Abs(scaled.y), Math.Abs(scaled.z)));
			}
		}

		// As in Unity, reading material makes this renderer's own copy of its shared material, once; setting it sets the shared one.
		public Material material
		{
			get { return Materials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < Materials.Length; i++)
				{
					Instance(i);
				}
				return (Material[])Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		public Material sharedMaterial
		{
			get { return Materials.Length > 0 ? Materials[0] : null; }
			set
			{
				if (Materials.Length == 0)
				{
					Materials = new Material[1];
				}
				Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Materials.Clone(); }
			set { Materials = (Material[])value.Clone(); }
		}

		Material Instance(int index)
		{
			Material shared = Materials[index];
			if (shared != null && shared.OwnerRenderer != GetInstanceID())
			{
				Material own = new Material(shared);
				own.name = shared.name + " (Instance)";
				own.OwnerRenderer = GetInstanceID();
				Materials[index] = own;
			}
			return Materials[index];
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class LineRenderer : Renderer
	{
		internal Vector3[] Positions = new Vector3[0];
		internal float StartWidth = 1f;
		internal float EndWidth = 1f;

		public void SetVertexCount(int count)
		{
			Array.Resize(ref Positions, Math.Max(count, 0));
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < Positions.Length)
			{
				Positions[index] = position;
			}
		}

		public void SetWidth(float start, float end)
		{
			StartWidth = start;
			EndWidth = end;
		}
	}

	public enum LightShadows
	{
		None,
		Hard,
		Soft
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}

	public sealed class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; } = 1f;
	}

	public sealed class RenderSettings : Object
	{
		RenderSettings()
		{
		}

		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
	}

	public class Camera : Behaviour
	{
		// Stand-in only: the vertical field of view, in degrees, of the perspective projection.
		public float fieldOfView = 60f;

		public Color backgroundColor { get; set; }

		/// <summary>
		/// The size is fixed at 1920 by 1080 here. In Unity, pixelWidth and pixelHeight follow the
		/// screen or render target and the camera's viewport rect.
		/// </summary>
		public int pixelWidth
		{
			get { return 1920; }
		}

		public int pixelHeight
		{
			get { return 1080; }
		}

		// The first enabled camera of the active objects tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject tagged in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					foreach (Camera camera in tagged.GetComponents<Camera>())
					{
						if (camera.enabled)
						{
							return camera;
						}
					}
				}
				return null;
			}
		}

		public void Render()
		{
		}

		// x and y from 0 to 1 across the view, z the distance along the camera's forward (negative behind it).
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half_height = local.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float half_width = half_height * pixelWidth / pixelHeight;
			return new Vector3(0.5f + local.x / (2f * half_width), 0.5f + local.y / (2f * half_height), local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
		}
	}
}
