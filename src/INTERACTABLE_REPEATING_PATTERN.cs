/*
 * A world-text interactable whose words come from one dictionary entry split on "||", so it needs
 * as many words as that entry holds. Mode changes drive its effect and navigation: Changing is
 * passed straight on to Dead and the use is recorded with the tile manager, while Dead plays the
 * death effect and stops nav-mesh carving. A child map icon is shown only when the knowledge skill
 * reaches level 3, and after reveal also only while revealed. On reload the object is either set
 * Dead and taken out of typing, or destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class INTERACTABLE_REPEATING_PATTERN : INTERACTABLE_WORLD_TEXT
{  
    private EFFECT_BASE Effect;
    private NavMeshObstacle NavObstacle;
    public bool StaysAfterDestruction = true;
    private GameObject MapIcon;
    private int MapIconKnowledgeLevel = 3;




    public override void ReactivateAfterLoad()
    {
        if (StaysAfterDestruction) { SetMode(INTERACTION_MODE.Dead, true); GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this); }
        else { Destroy(gameObject); }
        
    }





    protected override void Awake()
    {
        base.Awake();
        if (!Application.isPlaying) { return; } //Don't do the following if we are in editor world

        NavObstacle = GetComponent<NavMeshObstacle>(); 

        Effect = GetComponent<EFFECT_BASE>();

        Transform child = transform.FindChild("MapIcon_chest");
        if (child != null)
        {
            MapIcon = child.gameObject;
            // At startup only the knowledge level decides the icon's visibility.
            MapIcon.SetActive(GAMEOBJECT_MANAGER.SkillManager.GetKnowledgeLevel() >= MapIconKnowledgeLevel);
        }

        GAMEOBJECT_MANAGER.SkillManager.OnSkillLevelChanged += SkillManager_OnSkillLevelChanged;
        OnCurrentModeChanged += INTERACTABLE_REPEATING_PATTERN_OnCurrentModeChanged;
        DictionaryList.OnDictionaryLoaded += DictionaryList_OnDictionaryLoaded;
        OnItIsRevealedChanged += INTERACTABLE_REPEATING_PATTERN_OnItIsRevealedChanged;
    }



    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (GAMEOBJECT_MANAGER.SkillManager != null)
        {
            GAMEOBJECT_MANAGER.SkillManager.OnSkillLevelChanged -= SkillManager_OnSkillLevelChanged;
        }
        DictionaryList.OnDictionaryLoaded -= DictionaryList_OnDictionaryLoaded;
    }



    void INTERACTABLE_REPEATING_PATTERN_OnItIsRevealedChanged(bool new_value)
    {
        if (MapIcon != null)
        {
            MapIcon.SetActive((new_value && GAMEOBJECT_MANAGER.SkillManager.GetKnowledgeLevel() >= MapIconKnowledgeLevel));
        }
     
    }



    protected override void DictionaryList_OnDictionaryLoaded()
    {
        FillWordArray();
    }




    protected override void FillWordArray()
    {
        // The list is built once; a later dictionary load leaves an existing list as it is.
        if (WordArray == null)
        {
			string WordsLine = GetNewWord ();
			// Logging does not stop the method, so a missing word still yields a one-word list
			// holding "NO_WORD".
			if (WordsLine == "NO_WORD"){ Debug.Log("Could not find a word for "+ DictionaryCategory); }
            // Empty pieces are dropped, so "a||b||||c" gives the three words a, b and c.
            string[] Words = WordsLine.Split(new string[] { "||" }, System.StringSplitOptions.RemoveEmptyEntries);
            WordArray = new List<string>(Words.Length);
            foreach (string s in Words)
            {
                WordArray.Add(s);
            }
        }
    }





    protected override int GetNumberOfWordsRequired()
    {
        // Until the list exists, one word is reported as required.
        if (WordArray != null) { return WordArray.Count; }
        else { return 1; }
    }




    void INTERACTABLE_REPEATING_PATTERN_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode) 
    {
        switch (new_mode)
        {
            case INTERACTION_MODE.Inactive:
                // The hit effect plays only when becoming Inactive straight from WordComplete.
                if (previous_mode == INTERACTION_MODE.WordComplete) { Effect.Hit(); }       
                break;

            case INTERACTION_MODE.Changing:
                SetMode(INTERACTION_MODE.Dead, false);
                GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
                break;

            case INTERACTION_MODE.Dead:
                Effect.Die(false);
                NavObstacle.carving = false;
                break;
        }
        
    }




    void SkillManager_OnSkillLevelChanged(LEVELABLE_ATTRIBUTE attribute, int new_value)
    {
        // Levels below 3 never hide the icon here; reaching 3 sets it to the current revealed
        // state.
        if (attribute == LEVELABLE_ATTRIBUTE.Knowledge && new_value >= MapIconKnowledgeLevel)
        {
            if (MapIcon != null)
            {
                MapIcon.SetActive(ItIsRevealed);
            }
        }

    }
}
