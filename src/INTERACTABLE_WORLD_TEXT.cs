/*
 * Lays out a chain of TextMeshPro words in the game world above an object and animates them as the
 * player types through them. PrepareWords clones the text template once per required word.
 * ResetWords and UseNextWord then place each word relative to the one before it through
 * ComputeWordSetup and GetTextPosition, and MoveWord tweens the words to those targets while
 * UpdateLetters recolours typed characters through the mesh vertex colours. A revealed flag,
 * driven by nearby crystals and lights, adds the text to or removes it from the typing manager and
 * toggles the word renderers. Event subscriptions made in Awake, Start and PrepareWords are undone
 * in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public abstract class INTERACTABLE_WORLD_TEXT : INTERACTABLE_TEXT
{
	/// <summary>
	/// Created by PrepareWords as a child of this object and used as the parent of every cloned
	/// word, so the words move with this object.
	/// </summary>
	protected GameObject WordParent;
	/// <summary>
	/// Holds the running burn so StartFireEffect can stop the previous burn before starting a new
	/// one, and player death can halt it.
	/// </summary>
	protected IEnumerator BurnCoroutine;

	/// <summary>
	/// Alpha lost per step away from the current word. At the default, index 2 gets alpha 1 - 2 *
	/// 0.1 = 0.8.
	/// </summary>
	public float PreviewWordAlphaFalloff = 0.1f;
	/// <summary>
	/// Gap added between neighbouring words in linear layouts, and the radius of each step in
	/// circular layouts.
	/// </summary>
	public float WordSpacing = 0.75f;
	public float WordBaseLineHeight = 2f;

	public delegate void NextWordUsedHandler();
	public event NextWordUsedHandler OnNextWordUsed;

	public delegate void WordResetHandler();
	public event WordResetHandler OnWordReset;

	/// <summary>
	/// Walks the word list from index 0, enabling or disabling each renderer and turning the word
	/// to face the way the main camera faces. When enabling, the walk stops after the word
	/// WordPreviewCount - 1 places past WordObjectIndex; with index 2 and preview count 3 it stops
	/// after i = 4. When disabling, it walks the whole list, so every word is hidden. Null entries
	/// are skipped.
	/// </summary>
	public override void ChangeRenderer(bool it_renders_letters)
	{
		ItShouldRenderLetters = it_renders_letters;
		
		if (WordObjectArray == null)
		{
			Debug.LogError("WordObjectArray is null: Check that the script is activated", this);
			return;
		}

		for (int i = 0; i < WordObjectArray.Count; ++i)
		{
			if (WordObjectArray[i] == null)
			{
				continue;
			}

			Transform word_transform = WordObjectArray[i].transform;

			WordObjectArray[i].GetComponent<UnityEngine.Renderer>().enabled = it_renders_letters;

			if (GAMEOBJECT_MANAGER.MainCamera)
			{
				// Looking at position plus the camera's forward vector aligns the text with the
				// camera's rotation instead of pointing it at the camera's position.
				word_transform.LookAt(
					word_transform.position + GAMEOBJECT_MANAGER.MainCamera.transform.rotation * Vector3.forward,
					GAMEOBJECT_MANAGER.MainCamera.transform.rotation * Vector3.up);
			}

			if (it_renders_letters && i - WordObjectIndex >= WordPreviewCount - 1)
			{
				break;
			}
		}
	}

	public override bool IsUI()
	{
		return false;
	}

	/// <summary>
	/// Applies position, colour and size at once with no tween; ResetWords uses this, while
	/// UseNextWord animates through MoveWord instead.
	/// </summary>
	protected void ApplyWordSetup(ref TextMeshPro text_object, WORD_DESCRIPTION word_description)
	{
		text_object.transform.position = word_description.position;
		text_object.color = word_description.color;
		text_object.fontSize = word_description.size;
	}

	protected override void Awake()
	{
		base.Awake();

		// In edit mode it returns before subscribing, so the handlers below are hooked only during
		// play.
		if (!Application.isPlaying)
		{
			return;
		}

		DictionaryList.OnDictionaryLoaded += DictionaryList_OnDictionaryLoaded;

		OnItIsRevealedChanged += INTERACTABLE_WORLD_TEXT_OnItIsRevealedChanged;

		// Requires the player object, with a PLAYER_MOVEMENT component, to exist when Awake runs.
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += INTERACTABLE_WORLD_TEXT_OnPlayerDeath;
	}


	/// <summary>
	/// Stopping the burn here keeps BurnWord from reaching WordCompleted after the player has died.
	/// </summary>
	private void INTERACTABLE_WORLD_TEXT_OnPlayerDeath()
	{
		if (BurnCoroutine != null)
		{
			StopCoroutine(BurnCoroutine);
		}
	}

	/// <summary>
	/// Drives the material's _Burning value from elapsed time over the fire burn time, which is
	/// reread every frame, with a floor of 0.25. With a 2 s burn, 0.3 s gives 0.15, raised to 0.25;
	/// 1 s gives 0.5. When the loop ends, it counts the burn, updates the Steam stat if Steam is
	/// initialised and stats have been received, and completes the word.
	/// </summary>
	protected IEnumerator BurnWord(TextMeshPro text_object)
	{
		float timer = 0;

		while (timer < GAMEOBJECT_MANAGER.SkillManager.GetFireBurnTime())
		{
			timer += Time.deltaTime;
			float percentage = timer / GAMEOBJECT_MANAGER.SkillManager.GetFireBurnTime();

			if (percentage < 0.25f)
			{
				percentage = 0.25f;
			}
			text_object.fontMaterial.SetFloat("_Burning", percentage);
			yield return null;
		}

		// The word is completed only if words remain, so a burn that ends after the last word has
		// already been finished does nothing.
		if (WordIndex < WordArray.Count)
		{
			GAMEOBJECT_MANAGER.StatisticsManager.EnemyBurnedCount++;

			if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
			{
				Steamworks.SteamUserStats.SetStat("burnt_words", GAMEOBJECT_MANAGER.StatisticsManager.EnemyBurnedCount);
			}

			WordCompleted(false, true);
		}
	}

	/// <summary>
	/// Builds a description for the word at a signed offset from the current word. The colour comes
	/// from the magic type, with alpha reduced per step of distance. The size is the template font
	/// size divided by the distance plus one; template size 12 at index 2 gives 4. Negative
	/// indices, used for ribbon words behind the current one, use the same distance.
	/// GetTextPosition supplies the position and returns this word's half extent for chaining.
	/// </summary>
	protected WORD_DESCRIPTION ComputeWordSetup(MonoBehaviour text_object, int word_index, Vector3 previous_position, Vector3 previous_half_extent, out Vector3 half_extent)
	{
		TextMeshPro tmp_type_word = TextTemplate as TextMeshPro;

		WORD_DESCRIPTION word_description = new WORD_DESCRIPTION();

		word_description.color = GAMEOBJECT_MANAGER.MagicManager.GetMagicColor(MagicType);
		word_description.color.a = 1f - Mathf.Abs(word_index) * PreviewWordAlphaFalloff;
		word_description.text_object = text_object;
		word_description.size = tmp_type_word.fontSize / (Mathf.Abs(word_index) + 1);
		word_description.position = GetTextPosition(word_description, word_index, previous_position, previous_half_extent, out half_extent);

		return word_description;
	}

	protected virtual void DictionaryList_OnDictionaryLoaded()
	{
		// Replaces each word with a random one from DictionaryCategory. The loop is bounded by
		// WordArray.Count, so WordObjectArray must have at least as many entries. Locked magic
		// shows random symbols of the same length; otherwise the word is shown in uppercase.
		for (int i = 0; i < WordArray.Count; ++i)
		{
			TextMeshPro text_mesh = WordObjectArray[i] as TextMeshPro;

			WordArray[i] = DictionaryList.GetRandomizedWord(DictionaryCategory);

			if (!GAMEOBJECT_MANAGER.MagicManager.IsMagicAvailable(MagicType))
			{
				text_mesh.text = GAMEOBJECT_MANAGER.MagicManager.GetRandomizedSymbolsWord(MagicType, WordArray[i].Length);
			}
			else
			{
				text_mesh.text = WordArray[i].ToUpper();
			}
		}
	}

	protected override string GetPredefinedWord()
	{
		return null;
	}

	/// <summary>
	/// Measures the word at its target size by briefly setting the font size, forcing a mesh
	/// rebuild and reading the bounds, then restores the old size so MoveWord can tween from it.
	/// Word 0 is anchored WordBaseLineHeight above this object. Other words start from the previous
	/// word's position and are offset by the spacing plus both half extents. For example, in
	/// Up/Linear with the previous word at y = 3, half heights 0.4 and 0.3, and spacing 0.75, the
	/// word lands at y = 4.45; index -1 lands at 1.55.
	/// </summary>
	protected Vector3 GetTextPosition(WORD_DESCRIPTION word_description, int word_index, Vector3 previous_position, Vector3 previous_half_extent, out Vector3 half_extent)
	{
		Vector3 half_extent_sum = Vector3.zero;
		Vector3 position = Vector3.zero;
		TextMeshPro tmp_word = word_description.text_object as TextMeshPro;

		float save_size = tmp_word.fontSize;
		float wordSpacing = 0;

		tmp_word.fontSize = word_description.size;
		// Without ForceMeshUpdate the bounds would still reflect the old font size.
		tmp_word.ForceMeshUpdate();

		half_extent = tmp_word.bounds.extents;

		tmp_word.fontSize = save_size;

		// For word 0, half_extent_sum and wordSpacing stay zero, so every layout below returns the
		// anchor itself.
		if (word_index == 0)
		{
			position = (transform.position + new Vector3(0, WordBaseLineHeight, 0));
		}
		else
		{
			half_extent_sum = half_extent + previous_half_extent;
			wordSpacing = WordSpacing;
			position = previous_position;
		}

		int direction;

		if (word_index < 0)
		{
			direction = -1;
		}
		else
		{
			direction = 1;
		}

		switch (TextEffectOrientation)
		{
			case TEXT_EFFECT_ORIENTATION.Up:
			{
				switch (TextEffect)
				{
					case INTERACTABLE_TEXT.TEXT_EFFECT.Linear:
					case INTERACTABLE_TEXT.TEXT_EFFECT.Letter:
						return position + new Vector3(0, wordSpacing + half_extent_sum.y, 0) * direction;
					case INTERACTABLE_TEXT.TEXT_EFFECT.Circular:
						// With alpha = PI / WordPreviewCount, that many steps cover half a circle.
						// With a preview count of 4, index 2 is at angle PI/2 and is offset (0,
						// -0.75) from the previous word at default spacing.
						float alpha = (Mathf.PI * 2) / (WordPreviewCount * 2);
						return position + new Vector3(wordSpacing * Mathf.Cos(alpha * word_index) * direction, -wordSpacing * Mathf.Sin(alpha * word_index) * direction);
				}

				break;
			}
			case TEXT_EFFECT_ORIENTATION.Down:
			{
				switch (TextEffect)
				{
					case INTERACTABLE_TEXT.TEXT_EFFECT.Linear:
					case INTERACTABLE_TEXT.TEXT_EFFECT.Letter:
						return position - new Vector3(0, wordSpacing + half_extent_sum.y, 0) * direction;
					case INTERACTABLE_TEXT.TEXT_EFFECT.Circular:
						float alpha = (Mathf.PI * 2) / (WordPreviewCount * 2);
						return position + new Vector3(wordSpacing * Mathf.Cos(alpha * word_index) * direction, -wordSpacing * Mathf.Sin(alpha * word_index) * direction);
				}

				break;
			}
			case TEXT_EFFECT_ORIENTATION.Left:
			{
				switch (TextEffect)
				{
					case INTERACTABLE_TEXT.TEXT_EFFECT.Linear:
					case INTERACTABLE_TEXT.TEXT_EFFECT.Letter:
						// Left and Right shift by the same amount on both x and z, moving
						// diagonally in the XZ plane; their circular case also lies in the XZ
						// plane rather than XY.
						return position - new Vector3(wordSpacing + half_extent_sum.x, 0, wordSpacing + half_extent_sum.x) * direction;
					case INTERACTABLE_TEXT.TEXT_EFFECT.Circular:
						float alpha = (Mathf.PI * 2) / (WordPreviewCount * 2);
						return position + new Vector3(wordSpacing * Mathf.Cos(alpha * word_index) * direction, 0, -wordSpacing * Mathf.Sin(alpha * word_index) * direction);
				}

				break;
			}
			case TEXT_EFFECT_ORIENTATION.Right:
			{
				switch (TextEffect)
				{
					case INTERACTABLE_TEXT.TEXT_EFFECT.Linear:
					case INTERACTABLE_TEXT.TEXT_EFFECT.Letter:
						return position + new Vector3(wordSpacing + half_extent_sum.x, 0, wordSpacing + half_extent_sum.x) * direction;
					case INTERACTABLE_TEXT.TEXT_EFFECT.Circular:
						float alpha = (Mathf.PI * 2) / (WordPreviewCount * 2);
						return position + new Vector3(wordSpacing * Mathf.Cos(alpha * word_index) * direction, 0, -wordSpacing * Mathf.Sin(alpha * word_index) * direction);
				}

				break;
			}
		}

		// Used only when the orientation or effect matches no case above; this vector is not
		// relative to this object or the previous word.
		return new Vector3(0, WordBaseLineHeight + WordSpacing, 0);
	}

	/// <summary>
	/// Tweens position, colour and size from their current values to the description over
	/// WordTransitionTime. Progress comes from the shared NextWordTimer, which UseNextWord resets
	/// to 0. At the end, all three are snapped to the exact targets because the last frame's
	/// fraction can overshoot 1.
	/// </summary>
	protected override IEnumerator MoveWord(WORD_DESCRIPTION word_description)
	{
		TextMeshPro text_object = word_description.text_object as TextMeshPro;
		Vector3 origin = text_object.transform.position;
		Vector3 destination = word_description.position;
		Color starting_color = text_object.color;
		Color target_color = word_description.color;
		float origin_size = text_object.fontSize;
		float target_size = word_description.size;

		while (NextWordTimer < WordTransitionTime)
		{
			NextWordTimer += Time.deltaTime;
			float percentage = NextWordTimer / WordTransitionTime;

			text_object.transform.position = Vector3.Lerp(origin, destination, percentage);
			text_object.color = Color.Lerp(starting_color, target_color, percentage);
			text_object.fontSize = Mathf.Lerp(origin_size, target_size, percentage);

			/* compute charactrt matching the final word */
			UpdateLetters(PreviousTypingLength, false);

			yield return null;
		}

		text_object.transform.position = destination;
		text_object.color = target_color;
		text_object.fontSize = target_size;
	}

	/// <summary>
	/// Does nothing without a template. Each clone starts hidden until ChangeRenderer enables it,
	/// and is coloured by ResetLetters. WordArray must hold at least GetNumberOfWordsRequired
	/// entries.
	/// </summary>
	protected override void PrepareWords()
	{
		if (TextTemplate == null)
		{
			return;
		}

		WordParent = new GameObject("word_parent");
		WordParent.transform.position = transform.position;
		WordParent.transform.parent = transform;

		for (int i = 0; i < GetNumberOfWordsRequired(); ++i)
		{
			Transform new_type_word = Instantiate(TextTemplate.transform, Vector3.zero, Quaternion.identity) as Transform;
			TextMeshPro tmp_type_word = new_type_word.GetComponent<TextMeshPro>();

			new_type_word.position = WordParent.transform.position;
			new_type_word.parent = WordParent.transform;

			if (!GAMEOBJECT_MANAGER.MagicManager.IsMagicAvailable(MagicType))
			{
				tmp_type_word.text = GAMEOBJECT_MANAGER.MagicManager.GetRandomizedSymbolsWord(MagicType, WordArray[i].Length);
				// Removing before adding keeps the handler subscribed once, even though this runs
				// for every word.
				GAMEOBJECT_MANAGER.MagicManager.OnMagicUnlocked -= MagicManager_OnMagicUnlocked;
				GAMEOBJECT_MANAGER.MagicManager.OnMagicUnlocked += MagicManager_OnMagicUnlocked;
			}
			else
			{
				tmp_type_word.text = WordArray[i].ToUpper();
			}
		
			tmp_type_word.GetComponent<UnityEngine.Renderer>().enabled = false;

			WordObjectArray.Add(tmp_type_word);

			ResetLetters(tmp_type_word, i);
		}
	}

	/// <summary>
	/// Paints all four vertices of every character's quad with the magic colour. In Letter mode,
	/// alpha fades along the word as max(1 - (i / (length - 1)) / falloff, 0). For length 5 and
	/// falloff 0.5, i = 1 gives visibility 0.5 (alpha 127) and i = 2 gives 0.
	/// </summary>
	protected override void ResetLetters(MonoBehaviour text_mesh, int word_index)
	{
		if (text_mesh != null)
		{
			TextMeshPro tmp = text_mesh as TextMeshPro;

			Color32[] colors = tmp.mesh.colors32;

			Color32 final_color = GAMEOBJECT_MANAGER.MagicManager.GetMagicColor(MagicType);

			for (int i = 0; i < tmp.textInfo.characterInfo.Length; ++i)
			{
				short index = tmp.textInfo.characterInfo[i].vertexIndex;

				if (TextEffect == TEXT_EFFECT.Letter)
				{
					float perc = (float)i / (WordArray[word_index].Length - 1);
					float visibility = Mathf.Max(1 - perc / LetterEffectVisibilityFalloff, 0);
					final_color.a = (byte)(255 * visibility);
				}

				colors[index] = final_color;
				colors[index + 1] = final_color;
				colors[index + 2] = final_color;
				colors[index + 3] = final_color;
			}

			tmp.mesh.colors32 = colors;
		}
	}

	/// <summary>
	/// Places every word from index 0 immediately, chaining each from the previous word's position
	/// and extent. It reactivates words that UseNextWord deactivated and resets the outline colour
	/// to black.
	/// </summary>
	protected override void ResetWords()
	{
		Vector3 previous_half_extent = new Vector3();
		Vector3 previous_position = new Vector3();

		if (OnWordReset != null)
		{
			OnWordReset();
		}

		for (int i = 0; i < WordObjectArray.Count; ++i)
		{
			TextMeshPro tmp = WordObjectArray[i] as TextMeshPro;

			Vector3 word_half_extent;
			WORD_DESCRIPTION word_description = ComputeWordSetup(WordObjectArray[i], i, previous_position, previous_half_extent, out word_half_extent);

			tmp.gameObject.SetActive(true);
			tmp.fontMaterial.SetColor("_OutlineColor", Color.black);
			ApplyWordSetup(ref tmp, word_description);

			previous_half_extent = word_half_extent;
			previous_position = word_description.position;
		}
	}

	protected override void	Start()
	{
		base.Start();

		// Registers with the typing manager now if the map is already loaded, otherwise when the
		// map finishes loading.
		if (GAMEOBJECT_MANAGER.TileManagerLayer.MapIsLoaded)
		{
			TileManagerLayer_OnMapLoaded();		
		}
		else
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.OnMapLoaded += TileManagerLayer_OnMapLoaded;
		}

		// Crystals themselves are not revealed this way. Any other text inside a crystal's or
		// reward light's radius starts revealed if that source is on, and follows its later
		// changes.
		if (INTERACTABLE_SMALL_CRYSTAL.CrystalArray != null && this.GetType() != typeof(INTERACTABLE_SMALL_CRYSTAL))
		{
			foreach (INTERACTABLE_SMALL_CRYSTAL crystal in INTERACTABLE_SMALL_CRYSTAL.CrystalArray)
			{
				if (crystal != null && crystal.LightRadiusContainsPosition(transform.position))
				{
					if (crystal.PowerIsUp)
					{
						ItIsRevealed = true;
					}

					crystal.OnLightChanged += light_crystal_OnLightChanged;
				}
			}
		}

		if (REWARD_LIGHT.LightArray != null && this.GetType() != typeof(INTERACTABLE_SMALL_CRYSTAL))
		{
			foreach (REWARD_LIGHT light in REWARD_LIGHT.LightArray)
			{
				if (light != null && light.LightRadiusContainsPosition(transform.position))
				{
					Debug.Log("found my light: " + light.name);
					if (light.ItIsLit)
					{
						ItIsRevealed = true;
					}

					light.OnLightChanged += light_crystal_OnLightChanged;
				}
			}
		}
	}

	/// <summary>
	/// Burns the current word object; stopping the previous burn first keeps only one burn running.
	/// </summary>
	protected override void StartFireEffect()
	{
		if (WordObjectIndex < WordObjectArray.Count)
		{
			if (BurnCoroutine != null)
			{
				StopCoroutine(BurnCoroutine);
			}

			BurnCoroutine = BurnWord(WordObjectArray[WordObjectIndex] as TextMeshPro);
			StartCoroutine(BurnCoroutine);
		}
	}

	protected override void StartWordCompletedEffect()
	{
		// Combo intensity picks one of four effects by quarter. A value of 60 gives 0.6, which
		// selects piou3, and emits round(15) + 1 = 16 particles from each emitter.
		float combo_intensity = GAMEOBJECT_MANAGER.ComboManager.GetComboIntensityValue() / 100f;
		int emission_count = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ComboManager.GetComboIntensityValue() / 4f) + 1;
		TextMeshPro current_word_object = GetCurrentWordObject() as TextMeshPro;

		if (current_word_object == null)
		{
			return;
		}

		GameObject particle_prefab;
		GameObject particle;
		GameObject particle_2;

		if (combo_intensity < 0.25f)
		{
			particle_prefab = Resources.Load("Effects/piou") as GameObject;
		}
		else if (combo_intensity < 0.50f)
		{
			particle_prefab = Resources.Load("Effects/piou2") as GameObject;
		}
		else if (combo_intensity < 0.75f)
		{
			particle_prefab = Resources.Load("Effects/piou3") as GameObject;
		}
		else
		{
			particle_prefab = Resources.Load("Effects/piou4") as GameObject;
		}

		particle = GameObject.Instantiate(particle_prefab);
		particle_2 = GameObject.Instantiate(particle_prefab);

		// Both emitters are placed one unit left and right of the word and turned 90 degrees
		// outward about world Y.
		particle.transform.parent = current_word_object.transform;
		particle_2.transform.parent = current_word_object.transform;

		particle.transform.position = current_word_object.transform.position;
		particle_2.transform.position = current_word_object.transform.position;

		particle.transform.localRotation = Quaternion.identity;
		particle_2.transform.localRotation = Quaternion.identity;
		particle.transform.localPosition = new Vector3(-1, 0, 0);
		particle_2.transform.localPosition = new Vector3(1, 0, 0);

		particle.transform.Rotate(0, -90, 0, Space.World);
		particle_2.transform.Rotate(0, 90, 0, Space.World);

		// They are then re-parented to this object with their world pose kept, so later moves or
		// deactivation of the word do not carry them along. Both are destroyed after 2 s.
		particle.transform.parent = transform;
		particle_2.transform.parent = transform;

		particle.GetComponent<ParticleSystem>().Emit(emission_count);
		particle_2.GetComponent<ParticleSystem>().Emit(emission_count);

		GameObject.Destroy(particle, 2);
		GameObject.Destroy(particle_2, 2);
	}

	protected virtual void TileManagerLayer_OnMapLoaded()
	{
		GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);
	}

	protected override void UpdateLetters(int current_length, bool it_is_potential = false)
	{
		// Both the word-object index and the word index must be in range, since the colours come
		// from one list and the lengths from the other.
		if (WordObjectIndex < WordObjectArray.Count && WordIndex < WordArray.Count)
		{
			TextMeshPro tmp = WordObjectArray[WordObjectIndex] as TextMeshPro;


			Color32[] colors = tmp.mesh.colors32;

			Color32 final_color;

			// Spaces in the typed prefix are added to the count. For "ab cd" with current_length
			// 3, the prefix "ab " holds one space, giving count 4.
			int count = current_length + (WordArray[WordIndex].Substring(0, current_length).CountOccurence(" "));

			// A potential match paints typed characters opaque grey; a confirmed one paints them
			// near-opaque black.
			if (it_is_potential)
			{
				final_color.r = 127;
				final_color.g = 127;
				final_color.b = 127;
				final_color.a = 255;
			}
			else
			{
				final_color.r = 0;
				final_color.g = 0;
				final_color.b = 0;
				final_color.a = 230;
			}

			for (int i = 0; i < count; ++i)
			{
				short index = tmp.textInfo.characterInfo[i].vertexIndex;

				colors[index] = final_color;
				colors[index + 1] = final_color;
				colors[index + 2] = final_color;
				colors[index + 3] = final_color;
			}

			if (TextEffect == TEXT_EFFECT.Letter)
			{
				// In Letter mode, untyped characters fade with distance from the typing point,
				// using the same formula as ResetLetters.
				for (int i = count; i < WordArray[WordIndex].Length; ++i)
				{
					Color32 magic_color = GAMEOBJECT_MANAGER.MagicManager.GetMagicColor(MagicType);
					short index = tmp.textInfo.characterInfo[i].vertexIndex;
					float perc = (float)(i - count) / (WordArray[WordIndex].Length - 1);
					float visibility = Mathf.Max(1 - perc / LetterEffectVisibilityFalloff, 0);
					magic_color.a = (byte)(255 * visibility);

					colors[index] = magic_color;
					colors[index + 1] = magic_color;
					colors[index + 2] = magic_color;
					colors[index + 3] = magic_color;
				}
			}

			tmp.mesh.colors32 = colors;

			// PreviousTypingLength only grows; MoveWord reuses it to recolour during transitions.
			if (PreviousTypingLength < current_length)
			{
				PreviousTypingLength = current_length;
			}
		}
	}

	/// <summary>
	/// In ribbon mode, the current word and every word before it move behind with indices -1, -2,
	/// and so on, chained from the current word's position. Otherwise the current word is hidden.
	/// After the index advances, the remaining words are laid out from index 0. With four words at
	/// index 1, words 1 and 0 get -1 and -2, then words 2 and 3 get 0 and 1.
	/// </summary>
	protected override void UseNextWord()
	{
		Vector3 previous_half_extent = new Vector3();
		Vector3 previous_position = new Vector3();

		NextWordTimer = 0;

		if (OnNextWordUsed != null)
		{
			OnNextWordUsed();
		}

		if (ItIsARibbon)
		{
			previous_position = WordObjectArray[WordObjectIndex].transform.position;
			previous_half_extent = (WordObjectArray[WordObjectIndex] as TextMeshPro).bounds.extents;

			for (int i = WordObjectIndex; i >= 0; --i)
			{
				int true_index = i - WordObjectIndex - 1;
				Vector3 word_half_extent;
				WORD_DESCRIPTION word_description = ComputeWordSetup(WordObjectArray[i], true_index, previous_position, previous_half_extent, out word_half_extent);

				StartCoroutine(MoveWord(word_description));

				previous_half_extent = word_half_extent;
				previous_position = word_description.position;
			}
		}
		else
		{
			WordObjectArray[WordObjectIndex].gameObject.SetActive(false);
		}

		++WordObjectIndex;

		previous_half_extent = Vector3.zero;
		previous_position = Vector3.zero;

		for (int i = WordObjectIndex; i < WordObjectArray.Count; ++i)
		{
			int true_index = i - WordObjectIndex;
			Vector3 word_half_extent;
			WORD_DESCRIPTION word_description = ComputeWordSetup(WordObjectArray[i], true_index, previous_position, previous_half_extent, out word_half_extent);

			StartCoroutine(MoveWord(word_description));

			previous_half_extent = word_half_extent;
			previous_position = word_description.position;
		}

		// Re-enabling renderers shows preview words that have just come into range.
		if (GAMEOBJECT_MANAGER.TypingManager.IsWriting() && ItIsRevealed)
		{
			ChangeRenderer(true);
		}
	}


	private void RemoveFromManagers()
	{
		// Each manager is checked for existence before it is used, since this runs from OnDestroy.
		if (GAMEOBJECT_MANAGER.HasTileManagerLayer())
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.OnMapLoaded -= TileManagerLayer_OnMapLoaded;
		}

		if (GAMEOBJECT_MANAGER.HasTypingManager())
		{
			GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
			GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
		}
	}

	private float GetPointsPerLetter()
	{
		// Half of PointsOnDeath, truncated, spread over the total letter count: 25 points and 10
		// letters give 12 / 10 = 1.2.
		float points = (int)(PointsOnDeath * 0.5f);
		int letter_count = 0;

		foreach (string word in WordArray)
		{
			letter_count += word.Length;
		}

		return points / letter_count;
	}

	private void INTERACTABLE_WORLD_TEXT_OnItIsRevealedChanged(bool new_value)
	{
		// Revealing registers the text; hiding removes it from both typing-manager lists and hides
		// its words.
		if (new_value)
		{
			GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);
		}
		else
		{
			GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
			GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
			ChangeRenderer(false);
		}
	}

	private void light_crystal_OnLightChanged(bool light_is_on)
	{
		// The flag mirrors whichever covering crystal or light changed last.
		ItIsRevealed = light_is_on;
	}

	private void MagicManager_OnMagicUnlocked(MAGIC_TYPE magic_type)
	{
		// When this text's magic type unlocks, the symbol placeholders are replaced by the real
		// words in uppercase.
		if (MagicType == magic_type)
		{
			for (int i = 0; i < WordArray.Count; ++i)
			{
				TextMeshPro tmp = WordObjectArray[i] as TextMeshPro;

				tmp.text = WordArray[i].ToUpper();
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		RemoveFromManagers();
		DictionaryList.OnDictionaryLoaded -= DictionaryList_OnDictionaryLoaded;

		// Unsubscribes from every crystal and light, not only the nearby ones; removing a handler
		// that was never added has no effect.
		if (INTERACTABLE_SMALL_CRYSTAL.CrystalArray != null)
		{
			foreach (INTERACTABLE_SMALL_CRYSTAL crystal in INTERACTABLE_SMALL_CRYSTAL.CrystalArray)
			{
				crystal.OnLightChanged -= light_crystal_OnLightChanged;
			}
		}

		if (REWARD_LIGHT.LightArray != null)
		{
			foreach (REWARD_LIGHT light in REWARD_LIGHT.LightArray)
			{
				light.OnLightChanged -= light_crystal_OnLightChanged;
			}
		}

		if (GAMEOBJECT_MANAGER.MagicManager != null)
		{
			GAMEOBJECT_MANAGER.MagicManager.OnMagicUnlocked -= MagicManager_OnMagicUnlocked;
		}

		if (GAMEOBJECT_MANAGER.Player != null)
		{
			GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath -= INTERACTABLE_WORLD_TEXT_OnPlayerDeath;
		}
	}
}
