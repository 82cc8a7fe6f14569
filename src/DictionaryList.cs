/*
 * Loads word categories from JSON text resources and hands out random words per category, drawing
 * without replacement until a category is used up and then refilling it. The category data is
 * static and shared by all instances. It is rebuilt from the current profile's language and
 * keyboard-layout files on Awake and on each language or keyboard change, which also restarts
 * every cycle. OnDictionaryLoaded fires after each rebuild.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DictionaryList : MonoBehaviour {
	
	#region events
	public static event DictionaryLoadedHandler OnDictionaryLoaded;
	#endregion
	
	#region public fields
	public string BaseFilename = "dictionaries";
	#endregion
	
	#region private fields
	private static Dictionary<string, List<string>> BaseDictionaryArray;
	/// <summary>
	/// Working copies drained by GetRandomizedWord; they are separate lists from
	/// BaseDictionaryArray, so removals leave the base lists intact.
	/// </summary>
	private static Dictionary<string, List<string>> DictionaryCopyArray;
	#endregion
	
	#region public methods
	public static string GetRandomizedWord(string category)
	{
		string ret = "NO_WORD";
		
		// Before the first parse there is nothing to draw from, so "NO_WORD" comes back.
		if (DictionaryCopyArray == null)
		return ret;
		
		if (DictionaryCopyArray.ContainsKey(category))
		{
			List<string> copy_category = DictionaryCopyArray[category];
			
			if (copy_category.Count > 0)
			{
				int r_value; //random value
				
				r_value = Random.Range(0,copy_category.Count);
				
				ret = copy_category[r_value];
				copy_category.RemoveAt(r_value);
			}
			else
			{
				// Refills the emptied category from its base list and draws again. A category with
				// no words at all stays empty and returns "NO_WORD" instead of recursing.
				foreach(string word in BaseDictionaryArray[category])
				{
					copy_category.Add(word);
				}
				if (copy_category.Count > 0)
				{
					ret = GetRandomizedWord(category);
				}
			}
		}
		else
		{
			Debug.Log("dictionary error: " + category + " category not found");
		}
		return ret;
	}
	public static bool HasCategory(string category)
	{
		return BaseDictionaryArray.ContainsKey(category);	
	}
	#endregion
	
	#region unity methods
	void Awake()
	{
		// With the default, the Resources path becomes "TextAsset/dictionaries", to which
		// ParseDictionaries appends "_" and a suffix.
		BaseFilename = "TextAsset/" + BaseFilename;
		
		ParseDictionaries();

		GAMEOBJECT_MANAGER.ProfileManager.OnLanguageChanged += ProfileManager_OnLanguageChanged;
		GAMEOBJECT_MANAGER.ProfileManager.OnKeyboardChanged += ProfileManager_OnKeyboardChanged;
	}
	void ParseDictionaries()
	{
		BaseDictionaryArray = new Dictionary<string, List<string>>();
		
		// Both files merge into the one base dictionary, so their category names must differ.
		ParseDictionaries(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language, "english");
		ParseDictionaries(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().KeyboardLayout, "qwerty");
		if (OnDictionaryLoaded != null)
		{
			Debug.Log("Sending DictionaryLoaded Event");
			OnDictionaryLoaded();
		}
	}
	void ParseDictionaries(string dictionary_suffix, string fallback_suffix)
	{		
		TextAsset bindata = null;
		bindata = Resources.Load<TextAsset>(BaseFilename + "_" + dictionary_suffix);
		// Can't say for sure we have one matching the user's choice, hence the fallback
		if (bindata == null)
		{
			bindata = Resources.Load<TextAsset>(BaseFilename + "_" + fallback_suffix);
		}
		// Expects an object whose "dictionaries" array holds entries that each have a "name" and a
		// "words" array of strings.
		Hashtable json_contents = (Hashtable)MiniJSON.jsonDecode(bindata.text);
		//Extraction of the dictionaries via their name element
		foreach (Hashtable cur_dictionary in json_contents["dictionaries"] as ArrayList) 
		{			
			ArrayList word_arraylist = (ArrayList)cur_dictionary["words"];
			string _name = cur_dictionary["name"].ToString();
			
			//Lowercase every word
			
			for (int index = 0; index < word_arraylist.Count; index++)
			{
				// Words are lowercased here and trimmed when they are copied below.
				word_arraylist[index] = ((string)word_arraylist[index]).ToLower();
			}
			
			//A category already in the base dictionary is not added again
			if (BaseDictionaryArray.ContainsKey(_name))
			{
				// The category loaded first is kept, and the duplicate is skipped.
				Debug.LogError(_name + " is already present in dictionary");
			}
			else
			{
				//Add and trim the whitespaces
				List <string> new_words = new List<string>(word_arraylist.Count);
				foreach (string word in word_arraylist)
				{
					new_words.Add(word.Trim());
				}
				
				BaseDictionaryArray.Add (_name, new_words);
			}
		}
		//Copy the base dictionnary into a new one for word cycling
		DictionaryCopyArray = new Dictionary<string, List<string>>();
		foreach (KeyValuePair<string, List<string>> kvp in BaseDictionaryArray)
		{
			DictionaryCopyArray.Add(kvp.Key, new List<string>());
			foreach(string word in kvp.Value)
			{
				DictionaryCopyArray[kvp.Key].Add(word);
			}
		}
	}
	#endregion
	
	#region events methods
	void ProfileManager_OnKeyboardChanged (string new_keyboard)
	{
		ParseDictionaries();
	}

	void ProfileManager_OnLanguageChanged (string new_language)
	{
		ParseDictionaries();
	}
	#endregion
	
	#region public delegates
	public delegate void DictionaryLoadedHandler();
	#endregion
}
