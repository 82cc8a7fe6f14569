// Stand-in for Steamworks.NET: a running Steam client with an in-memory store (stats, achievements, leaderboards, a local user); call results and callbacks are dispatched on SteamAPI.RunCallbacks().
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
	}

	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}
	}

	public struct SteamAPICall_t
	{
		internal ulong m_SteamAPICall;
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
	}

	public struct SteamLeaderboardEntries_t
	{
		internal ulong m_SteamLeaderboardEntries;
	}

	public enum EResult
	{
		k_EResultOK = 1
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2,
		k_ELeaderboardDataRequestUsers = 3
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}

	public struct PersonaStateChange_t
	{
		public ulong m_ulSteamID;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	internal interface ICallResult
	{
		void Deliver(object result);
	}

	public sealed class CallResult<T> : IDisposable, ICallResult
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate m_Func;
		ulong m_hAPICall;

		CallResult(APIDispatchDelegate func)
		{
			m_Func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
			{
				m_Func = func;
			}
			SteamStore.Unregister(m_hAPICall, this);
			m_hAPICall = hAPICall.m_SteamAPICall;
			SteamStore.Register(m_hAPICall, this);
		}

		public void Dispose()
		{
			SteamStore.Unregister(m_hAPICall, this);
			m_hAPICall = 0;
			m_Func = null;
		}

		void ICallResult.Deliver(object result)
		{
			m_hAPICall = 0;
			if (m_Func == null)
			{
				return;
			}
			if (result is T)
			{
				m_Func((T)result, false);
			}
			else
			{
				m_Func(default(T), true);
			}
		}
	}

	public sealed class Callback<T> : IDisposable
	{
		public delegate void DispatchDelegate(T param);

		DispatchDelegate m_Func;

		Callback(DispatchDelegate func)
		{
			m_Func = func;
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>(func);
			SteamStore.Listeners.Add(callback);
			return callback;
		}

		public void Dispose()
		{
			SteamStore.Listeners.Remove(this);
			m_Func = null;
		}

		internal void Deliver(T param)
		{
			if (m_Func != null)
			{
				m_Func(param);
			}
		}
	}

	public static class SteamAPI
	{
		public static bool Init()
		{
			// Always succeeds and empties the stats, achievements and leaderboards, so each Init
			// starts from nothing; Steamworks.NET returns false when the Steam client is not
			// running.
			SteamStore.Reset();
			return true;
		}

		public static void Shutdown()
		{
			SteamStore.Stop();
		}

		public static void RunCallbacks()
		{
			for (int count = SteamStore.Pending.Count; count > 0 && SteamStore.Pending.Count > 0; count--)
			{
				SteamStore.Pending.Dequeue()();
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return SteamStore.LocalUser;
		}
	}

	public static class SteamFriends
	{
		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (steamIDFriend.m_SteamID == SteamStore.LocalUser.m_SteamID)
			{
				return SteamStore.LocalUserName;
			}
			return "User " + (steamIDFriend.m_SteamID & 0xFFFFFFFF);
		}

		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
		{
			// Always false, which in Steamworks means the information is already at hand, so no
			// PersonaStateChange_t is posted.
			return false;
		}

		public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
		{
			// Every user gets the same image handle, even one that Steam would report as having no
			// avatar.
			return SteamStore.AvatarImage;
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			// The same fixed app id every time, not the id of the app that is running.
			return new AppId_t { m_AppId = SteamStore.AppId };
		}

		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			bool known = iImage == SteamStore.AvatarImage;
			pnWidth = known ? (uint)SteamStore.AvatarSize : 0u;
			pnHeight = pnWidth;
			return known;
		}

		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			int size = SteamStore.AvatarSize * SteamStore.AvatarSize * 4;
			if (iImage != SteamStore.AvatarImage || pubDest == null || nDestBufferSize < size || pubDest.Length < size)
			{
				return false;
			}
			// The image is all zero bytes, where Steam copies the avatar's pixels.
			Array.Clear(pubDest, 0, size);
			return true;
		}
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			SteamStore.Post(new UserStatsReceived_t { m_nGameID = SteamStore.AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (pchName == null || SteamStore.FloatStats.ContainsKey(pchName))
			{
				return false;
			}
			// Any new name is accepted, even before RequestCurrentStats has answered; Steam fails
			// for a stat the app does not define or before the stats are loaded.
			SteamStore.IntStats[pchName] = nData;
			return true;
		}

		public static bool SetStat(string pchName, float fData)
		{
			if (pchName == null || SteamStore.IntStats.ContainsKey(pchName))
			{
				return false;
			}
			SteamStore.FloatStats[pchName] = fData;
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			return pchName != null && SteamStore.IntStats.TryGetValue(pchName, out pData);
		}

		public static bool GetStat(string pchName, out float pData)
		{
			pData = 0f;
			return pchName != null && SteamStore.FloatStats.TryGetValue(pchName, out pData);
		}

		public static bool SetAchievement(string pchName)
		{
			if (pchName == null)
			{
				return false;
			}
			// Any name is accepted, where Steam fails for an achievement the app does not define.
			SteamStore.Achievements.Add(pchName);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			// The return is the achieved flag itself, so an achievement not yet set gives false;
			// Steam returns true for any defined achievement and gives its state only through
			// pbAchieved.
			pbAchieved = pchName != null && SteamStore.Achievements.Contains(pchName);
			return pbAchieved;
		}

		public static bool StoreStats()
		{
			// Nothing is sent and no UserStatsStored_t is posted, unlike Steam, which uploads the
			// stats and answers with that callback.
			return true;
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			if (!string.IsNullOrEmpty(pchLeaderboardName))
			{
				// A board is created for any name not seen yet; Steam's FindLeaderboard only finds
				// existing boards and reports not found otherwise.
				result.m_hSteamLeaderboard = SteamStore.FindOrCreate(pchLeaderboardName).Handle;
				result.m_bLeaderboardFound = 1;
			}
			return SteamStore.Complete(result);
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			// The score details are ignored, so no entry ever carries any.
			return SteamStore.Complete(SteamStore.Upload(hSteamLeaderboard, SteamStore.LocalUser, eLeaderboardUploadScoreMethod, nScore));
		}

		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			return SteamStore.Complete(SteamStore.Download(hSteamLeaderboard, eLeaderboardDataRequest, nRangeStart, nRangeEnd));
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			return SteamStore.Complete(SteamStore.DownloadForUsers(hSteamLeaderboard, prgUsers, cUsers));
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			LeaderboardEntry_t[] entries;
			pLeaderboardEntry = default(LeaderboardEntry_t);
			if (!SteamStore.Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Length)
			{
				return false;
			}
			// pDetails is left untouched, where Steam copies the entry's score details into it.
			pLeaderboardEntry = entries[index];
			return true;
		}
	}

	internal sealed class Leaderboard
	{
		internal SteamLeaderboard_t Handle;
		internal readonly List<LeaderboardEntry_t> Ranked = new List<LeaderboardEntry_t>();

		internal int RankOf(CSteamID user)
		{
			for (int i = 0; i < Ranked.Count; i++)
			{
				if (Ranked[i].m_steamIDUser.m_SteamID == user.m_SteamID)
				{
					return i + 1;
				}
			}
			return 0;
		}

		internal LeaderboardEntry_t Entry(int rank)
		{
			LeaderboardEntry_t entry = Ranked[rank - 1];
			entry.m_nGlobalRank = rank;
			return entry;
		}
	}

	internal static class SteamStore
	{
		internal const uint AppId = 480;
		internal const string LocalUserName = "Player";
		internal const int AvatarImage = 1;
		internal const int AvatarSize = 64;
		internal static readonly CSteamID LocalUser = new CSteamID(76561198000000001UL);
		internal static readonly Dictionary<string, int> IntStats = new Dictionary<string, int>();
		internal static readonly Dictionary<string, float> FloatStats = new Dictionary<string, float>();
		internal static readonly HashSet<string> Achievements = new HashSet<string>();
		internal static readonly Dictionary<string, Leaderboard> BoardsByName = new Dictionary<string, Leaderboard>();
		internal static readonly Dictionary<ulong, Leaderboard> Boards = new Dictionary<ulong, Leaderboard>();
		internal static readonly Dictionary<ulong, LeaderboardEntry_t[]> Downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
		internal static readonly Queue<Action> Pending = new Queue<Action>();
		internal static readonly Dictionary<ulong, ICallResult> CallResults = new Dictionary<ulong, ICallResult>();
		internal static readonly List<object> Listeners = new List<object>();
		static ulong s_NextHandle = 1;

		internal static void Reset()
		{
			Stop();
			IntStats.Clear();
			FloatStats.Clear();
			Achievements.Clear();
			BoardsByName.Clear();
			Boards.Clear();
			Downloads.Clear();
		}

		internal static void Stop()
		{
			Pending.Clear();
			CallResults.Clear();
			Listeners.Clear();
		}

		internal static void Register(ulong hAPICall, ICallResult target)
		{
			if (hAPICall != 0)
			{
				CallResults[hAPICall] = target;
			}
		}

		internal static void Unregister(ulong hAPICall, ICallResult target)
		{
			ICallResult current;
			if (CallResults.TryGetValue(hAPICall, out current) && current == target)
			{
				CallResults.Remove(hAPICall);
			}
		}

		internal static SteamAPICall_t Complete<T>(T result)
		{
			ulong handle = s_NextHandle++;
			Pending.Enqueue(delegate
			{
				ICallResult target;
				if (CallResults.TryGetValue(handle, out target))
				{
					CallResults.Remove(handle);
					target.Deliver(result);
				}
			});
			return new SteamAPICall_t { m_SteamAPICall = handle };
		}

		internal static void Post<T>(T data)
		{
			Pending.Enqueue(delegate
			{
				foreach (object listener in Listeners.ToArray())
				{
					Callback<T> callback = listener as Callback<T>;
					if (callback != null)
					{
						callback.Deliver(data);
					}
				}
			});
		}

		internal static Leaderboard FindOrCreate(string name)
		{
			Leaderboard board;
			if (!BoardsByName.TryGetValue(name, out board))
			{
				board = new Leaderboard { Handle = new SteamLeaderboard_t { m_SteamLeaderboard = s_NextHandle++ } };
				BoardsByName[name] = board;
				Boards[board.Handle.m_SteamLeaderboard] = board;
			}
			return board;
		}

		internal static LeaderboardScoreUploaded_t Upload(SteamLeaderboard_t hSteamLeaderboard, CSteamID user, ELeaderboardUploadScoreMethod method, int score)
		{
			LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
			Leaderboard board;
			if (!Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board))
			{
				return result;
			}
			int previous = board.RankOf(user);
			bool changed = previous == 0 || (method == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest ? score > board.Ranked[previous - 1].m_nScore : score != board.Ranked[previous - 1].m_nScore);
			if (changed)
			{
				if (previous != 0)
				{
					board.Ranked.RemoveAt(previous - 1);
				}
				int index = 0;
				while (index < board.Ranked.Count && board.Ranked[index].m_nScore >= score)
				{
					index++;
				}
				board.Ranked.Insert(index, new LeaderboardEntry_t { m_steamIDUser = user, m_nScore = score });
			}
			result.m_bSuccess = 1;
			result.m_bScoreChanged = (byte)(changed ? 1 : 0);
			result.m_nGlobalRankPrevious = previous;
			result.m_nGlobalRankNew = board.RankOf(user);
			return result;
		}

		internal static LeaderboardScoresDownloaded_t Download(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest request, int start, int end)
		{
			List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
			Leaderboard board;
			if (Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board))
			{
				int first = start;
				int last = end;
				if (request != ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal)
				{
					int rank = board.RankOf(LocalUser);
					bool around = request == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
					first = rank == 0 ? 1 : around ? rank + start : rank;
					// For the friends request only the local user's own entry comes back, since no
					// friends exist here; Steam also returns the entries of the user's friends.
					last = rank == 0 ? 0 : around ? rank + end : rank;
				}
				for (int rank = Math.Max(first, 1); rank <= Math.Min(last, board.Ranked.Count); rank++)
				{
					entries.Add(board.Entry(rank));
				}
			}
			return Downloaded(entries);
		}

		internal static LeaderboardScoresDownloaded_t DownloadForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] users, int count)
		{
			List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
			Leaderboard board;
			if (Boards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out board) && users != null)
			{
				HashSet<ulong> wanted = new HashSet<ulong>();
				for (int i = 0; i < count && i < users.Length; i++)
				{
					wanted.Add(users[i].m_SteamID);
				}
				for (int rank = 1; rank <= board.Ranked.Count; rank++)
				{
					if (wanted.Contains(board.Ranked[rank - 1].m_steamIDUser.m_SteamID))
					{
						entries.Add(board.Entry(rank));
					}
				}
			}
			return Downloaded(entries);
		}

		static LeaderboardScoresDownloaded_t Downloaded(List<LeaderboardEntry_t> entries)
		{
			ulong handle = s_NextHandle++;
			Downloads[handle] = entries.ToArray();
			return new LeaderboardScoresDownloaded_t { m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = handle }, m_cEntryCount = entries.Count };
		}
	}
}
