// Jobs I1-I8, J1-J3, K1-K5: rewards, set-piece effects, critters and ambient life, the magic circle, music, sounds and voices.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

public class IJK_REWARDS_EFFECTS_AUDIO : GAME_TEST
{
	// Boots and plays Scene_Hub, whose CONTENT gets what build adds.
	void Level(Action<GameObject> build)
	{
		// Boot's callback runs once for each scene that gets built, with that scene's name and its
		// CONTENT node. Only Scene_Hub receives the objects from build, so a later LoadScene in a
		// test brings up a scene without them.
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				build(content);
			}
		});
		LoadScene("Scene_Hub");
	}

	/// <summary>
	/// Creates a new child node under parent and returns the T component added to it. Callers set
	/// the node's position and fields through this component.
	/// </summary>
	static T Add<T>(GameObject parent, string name) where T : Component
	{
		return BOOT.Node(parent, name).AddComponent<T>();
	}

	/// <summary>
	/// The node is deactivated before it is returned, so a test can tell that a reward or effect
	/// switched it on by reading activeSelf.
	/// </summary>
	static GameObject Inactive(GameObject parent, string name)
	{
		GameObject node = BOOT.Node(parent, name);
		node.SetActive(false);
		return node;
	}

	/// <summary>
	/// The global inspiration score as the score manager holds it in memory. The save file is read
	/// separately where a test needs it.
	/// </summary>
	static float Points
	{
		get { return GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal; }
	}

	static PLAYER_PREFERENCE Profile
	{
		get { return GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile(); }
	}

	#region I1
	/// <summary>
	/// Set by Lever and read after Level returns. Each call to Lever replaces it, so it refers to
	/// the door of the most recent lever.
	/// </summary>
	GameObject Door;

	// A lever whose reward opens a closed door.
	REWARD_ACTIVATE_GAMEOBJECT Lever(GameObject content, float delay)
	{
		// The door starts inactive, so activeSelf turns true only when the reward fires.
		Door = Inactive(content, "Door");
		REWARD_ACTIVATE_GAMEOBJECT reward = Add<REWARD_ACTIVATE_GAMEOBJECT>(content, "Lever");
		reward.ActivatedGameObject = Door;
		reward.RewardDelayTime = delay;
		return reward;
	}

	[Fact]
	public void I1_DelayedRewardWaitsWhileThePauseMenuIsOpen()
	{
		REWARD reward = null;
		Level(content => reward = Lever(content, 1f));

		reward.Activate(false);
		Run(0.5f);
		Press(KeyCode.Escape);
		Run(1f);
		Assert.False(Door.activeSelf);
		Press(KeyCode.Escape);
		Run(0.6f);
		Assert.True(Door.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// The rows check three cases. First, a reload with no dungeon requirement opens the door at
	/// once, even with a 5 s delay. Second, FireCave not completed leaves the door closed. Third,
	/// FireCave completed opens it. Each row is checked right after Activate without running any
	/// frames, so the reward must apply synchronously.
	/// </summary>
	[Theory]
	[InlineData(true, COMPLETABLE_DUNGEON.None, false, true)]
	[InlineData(false, COMPLETABLE_DUNGEON.FireCave, false, false)]
	[InlineData(false, COMPLETABLE_DUNGEON.FireCave, true, true)]
	public void I1_RewardNeedsItsDungeonAndSkipsTheDelayAfterAReload(bool after_reload, COMPLETABLE_DUNGEON dungeon, bool completed, bool expected)
	{
		REWARD reward = null;
		Level(content => reward = Lever(content, after_reload ? 5f : 0f));
		// Set after Level because Lever does not touch the requirement.
		reward.RequiredDungeonCompletion = dungeon;
		if (completed)
		{
			GAMEOBJECT_MANAGER.ProfileManager.CompleteDungeon(dungeon);
		}

		// The argument to Activate marks whether this activation comes from a reload.
		reward.Activate(after_reload);
		Assert.Equal(expected, Door.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I1_PendingRewardFiresWhenItsObjectIsDestroyed()
	{
		// The delay is 10 s, but the lever is destroyed one call after Activate. A frame later the
		// door must already be open, so a pending reward is given out rather than lost with its
		// object.
		REWARD reward = null;
		Level(content => reward = Lever(content, 10f));

		reward.Activate(false);
		UnityEngine.Object.Destroy(reward.gameObject);
		Run(0.1f);
		Assert.True(Door.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Setting the lever Dead gives out its rewards in both rows. The 30 points from REWARD_POINT
	/// are counted only when the change does not come from a reload.
	/// </summary>
	[Theory]
	[InlineData(false, 30f)]
	[InlineData(true, 0f)]
	public void I1_DeadObjectGivesItsRewardsButNoPointsAfterAReload(bool after_reload, float points)
	{
		INTERACTABLE_GROUP_FOLLOWER giver = null;
		Level(content =>
		{
			// The lever carries both rewards with no delay, so the door and the points can be
			// checked straight after SetMode.
			giver = Lever(content, 0f).gameObject.AddComponent<INTERACTABLE_GROUP_FOLLOWER>();
			giver.gameObject.AddComponent<REWARD_POINT>().RewardAmount = 30;
		});

		giver.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Dead, after_reload);
		Assert.True(Door.activeSelf);
		Assert.Equal(points, Points);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region I2
	[Fact]
	public void I2_StateRewardsSwitchObjectsTeleportAndLockTyping()
	{
		// One lever carries four different REWARD components. GetComponents<REWARD> returns every
		// subclass, so the loop activates all four.
		GameObject lever = null, door = null, wall = null;
		Level(content =>
		{
			door = Inactive(content, "Door");
			wall = BOOT.Node(content, "Wall");
			lever = BOOT.Node(content, "Lever");
			lever.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = door;
			lever.AddComponent<REWARD_DEACTIVATE_GAMEOBJECT>().DeactivatedGameObject = wall;
			lever.AddComponent<REWARD_TELEPORT>().TeleportLocation = new Vector3(6f, 0f, 2f);
			lever.AddComponent<REWARD_TYPE_MODE_AVAILABILITY_CHANGE>().ItLocksTypeMode = true;
		});

		foreach (REWARD reward in lever.GetComponents<REWARD>())
		{
			reward.Activate(false);
		}
		Run(0.1f);
		// Space is pressed after the lock. IsWriting must stay false, which shows that the lock
		// refuses typing mode.
		Press(KeyCode.Space);

		Assert.True(door.activeSelf);
		Assert.False(wall.activeSelf);
		Assert.Equal(new Vector3(6f, 0f, 2f), Player.transform.position);
		Assert.False(GAMEOBJECT_MANAGER.TypingManager.IsWriting());
		// The teleport target is also saved as the player's last position in game_controller.bin.
		Assert.Equal(new Vector3(6f, 0f, 2f), ES2.Load<Vector3>("game_controller.bin?tag=LastPlayerPosition"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I2_ForbiddenMovementHoldsThePlayerUntilAllowedAgain()
	{
		REWARD forbid = null, allow = null;
		Level(content =>
		{
			forbid = Add<REWARD_FORBID_MOVEMENT>(content, "Forbid");
			allow = Add<REWARD_ALLOW_MOVEMENT>(content, "Allow");
		});

		forbid.Activate(false);
		// Engine.Press holds W down until Engine.Release, unlike the Press helper. The player
		// starts at the origin and must not move while movement is forbidden. Once allowed, half a
		// second more of W must carry the player more than 0.5 units.
		Engine.Press(KeyCode.W);
		Run(0.5f);
		Assert.Equal(Vector3.zero, Player.transform.position);
		allow.Activate(false);
		Run(0.5f);
		Engine.Release(KeyCode.W);
		Assert.True(Player.transform.position.magnitude > 0.5f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I2_MoveToWalksThePlayerThereWithoutControl()
	{
		REWARD_MOVE_TO reward = null;
		Level(content =>
		{
			reward = Add<REWARD_MOVE_TO>(content, "Cutscene");
			reward.MoveToLocation = BOOT.Node(content, "Spot").transform;
			reward.MoveToLocation.position = new Vector3(0f, 0f, 3f);
		});

		reward.Activate(false);
		// Holding D during the walk must not shift x. The player is expected to end within 0.15 of
		// z = 3 after 2 s in all.
		Engine.Press(KeyCode.D);
		Run(0.5f);
		Engine.Release(KeyCode.D);
		Assert.Equal(0f, Player.transform.position.x);
		Run(1.5f);
		Assert.InRange(Player.transform.position.z, 2.85f, 3f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I2_ChangeSceneLoadsTheLinkedSceneAtItsSpawnPoint()
	{
		REWARD_CHANGE_SCENE reward = null;
		// Unlike Level, this callback adds the spawn point to every scene built, while the portal
		// goes only into Scene_Hub. The destination scene therefore has SpawnPoint_Gate at (5, 0,
		// 5).
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				reward = Add<REWARD_CHANGE_SCENE>(content, "Portal");
				reward.LinkedSceneName = "Scene_Dungeon_Fire";
				reward.LinkedSpawnPoint = "SpawnPoint_Gate";
			}
			BOOT.Node(content, "SpawnPoint_Gate").transform.position = new Vector3(5f, 0f, 5f);
		});
		LoadScene("Scene_Hub");

		reward.Activate(false);
		// 3.5 s is allowed for the scene change to finish before the scene name and the player
		// position are checked.
		Run(3.5f);
		Assert.Equal("Scene_Dungeon_Fire", Game.CurrentScene);
		Assert.Equal(new Vector3(5f, 0f, 5f), Player.transform.position);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region I3, I4
	// An inspiration pickup: its model, and the effect shown once taken.
	static REWARD Pickup(GameObject pickup, Type type)
	{
		// Two child nodes stand for the pickup's model and its taken effect. The tests look them
		// up by these exact names.
		BOOT.Node(pickup, "a_inspi_collectable");
		BOOT.Node(pickup, "Get_collectible_effect");
		// The reward type is given at run time, so the amount is set by reflection. The type must
		// have a public instance field named RewardAmount.
		REWARD reward = (REWARD)pickup.AddComponent(type);
		type.GetField("RewardAmount").SetValue(reward, 25);
		return reward;
	}

	static bool IsRemembered(string unique_identifier)
	{
		// The list of used interactable identifiers saved for Scene_Hub.
		return ES2.LoadList<string>("Scene_Hub_org.bin?tag=ActivatedInteractableIdList").Contains(unique_identifier);
	}

	[Fact]
	public void I3_PickupGivesItsPointsAndItsEffectFollowsThePlayer()
	{
		REWARD pickup = null;
		Level(content => pickup = Pickup(BOOT.Node(content, "Inspiration"), typeof(REWARD_PICKUP)));

		// With the player at (2, 0, 0), the taken effect is expected at (2, 1, 0), one unit above
		// the player. The model is hidden, and the 25 points appear both in memory and in
		// score_manager.bin. After 3.1 s in all, the pickup's object is gone, which the Unity null
		// comparison detects.
		Player.transform.position = new Vector3(2f, 0f, 0f);
		pickup.Activate(false);
		Run(0.5f);
		Assert.Equal(25f, Points);
		Assert.Equal(25f, ES2.Load<float>("score_manager.bin?tag=InspirationPointGlobal"));
		Assert.False(pickup.transform.Find("a_inspi_collectable").gameObject.activeSelf);
		Assert.Equal(new Vector3(2f, 1f, 0f), pickup.transform.Find("Get_collectible_effect").position);
		Run(2.6f);
		Assert.True(pickup == null);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// The REWARD_PICKUP_IMAGE row leaves the jar untouched, and the REWARD_PICKUP row takes it.
	/// The jar's identifier is registered as used in both rows.
	/// </summary>
	[Theory]
	[InlineData(typeof(REWARD_PICKUP_IMAGE), false)]
	[InlineData(typeof(REWARD_PICKUP), true)]
	public void I3_PickupNotTakenBeforeTheSceneUnloadsIsForgotten(Type type, bool taken)
	{
		REWARD pickup = null;
		Level(content =>
		{
			INTERACTABLE_OBJECT jar = Add<INTERACTABLE_GROUP_FOLLOWER>(content, "Jar");
			jar.UniqueIdentifier = "jar-1";
			pickup = Pickup(jar.gameObject, type);
		});
		GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable("jar-1");
		if (taken)
		{
			pickup.Activate(false);
		}

		// After moving to the fire dungeon, jar-1 must stay in the saved list only if its pickup
		// was taken. The pickup component is expected to still exist in that case only.
		Game.LoadScene("Scene_Dungeon_Fire");
		Run(0.1f);
		Assert.Equal(taken, IsRemembered("jar-1"));
		Assert.Equal(taken, pickup != null);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I4_PrefabRewardSpawnsItsPrefabWhichHandsBackTheSpawnerIdentifier()
	{
		REWARD_PREFAB reward = null;
		Level(content =>
		{
			// The chest sits under a Room node, so the test can check that the spawned prefab is
			// placed beside it, under the same parent.
			INTERACTABLE_OBJECT chest = Add<INTERACTABLE_GROUP_FOLLOWER>(BOOT.Node(content, "Room"), "Chest");
			chest.UniqueIdentifier = "chest-1";
			chest.transform.position = new Vector3(3f, 0f, 4f);
			reward = chest.gameObject.AddComponent<REWARD_PREFAB>();
			reward.PrefabPath = "Prefabs/Rewards";
			reward.PrefabName = "Inspiration";
		});
		// The prefab is built outside CONTENT with parent null. It is registered at PrefabPath +
		// "/" + PrefabName, which is where the reward is expected to load it from.
		GameObject prefab = BOOT.Node(null, "Inspiration", typeof(INTERACTABLE_GROUP_FOLLOWER));
		Pickup(prefab, typeof(REWARD_PICKUP));
		Engine.RegisterResource("Prefabs/Rewards/Inspiration", prefab);
		GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable("chest-1");

		reward.Activate(false);
		// The clone is looked up as "Inspiration(Clone)" under Room and must sit at the chest's
		// position (3, 0, 4).
		Transform spawned = Find("CONTENT/Room").transform.Find("Inspiration(Clone)");
		Assert.Equal(new Vector3(3f, 0f, 4f), spawned.position);
		Assert.True(IsRemembered("chest-1"));
		LoadScene("Scene_Dungeon_Fire");
		// After the scene change, chest-1 is no longer remembered, because the spawned pickup was
		// never taken.
		Assert.False(IsRemembered("chest-1"));
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region I5, K4
	// A sign: its world text, and beside it the reward that modifies the sentence.
	static T Sign<T>(GameObject content, string name) where T : REWARD
	{
		// Builds a sign node named name with a Text child holding a TextMeshPro and a
		// MeshRenderer. The reward goes on a second child named Reward, so reward.transform.parent
		// is the sign and GetComponentInChildren on it finds the text.
		Add<TextMeshPro>(BOOT.Node(content, name), "Text").gameObject.AddComponent<MeshRenderer>();
		return Add<T>(content.transform.Find(name).gameObject, "Reward");
	}

	// A sign that displays the sentence with its voice, 3 s long.
	static REWARD_SENTENCE_DISPLAYER Displayer(GameObject content, string name, string sentence)
	{
		// The voice clip is registered at Voices/ plus the sentence identifier and lasts 3 s. The
		// queue timings in the K4 tests rest on that length.
		Engine.RegisterResource("Voices/" + sentence, new AudioClip { length = 3f });
		REWARD_SENTENCE_DISPLAYER displayer = Sign<REWARD_SENTENCE_DISPLAYER>(content, name);
		displayer.SentenceIdentifier = sentence;
		return displayer;
	}

	static FMOD.Studio.EventInstance Sound(string path)
	{
		// FindLast returns the newest instance created for the path, because the same path can be
		// created again, for example after a scene reload.
		return FMOD_StudioSystem.instance.Events.FindLast(sound => sound.Path == path);
	}

	[Fact]
	public void I5_SentenceAppearsLetterByLetterAlongItsVoice()
	{
		REWARD_SENTENCE_DISPLAYER displayer = null;
		Level(content => displayer = Displayer(content, "Sign", "death_sentence_8"));
		TextMeshPro text = displayer.transform.parent.GetComponentInChildren<TextMeshPro>();
		// The identifier is resolved to the 17-character sentence "The tale goes on." while the
		// scene loads. Its renderer stays off until the sentence is shown.
		Assert.Equal("The tale goes on.", text.text);
		Assert.False(text.GetComponent<Renderer>().enabled);
		Profile.VoiceVolume = 0.6f;
		Profile.EffectVolume = 0.3f;

		displayer.Activate(false);
		Run(0.1f);
		AudioSource voice = displayer.GetComponent<AudioSource>();
		Assert.True(voice.isPlaying);
		// The voice plays at the profile's voice volume, and the writing sound plays at its effect
		// volume.
		Assert.Equal(0.6f, voice.volume);
		Assert.True(text.GetComponent<Renderer>().enabled);
		// Visible characters grow from 0–2 at 0.1 s to 8–10 at 1.35 s. All 17 are visible by 2.65
		// s, when the writing sound has stopped.
		Assert.InRange(text.maxVisibleCharacters, 0, 2);
		Assert.True(Sound("event:/Sfx/Background/Writing").Started);
		Assert.Equal(0.3f, Sound("event:/Sfx/Background/Writing").Volume);
		Run(1.25f);
		Assert.InRange(text.maxVisibleCharacters, 8, 10);
		Run(1.3f);
		Assert.Equal(17, text.maxVisibleCharacters);
		Assert.True(Sound("event:/Sfx/Background/Writing").Stopped);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I5_AfterAReloadTheSentenceShowsWithoutVoiceOrWritingSound()
	{
		REWARD_SENTENCE_DISPLAYER displayer = null;
		Level(content =>
		{
			displayer = Displayer(content, "Sign", "death_sentence_8");
			displayer.ApparitionType = SENTENCE_MODIFICATION_TYPE.Fade;
		});
		TextMeshPro text = displayer.transform.parent.GetComponentInChildren<TextMeshPro>();

		// A reload activation shows the text, with the Fade apparition chosen here, but plays
		// neither the voice nor the writing sound. The alpha reaches 1 by 2.6 s.
		displayer.Activate(true);
		Run(0.1f);
		Assert.False(displayer.GetComponent<AudioSource>().isPlaying);
		Assert.False(Sound("event:/Sfx/Background/Writing").Started);
		Assert.True(text.GetComponent<Renderer>().enabled);
		Run(2.5f);
		Assert.Equal(1f, text.color.a);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(SENTENCE_MODIFICATION_TYPE.PerCharacter)]
	[InlineData(SENTENCE_MODIFICATION_TYPE.Fade)]
	public void I5_ConcealerHidesTheSentenceOverItsTime(SENTENCE_MODIFICATION_TYPE type)
	{
		REWARD_SENTENCE_CONCEALER concealer = null;
		Level(content =>
		{
			concealer = Sign<REWARD_SENTENCE_CONCEALER>(content, "Sign");
			concealer.TimeToDisappear = 2f;
			concealer.ApparitionType = type;
		});
		TextMeshPro text = concealer.transform.parent.GetComponentInChildren<TextMeshPro>();
		text.text = "The tale goes on.";

		// One row hides characters and the other fades colour, so each check accepts either form.
		// At 1 s the text must be partly hidden but not gone. At 2.2 s, past the 2 s
		// TimeToDisappear, it must be fully hidden by one of the two measures.
		concealer.Activate(false);
		Run(1f);
		Assert.True(text.maxVisibleCharacters > 0 && text.color.a > 0f);
		Assert.True(text.maxVisibleCharacters < 17 || text.color.a < 1f);
		Run(1.2f);
		Assert.True(text.maxVisibleCharacters == 0 || text.color.a == 0f);
		Assert.Empty(Engine.Exceptions);
	}

	// Runs the frames on another thread, so that a frame that never ends fails the test instead of the whole run.
	static bool RunsWithin(float seconds)
	{
		// Join waits at most 10 s of real time and returns false if the frames have not finished
		// by then. The background flag lets the process exit even if that thread never ends.
		Thread frames = new Thread(() => Run(seconds)) { IsBackground = true };
		frames.Start();
		return frames.Join(10000);
	}

	[Fact]
	public void I5_ZeroTimeShowsAndHidesTheSentenceAtOnce()
	{
		REWARD_SENTENCE_DISPLAYER displayer = null;
		REWARD_SENTENCE_CONCEALER concealer = null;
		Level(content =>
		{
			displayer = Displayer(content, "Sign", "death_sentence_8");
			// With IgnoreAudioClipLength set and both times at zero, showing must complete all 17
			// characters and hiding must bring them to 0. Each step must happen within a bounded
			// real time.
			displayer.IgnoreAudioClipLength = true;
			displayer.TimeToAppear = 0f;
			concealer = Add<REWARD_SENTENCE_CONCEALER>(displayer.transform.parent.gameObject, "Concealer");
			concealer.TimeToDisappear = 0f;
		});
		TextMeshPro text = displayer.transform.parent.GetComponentInChildren<TextMeshPro>();

		displayer.Activate(false);
		Assert.True(RunsWithin(0.5f));
		Assert.Equal(17, text.maxVisibleCharacters);
		concealer.Activate(false);
		Assert.True(RunsWithin(0.5f));
		Assert.Equal(0, text.maxVisibleCharacters);
		Assert.Empty(Engine.Exceptions);
	}

	static Delegate[] Handlers(Type type, string name, object owner)
	{
		// Reads a non-public delegate field by reflection. For a static field, owner is passed as
		// null. A field holding null yields an empty array, otherwise its invocation list. A name
		// that matches no non-public field makes GetField return null, and this line then throws.
		Delegate handlers = (Delegate)type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		return handlers == null ? new Delegate[0] : handlers.GetInvocationList();
	}

	[Fact]
	public void I5_SignLeftBeforeItsVoiceStartsIsNoLongerCalled()
	{
		REWARD_SENTENCE_DISPLAYER displayer = null;
		Level(content => displayer = Displayer(content, "Sign", "death_sentence_8"));

		displayer.Activate(false);
		// The scene is left straight after Activate, before any frame runs. The static
		// OnSentencesLoaded event and the voice manager's OnVoiceStarted event must then hold no
		// handler whose target is a REWARD_SENTENCE_DISPLAYER.
		LoadScene("Scene_Dungeon_Fire");
		Delegate[] handlers = Handlers(typeof(TEXT_SENTENCE_MANAGER), "OnSentencesLoaded", null).Concat(Handlers(typeof(VOICEOVER_MANAGER), "OnVoiceStarted", GAMEOBJECT_MANAGER.VoiceOverManager)).ToArray();
		Assert.DoesNotContain(handlers, handler => handler.Target is REWARD_SENTENCE_DISPLAYER);
		Assert.Empty(Engine.Exceptions);
	}

	// A level with two voiced sentences, both shown: their voices are queued, and the first one plays.
	REWARD_SENTENCE_DISPLAYER[] QueueTwoVoices()
	{
		REWARD_SENTENCE_DISPLAYER first = null, second = null;
		Level(content =>
		{
			first = Displayer(content, "First", "death_sentence_8");
			second = Displayer(content, "Second", "death_sentence_9");
		});
		// Both sentences are activated on the same frame. After 1 s the first voice is playing and
		// the second is waiting its turn.
		first.Activate(false);
		second.Activate(false);
		Run(1f);
		return new[] { first, second };
	}

	[Fact]
	public void K4_VoicesPlayOneAtATimeAndPauseWithTheGame()
	{
		REWARD_SENTENCE_DISPLAYER[] voices = QueueTwoVoices();
		REWARD_SENTENCE_DISPLAYER first = voices[0], second = voices[1];
		Assert.True(first.GetComponent<AudioSource>().isPlaying);
		Assert.False(second.GetComponent<AudioSource>().isPlaying);
		// At 3.5 s in all, the first 3 s voice has ended and the second has taken over. Pressing
		// Escape stops the second voice at once, without a frame run, and pressing it again
		// resumes that voice.
		Run(2.5f);
		Assert.False(first.GetComponent<AudioSource>().isPlaying);
		Assert.True(second.GetComponent<AudioSource>().isPlaying);
		Press(KeyCode.Escape);
		Assert.False(second.GetComponent<AudioSource>().isPlaying);
		Press(KeyCode.Escape);
		Assert.True(second.GetComponent<AudioSource>().isPlaying);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void K4_TheVoiceQueueWaitsWhileTheGameIsPaused()
	{
		REWARD_SENTENCE_DISPLAYER[] voices = QueueTwoVoices();
		REWARD_SENTENCE_DISPLAYER first = voices[0], second = voices[1];

		// The game is paused at 1 s for 3 s, longer than the first clip's remaining 2 s. After
		// resuming, the first voice is still the one playing, so paused time does not advance the
		// queue.
		Press(KeyCode.Escape);
		Run(3f);
		Assert.False(second.GetComponent<AudioSource>().isPlaying);
		Press(KeyCode.Escape);

		Assert.True(first.GetComponent<AudioSource>().isPlaying);
		Assert.False(second.GetComponent<AudioSource>().isPlaying);
	}
	#endregion

	#region I6, I7, I8
	[Fact]
	public void I6_HudTextRewardsShowOneHudTextAndHideIt()
	{
		REWARD show_tutorial = null, show_points = null, hide = null;
		Level(content =>
		{
			show_tutorial = Add<REWARD_HUD_TEXT>(content, "Tutorial");
			((REWARD_HUD_TEXT)show_tutorial).RewardName = "fire_tuto_image";
			show_points = Add<REWARD_HUD_TEXT>(content, "Points");
			((REWARD_HUD_TEXT)show_points).RewardName = "DoorInfoDisplay";
			hide = Add<REWARD_HIDE_HUD_TEXT>(content, "Hide");
		});
		Transform hud = Find("/main_parent/HUDManager/HudCanvas").transform;

		show_tutorial.Activate(false);
		Assert.True(hud.Find("fire_tuto_image").gameObject.activeSelf);
		show_points.Activate(false);
		// Showing a second HUD text hides the first. The hide reward then leaves DoorInfoDisplay
		// inactive as well.
		Assert.False(hud.Find("fire_tuto_image").gameObject.activeSelf);
		hide.Activate(false);
		Assert.False(hud.Find("DoorInfoDisplay").gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Each row gives the expected counts of flowers and grass for one area shape. A 4 m wide box
	/// gets 2 flowers and 6 grass, a 3.5 m box gets 1 flower and 6 grass, and a sphere of radius 2
	/// gets 3 flowers and 9 grass.
	/// </summary>
	[Theory]
	[InlineData(false, 4f, 2, 6)]
	[InlineData(false, 3.5f, 1, 6)]
	[InlineData(true, 0f, 3, 9)]
	public void I7_FlowersAndGrassGrowOverTheRewardArea(bool sphere, float width, int flowers, int grass)
	{
		REWARD_FLOWER_GROWER grower = null;
		Level(content =>
		{
			// The collider type decides the grow area. In the box rows its depth is 2, so with the
			// centre at z = 10, plants must fall between z 9 and 11. The sphere bounds both axes
			// between 8 and 12.
			grower = BOOT.Node(content, "Garden", sphere ? typeof(SphereCollider) : typeof(BoxCollider)).AddComponent<REWARD_FLOWER_GROWER>();
			grower.transform.position = new Vector3(10f, 0f, 10f);
			if (sphere)
			{
				grower.GetComponent<SphereCollider>().radius = 2f;
			}
			else
			{
				grower.GetComponent<BoxCollider>().size = new Vector3(width, 1f, 2f);
			}
			grower.GrowSpeed = 10f;
			grower.FlowerArray = new GameObject[] { Inactive(content, "Flower") };
			grower.GrassArray = new GameObject[] { Inactive(content, "Grass") };
			grower.CentralDecor = Inactive(content, "Tree");
			grower.CentralDecorAnimation = new AnimationClip { name = "tree_grow" };
		});

		grower.Activate(false);
		Run(0.35f);
		// At 0.35 s only part of the planting is done. The tree's proxy animation is already
		// playing.
		Assert.InRange(grower.transform.childCount, 2, flowers + grass);
		Assert.True(grower.transform.Find("decor_proxy").GetComponent<Animation>().IsPlaying("tree_grow"));
		Run(1f);
		// Once growing is done, the children are the flowers, the grass and one decor_proxy.
		// Flowers are counted by their flower_parent wrappers.
		Assert.Equal(flowers + grass + 1, grower.transform.childCount);
		foreach (Transform plant in grower.transform)
		{
			Assert.InRange(plant.position.x, 8f, 12f);
			Assert.InRange(plant.position.z, sphere ? 8f : 9f, sphere ? 12f : 11f);
		}
		Assert.Equal(flowers, Array.FindAll(grower.GetComponentsInChildren<Transform>(), plant => plant.name == "flower_parent").Length);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I8_TriggeredMeteorFallsAndStrikes()
	{
		REWARD_TRIGGER_EFFECT trigger = null;
		EFFECT_METEOR meteor = null;
		Level(content =>
		{
			meteor = Add<EFFECT_METEOR>(content, "Meteor");
			meteor.transform.position = new Vector3(0f, 40f, 0f);
			Add<ParticleSystem>(meteor.gameObject, "fx_strike_fire");
			Add<ParticleSystem>(meteor.gameObject, "fx_Meteor_trail");
			meteor.DestinationTransform = BOOT.Node(content, "Crater").transform;
			meteor.BaseSpeed = 20f;
			trigger = Add<REWARD_TRIGGER_EFFECT>(content, "Trigger");
			trigger.TriggeredEffect = meteor;
		});
		Profile.EffectVolume = 0.4f;

		// A reload activation must leave the meteor at its starting height of 40. The normal
		// activation is the one that makes it fall.
		trigger.Activate(true);
		Run(0.5f);
		Assert.Equal(40f, meteor.transform.position.y);
		trigger.Activate(false);
		Run(0.5f);
		// The fall sound starts at the effect volume. By 4 s the impact one-shot has played at the
		// same volume and the fall sound has stopped.
		Assert.True(Sound("event:/Sfx/Background/Meteor Fall").Started);
		Assert.Equal(0.4f, Sound("event:/Sfx/Background/Meteor Fall").Volume);
		Run(3f);
		Assert.Contains(FMOD_StudioSystem.instance.OneShots, shot => shot.path == "event:/Sfx/Background/Meteor Impact" && shot.volume == 0.4f);
		Assert.True(Sound("event:/Sfx/Background/Meteor Fall").Stopped);
		// The meteor object is destroyed, but its strike and trail effects are found directly
		// under CONTENT. They must have been moved out of it before it went.
		Assert.True(meteor == null);
		Assert.True(Find("CONTENT/fx_strike_fire").GetComponent<ParticleSystem>().isPlaying);
		Assert.NotNull(Find("CONTENT/fx_Meteor_trail"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I8_FlyUpTornadoAndTsunamiRunTheirCourse()
	{
		EFFECT_FLYUP flyup = null;
		EFFECT_TORNADO tornado = null;
		EFFECT_TSUNAMI tsunami = null;
		Level(content =>
		{
			flyup = Add<EFFECT_FLYUP>(content, "Bridge");
			flyup.DestinationTransform = BOOT.Node(content, "Sky").transform;
			flyup.DestinationTransform.position = new Vector3(0f, 20f, 0f);
			flyup.BaseSpeed = 10f;
			tornado = Add<EFFECT_TORNADO>(content, "Tornado");
			Add<Animator>(tornado.gameObject, "fx_tornado");
			tornado.AnimDelay = 1f;
			tornado.TimeToKill = 2f;
			tsunami = Add<EFFECT_TSUNAMI>(content, "Tsunami");
			Add<Animator>(tsunami.gameObject, "Moving").gameObject.SetActive(false);
			tsunami.TsunamiImpactGameObjects = new GameObject[] { Inactive(content, "Splash"), Inactive(content, "Wreck") };
			tsunami.TsunamiImpactTimers = new float[] { 1f, 2f };
			tsunami.EndTime = 3f;
		});
		Animator wind = tornado.transform.Find("fx_tornado").GetComponent<Animator>();
		// The tornado's wind child starts inactive and is shown only by the effect.
		Assert.False(wind.gameObject.activeSelf);

		foreach (EFFECT_BASE effect in new EFFECT_BASE[] { flyup, tornado, tsunami })
		{
			// All three effects are started on the same frame through Hit.
			effect.Hit();
		}
		Run(1.5f);
		// At 1.5 s the tornado is in its moving state, since AnimDelay is 1 s. The tsunami's first
		// impact, timed at 1 s, is on, while the second, timed at 2 s, is not yet.
		Assert.True(wind.GetCurrentAnimatorStateInfo(0).IsName("a_tornado_moving"));
		Assert.True(tsunami.transform.Find("Moving").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("a_tsunami_moving"));
		GameObject[] impacts = tsunami.TsunamiImpactGameObjects;
		Assert.True(impacts[0].activeSelf);
		Assert.False(impacts[1].activeSelf);
		Run(2f);
		// At 3.5 s the fly-up, with 20 units to rise at speed 10, has been destroyed. The wind is
		// off again, the second impact is on, and the tsunami is deactivated past its 3 s EndTime.
		Assert.True(flyup == null);
		Assert.False(wind.gameObject.activeSelf);
		Assert.True(impacts[1].activeSelf);
		Assert.False(tsunami.gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void I8_LightningStormFlashesTheScreenAndFlickersTheBuildings()
	{
		EFFECT_LIGHTNING_STORM storm = null;
		Level(content =>
		{
			storm = Add<EFFECT_LIGHTNING_STORM>(content, "Storm");
			GameObject city = BOOT.Node(storm.gameObject, "u_entrance_lightcity");
			BOOT.Node(city, "Objects_buildings_on");
			BOOT.Node(city, "Objects_buildings_off");
			BOOT.Node(storm.gameObject, "fx_strike_lightning");
			// The falling-parts Animation gets an empty clip under the name the storm plays, so
			// IsPlaying can be checked.
			Add<Animation>(storm.gameObject, "u_entrance_lightcity_falling_parts").AddClip(new AnimationClip(), "u_entrance_lightcity_LightningImpact");
			storm.FlashCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
		});
		Transform city_lights = storm.transform.Find("u_entrance_lightcity");
		// The screen flash is read from the CC_Levels component on the main camera.
		CC_Levels flash = Camera.main.GetComponent<CC_Levels>();

		storm.Hit();
		Run(0.5f);
		// By 0.5 s the strike effect is shown and the flash is between 0.8 and 1. At 1.15 s the
		// lit buildings are on and the falling parts play. At 1.55 s only the unlit buildings
		// remain and the flash is back to 0.
		Assert.True(storm.transform.Find("fx_strike_lightning").gameObject.activeSelf);
		Assert.InRange(flash.CurrentValue, 0.8f, 1f);
		Run(0.65f);
		Assert.True(city_lights.Find("Objects_buildings_on").gameObject.activeSelf);
		Assert.True(storm.transform.Find("u_entrance_lightcity_falling_parts").GetComponent<Animation>().IsPlaying("u_entrance_lightcity_LightningImpact"));
		Run(0.4f);
		Assert.False(city_lights.Find("Objects_buildings_on").gameObject.activeSelf);
		Assert.True(city_lights.Find("Objects_buildings_off").gameObject.activeSelf);
		Assert.Equal(0f, flash.CurrentValue);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region J3
	static Projector MagicCircle(GameObject parent, string name, bool it_reacts_to_combo)
	{
		Projector projector = Add<Projector>(parent, name);
		// A material with a null shader still has a colour that the projector's colour checks can
		// read. The 2 m orthographic size is the resting size the test compares against.
		projector.material = new Material((Shader)null);
		projector.orthographicSize = 2f;
		Add<ParticleSystem>(projector.gameObject, "Center");
		// With ItReactsToCombo false, the projector follows typing and magic colour. With it true,
		// it follows the combo.
		projector.gameObject.AddComponent<PLAYER_PROJECTOR>().ItReactsToCombo = it_reacts_to_combo;
		return projector;
	}

	[Fact]
	public void J3_MagicCircleFollowsTypingModeTheComboAndTheMagicColour()
	{
		Projector circle = null, combo = null;
		INTERACTABLE_REPEATING_PATTERN word = null;
		Level(content =>
		{
			circle = MagicCircle(content, "MagicCircle", false);
			combo = MagicCircle(content, "ComboCircle", true);
			word = B_TYPING.WorldWord(content, "easy", 0f);
			foreach (string effect in new string[] { "fx_prepare_none", "piou" })
			{
				// The two effect prefabs are registered under Effects/ so that loading those names
				// during typing finds them.
				Engine.RegisterResource("Effects/" + effect, BOOT.Node(null, effect, typeof(ParticleSystem), typeof(EFFECT_SPELL)));
			}
		});
		// Automatic return to move mode is turned off, so typing mode lasts until Space is pressed
		// again.
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically = false;
		Player.transform.position = new Vector3(1f, 0f, 1f);
		Run(0.1f);
		// The circle hangs 4 units above the player, at (1, 4, 1) for a player at (1, 0, 1). Both
		// circles stay disabled outside typing mode.
		Assert.Equal(new Vector3(1f, 4f, 1f), circle.transform.position);
		Assert.False(circle.enabled || combo.enabled);

		Press(KeyCode.Space);
		Assert.True(circle.enabled && combo.enabled);
		Assert.True(circle.GetComponentInChildren<ParticleSystem>().isPlaying);
		// Black is expected while no magic is selected.
		Assert.Equal(Color.black, circle.material.color);
		Type(word.GetCurrentText());
		// Typing a full word grows only the combo circle, from 2 to 2.5.
		Assert.Equal(2.5f, combo.orthographicSize);
		Assert.Equal(2f, circle.orthographicSize);
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Fire;
		Assert.Equal(Color.red, circle.material.color);
		Assert.Equal(Color.red, circle.GetComponentInChildren<ParticleSystem>().startColor);
		Run(0.5f);
		// Selecting fire turns the circle and its centre particles red. It also pulses the circle
		// to size 3 at 0.5 s and back to 2 by 1.5 s.
		Assert.Equal(3f, circle.orthographicSize);
		Run(1f);
		Assert.Equal(2f, circle.orthographicSize);
		Press(KeyCode.Space);
		Run(0.1f);
		// Leaving typing mode disables the magic circle within 0.1 s. The combo circle stays
		// enabled for a while longer and is off after 3 s more.
		Assert.False(circle.enabled);
		Assert.True(combo.enabled);
		Run(3f);
		Assert.False(combo.enabled);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region J1, J2
	// A spawner of that many critters of the prefab within a 4 m circle.
	static void Spawner(GameObject parent, GameObject prefab, int amount, Vector3 position)
	{
		// The node is named after the prefab plus "Spawner", which is how the tests find
		// CONTENT/FrogSpawner and CONTENT/CrowSpawner. Its 4 m sphere is the area critters spawn
		// in.
		EFFECT_SPAWNER spawner = BOOT.Node(parent, prefab.name + "Spawner", typeof(SphereCollider)).AddComponent<EFFECT_SPAWNER>();
		spawner.transform.position = position;
		spawner.GetComponent<SphereCollider>().radius = 4f;
		spawner.SpawnedPrefab = prefab;
		spawner.SpawnAmount = amount;
	}

	static GameObject Critter(string name, Type type)
	{
		GameObject prefab = BOOT.Node(null, name, typeof(Animator), typeof(SphereCollider), type);
		// type must derive from EFFECT_CRITTER, or these GetComponent calls return null.
		prefab.GetComponent<EFFECT_CRITTER>().MovementSpeed = 4f;
		prefab.GetComponent<EFFECT_CRITTER>().FleeingDuration = 5f;
		prefab.GetComponent<EFFECT_CRITTER>().GoHomeWaitTime = 1f;
		// The prefab is passed to Engine.MakeAsset before it is used as a SpawnedPrefab.
		Engine.MakeAsset(prefab);
		return prefab;
	}

	[Fact]
	public void J1_CrittersSpawnInTheirAreaFleeThePlayerAndComeHome()
	{
		Vector3 home = new Vector3(10f, 0f, 10f);
		Level(content =>
		{
			Spawner(content, Critter("Frog", typeof(EFFECT_CRITTER_FROG)), 3, home);
			GameObject crow = Critter("Crow", typeof(EFFECT_CRITTER_CROW));
			crow.GetComponent<Animator>().AddEvent("IsFlying", "CrowTakeOff", 0.3f);
			Spawner(content, crow, 1, home);
		});
		Transform[] frogs = Array.ConvertAll(Find("CONTENT/FrogSpawner").GetComponentsInChildren<EFFECT_CRITTER_FROG>(), frog => frog.transform);
		Transform crow = Find("CONTENT/CrowSpawner").GetComponentInChildren<EFFECT_CRITTER_CROW>().transform;
		Assert.Equal(3, frogs.Length);
		foreach (Transform frog in frogs)
		{
			// Every frog spawns within 4 m of home, on the ground.
			Assert.InRange(Vector3.Distance(frog.position, home), 0f, 4f);
			Assert.Equal(0f, frog.position.y);
		}

		// The player is put 6 m from home along the line from home through frog 0. Frog 0 sits
		// within 4 m of home, so the player stands beyond it on that line.
		Player.transform.position = home + (frogs[0].position - home).normalized * 6f;
		float distance = Vector3.Distance(frogs[0].position, Player.transform.position);
		frogs[0].SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
		// A frog touching the crow must not make it fly. Only the player's collider counts.
		crow.SendMessage("OnTriggerEnter", frogs[1].GetComponent<Collider>());
		Run(0.2f);
		// Within 0.2 s, frog 0 has moved further from the player and is running.
		Assert.True(Vector3.Distance(frogs[0].position, Player.transform.position) > distance);
		Assert.True(frogs[0].GetComponent<Animator>().GetBool("IsRunning"));
		Assert.False(crow.GetComponent<Animator>().GetBool("IsFlying"));

		crow.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
		Run(0.5f);
		// Within 0.5 s of the player's touch, the crow has risen above 0.3.
		Assert.True(crow.position.y > 0.3f);
		Run(5f);
		// 5 s later, frog 0 has stopped running and is back within 2.5 m of home.
		Assert.InRange(Vector3.Distance(frogs[0].position, home), 0f, 2.5f);
		Assert.False(frogs[0].GetComponent<Animator>().GetBool("IsRunning"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J1_RoamingCritterWalksStraightAtItsSpeed()
	{
		Vector3 home = new Vector3(10f, 0f, 10f);
		Level(content =>
		{
			GameObject frog = Critter("Frog", typeof(EFFECT_CRITTER_FROG));
			EFFECT_CRITTER roamer = frog.GetComponent<EFFECT_CRITTER>();
			// MovementSpeed and RoamingDuration are both set to 1, and RoamingVariation is 0. A
			// roaming leg therefore covers 1 unit, which the final distance check expects.
			roamer.MovementSpeed = roamer.RoamingDuration = 1f;
			roamer.RoamingWaitTime = 4f;
			roamer.RoamingVariation = 0f;
			Spawner(content, frog, 1, home);
		});
		Transform frog = Find("CONTENT/FrogSpawner").GetComponentInChildren<EFFECT_CRITTER_FROG>().transform;
		// The frog is put exactly at home, so its distance from home measures how far it has
		// roamed.
		frog.position = home;

		Vector3 previous = home;
		for (int frame = 0; frame < 360; frame++)
		{
			Engine.Frame(BOOT.FrameTime);
			float step = Vector3.Distance(previous, frog.position);
			// On each frame the frog either stands still or moves exactly speed × frame time. With
			// speed 1, that equals BOOT.FrameTime, so any easing or uneven step fails the check.
			Assert.True(step == 0f || Mathf.Abs(step - BOOT.FrameTime) < 0.0001f);
			previous = frog.position;
		}
		Assert.InRange(Vector3.Distance(frog.position, home), 0.95f, 1.05f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J2_BirdsFlyByWhileThePlayerIsInsideAndFishJump()
	{
		EFFECT_SPAWNER_OVER_TIME sky = null;
		Animator fish = null;
		Level(content =>
		{
			GameObject bird = BOOT.Node(null, "Bird", typeof(EFFECT_CRITTER_BIRD));
			Engine.MakeAsset(bird);
			sky = Add<EFFECT_SPAWNER_OVER_TIME>(content, "Sky");
			sky.SpawnedPrefab = bird;
			sky.SpawnTimeInterval = 4f;
			// The pond starts inactive, so the fish's 2 s jump interval counts from the moment it
			// is switched on.
			fish = Add<Animator>(Inactive(content, "Pond"), "Fish");
			EFFECT_CRITTER_FISH jumper = fish.gameObject.AddComponent<EFFECT_CRITTER_FISH>();
			jumper.IntervalMin = jumper.IntervalMax = 2f;
		});
		Player.transform.position = new Vector3(5f, 0f, 5f);

		fish.transform.parent.gameObject.SetActive(true);
		sky.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
		// At 1.9 s the fish has not jumped. At 3 s it has, and no bird has appeared yet, since the
		// sky spawns every 4 s.
		Run(1.9f);
		Assert.False(fish.GetBool("Jump"));
		Run(1.1f);
		Assert.Equal(0, sky.transform.childCount);
		Assert.True(fish.GetBool("Jump"));
		Run(1.1f);
		Transform bird = sky.transform.GetChild(0);
		Vector3 offset = bird.position - Player.transform.position;
		// At 4.1 s a bird exists 29 to 40.5 units from the player horizontally and 4.5 to 10 units
		// above.
		Assert.InRange(new Vector3(offset.x, 0f, offset.z).magnitude, 29f, 40.5f);
		Assert.InRange(offset.y, 4.5f, 10f);
		sky.SendMessage("OnTriggerExit", Player.GetComponent<Collider>());
		Run(14f);
		// After the player leaves, 14 s later still only one bird exists, so no more spawn. That
		// bird has moved over 25 units from where it appeared, and 1 s after that it is gone.
		Assert.Equal(1, sky.transform.childCount);
		Assert.True(Vector3.Distance(bird.position, Player.transform.position + offset) > 25f);
		Run(1f);
		Assert.Equal(0, sky.transform.childCount);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J2_FireballsArcFromTheirStartToTheirEndAndSplash()
	{
		EFFECT_FIREBALL volcano = null;
		Level(content =>
		{
			Engine.RegisterResource("Effects/fx_lava_ball", BOOT.Node(null, "fx_lava_ball"));
			Engine.RegisterResource("Effects/fx_lava_ball_splash", BOOT.Node(null, "fx_lava_ball_splash"));
			volcano = Add<EFFECT_FIREBALL>(Inactive(content, "Lava"), "Volcano");
			volcano.ActivationInterval = volcano.MaximumActivationInterval = 1f;
			// Start and end colliders of radius 0 fix the arc's two endpoints. The start stays
			// where its node is placed, and the end is at (10, 0, 0).
			Add<SphereCollider>(volcano.gameObject, "start").radius = 0f;
			SphereCollider end = Add<SphereCollider>(volcano.gameObject, "end");
			end.radius = 0f;
			end.transform.position = new Vector3(10f, 0f, 0f);
		});
		Profile.EffectVolume = 0.5f;

		volcano.transform.parent.gameObject.SetActive(true);
		// With a 1 s interval, by 1.3 s a lava ball has been spawned as a child of the volcano.
		// The fireball one-shot has played at the effect volume, and a splash clone exists.
		Run(1.3f);
		Transform ball = volcano.transform.Find("fx_lava_ball(Clone)");
		Assert.Contains(FMOD_StudioSystem.instance.OneShots, shot => shot.path == "event:/Sfx/Background/Fireballs" && shot.volume == 0.5f);
		Assert.NotNull(Find("fx_lava_ball_splash(Clone)"));
		Run(0.7f);
		// At 2 s the ball is around the middle of its run, x between 4 and 6, and high in the arc.
		// At 3.2 s it has reached x ≈ 10, and at 4.2 s it is destroyed.
		Assert.InRange(ball.position.x, 4f, 6f);
		Assert.True(ball.position.y > 2.5f);
		Run(1.2f);
		Assert.InRange(ball.position.x, 9.9f, 10.2f);
		Assert.NotNull(Find("fx_lava_ball_splash(Clone)"));
		Run(1f);
		Assert.True(ball == null);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void J2_SteamBurstsRotationFadeAndUnderlineRunOverTime()
	{
		ParticleSystem steam = null;
		Transform mill = null, underline = null;
		SpriteRenderer ghost = null;
		Level(content =>
		{
			// Everything here is built under an inactive Ambient node. The 0.5 s run before
			// switching it on checks that nothing starts while it is off.
			content = Inactive(content, "Ambient");
			steam = Add<ParticleSystem>(content, "Steam");
			EFFECT_RANDOM_ACTIVATION vent = steam.gameObject.AddComponent<EFFECT_RANDOM_ACTIVATION>();
			vent.MinimumActivationIntervalTime = vent.MaximumActivationIntervalTime = 1f;
			mill = Add<EFFECT_ROTATE>(content, "Mill").transform;
			mill.GetComponent<EFFECT_ROTATE>().RotationAngle = new Vector3(0f, 0.9f, 0f);
			ghost = Add<SpriteRenderer>(content, "Ghost");
			ghost.gameObject.AddComponent<alpha_over_time>().TimeToLive = 2f;
			underline = Add<EFFECT_CHAPTER_UNDERLINE>(content, "Underline").transform;
			underline.GetComponent<EFFECT_CHAPTER_UNDERLINE>().finalXScale = 2f;
		});
		Run(0.5f);
		steam.transform.parent.gameObject.SetActive(true);
		Run(1.5f);
		Assert.True(steam.isPlaying);
		Assert.Contains(FMOD_StudioSystem.instance.OneShots, shot => shot.path == "event:/Sfx/Background/Steam");
		// At 1.5 s of the ghost's 2 s TimeToLive, its alpha is expected between 0.2 and 0.3. A
		// linear fade from 1 gives 1 − 1.5 / 2 = 0.25.
		Assert.InRange(ghost.material.color.a, 0.2f, 0.3f);
		// The underline is near 1 halfway through, and about 2 (its finalXScale) at the end, when
		// its component has removed itself.
		Assert.InRange(underline.localScale.x, 0.95f, 1.05f);
		Run(2f);
		// By 3.5 s the steam has stopped, the ghost is destroyed, and the mill has turned to a y
		// angle of 314–320 degrees.
		Assert.False(steam.isPlaying);
		Assert.True(ghost == null);
		Assert.InRange(underline.localScale.x, 1.99f, 2.05f);
		Assert.True(underline.GetComponent<EFFECT_CHAPTER_UNDERLINE>() == null);
		Assert.InRange(mill.eulerAngles.y, 314f, 320f);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion

	#region K1, K2, K3, K5
	[Fact]
	public void K1_LevelMusicStartsOnGameStartAndKeepsItsSavedParameters()
	{
		REWARD_SOUND_PARAMETER_CHANGE tension = null;
		Boot((scene_name, content) =>
		{
			// Every scene built gets a music emitter named after the scene and a Tension reward.
			// The reward adds 0.25 to its parameter because ItIsIncremental is set.
			content.AddComponent<FMOD_StudioEventEmitter>().path = "event:/Music/" + scene_name;
			tension = Add<REWARD_SOUND_PARAMETER_CHANGE>(content, "Tension");
			tension.ParameterName = "Tension";
			tension.ParameterValue = 0.25f;
			tension.ItIsIncremental = true;
		});
		Profile.MusicVolume = 0.7f;
		LoadScene("Scene_Hub");
		FMOD.Studio.EventInstance music = Sound("event:/Music/Scene_Hub");
		Assert.True(music.Started);
		Assert.Equal(0.7f, music.Volume);
		// The music instance is found by its path and plays at the profile's music volume, while
		// the emitter component itself reports Stopped.
		Assert.True(Find("CONTENT").GetComponent<FMOD_StudioEventEmitter>().Stopped);

		tension.Activate(false);
		tension.Activate(false);
		GAMEOBJECT_MANAGER.ProfileManager.ChangeMusicVolume(0.4f);
		// Two incremental activations give 0.25 + 0.25 = 0.5. Changing the music volume applies to
		// the instance already playing.
		Assert.Equal(0.5f, music.Parameters["Tension"].Value);
		Assert.Equal(0.4f, music.Volume);
		LoadScene("Scene_Dungeon_Fire");
		// Leaving the hub stops and releases its music. The fire dungeon's music starts with no
		// parameters, because the Tension value belongs to the hub.
		Assert.True(music.Stopped && music.Released);
		Assert.Empty(Sound("event:/Music/Scene_Dungeon_Fire").Parameters);
		LoadScene("Scene_Hub");
		// Back in the hub, the saved Tension of 0.5 is set on the new music instance, and the
		// music starts.
		Assert.Equal(0.5f, Sound("event:/Music/Scene_Hub").Parameters["Tension"].Value);
		Assert.True(Sound("event:/Music/Scene_Hub").Started);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void K1_AParameterTheMusicLacksIsNotSavedAndASavedOneDoesNotStopTheMusic()
	{
		Boot((scene_name, content) => content.AddComponent<FMOD_StudioEventEmitter>().path = "event:/Music/" + scene_name);
		// The hub's music declares only Tension. The saved dictionary holds Storm, which the music
		// lacks, and the music must still start.
		FMOD_StudioSystem.instance.EventParameters["event:/Music/Scene_Hub"] = new string[] { "Tension" };
		ES2.Save(new System.Collections.Generic.Dictionary<string, float> { { "Storm", 1f } }, "Scene_Hub_map_parameters.bin?tag=ParameterValueArray");
		LoadScene("Scene_Hub");
		Assert.True(Sound("event:/Music/Scene_Hub").Started);

		GAMEOBJECT_MANAGER.CurrentLevel.SetSoundParameterValue("Rain", 1f, false, true);
		// Rain is not among the hub music's parameters, so setting it must not add it to the saved
		// dictionary.
		Assert.False(ES2.LoadDictionary<string, float>("Scene_Hub_map_parameters.bin?tag=ParameterValueArray").ContainsKey("Rain"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void K2_AmbianceFadesInWhileThePlayerIsInsideAndOutAfter()
	{
		GameObject zone = null;
		Level(content =>
		{
			zone = BOOT.Node(content, "Waterfall", typeof(BoxCollider));
			zone.AddComponent<FMOD_StudioEventEmitter>().path = "event:/Ambiance/Waterfall";
			zone.AddComponent<EFFECT_SOUND_AMBIANCE>();
		});
		FMOD.Studio.EventInstance ambiance = Sound("event:/Ambiance/Waterfall");
		Profile.MusicVolume = 0.5f;
		Assert.False(ambiance.Started);
		// Before the player enters, the ambiance is not started and its volume is 0.
		Assert.Equal(0f, ambiance.Volume);

		zone.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
		Run(2f);
		Assert.True(ambiance.Started);
		// The ambiance fades toward the profile's music volume of 0.5. It is at about 0.25 after 2
		// s, at 0.5 after 4.1 s, and back at 0 within 4.1 s of leaving.
		Assert.InRange(ambiance.Volume, 0.24f, 0.26f);
		Run(2.1f);
		Assert.Equal(0.5f, ambiance.Volume);
		zone.SendMessage("OnTriggerExit", Player.GetComponent<Collider>());
		Run(4.1f);
		Assert.Equal(0f, ambiance.Volume);
		LoadScene("Scene_Dungeon_Fire");
		// A scene change stops and releases the ambiance instance.
		Assert.True(ambiance.Stopped && ambiance.Released);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void K3_OneShotsPlayAtTheEffectVolume()
	{
		REWARD_PLAY_SOUND_ONESHOT door = null;
		Level(content =>
		{
			door = Add<REWARD_PLAY_SOUND_ONESHOT>(content, "Door");
			// The path is given without its "event:" prefix, and the one-shot is expected as
			// "event:/Sfx/Assets/Door".
			door.EventPath = "/Sfx/Assets/Door";
			door.transform.position = new Vector3(2f, 0f, 3f);
		});
		Profile.EffectVolume = 0.4f;

		// The reload activation plays nothing, so the list holds exactly three one-shots. They are
		// the door, entering typing mode and switching to ice, in that order, all at the effect
		// volume of 0.4. The door's one-shot plays at its position (2, 0, 3).
		door.Activate(true);
		door.Activate(false);
		Press(KeyCode.Space);
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Ice;
		string[] paths = { "event:/Sfx/Assets/Door", "event:/Sfx/Typing/TypingActivate", "event:/Sfx/Typing/SwitchtoIce" };
		Assert.Equal(paths, FMOD_StudioSystem.instance.OneShots.ConvertAll(shot => shot.path));
		Assert.All(FMOD_StudioSystem.instance.OneShots, shot => Assert.Equal(0.4f, shot.volume));
		Assert.Equal(new Vector3(2f, 0f, 3f), FMOD_StudioSystem.instance.OneShots[0].position);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void K5_LevelManagerLoadsTheSceneBankAndInitialisesTheRecipeLookups()
	{
		LEVEL_MANAGER level = null;
		bool loaded = false;
		Boot((scene_name, content) =>
		{
			level = content.AddComponent<LEVEL_MANAGER>();
			// The bank name is set by reflection on the non-public SceneBankToInitialize field, as
			// the scene name plus ".bank".
			typeof(LEVEL_MANAGER).GetField("SceneBankToInitialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(level, scene_name + ".bank");
			// The handler sets loaded from the scene name of the level that raised it, so loaded
			// ends true only if the hub's level reports being loaded.
			level.OnLevelLoaded += () => loaded = scene_name == "Scene_Hub";
			content.AddComponent<LEVEL_REWARD_RECIPE_LOOKUPS>();
		});
		// Straight after Boot, only the main menu bank is loaded. The listed bank path drops the
		// ".bank" ending.
		Assert.Equal(new[] { "bank:/Scene_main_menu" }, FMOD_StudioSystem.instance.System.Banks.ConvertAll(bank => bank.Path));

		LoadScene("Scene_Hub");
		Assert.True(loaded);
		// Loading the hub leaves only its own bank loaded, in place of the main menu's. The lookup
		// component has built its cache.
		Assert.Equal(new[] { "bank:/Scene_Hub" }, FMOD_StudioSystem.instance.System.Banks.ConvertAll(bank => bank.Path));
		Assert.NotNull(level.GetComponent<LEVEL_REWARD_RECIPE_LOOKUPS>().LookupsCache);
		Assert.Empty(Engine.Exceptions);
	}
	#endregion
}
