// Stand-in for TextMesh Pro: texts that keep what the scripts set, with the character information and the mesh colours computed from the text (no rendering).
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Color32[] Colors = new Color32[0];

		// As in Unity, the array read is a copy: a change counts once it is written back.
		public Color32[] colors32
		{
			get { return (Color32[])Colors.Clone(); }
			set { Colors = (Color32[])value.Clone(); }
		}
	}
}

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public Color32 color;
		public short vertexIndex;
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public bool keepTextInfoCache;
		public bool overrideAllColor;
	}

	// The character information is built from the text when it is read after the text changed. The mesh (4 vertices a
	// character) takes its colours from the character information when it is read after a change of text, colour or size,
	// or on ForceMeshUpdate; before that, the character colours are computed again from the text unless the text info keeps its cache.
	public abstract class TMP_Text : MaskableGraphic
	{
		// Plain sizes: a line is a tenth of the font size high, a character half as wide.
		const float LineHeight = 0.1f;
		const float CharacterWidth = 0.05f;
		static readonly Regex Tag = new Regex("^(/?[A-Za-z][A-Za-z-]*(=[^<>]*)?|#[0-9A-Fa-f]{3,8})$");

		string Text = "";
		float FontSize = 36f;
		// Made for this text: a copy made by Instantiate (whose instance id differs) makes its own.
		int BuiltFor;
		string BuiltText;
		bool MeshIsDirty;
		TMP_TextInfo TextInfo;
		Mesh TextMesh;
		int FontMaterialFor;
		Material FontMaterial;

		public int maxVisibleCharacters { get; set; } = 99999;

		public string text
		{
			get { return Text; }
			set
			{
				Text = value;
				MeshIsDirty = true;
			}
		}

		public override Color color
		{
			get { return base.color; }
			set
			{
				base.color = value;
				MeshIsDirty = true;
			}
		}

		public float fontSize
		{
			get { return FontSize; }
			set
			{
				FontSize = value;
				MeshIsDirty = true;
			}
		}

		public Material fontMaterial
		{
			get
			{
				if (FontMaterial == null || FontMaterialFor != GetInstanceID())
				{
					FontMaterial = new Material(material);
					FontMaterial.name = material.name + " (Instance)";
					FontMaterialFor = GetInstanceID();
				}
				return FontMaterial;
			}
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				if (IsStale())
				{
					Layout();
				}
				return TextInfo;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (IsStale() || (MeshIsDirty && !TextInfo.keepTextInfoCache))
				{
					Layout();
				}
				if (MeshIsDirty)
				{
					FillMesh();
				}
				return TextMesh;
			}
		}

		// Centred on the text's position, as wide as its characters and one line high.
		public Bounds bounds
		{
			get
			{
				int count = textInfo.characterCount;
				Vector3 size = count == 0 ? Vector3.zero : new Vector3(count * FontSize * CharacterWidth, FontSize * LineHeight, 0f);
				return new Bounds(transform.position, size);
			}
		}

		public virtual void ForceMeshUpdate()
		{
			if (IsStale() || !TextInfo.keepTextInfoCache)
			{
				Layout();
			}
			FillMesh();
		}

		bool IsStale()
		{
			return TextInfo == null || BuiltFor != GetInstanceID() || BuiltText != Text;
		}

		// The characters of the text without its rich-text tags; <color=...> (or <#...>) and <alpha=#..> colour the characters after them.
		void Layout()
		{
			if (BuiltFor != GetInstanceID())
			{
				TextInfo = new TMP_TextInfo();
				TextMesh = new Mesh();
				BuiltFor = GetInstanceID();
			}
			string source = Text ?? "";
			Color32 base_colour = color;
			Color32 colour = base_colour;
			Stack<Color32> colours = new Stack<Color32>();
			int alpha = -1;
			List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>();
			for (int i = 0; i < source.Length; i++)
			{
				int end = source[i] == '<' ? source.IndexOf('>', i) : -1;
				if (end > i && Tag.IsMatch(source.Substring(i + 1, end - i - 1)))
				{
					string tag = source.Substring(i + 1, end - i - 1);
					string tag_value = tag.Contains("=") ? tag.Substring(tag.IndexOf('=') + 1).Trim('"') : tag;
					string tag_name = tag.StartsWith("#") ? "color" : tag.Split('=')[0].ToLowerInvariant();
					if (tag_name == "color")
					{
						colours.Push(colour);
						colour = ParseColour(tag_value, colour);
					}
					else if (tag_name == "/color")
					{
						colour = colours.Count > 0 ? colours.Pop() : base_colour;
					}
					else if (tag_name == "alpha")
					{
						alpha = (int)ParseHex(tag_value, 2, alpha);
					}
					else if (tag_name == "/alpha")
					{
						alpha = -1;
					}
					i = end;
					continue;
				}
				TMP_CharacterInfo character = new TMP_CharacterInfo();
				character.color = colour;
				if (alpha >= 0)
				{
					character.color.a = (byte)alpha;
				}
				character.color.a = character.color.a < base_colour.a ? character.color.a : base_colour.a;
				character.vertexIndex = (short)(characters.Count * 4);
				characters.Add(character);
			}
			TextInfo.characterCount = characters.Count;
			TextInfo.characterInfo = characters.ToArray();
			BuiltText = Text;
			MeshIsDirty = true;
		}

		void FillMesh()
		{
			Color32[] colours = new Color32[TextInfo.characterCount * 4];
			for (int i = 0; i < TextInfo.characterCount; i++)
			{
				for (int corner = 0; corner < 4; corner++)
				{
					colours[TextInfo.characterInfo[i].vertexIndex + corner] = TextInfo.characterInfo[i].color;
				}
			}
			TextMesh.colors32 = colours;
			MeshIsDirty = false;
		}

		// #RRGGBB, #RRGGBBAA or a colour name; anything else leaves the colour as it was.
		static Color32 ParseColour(string value, Color32 current)
		{
			switch (value.ToLowerInvariant())
			{
				case "black": return new Color32(0, 0, 0, 255);
				case "white": return new Color32(255, 255, 255, 255);
				case "red": return new Color32(255, 0, 0, 255);
				case "green": return new Color32(0, 255, 0, 255);
				case "blue": return new Color32(0, 0, 255, 255);
				case "yellow": return new Color32(255, 255, 0, 255);
			}
			long rgb = ParseHex(value, 6, -1);
			long rgba = ParseHex(value, 8, -1);
			if (rgb >= 0)
			{
				return new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
			}
			if (rgba >= 0)
			{
				return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
			}
			return current;
		}

		// "#" and the given number of hex digits, else the fallback.
		static long ParseHex(string value, int digits, long fallback)
		{
			long number;
			if (value.Length != digits + 1 || value[0] != '#' || !long.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
			{
				return fallback;
			}
			return number;
		}
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
