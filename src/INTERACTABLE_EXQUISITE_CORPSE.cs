/*
 * Builds a random sentence from a fixed grammar of word rules and hands it out word by word as a
 * world-text interactable. Awake assembles the rules, expands them into Sentence, and gathers the
 * Animation of each child under intermediate_parent; GetNewWord then returns the words in order.
 * Each used word makes one random child play its fall animation, and a word reset returns all
 * children to idle. Once the mode reaches Changing, Update moves it to Active and on the next
 * update registers the interactable as used, sets it Dead and destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class INTERACTABLE_EXQUISITE_CORPSE : INTERACTABLE_WORLD_TEXT
{
	// HELPER CLASSES

	class EXQUISITE_CORPSE_RULESET
	{
		/// <summary>
		/// A rule either has literal Text, added as is, or draws a random word from
		/// DictionaryCategory, with optional LeftWord and RightWord rules expanded before and after
		/// it.
		/// </summary>
		public bool ItHasTwoSizes = true;
		public bool ItIsOptional = false;
		public bool ItIsALinker = false;
		public bool ItIsMale = true;
		public string DictionaryCategory;
		public string Text = string.Empty;
		public EXQUISITE_CORPSE_RULESET LeftWord;
		public EXQUISITE_CORPSE_RULESET RightWord;
	}

	// PUBLIC OBJECTS

	public int WordCount = 16;
	public EXQUISITE_CORPSE_WORD_SIZE WordLength = EXQUISITE_CORPSE_WORD_SIZE.Short;

	List<Animation> AnimationChildren = new List<Animation>();
	int CurrentWordIndex;
	List<EXQUISITE_CORPSE_RULESET> RulesetArray;
	List<string> Sentence;

	// PUBLIC METHODS

	public void Activate()
	{
		SetMode(INTERACTION_MODE.Dead, false);
		Destroy(gameObject);
	}
	
	public override void ReactivateAfterLoad()
	{
		Activate();
	}
	
	// PROTECTED METHODS

	protected override void Awake()
	{
		SetupCorpseRuleset();
		GenerateExquisiteCorpse();

		base.Awake();
		
		foreach(Transform child in transform.FindChild("intermediate_parent"))
		{
		  // Every child needs an Animation with an exquisite_idle clip here, since there is no
		  // null check.
		  child.GetComponent<Animation>()["exquisite_idle"].speed = .2f;
			Animation animation = child.GetComponent<Animation>();
			AnimationChildren.Add(animation);
		}
		
		// Starting one before the first word lets GetNewWord's pre-increment return Sentence[0];
		// calls beyond Sentence.Count throw.
		CurrentWordIndex = -1;
		
		OnNextWordUsed += INTERACTABLE_EXQUISITE_CORPSE_OnNextWordUsed;
		OnWordReset += INTERACTABLE_EXQUISITE_CORPSE_OnWordReset;
	}

	protected override string GetNewWord()
	{
		CurrentWordIndex++;
		return Sentence[CurrentWordIndex];
	}

	protected override int GetNumberOfWordsRequired()
	{
		return Sentence.Count;
	}

	protected override void Start ()
	{
		base.Start();
	}
	
	protected override void Update()
	{
		base.Update();

		if(!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;

		// Changing becomes Active in one update and Active leads to Activate on the next, so the
		// object is destroyed two updates after it starts changing.
		switch(CurrentMode)
		{
			case INTERACTION_MODE.Changing:
				SetMode(INTERACTION_MODE.Active, false);
			break;
			case INTERACTION_MODE.Active:
				GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
				Activate();
			break;
			default:
			break;
		}
	}
	
	// PRIVATE METHODS

	void GenerateExquisiteCorpse()
	{
		int word_index = 0;
		int optional_use_count = 1;
		// WordCount 16 gives 1, 24 gives 2, and 8 gives 0, raised to 1 below; under 8 the count is
		// -1 and one increment leaves 0, so no pass runs and Sentence stays empty.
		int linker_use_count = WordCount / 8 - 1;
		
		Sentence = new List<string>(WordCount);
		
		if(linker_use_count <= 0)
		   linker_use_count++;
		
		// Each pass walks all seven rules and ends with the AndWord linker, which uses up one
		// count, so WordCount 16 makes a single pass that ends in an AndWord word.
		while(linker_use_count > 0)
		{
			foreach(EXQUISITE_CORPSE_RULESET ruleset in RulesetArray)
				ResolveRuleset(ruleset, ref word_index, ref optional_use_count, ref linker_use_count);
		}
	}
	
	void INTERACTABLE_EXQUISITE_CORPSE_OnNextWordUsed()
	{
		PlayAnimFall();
	}

	void INTERACTABLE_EXQUISITE_CORPSE_OnWordReset()
	{
		ResetAnim();
	}

	void PlayAnimFall()
	{
		// Each falling child is removed from the list, so it falls only once until ResetAnim
		// rebuilds the list; with no children left nothing plays.
		int index = Random.Range(0,AnimationChildren.Count);
		if(AnimationChildren.Count > 0)
		{
			AnimationChildren[index].Play("exquisite_fall");
			AnimationChildren.RemoveAt(index);
		}
	
	}
	
	void ResetAnim()
	{
        // Unlike Awake, children without an Animation are skipped here.
        AnimationChildren.Clear();
	    foreach (Transform child in transform.FindChild("intermediate_parent"))
	    {
            Animation animation = child.GetComponent<Animation>();
            if (animation != null)
            {
                AnimationChildren.Add(animation);   
            }
	    }

        foreach (Animation anim in AnimationChildren)
	    {
            anim.Play("exquisite_idle");
	    }

	}

	void ResolveRuleset(EXQUISITE_CORPSE_RULESET ruleset, ref int word_index, ref int optional_use_count, ref int linker_use_count)
	{
		// A Text rule adds its literal and stops, so its LeftWord and RightWord are never
		// expanded.
		if(ruleset.Text != string.Empty)
		{
			Sentence.Add(ruleset.Text);
			
			if(ruleset.ItIsALinker && linker_use_count > 0)
				linker_use_count--;
			
			return;
		}
		
		if(ruleset.LeftWord != null)
			ResolveRuleset(ruleset.LeftWord, ref word_index, ref optional_use_count, ref linker_use_count);

		// While optional_use_count lasts (1 per sentence), an optional rule is dropped on a coin
		// flip, so at most one optional adjective is left out; any LeftWord has already been added
		// by then.
		if(ruleset.ItIsOptional && optional_use_count > 0 && Random.Range(0,2) == 0)
		{
			optional_use_count--;
			return;
		}

		// A linker adds its word only while linker_use_count is positive, using one up.
		if(ruleset.ItIsALinker)
		{
			if(linker_use_count > 0)
				linker_use_count--;
			else
				return;
		}
		
		// Two-size categories get S or L from WordLength, so NounLivMasc becomes NounLivMascS for
		// short words.
		if(ruleset.ItHasTwoSizes)
			Sentence.Add(DictionaryList.GetRandomizedWord(ruleset.DictionaryCategory + (WordLength == EXQUISITE_CORPSE_WORD_SIZE.Short ? "S" : "L")));
		else
			Sentence.Add(DictionaryList.GetRandomizedWord(ruleset.DictionaryCategory));

		if(ruleset.RightWord != null)
			ResolveRuleset(ruleset.RightWord, ref word_index, ref optional_use_count, ref linker_use_count);
	}
	
	void SetupCorpseRuleset()
	{
		// The rules read in order: "the", optional adjective and living noun, adverb, verb, "the",
		// optional adjective and object noun, then the AndWord linker.
		RulesetArray = new List<EXQUISITE_CORPSE_RULESET>(WordCount);
		
		EXQUISITE_CORPSE_RULESET ruleset1 = new EXQUISITE_CORPSE_RULESET();
		ruleset1.Text = "the";
		RulesetArray.Add(ruleset1);
		
		EXQUISITE_CORPSE_RULESET ruleset2 = new EXQUISITE_CORPSE_RULESET();
		ruleset2.DictionaryCategory = "NounLivMasc";
		ruleset2.LeftWord = new EXQUISITE_CORPSE_RULESET();
		ruleset2.LeftWord.DictionaryCategory = "AdjLivLeftMasc"; 
		ruleset2.LeftWord.ItIsOptional = true;
		RulesetArray.Add(ruleset2);
		
		EXQUISITE_CORPSE_RULESET ruleset3 = new EXQUISITE_CORPSE_RULESET();
		ruleset3.DictionaryCategory = "Adverb";
		ruleset3.ItHasTwoSizes = false;
		RulesetArray.Add(ruleset3);

		EXQUISITE_CORPSE_RULESET ruleset4 = new EXQUISITE_CORPSE_RULESET();
		ruleset4.DictionaryCategory = "Verb";
		RulesetArray.Add(ruleset4);
		
		EXQUISITE_CORPSE_RULESET ruleset5 = new EXQUISITE_CORPSE_RULESET();
		ruleset5.Text = "the";
		RulesetArray.Add(ruleset5);
		
		EXQUISITE_CORPSE_RULESET ruleset6 = new EXQUISITE_CORPSE_RULESET();
		ruleset6.DictionaryCategory = "NounObjMasc";
		ruleset6.LeftWord = new EXQUISITE_CORPSE_RULESET();
		ruleset6.LeftWord.DictionaryCategory = "AdjObjLeftMasc";
		ruleset6.LeftWord.ItIsOptional = true;
		RulesetArray.Add(ruleset6);
		
		EXQUISITE_CORPSE_RULESET ruleset7 = new EXQUISITE_CORPSE_RULESET();
		ruleset7.DictionaryCategory = "AndWord";
		ruleset7.ItIsALinker = true;
		ruleset7.ItHasTwoSizes = false;
		RulesetArray.Add(ruleset7);
	}
}
