/*
 * Drives the skill page of the pause screen. Each levelable attribute has a column, found by name
 * under this object, that holds up to nine pip objects, a typeable button text and a description.
 * Start builds these lookups, refreshes every column, hides the page and then subscribes to the
 * toggle event and the skill manager events. After that, showing the page, a level change or an
 * unlock refreshes the pips, the button typeability and the unassigned point display from the
 * skill manager's values. The public LevelUp methods only forward an attribute to the skill
 * manager, and its level change event then updates the page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
//////////////////////////////////////////////////////////////////////
///	Sets the PauseSkillScreen's information and interaction
//////////////////////////////////////////////////////////////////////

public class INTERFACE_PAUSE_SKILL : INTERFACE_BASE 
{
    // The questionable array of skill pips. List contains ALL pips for the same category. 
    Dictionary<LEVELABLE_ATTRIBUTE, List<GameObject>> SkillPipArray;
    // The array of skill columns. Columns = per category
    GameObject[] SkillContainerArray;
    /// <summary>
    /// Button text per attribute. UpdateSkillText switches whether it can be typed.
    /// </summary>
    Dictionary<LEVELABLE_ATTRIBUTE, INTERACTABLE_UI_TEXT> SkillTextArray;
    Dictionary<LEVELABLE_ATTRIBUTE, INTERFACE_NON_TYPEABLE_TEXT> DescriptionTextArray;
    /// <summary>
    /// Raised each time the page is shown, after its columns and point text have been refreshed.
    /// </summary>
    public event VoidHandler OnDisplay;
    TMPro.TextMeshProUGUI SkillPointsText;
    TMPro.TextMeshProUGUI SkillPointsValueText;

    /// <summary>
    /// The false argument is passed to the skill manager unchanged. This page redraws through
    /// SkillManager_OnSkillLevelChanged, not here.
    /// </summary>
    public void GenericLevelUp(LEVELABLE_ATTRIBUTE attribute)
    {
        GAMEOBJECT_MANAGER.SkillManager.LevelSkillUp(attribute, false);
    }

    /// <summary>
    /// Each wrapper fixes one attribute and forwards it to GenericLevelUp.
    /// </summary>
    public void LevelUpAgility()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Agility);
    }
    public void LevelUpFire()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Fire);
    }
    public void LevelUpIce()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Ice);
    }
    public void LevelUpInstinct()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Instinct);
    }
    public void LevelUpIntensity()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Intensity);
    }
    public void LevelUpKnockback()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Knockback);
    }
    public void LevelUpKnowledge()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Knowledge);
    }
    public void LevelUpLightning()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Lightning);
    }
    public void LevelUpPrecision()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Precision);
    }
    public void LevelUpTeleport()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Teleport);
    }
    public void LevelUpVelocity()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Velocity);
    }
    public void LevelUpWind()
    {
        GenericLevelUp(LEVELABLE_ATTRIBUTE.Wind);
    }

    protected override void Awake () 
    {
        base.Awake();
        // Grab all the texts from our canvas
        SkillPointsText = transform.FindChild("AttributePointsBkg/AttributePointsText").GetComponent<TMPro.TextMeshProUGUI>();
        SkillPointsValueText = transform.FindChild("AttributePointsBkg/AttributePointsValue").GetComponent<TMPro.TextMeshProUGUI>();
        SkillPipArray = new Dictionary<LEVELABLE_ATTRIBUTE, List<GameObject>>();
        // Sized by the numeric value of None, so each attribute declared before None gets the slot
        // at its own enum value, and the loops below cast the index back to the attribute.
        SkillContainerArray = new GameObject[(int)LEVELABLE_ATTRIBUTE.None];
        SkillTextArray = new Dictionary<LEVELABLE_ATTRIBUTE, INTERACTABLE_UI_TEXT>();
        DescriptionTextArray = new Dictionary<LEVELABLE_ATTRIBUTE, INTERFACE_NON_TYPEABLE_TEXT>();
	}

    // Called when the PauseSkill is shown or hidden
    void INTERFACE_PAUSE_SKILL_OnToggle()
    {
        // Only the show transition refreshes; hiding leaves the page as it is.
        if(ItIsActive)
        {
            UpdateSkillContainer();
            UpdateText();

            if (OnDisplay != null)
                OnDisplay();
        }
    }

    void SkillManager_OnSkillLevelChanged(LEVELABLE_ATTRIBUTE attribute, int new_level)
    {
        int index = 0;
        UpdateSkillPip(attribute, new_level);
        UpdateText();

        // Every button's typeable state depends on the unassigned point count, so a level change
        // rechecks all unlocked columns and not just the changed one.
        foreach(GameObject go in SkillContainerArray)
        {
            // The array position is the attribute's enum value, as filled in Start.
            LEVELABLE_ATTRIBUTE attrib = (LEVELABLE_ATTRIBUTE)index;

            if (!GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked(attrib))
            {
                UpdateSkillText(attrib, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(attrib));
            }

            index++;
        }

    }

    void SkillManager_OnSkillUnlocked(LEVELABLE_ATTRIBUTE attribute)
    {
        UpdateSkillContainer();
    }
    // Use this for initialization
    void Start () 
    {
        // Find the pips for each attribute, storing them on the skill pip array
        SkillPipArray.Clear();
        for(int i = 0; i < (int)LEVELABLE_ATTRIBUTE.None; i++)
        {
             LEVELABLE_ATTRIBUTE attrib = (LEVELABLE_ATTRIBUTE)i;
             string name = SKILL_MANAGER.GetLevelableAttributeName(attrib);
             
             Transform tr = transform.Find(name);

             // Pips are named after the attribute, then _Container, then an index from 0 to 8.
             // Missing indexes are skipped, so the list keeps only the pips found, in order.
             List<GameObject> pips = new List<GameObject>(9);
             
             // An attribute with no matching child gets no dictionary entries, and its container
             // slot stays null.
             if(tr != null)
             {
                SkillContainerArray[i] = tr.gameObject;

                for(int j = 0; j < 9; j++)
                {
                    Transform container = tr.Find(name + "_Container" + j);

                    if(container != null)
                    {
                        GameObject pip = container.gameObject;
                        pips.Add(pip);
                    }
                }

                INTERACTABLE_UI_TEXT button_text = tr.GetComponent<INTERACTABLE_UI_TEXT>();

                SkillPipArray.Add(attrib, pips);
                SkillTextArray.Add(attrib, button_text);
                // Each column needs a DescriptionTemplate child that carries the description
                // component.
                DescriptionTextArray.Add(attrib, tr.Find("DescriptionTemplate").GetComponent<INTERFACE_NON_TYPEABLE_TEXT>());
             }
        }

        // Columns are refreshed once while the page is still active. Only after that is the page
        // hidden and wired to the toggle and skill events.
        UpdateSkillContainer();
        gameObject.SetActive(false);
        OnToggle += INTERFACE_PAUSE_SKILL_OnToggle;
        GAMEOBJECT_MANAGER.SkillManager.OnSkillLevelChanged += SkillManager_OnSkillLevelChanged;
        GAMEOBJECT_MANAGER.SkillManager.OnSkillUnlocked += SkillManager_OnSkillUnlocked;
	}



	// Update is called once per frame
	void Update () 
    {
        // While the page is visible, the point count is refreshed every frame.
        if(ItIsActive)
        { 
            UpdateText();
        }
	}

    // Updates the active state of the skill container.
    void UpdateSkillContainer()
    {
        int index = 0;

        foreach(GameObject go in SkillContainerArray)
        {
            LEVELABLE_ATTRIBUTE attrib = (LEVELABLE_ATTRIBUTE)index;
            
            // A locked skill hides its whole column.
            go.SetActive(!GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked(attrib));
            UpdateSkillPip(attrib, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(attrib));
            UpdateSkillText(attrib, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(attrib));
            index++;
        }
    }
    

    // Activates or deactivates the level pippetier... 
    void UpdateSkillPip(LEVELABLE_ATTRIBUTE attribute, int level)
    {
        // The level is read from the skill manager. With a maximum of 5 and a level of 2, pips 0
        // to 4 are shown, pips 5 to 8 are hidden, and only pips 0 and 1 have their first child,
        // the fill, active.
        int index = 0;

        foreach(GameObject pip in SkillPipArray[attribute])
        {
            pip.SetActive(index < GAMEOBJECT_MANAGER.SkillManager.GetMaximumLevel(attribute));
            pip.transform.GetChild(0).gameObject.SetActive(index + 1 <= GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(attribute));
            index++;
        }
    }

    // Update description and toggable state
    void UpdateSkillText(LEVELABLE_ATTRIBUTE attribute, int level)
    {
        // The button is typeable only while the page is active, the level is below the maximum and
        // at least one point is unassigned. For example, level 5 of 5 stays untypeable even with
        // points left.
        SkillTextArray[attribute].SetTypeable((ItIsActive && GAMEOBJECT_MANAGER.SkillManager.GetMaximumLevel(attribute) > level &&
            GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount() > 0));

        string localization_tag = GAMEOBJECT_MANAGER.SkillManager.GetSkillDescriptionLocalization(attribute);

        // A null tag leaves the previous description in place.
        if(localization_tag != null)
        {
            DescriptionTextArray[attribute].SetLocalizationTag(localization_tag);
        }
    }

    // Sets the text accordingly
    void UpdateText()
    {
        // The label and the value are hidden when no points are unassigned, but the value text is
        // still rewritten.
        SkillPointsText.enabled     = GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount() > 0;
        SkillPointsValueText.enabled= GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount() > 0;
        SkillPointsValueText.text   = GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount().ToString();
    }
}
