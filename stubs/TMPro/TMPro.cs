// Stand-in for TextMesh Pro: texts that keep what the scripts set, with the character information and the mesh colours computed from the text (no rendering).
using System.Collections.Generic;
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

		// The characters of the text, each in the text's colour.
		void Layout()
		{
			if (BuiltFor != GetInstanceID())
			{
				TextInfo = new TMP_TextInfo();
				TextMesh = new Mesh();
				BuiltFor = GetInstanceID();
			}
			string source = Text ?? "";
			Color32 colour = color;
			List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>();
			for (int i = 0; i < source.Length; i++)
			{
				TMP_CharacterInfo character = new TMP_CharacterInfo();
				character.color = colour;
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
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
