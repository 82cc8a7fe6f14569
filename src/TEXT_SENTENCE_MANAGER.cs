/*
 * Gives the localized sentence for a tag. The sentences come from a JSON resource named after the
 * profile's language, with english as the fallback. They are parsed on the first GetSentence, and
 * again whenever the game object manager holds a different profile manager. A language change
 * reparses them and then raises OnSentencesLoaded so that displayed texts can be refreshed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class TEXT_SENTENCE_MANAGER
{
	#region events
	public static event SentencesLoadedHandler OnSentencesLoaded;
	#endregion

	#region private fields
	private static string BaseFilename = "TextAsset/sentences";
	private static PLAYER_PROFILE_MANAGER ProfileManager;
	/// <summary>
	/// Maps each tag to its sentence. It is null until the first GetSentence.
	/// </summary>
	private static Dictionary<string, string> SentenceArray;
	#endregion

	#region public methods
	public static string GetSentence(string localization_tag)
	{
		// Loaded on first use, and again when another profile manager replaced the one listened to
		if (ProfileManager != GAMEOBJECT_MANAGER.ProfileManager)
		{
			ProfileManager = GAMEOBJECT_MANAGER.ProfileManager;
			ProfileManager.OnLanguageChanged += ProfileManager_OnLanguageChanged;

			// For example, the language "french" loads TextAsset/sentences_french, or
			// TextAsset/sentences_english if that resource is absent.
			ParseSentences(ProfileManager.GetCurrentProfile().Language, "english");
		}

		string sentence;
		if (SentenceArray.TryGetValue(localization_tag, out sentence))
		{
			return sentence;
		}
		// An unknown tag comes back as it is, so the text shows the tag rather than nothing.
		return localization_tag;
	}
	#endregion

	#region private methods
	static void ParseSentences(string language_suffix, string fallback_suffix)
	{
		TextAsset bindata = Resources.Load<TextAsset>(BaseFilename + "_" + language_suffix);
		// Can't say for sure we have one matching the user's choice, hence the fallback
		if (bindata == null)
		{
			bindata = Resources.Load<TextAsset>(BaseFilename + "_" + fallback_suffix);
		}
		Hashtable json_contents = (Hashtable)MiniJSON.jsonDecode(bindata.text);

		SentenceArray = new Dictionary<string, string>();
		foreach (DictionaryEntry entry in json_contents)
		{
			// Every value must be a JSON string; another type makes the cast throw.
			SentenceArray.Add((string)entry.Key, (string)entry.Value);
		}
	}
	#endregion

	#region events methods
	static void ProfileManager_OnLanguageChanged(string new_language)
	{
		ParseSentences(new_language, "english");

		if (OnSentencesLoaded != null)
		{
			OnSentencesLoaded();
		}
	}
	#endregion

	#region public delegates
	public delegate void SentencesLoadedHandler();
	#endregion
}
