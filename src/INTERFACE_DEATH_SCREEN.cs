/*
 * Runs a death screen sequence. When the player's death sequence starts, a forward transition
 * plays; once it finishes, the screen appears with a randomly chosen localized sentence. Update
 * then types the sentence out, holds it, asks the player to respawn, erases it, waits half a
 * second, plays the backward transition and hides the screen. CurrentState and CharacterTimer
 * carry this progress between frames. OnScreenDisplayed and OnScreenRemoved tell listeners when
 * the screen appears and leaves.
 */
using UnityEngine;
using TMPro;

public class INTERFACE_DEATH_SCREEN : INTERFACE_BASE 
{
	EFFECT_TRANSITION ForwardTransition;
	EFFECT_TRANSITION BackwardTransition;

    GameObject MainDeathScreen;
    INTERFACE_NON_TYPEABLE_TEXT DeathSentenceText;
    TextMeshProUGUI DeathSentenceUGUI;

    enum SENTENCE_STATE
    {
        Writing,
        Staying,
        Deleting,
        Done
    }
    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so a count of 13 picks tags
    /// death_sentence_0 to death_sentence_12.
    /// </summary>
    public int DeathSentenceCount = 13;
    public float SentenceWriteTime = 3;
    public float SentenceStayTime = 2;
    public float SentenceDeleteTime = 1;

    string NextScene;
    /// <summary>
    /// Counts down to the next character change while writing or deleting, and counts up elapsed
    /// time while staying or done.
    /// </summary>
    float CharacterTimer;
    bool ItIsReady;
    SENTENCE_STATE CurrentState;

    public event VoidHandler OnScreenDisplayed;
    public event VoidHandler OnScreenRemoved;

    protected override void Awake () 
    {
        base.Awake();

        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnStartDeathSequence += INTERFACE_DEATH_SCREEN_OnStartDeathSequence;
        GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;

        ForwardTransition = transform.Find("DeathTransitionScreen/DeathPreScreen").GetComponent<EFFECT_TRANSITION>();
        BackwardTransition = transform.Find("DeathTransitionScreen/DeathPostScreen").GetComponent<EFFECT_TRANSITION>();

        MainDeathScreen = transform.Find("DeathScreen").gameObject;
        DeathSentenceText = transform.Find("DeathScreen/DeathText").GetComponent<INTERFACE_NON_TYPEABLE_TEXT>();
        DeathSentenceUGUI = transform.Find("DeathScreen/DeathText").GetComponent<TextMeshProUGUI>();

        ForwardTransition.OnFinishedPlaying += ForwardTransition_OnFinishedPlaying;
        BackwardTransition.OnFinishedPlaying += BackwardTransition_OnFinishedPlaying;
    }

    void INTERFACE_DEATH_SCREEN_OnStartDeathSequence()
    {
        ItIsReady = false;
        // Uses the length of the text shown right now, because the new sentence is chosen only
        // when the forward transition finishes.
        CharacterTimer = SentenceWriteTime / DeathSentenceUGUI.text.Length;
        CurrentState = SENTENCE_STATE.Writing;
        ForwardTransition.Play();
    }

    void GameController_OnGameStart()
    {
        ItIsReady = true;
    }

    void Start ()
	{
        // The screen stays hidden until the forward transition finishes, and Update does nothing
        // while it is hidden.
        MainDeathScreen.SetActive(false);
    }

    void BackwardTransition_OnFinishedPlaying()
	{
	}

	void ForwardTransition_OnFinishedPlaying()
	{
        MainDeathScreen.SetActive(true);

        DeathSentenceText.SetLocalizationTag("death_sentence_" + Random.Range(0, DeathSentenceCount));
        // Hides every character so that Update reveals the sentence from the first character.
        DeathSentenceUGUI.maxVisibleCharacters = 0;

        if (OnScreenDisplayed != null)
        {
            OnScreenDisplayed();
        }
	}


    void Update () 
	{

        if (MainDeathScreen.activeInHierarchy)
        {
            switch (CurrentState)
            {
                case SENTENCE_STATE.Writing:

                    // For example, 3 seconds over 30 characters gives 0.1 seconds per character.
                    float CharacterWriteTime = SentenceWriteTime / DeathSentenceUGUI.text.Length;

                    CharacterTimer -= Time.deltaTime;
                    if (CharacterTimer <= 0)
                    {
                        // A long frame can reveal several characters at once, so the total write
                        // time stays close to SentenceWriteTime. With the timer at 0.05 and a 0.25
                        // second frame, the timer drops to -0.2, then climbs through -0.1 and 0.0
                        // to 0.1, revealing three characters.
                        do
                        {
                            DeathSentenceUGUI.maxVisibleCharacters++;
                            CharacterTimer += CharacterWriteTime;
                        }
                        while (CharacterTimer <= 0);
                    }

                    // The loop can push the visible count past the length, so the check uses >=.
                    if (DeathSentenceUGUI.maxVisibleCharacters >= DeathSentenceUGUI.text.Length)
                    {
                        CharacterTimer = 0;
                        CurrentState = SENTENCE_STATE.Staying;
                    }
                    break;

                case SENTENCE_STATE.Staying:
                    CharacterTimer += Time.deltaTime;
                    if (CharacterTimer >= SentenceStayTime)
                    {
                        CharacterTimer = SentenceDeleteTime / DeathSentenceUGUI.text.Length;
                        CurrentState = SENTENCE_STATE.Deleting;
                        // Respawn happens as the erasing starts, while the death screen still
                        // covers the view.
                        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().Respawn();
                    }
                    break;

                case SENTENCE_STATE.Deleting:
                    // This uses TextMeshPro's processed character count rather than the raw string
                    // length used while writing.
                    float CharacterDeleteTime = SentenceDeleteTime / DeathSentenceUGUI.textInfo.characterCount;

                    CharacterTimer -= Time.deltaTime;
                    if (CharacterTimer <= 0)
                    {
                        do
                        {
                            DeathSentenceUGUI.maxVisibleCharacters--;
                            CharacterTimer += CharacterDeleteTime;
                        }
                        while (CharacterTimer <= 0);
                    }

                    if (DeathSentenceUGUI.maxVisibleCharacters <= 0)
                    {
                        CharacterTimer = 0;
                        CurrentState = SENTENCE_STATE.Done;
                    }
                    break;

                case SENTENCE_STATE.Done:
                    CharacterTimer += Time.deltaTime;
                    // Half-second pause after the sentence is erased. Deactivating the screen
                    // below stops Update from reaching this branch again until the next death
                    // resets the state.
                    if (CharacterTimer >= 0.5f)
                    {
                        DeathSentenceUGUI.maxVisibleCharacters = 0;
                        BackwardTransition.Play();
                        MainDeathScreen.SetActive(false);
                        if (OnScreenRemoved != null)
                        {
                            OnScreenRemoved();
                        }
                    }
                    break;
            }
        }
	}
}
