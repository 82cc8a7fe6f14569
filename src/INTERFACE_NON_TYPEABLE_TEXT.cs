/*
 * Shows localized text in a TextMeshPro label, using the label's authored text, trimmed, as the
 * lookup tag. It refreshes the shown sentence on Start, on enable, when the tag changes and
 * whenever the sentence manager reports that sentences have loaded.
 */
using UnityEngine;
using TMPro;

public class INTERFACE_NON_TYPEABLE_TEXT : MonoBehaviour
{
    private string LocalizationTag;
    private TextMeshProUGUI Text;

    public void SetLocalizationTag(string new_tag) {
        LocalizationTag = new_tag;
        TEXT_SENTENCE_MANAGER_OnSentencesLoaded();
    }

    private void Awake() {
        this.Text = this.GetComponent<TextMeshProUGUI>();
        // Must run before the text is replaced: the authored text becomes the tag.
        LocalizationTag = this.Text.text.Trim();
        TEXT_SENTENCE_MANAGER.OnSentencesLoaded += TEXT_SENTENCE_MANAGER_OnSentencesLoaded;
    }

    private void OnDestroy() {
        // The event is static, so without unsubscribing it would keep calling into this destroyed
        // component.
        TEXT_SENTENCE_MANAGER.OnSentencesLoaded -= TEXT_SENTENCE_MANAGER_OnSentencesLoaded;
    }

    private void OnEnable() {
        this.Text.text = TEXT_SENTENCE_MANAGER.GetSentence(LocalizationTag);
    }

    private void Start ()
    {
        this.Text.text = TEXT_SENTENCE_MANAGER.GetSentence(LocalizationTag);
    }

    private void TEXT_SENTENCE_MANAGER_OnSentencesLoaded() {
        // Skips the refresh when the label is not cached yet, for example when SetLocalizationTag
        // is called before Awake.
        if (Text != null) {
            this.Text.text = TEXT_SENTENCE_MANAGER.GetSentence(LocalizationTag);
        }
    }
}
