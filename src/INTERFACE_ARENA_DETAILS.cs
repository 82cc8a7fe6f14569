/*
 * Shows a ten-row Steam leaderboard for one arena and starts that arena. Opening the panel calls
 * UpdateInformations, which hides the rows and asks Steam to find the board named "Scene_Arena_"
 * plus the arena name. OnLeaderboardFound then downloads ranks LowerBound to LowerBound+9 into
 * OnLeaderboardDownloaded and, for global requests, the local user's own entry into
 * OnPersonalLeaderboardDownloaded, which pins it to a row. Both fill rows through
 * UpdateLeaderboardEntry, and rows whose player info is not cached yet wait in MissingPersonaArray
 * until OnPersonaStateChanged completes them. Filter and paging buttons change
 * CurrentLeaderboardType or LowerBound and force a refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Steamworks;

public class INTERFACE_ARENA_DETAILS : INTERFACE_BASE 
{

    /// <summary>
    /// Arena loaded when the panel opens through its toggle; it forms both the Steam leaderboard
    /// name and the scene name.
    /// </summary>
    public string ArenaName = "Halloween";

    internal SteamLeaderboard_t CurrentLeaderboard;
    private TextMeshProUGUI ArenaNameText;
    /// <summary>
    /// "Scene_Arena_" plus the arena name, used both as the Steam leaderboard name and as the scene
    /// OnArenaPlayClicked loads.
    /// </summary>
    private string CurrentArenaSceneName;
    private string CurrentArenaName;

    /// <summary>
    /// Steam request kind chosen by the filter buttons; it keeps the enum's default value until a
    /// filter button changes it.
    /// </summary>
    private ELeaderboardDataRequest CurrentLeaderboardType;


    private INTERFACE_TEXT FilterWorld;
    private INTERFACE_TEXT FilterFriends;
    private INTERFACE_TEXT FilterMe;

    private INTERFACE_TEXT Previous;
    private INTERFACE_TEXT Next;

    /// <summary>
    /// Widgets of one leaderboard row, looked up by name in Awake.
    /// </summary>
    private struct LEADERBOARDS_ENTRY
    {
        public GameObject Parent;
        public Image PlayerAvatar;
        public TextMeshProUGUI RankNumber;
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI PlayerScore;
    }

    /// <summary>
    /// Ten rows in screen order; a row's index is its offset from LowerBound, so row 0 shows rank
    /// LowerBound.
    /// </summary>
    private List<LEADERBOARDS_ENTRY> LeaderboardArray;

    protected Callback<PersonaStateChange_t> PersonaStateChangeCallback;

    /// <summary>
    /// One-based rank of the first row: Start and every filter change set it to 1, and paging moves
    /// it by 9 or 10 but never below 1.
    /// </summary>
    private int LowerBound;
    /// <summary>
    /// Row holding the local user's own entry, or -1 when there is none; the page download skips
    /// this row so that entry is not overwritten.
    /// </summary>
    private int PersonalEntrySlot;

    /// <summary>
    /// Steam ID to row index for rows still waiting on a name and avatar; cleared on every refresh.
    /// </summary>
    Dictionary<ulong, int> MissingPersonaArray;


    public INTERFACE_ARENA_DETAILS() 
    {
    }

    /// <summary>
    /// Switches the game controller into unpaused arena play and loads the scene that shares the
    /// leaderboard's name.
    /// </summary>
    public void OnArenaPlayClicked()
    {
        GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = true;
        GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;

        GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();

        GAMEOBJECT_MANAGER.GameController.LoadScene(CurrentArenaSceneName);
    }

    public void OnFilterFriendsClicked()
    {
        // Only a change of filter refreshes, so clicking the active filter does nothing; paging
        // restarts at rank 1.
        if (CurrentLeaderboardType != ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
        {
            LowerBound = 1;
            CurrentLeaderboardType = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
            UpdateInformations(CurrentArenaName, true);
        }
    }

    public void OnFilterMeClicked()
    {
        if (CurrentLeaderboardType != ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers)
        {
            LowerBound = 1;
            CurrentLeaderboardType = ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers;
            UpdateInformations(CurrentArenaName, true);
        }
    }

    public void OnFilterWorldClicked()
    {
        if (CurrentLeaderboardType != ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
        {
            LowerBound = 1;
            CurrentLeaderboardType = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
            UpdateInformations(CurrentArenaName, true);
        }
    }

    public void OnNextClicked()
    {
        // Moves by 10 normally and by 9 when a personal row is pinned: from LowerBound 1 the next
        // request covers ranks 11 to 20, or 10 to 19.
        if (PersonalEntrySlot == -1)
        {
            LowerBound += 10;
        }
        else
        {
            LowerBound += 9;
        }

        UpdateInformations(CurrentArenaName, true);
    }

    public void OnPreviousClicked()
    {
        if (PersonalEntrySlot == -1)
        {
            // Clamped at 1 because ranks are one-based: from LowerBound 5, going back gives 1
            // rather than -5.
            LowerBound = Mathf.Max(LowerBound - 10, 1);
        }
        else
        {
            LowerBound = Mathf.Max(LowerBound - 9, 1);
        }
        UpdateInformations(CurrentArenaName, true);
    }

    public void OnRefreshClicked()
    {
        UpdateInformations(CurrentArenaName, true);
    }

    #region Callbacks
    /// <summary>
    /// Fills rows from the page download, putting downloaded entry i in row i and leaving alone
    /// whatever row PersonalEntrySlot names when this runs. An empty result or an I/O failure
    /// leaves the rows hidden, as UpdateInformations left them.
    /// </summary>
    internal void OnLeaderboardDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if (pCallback.m_cEntryCount == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard could not be downloaded or has no entries!");
            return;
        }

        // Only ten rows exist, so any extra entries are cut off instead of indexing past the list.
        if (pCallback.m_cEntryCount > LeaderboardArray.Count)
        {
            Debug.Log("Leaderboard should not have more than "+LeaderboardArray.Count+" entries!");
            pCallback.m_cEntryCount = LeaderboardArray.Count;
        }

        // Parse the downloaded list
        for (int i = 0; i < pCallback.m_cEntryCount; i++)
        {
            // skip the personnal player entry if any
            if (i == PersonalEntrySlot)
            {
                continue;
            }

            LeaderboardEntry_t pLeaderboardEntry;
            int[] pDetails = null;
            int cDetails = 0;
            // No detail values are requested, so only rank, score and user are read.
            if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out pLeaderboardEntry, pDetails, cDetails))
            {
                // Update needed informations
                UpdateLeaderboardEntry(i, pLeaderboardEntry);
            }
        }
    }

    /// <summary>
    /// Runs when FindLeaderboard answers: it keeps the handle, then starts two separate downloads
    /// whose callbacks may arrive in either order.
    /// </summary>
    internal void OnLeaderboardFound(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        if (pCallback.m_bLeaderboardFound == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard could not be found! "+CurrentArenaSceneName);
            return;
        }


        // set text
        ArenaNameText.text = CurrentArenaName;

        CurrentLeaderboard = pCallback.m_hSteamLeaderboard;

        // Fetch global scores
        SteamAPICall_t leaderboardCall = SteamUserStats.DownloadLeaderboardEntries(CurrentLeaderboard, CurrentLeaderboardType, LowerBound, LowerBound + 9);

        // Define the callback
        CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
        // This CallResult routes the page download, which spans the ten ranks LowerBound to
        // LowerBound+9, to OnLeaderboardDownloaded.
        LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardDownloaded);
        LeaderboardScoresDownloaded.Set(leaderboardCall);



        // If the type is global or around me fetch my personnal stats:
        if (CurrentLeaderboardType == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal ||
            CurrentLeaderboardType == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
        {
            // get the score
            SteamAPICall_t leaderboardPersonnalCall = SteamUserStats.DownloadLeaderboardEntriesForUsers(CurrentLeaderboard, new CSteamID[] { SteamUser.GetSteamID() }, 1);
            
            // Define the personnal callback
            CallResult<LeaderboardScoresDownloaded_t> LeaderboardPersonalScoresDownloaded;
            // Only global views fetch the user's own entry; the friends and users filters leave
            // PersonalEntrySlot at -1, so paging moves by 10.
            LeaderboardPersonalScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnPersonalLeaderboardDownloaded);
            LeaderboardPersonalScoresDownloaded.Set(leaderboardPersonnalCall);
        }
    }

    /// <summary>
    /// Places the local user's own entry on the page, clamped to the first or last row when the
    /// rank falls outside it. With LowerBound 11, rank 15 goes to row 4, rank 3 to row 0 and rank
    /// 50 to row 9.
    /// </summary>
    internal void OnPersonalLeaderboardDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        // Reset the slot
        PersonalEntrySlot = -1;

        if (pCallback.m_cEntryCount == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard could not be downloaded or has no entries!");
            return;
        }

        // More than one entry is treated as bad data, and nothing is pinned.
        if (pCallback.m_cEntryCount > 1)
        {
            Debug.Log("personal leaderboard should have only one result!");
            return;
        }

        LeaderboardEntry_t pLeaderboardEntry;
        int[] pDetails = null;
        int cDetails = 0;
        if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, 0, out pLeaderboardEntry, pDetails, cDetails))
        {
            if (pLeaderboardEntry.m_nGlobalRank <= LowerBound)
            {
                PersonalEntrySlot = 0;
            }
            else if (pLeaderboardEntry.m_nGlobalRank >= (LowerBound + 9))
            {
                PersonalEntrySlot = 9;
            }
            else
            {
                PersonalEntrySlot = pLeaderboardEntry.m_nGlobalRank - LowerBound;
            }

            // Update needed informations
            UpdateLeaderboardEntry(PersonalEntrySlot, pLeaderboardEntry);
        }
    }

    #endregion

    /// <summary>
    /// Starts a refresh for an arena; without force, asking again for the arena already shown does
    /// nothing. It resets the per-page state and hides every row before the asynchronous find, so
    /// rows appear only as results arrive. Without an initialized Steam client the rows stay
    /// hidden.
    /// </summary>
    internal void UpdateInformations(string arena_name, bool force = false)
    {
        if (CurrentArenaName == arena_name && !force)
        {
            return;
        }

        MissingPersonaArray.Clear();
        PersonalEntrySlot = -1;

        CurrentArenaSceneName = "Scene_Arena_" + arena_name;
        CurrentArenaName = arena_name;

        for (int i = 0; i < LeaderboardArray.Count; i++)
        {
            LeaderboardArray[i].Parent.SetActive(false);
        }

        if (SteamManager.Initialized)
        {
            // Find the leaderboard
            SteamAPICall_t findLeaderboard = SteamUserStats.FindLeaderboard(CurrentArenaSceneName);
            // Define a callback
            CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
            LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
             LeaderboardFindResult.Set(findLeaderboard);
        }

    }


    /// <summary>
    /// Builds the ten rows from the children Entry_0 to Entry_9 under
    /// Leaderboards/Panel/VertLayout, each with Avatar, Number, Name and Score children; a missing
    /// child makes this lookup fail.
    /// </summary>
    protected  override void Awake () 
    {
        // get the entry graphic strings:
        Transform leaderboards_string_array_transform = transform.Find("Leaderboards/Panel/VertLayout");

        base.Awake();

        LeaderboardArray = new List<LEADERBOARDS_ENTRY>(10);
        MissingPersonaArray = new Dictionary<ulong, int>();

        for (int i = 0; i < 10; i++)
        {
            LEADERBOARDS_ENTRY entry = new LEADERBOARDS_ENTRY();
            entry.Parent = leaderboards_string_array_transform.Find("Entry_" + i).gameObject;
            entry.PlayerAvatar = leaderboards_string_array_transform.Find("Entry_" + i + "/Avatar").GetComponent<Image>();
            entry.RankNumber = leaderboards_string_array_transform.Find("Entry_" + i + "/Number").GetComponent<TextMeshProUGUI>();
            entry.PlayerName = leaderboards_string_array_transform.Find("Entry_" + i + "/Name").GetComponent<TextMeshProUGUI>();
            entry.PlayerScore = leaderboards_string_array_transform.Find("Entry_" + i + "/Score").GetComponent<TextMeshProUGUI>();

            LeaderboardArray.Add(entry);
            entry.Parent.SetActive(false);
        }

        ArenaNameText = transform.Find("ArenaName/ArenaName").GetComponent<TextMeshProUGUI>();

        FilterWorld = transform.Find("FilterWorld").GetComponent<INTERFACE_TEXT>();
        FilterFriends = transform.Find("FilterFriends").GetComponent<INTERFACE_TEXT>();
        FilterMe = transform.Find("FilterMe").GetComponent<INTERFACE_TEXT>();

        Previous = transform.Find("Previous").GetComponent<INTERFACE_TEXT>();
        Next = transform.Find("Next").GetComponent<INTERFACE_TEXT>();

        PersonalEntrySlot = -1;
    }

    /// <summary>
    /// Registers the persona callback each time the panel is enabled while Steam is running, so
    /// name and avatar arrivals reach OnPersonaStateChanged.
    /// </summary>
    void OnEnable()
    {
        if (SteamManager.Initialized)
        {
            PersonaStateChangeCallback = Callback<PersonaStateChange_t>.Create(OnPersonaStateChanged);
        }
    }

    /// <summary>
    /// Completes a row waiting in MissingPersonaArray when Steam reports data for that user, and
    /// ignores changes for other users; entries stay in the map until the next refresh.
    /// </summary>
    void OnPersonaStateChanged(PersonaStateChange_t pCallback)
    {
        int entry_index;
        CSteamID steam_id = new CSteamID(pCallback.m_ulSteamID);
        if (MissingPersonaArray.TryGetValue(pCallback.m_ulSteamID, out entry_index))
        {
            UpdateNameAndAvatar(entry_index, steam_id);
        }
    }

    // Start is called before the first frame update
    void Start() 
    {
        // Hides the panel after Awake has already cached its widgets; Toggle shows it later.
        gameObject.SetActive(false);

        CurrentLeaderboard.m_SteamLeaderboard = 0;


        // Steam ranks start at 1.
        LowerBound = 1;
        OnToggle += INTERFACE_ARENA_DETAILS_OnToggle;
    }

    /// <summary>
    /// Toggle flips ItIsActive before raising OnToggle, so true here means the panel has just
    /// opened; reopening the same arena does not refetch.
    /// </summary>
    void INTERFACE_ARENA_DETAILS_OnToggle()
    {
        if (ItIsActive)
            UpdateInformations(ArenaName);
    }

    // Update is called once per frame
    void Update () 
    {
        // Once a refresh has set a name, writes it back each frame whenever the text differs.
        if (CurrentArenaName != null)
        {
            if (ArenaNameText.text != CurrentArenaName)
            {
                ArenaNameText.text = CurrentArenaName;
            }
        }
    }


    /// <summary>
    /// Shows a row's rank and score. The name and avatar are filled now if Steam already has them;
    /// otherwise a placeholder appears and the row waits in MissingPersonaArray, where Add throws
    /// if the same Steam ID is already waiting since the last refresh.
    /// </summary>
    void UpdateLeaderboardEntry(int entry_index, LeaderboardEntry_t leaderboard_entry)
    {
        LeaderboardArray[entry_index].Parent.SetActive(true);

        // rank
        LeaderboardArray[entry_index].RankNumber.text = leaderboard_entry.m_nGlobalRank+"";

        // score
        LeaderboardArray[entry_index].PlayerScore.text = leaderboard_entry.m_nScore+"";

        // request the friend info, true means it still has to be downloaded
        if (SteamFriends.RequestUserInformation(leaderboard_entry.m_steamIDUser, false))
        {
            // dont download the rest since we wont have it anyway
            LeaderboardArray[entry_index].PlayerName.text = "---";
            // The placeholder sprite is the Resources asset named MissingAvatar.
            LeaderboardArray[entry_index].PlayerAvatar.sprite = Resources.Load<Sprite>("MissingAvatar");

            // add to the missing persona
            MissingPersonaArray.Add(leaderboard_entry.m_steamIDUser.m_SteamID, entry_index);
        }
        else
        {
            UpdateNameAndAvatar(entry_index, leaderboard_entry.m_steamIDUser);
        }
    }

    /// <summary>
    /// Copies a user's persona name and medium avatar into a row. The avatar is read as RGBA at
    /// four bytes per pixel, so a 64 by 64 image needs 16384 bytes; a zero size or a failed lookup
    /// keeps the current sprite.
    /// </summary>
    void UpdateNameAndAvatar(int entry_index, CSteamID steam_id)
    {
        int face_texture = SteamFriends.GetMediumFriendAvatar(steam_id);
        LeaderboardArray[entry_index].PlayerName.text = SteamFriends.GetFriendPersonaName(steam_id);

        uint width;
        uint heigth;
        if (SteamUtils.GetImageSize(face_texture, out width, out heigth) && width > 0 && heigth > 0)
        {
            byte[] image = new byte[width * heigth * 4];
            if (SteamUtils.GetImageRGBA(face_texture, image, image.Length))
            {
                Texture2D image_2d = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                image_2d.LoadRawTextureData(image);
                image_2d.Apply();

                // The sprite covers width by height pixels, with a centered pivot and 100 pixels
                // per unit.
                Sprite avatar_sprite = Sprite.Create(image_2d, new Rect(0.0f, 0.0f, width, heigth), new Vector2(0.5f, 0.5f), 100.0f);
                LeaderboardArray[entry_index].PlayerAvatar.sprite = avatar_sprite;
            }
        }
        else
        {
            Debug.Log("Could not find avatar");
        }
    }


}
