/*
 * Runs one session of a zombie survival game, offline or in a Photon room. Update is the hub: each
 * frame it re-enables parked cars near the player, toggles buttons from inventory and ad state,
 * saves on a timer, polls reachability and advances the round when kills reach the quota. In
 * networked play the master sends NextRound to every client; offline, the same increments run
 * inline. Pause, game over, replay, home and spectating each reset parts of the static GameData
 * and PlayerData that other scripts read. Photon callbacks join or create a room, spawn the
 * networked player and broadcast scoreboard refreshes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

/// <summary>
/// Deriving from Photon.PunBehaviour supplies photonView, which every RPC below is sent through,
/// and the room and lobby callbacks overridden further down.
/// </summary>
public class GameManager : Photon.PunBehaviour 
{	
	/// <summary>
	/// Start and Play show these in networked games; ActivateInputButtons hides them again when
	/// offline, so resuming from pause keeps them hidden there.
	/// </summary>
	public GameObject[] ActivateIfNetworked;

	[HideInInspector]
	public ItemCrafter itemCrafter;

	public GameObject ShootBt;
	public GameObject BtWatchAdsToSpawnWithAllItems;

	public RectTransform ItemInLargeInventoryPrefab;
	public RectTransform LargeInventoryContent;
	public GameObject[] Panels;
	public ItemCrafterManager ItemCraftManager;
	[HideInInspector]
	public PlayerInventory LocalPlayerInventory;
	
	public Sprite InventoryEmptySpaceIcon;

	public Slider LoadingSlider;
	public Text LoadingAmountText;
	public Image EnterCarBtImage;
	public Image ExitCarBtImage;
	/// <summary>
	/// Horizontal radius only: Update zeroes both heights before measuring, so a car on a bridge
	/// above the player counts as near.
	/// </summary>
	public float DistanceToDesactivateCars = 80f;
	[HideInInspector]
	public GameObject RCCCamera;
	
	public List<Item> Items = new List<Item>();
	public List<Image> InventoryItemsImages = new List<Image>();
	public List<Image> LargeInventoryItemsImages = new List<Image>();

	public GameObject WatchVideoToSpawnInstantlyBt;
	
	public List<PUNZombie> Enemies = new List<PUNZombie>();

	public GameObject GameOverButtonRetry;

	/// <summary>
	/// Cars hidden by DesactivateCar. They wait here until Update finds the player within
	/// DistanceToDesactivateCars.
	/// </summary>
	List<GameObject> carsDesactivated = new List<GameObject>();
	[HideInInspector]
	public List<ConnectedPlayers> Players = new List<ConnectedPlayers>();
	[HideInInspector]
	public List<ConnectedPlayers> OtherPlayers = new List<ConnectedPlayers>();

	/// <summary>
	/// The kill quota is 10 + 2 × round, so round 1 needs 12 kills and round 3 needs 16.
	/// </summary>
	private int round = 1;

	public UIEffects SpecterUI;
	public Text SpectedPlayerNameTxt;

	public Text RoundTxt;
	public Text AmmoTxt;

	public Text GameOverScoreTxt;
	public Text TotalTimeTxt;
	public Text EnemiesKilledTxt;
	public Text TotalMoneyTxt;

	private bool isPausing = false;

	public AudioSource MusicAudioSource;
	public AudioClip[] Musics;

	public UIEffects LoadingScreen;
	public UIEffects HomePopUpConfirmation;
	public UIEffects GameOverPanel;
	public UIEffects PausePanel;
	public UIEffects MultiplayerPausePanel;
	public UIEffects ReplayPopUpConfirmation;
	public PUNPlayer Player;

	[HideInInspector]
	public GameObject PlayerNearCar;
	public GameObject PlayerCar;

	/// <summary>
	/// Set only in Awake and only while empty, so a second GameManager leaves this pointing at the
	/// first.
	/// </summary>
	public static GameManager current;
	
	public GameObject[] DesactivateOnReplay;
	public GameObject[] DesactivateOnPause;
	public GameObject GrenadeBt;

	public int Score;
	public Text ScoreTxt;

	public GameObject PlayerPrefab;
	public InputField NickNameInputField;
	public GameObject PlayButton;
	public GameObject PauseButton;
	public Text[] PlayersNicknameTxt;
	public Text[] PlayersScoreTxt;

	[HideInInspector]
	public int EnemiesForThisRound;

	[HideInInspector]
	public PUNPlayer LocalPlayer;
	
	[HideInInspector]
	public float RespawnDelay;
	public Transform[] SpawnPoints;
	public GameObject MenuGroup;
	bool one = false;
	/// <summary>
	/// Suffix for fallback room names. The post-increment makes the first retry "MyMatch0", then
	/// "MyMatch1".
	/// </summary>
	int errorRoomIndex = 0;
	/// <summary>
	/// True once the networked player has been spawned; ExitGame uses it to choose between
	/// disconnecting and clearing the offline score.
	/// </summary>
	bool connected = false;

	public float SaveEachSeconds = 30f;
	/// <summary>
	/// Captured in Awake and put back by ExitGame, so the menu view returns to where the scene
	/// started.
	/// </summary>
	Vector3 startCameraPosition;

	/// <summary>
	/// Null until LoadNewScene starts; Update reads its progress and CheckNoInternet uses it to
	/// avoid a second menu load.
	/// </summary>
	AsyncOperation async;

	/// <summary>
	/// Set by GameOver; Update stops time once the game-over panel is fully opaque, then clears it.
	/// </summary>
	bool isEnding = false;
	bool isSpecter = false;

	float checkInternetConnectionTimer;
	/// <summary>
	/// Scaled seconds since this instance was created. GameOver shows it in networked games but
	/// resets only PlayerData.TimeInGame.
	/// </summary>
	float timeInGame;
	float saveTimer;

	/// <summary>
	/// An RCC_Camera and a main camera must exist in the scene when this wakes, or the lookups
	/// below throw.
	/// </summary>
	void Awake() 
	{
		RCCCamera = FindObjectOfType<RCC_Camera>().gameObject;

		if(GameManager.current == null)
		{
			GameManager.current = this;
		}

		startCameraPosition = Camera.main.transform.position;

		MusicAudioSource.volume = GameData.MusicVolume;
	}
	
	void Start () 
	{
		if(GameData.Networked)
		{
			for (int i = 0; i < ActivateIfNetworked.Length; i++) 
			{
				ActivateIfNetworked[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Keys are prefixed with the character name, so each character keeps its own position,
	/// "AMOUNT" ints and "true" flags. Only the AMOUNT keys are deleted first; flag strings of
	/// items no longer held remain. PlayerData.CharacterData, Player and LocalPlayerInventory must
	/// all be set.
	/// </summary>
	public void SaveGame()
	{
		PlayerPrefs.SetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionX", Player.transform.position.x);
		PlayerPrefs.SetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionY", Player.transform.position.y);
		PlayerPrefs.SetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionZ", Player.transform.position.z);

		List<Item> itemsInInventory = new List<Item>();

		// An item no longer held is saved as none.
		foreach (Item known in Items) PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + known.name + "AMOUNT");
		foreach (ItemInInventory item in LocalPlayerInventory.ItemsInInventory) 
		{
			// Only empty slots are skipped.
			if(item.Item != null)
			{
				// The amount is the number shown in the slot's text, found from the icon's parent.
				// int.Parse throws a FormatException if that text is not an integer.
				Text text = LocalPlayerInventory.GetChildOfParent(item.Image.transform.parent, item.Image.transform.parent);
				int amount = int.Parse(text.text);
				// Grenades each have an icon of their own, so their amounts add up.
				if(item.Item.Type == Item.Types.Grenade)
					amount += PlayerPrefs.GetInt(PlayerData.CharacterData.CharacterName + item.Item.name + "AMOUNT");
				PlayerPrefs.SetInt(PlayerData.CharacterData.CharacterName + item.Item.name + "AMOUNT", amount);
				PlayerPrefs.SetString(PlayerData.CharacterData.CharacterName + item.Item.name, "true");					
			}
		}
		// The item in hand is not in its slot's shown amount.
		if(LocalPlayerInventory.usingItem)
			PlayerPrefs.SetInt(PlayerData.CharacterData.CharacterName + LocalPlayerInventory.usingItem.name + "AMOUNT", PlayerPrefs.GetInt(PlayerData.CharacterData.CharacterName + LocalPlayerInventory.usingItem.name + "AMOUNT") + 1);
	}

	/// <summary>
	/// Pairs with Update, which re-enables the car and removes it from the list once the player is
	/// close enough.
	/// </summary>
	public void DesactivateCar(GameObject car)
	{
		car.SetActive(false);
		carsDesactivated.Add(car);
	}

	public void DesactivateInputButtons()
	{
		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(false);
		}
	}

	/// <summary>
	/// Also rehides the networked-only objects offline, which Start and Play may have shown.
	/// </summary>
	public void ActivateInputButtons()
	{
		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(true);
		}

		if(!GameData.Networked)
		{
			for (int i = 0; i < ActivateIfNetworked.Length; i++) 
			{
				ActivateIfNetworked[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Matches by GameObject name. Every panel with that name opens, and every other panel is
	/// animated closed.
	/// </summary>
	public void OpenPanelByName(string name)
	{
		for (int i = 0; i < Panels.Length; i++) 
		{
			if(Panels[i].name == name)
			{
				Panels[i].SetActive(true);
			}
			else
			{
				ClosePanel(Panels[i]);
			}
		}
	}

	public void ClosePanel(GameObject panel)
	{
		StartCoroutine(ClosePanelI(panel));
	}

	/// <summary>
	/// The 0.7 second wait uses scaled time, so it elapses only while Time.timeScale is above zero.
	/// Panels without an Animator simply vanish after the wait.
	/// </summary>
	IEnumerator ClosePanelI(GameObject panel)
	{
		Animator panelAnimator = panel.GetComponent<Animator>();
			
		if(panelAnimator)
		{
			panelAnimator.SetBool("Open", false);
		}

		yield return new WaitForSeconds(0.7f);

		panel.SetActive(false);
	}
	
	void Update () 
	{
		// Only the owning client, or an offline game, brings parked cars back.
		if((GameData.Networked && photonView.isMine) || !GameData.Networked)
		{
			if(carsDesactivated.Count > 0)
			{
				for(int i = 0; i < carsDesactivated.Count; i++)
				{
					GameObject car = carsDesactivated[i];

					Vector3 pCar = car.transform.position;
					pCar.y = 0;

					Vector3 pPlayer = Player.transform.position;
					pPlayer.y = 0;

					float distance = Vector3.Distance(pCar, pPlayer);

					if(distance < DistanceToDesactivateCars)
					{
						car.SetActive(true);

						carsDesactivated.Remove(car);
						i--; // the next car has moved into this index
					}
				}
			}		
		}

		// The shoot button shows only while the item in hand is a weapon.
		if(LocalPlayerInventory && LocalPlayerInventory.usingItem && LocalPlayerInventory.usingItem.Type == Item.Types.Weapon)
		{
			ShootBt.SetActive(true);
		}			
		else
		{
			ShootBt.SetActive(false);
		}

		// Re-evaluated every frame, so the button follows the readiness of the rewarded placement.
		if (Advertisement.IsReady("rewardedVideo"))
		{
			BtWatchAdsToSpawnWithAllItems.SetActive(true);
		}
		else
		{
			BtWatchAdsToSpawnWithAllItems.SetActive(false);
		}

		if(PlayerCar)
		{
			ExitCarBtImage.gameObject.SetActive(true);
		}
		else
		{
			ExitCarBtImage.gameObject.SetActive(false);
		}
		// Inside a car no nearby car is looked up, so the enter button hides. Player must carry
		// RCC_EnterExitPlayer.
		RCC_EnterExitCar nearCar = Player && !PlayerCar ? Player.GetComponent<RCC_EnterExitPlayer>().nearCar : null;
		PlayerNearCar = nearCar ? nearCar.gameObject : null;
		// UnityEngine.Object converts to bool, so the button shows exactly when a near car exists.
		EnterCarBtImage.gameObject.SetActive(PlayerNearCar);

		// With SaveEachSeconds at 30, SaveGame runs about every 30 scaled seconds. Time.deltaTime
		// is zero while timeScale is 0, so no saves happen during an offline pause.
		saveTimer += Time.deltaTime;

		if(saveTimer >= SaveEachSeconds)
		{
			saveTimer = 0;
			SaveGame();
		}

		// loadScene is set by Home; a progress of 0.5 shows as "LOADING 50%".
		if(loadScene)
		{
			LoadingSlider.value = async.progress;
			LoadingAmountText.text = "LOADING " + Mathf.Abs(async.progress * 100) + "%";
		}

		// Reachability is polled every 2 seconds in a networked game (offline play needs none). One
		// failed poll only starts a second check 5 seconds later; the game leaves for the menu only
		// if both checks fail.
		checkInternetConnectionTimer += Time.deltaTime;

		if(checkInternetConnectionTimer >= 2f)
		{
			checkInternetConnectionTimer = 0;

			if(GameData.Networked && Application.internetReachability == NetworkReachability.NotReachable)
			{
				StartCoroutine(CheckNoInternet(5));
			}
		}

		// Picks a random clip whenever none is playing. Pause only mutes the source, so playback
		// continues and no new clip is chosen while paused.
		if(!MusicAudioSource.isPlaying && Musics.Length > 0)
		{
			MusicAudioSource.clip = Musics[Random.Range(0, Musics.Length)];
			MusicAudioSource.Play();
		}

		// Recomputed every frame from round, so both branches below compare against the current
		// round's quota.
		EnemiesForThisRound = 10 + round * 2;

		if(PlayerData.PUNPlayerScript != null)
		{
			AmmoTxt.text = PlayerData.PUNPlayerScript.currentAmmoInCartridge + " / " + PlayerData.PUNPlayerScript.BulletsAmmount.ToString();
		}

		PlayerData.TimeInGame += Time.deltaTime;
		timeInGame += Time.deltaTime;

		if(GameData.Networked)
		{
			if(PhotonNetwork.isMasterClient)
			{
				// The master alone counts kills, summing EnemiesKilledInRound across every
				// connected player whose instance still exists.
				int enemiesKilled = 0;

				foreach(ConnectedPlayers p in current.Players)
				{
					if(p.PlayerInstance != null)
					{
						enemiesKilled += p.PlayerInstance.GetComponent<PUNPlayer>().EnemiesKilledInRound;
					}						
				}

				if(enemiesKilled >= EnemiesForThisRound)
				{
					// The room property "r" is built from round once the RPC (run here at once) has
					// incremented it.
					photonView.RPC("NextRound", PhotonTargets.All);
					ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable() {{ "r", round }};
					PhotonNetwork.room.SetCustomProperties(props, null, false); 
				}				
			}
		}
		else
		{
			ScoreTxt.text = Score.ToString();
			// Offline mirror of NextRound: the round, label and speed ramp change inline, then
			// both per-round counters reset.
			if(PlayerData.EnemiesKilledInActualRound >= EnemiesForThisRound)
			{
				round++;

				RoundTxt.text = round.ToString();
				
				GameData.MinZombiesSpeed++;
				GameData.MaxZombiesSpeed++;

				// Example with LimitZombiesSpeed 10: min 9 rises to 10 and is clamped to 9; max 10
				// rises to 11 and is clamped to 10. Min thus stays one below the limit.
				if(GameData.MinZombiesSpeed >= GameData.LimitZombiesSpeed)
				{
					GameData.MinZombiesSpeed = GameData.LimitZombiesSpeed - 1;
				}

				if(GameData.MaxZombiesSpeed > GameData.LimitZombiesSpeed)
				{
					GameData.MaxZombiesSpeed = GameData.LimitZombiesSpeed;
				}

				GameData.EnemiesSpawnedInThisRound = 0;
				PlayerData.EnemiesKilledInActualRound = 0;
			}				
		}

		if(GameData.Networked)
		{
			// The grenade button is updated only at normal time scale, so during a pause it keeps
			// its last state.
			if(Time.timeScale == 1)
			{
				if(LocalPlayerInventory && LocalPlayerInventory.usingItem && LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
				{
					GrenadeBt.gameObject.SetActive(true);
				}			
				else
				{
					GrenadeBt.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			if(Time.timeScale == 1)
			{
				if(LocalPlayerInventory && LocalPlayerInventory.usingItem && LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
				{
					GrenadeBt.gameObject.SetActive(true);
				}			
				else
				{
					GrenadeBt.gameObject.SetActive(false);
				}
			}			
		}

		// The freeze waits until the pause panel's animation has played past its end
		// (normalizedTime above 1) with no transition running. Time stops only offline; a
		// networked match keeps running.
		if(isPausing)
		{
			if(PausePanel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !PausePanel.GetComponent<Animator>().IsInTransition(0))
			{
				isPausing = false;
				PlayerData.PlayerAnimator.enabled = false;

				if(!GameData.Networked)
				{
					Time.timeScale = 0;
				}
			}
		}

		// Applies in both modes. GameOver sets isEnding, and time stops once the panel has faded
		// in completely.
		if(isEnding && GameOverPanel.GetComponent<CanvasGroup>().alpha == 1)
		{
			isEnding = false;
			PlayerData.PlayerAnimator.enabled = false;
			Time.timeScale = 0;
		}
	}

	/// <summary>
	/// Runs on every client, including the master that sent it. Each client bumps its own round and
	/// speeds.
	/// </summary>
	[PunRPC]
	void NextRound()
	{
		round++;
	
		RoundTxt.text = round.ToString();
		
		GameData.MinZombiesSpeed++;
		GameData.MaxZombiesSpeed++;

		if(GameData.MinZombiesSpeed >= GameData.LimitZombiesSpeed)
		{
			GameData.MinZombiesSpeed = GameData.LimitZombiesSpeed - 1;
		}

		if(GameData.MaxZombiesSpeed > GameData.LimitZombiesSpeed)
		{
			GameData.MaxZombiesSpeed = GameData.LimitZombiesSpeed;
		}

		// Resetting both counters lets the spawner and the kill check start the new round from
		// zero.
		GameData.EnemiesSpawnedInThisRound = 0;
		PlayerData.EnemiesKilledInActualRound = 0;

		// A spectating local player is brought back into play at the start of each new round, on
		// every client (the scene's view is the master's alone).
		if(isSpecter)
		{
			DesactivateSpecterMode();
		}
	}

	/// <summary>
	/// The reward is granted only when the ad reports it was watched to the end. Only the
	/// required items the player lacks in the needed amount are added.
	/// </summary>
	public void WatchAdsToGetRemainingItems()
	{
		Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = GetRemainingItems });

		// The panel closes right after Show is called, before the ad result arrives.
		ClosePanelByName("GetRemainingItems");
	}

	void GetRemainingItems(ShowResult result)
	{
		if(result != ShowResult.Finished) return;

		Debug.Log(itemCrafter.ItemResult + "ITEM NEEDS" + itemCrafter.ItemNeeds.Length);

		for(int i = 0; i < itemCrafter.ItemNeeds.Length; i++)
		{
			Debug.Log("FOR RECURRING " + itemCrafter.ItemNeeds[i].ItemNeeded);

			// itemCrafter is read when the callback fires, so it must still hold the recipe the
			// panel showed.
			if(!LocalPlayerInventory.CheckItem(itemCrafter.ItemNeeds[i].ItemNeeded, itemCrafter.ItemNeeds[i].Amount))
			{			
				Debug.Log(itemCrafter.ItemNeeds[i].ItemNeeded);

				LocalPlayerInventory.AddItemByItemData(itemCrafter.ItemNeeds[i].ItemNeeded, itemCrafter.ItemNeeds[i].Amount);
			}			
		}
	}

	/// <summary>
	/// The branch follows GameData.Networked. Offline, each selected name that matches a direct
	/// child of Player hides every active Item child, then shows that child. Example: with "Axe"
	/// and "Pistol" both found, Pistol ends up as the only one shown.
	/// </summary>
	public void Play(bool _networwed)
	{
		if(!GameData.Networked)
		{
			PauseButton.SetActive(true);
            Player.gameObject.SetActive(true);

            foreach (string name in GameData.SelectedItems)
            {
                Transform child = Player.transform.FindChild(name);

                if (child != null)
                {
                    foreach (Transform t in Player.transform)
                    {
                        if(t.parent == Player.transform && t.gameObject.activeInHierarchy && t.GetComponent<Item>())
                        {
                            t.gameObject.SetActive(false);
                        }
                            
                    }

                    child.gameObject.SetActive(true);
                }
            }
		}
		else
		{
			PauseButton.SetActive(true);
			foreach (GameObject networkedOnly in ActivateIfNetworked) networkedOnly.SetActive(true); // Start shows these only in a level entered online; a quick match joins from one entered offline

			// Every scoreboard slot is shown here; SetPlayersNames and SetPlayersScore then hide
			// the ones without a player.
			for (int i = 0; i < PlayersNicknameTxt.Length; i++) 
			{
				PlayersNicknameTxt[i].gameObject.SetActive(true);
			}

			for (int i = 0; i < PlayersScoreTxt.Length; i++) 
			{
				PlayersScoreTxt[i].gameObject.SetActive(true);
			}				
		}
	}

	/// <summary>
	/// Time is not stopped here. Update freezes the animator, and offline the time scale, once the
	/// Pause panel's animation ends.
	/// </summary>
	public void Pause()
	{
		MusicAudioSource.mute = true;

		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(false);
		}

		OpenPanelByName("Pause");
		isPausing = true;
	}

	public void ClosePanelByName(string name)
	{
		for (int i = 0; i < Panels.Length; i++) 
		{
			if(Panels[i].name == name)
			{
				ClosePanel(Panels[i]);
			}
		}
	}

	/// <summary>
	/// The order matters: the score is copied into PlayerData.Score, added to Menu.money and saved,
	/// shown on the panel, and zeroed only at the end. Networked totals come from the Photon player
	/// score and timeInGame; offline totals come from PlayerData.
	/// </summary>
	public void GameOver()
	{
		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(false);
		}

		if(GameData.Networked)
		{
			PlayerData.Score = PhotonNetwork.player.GetScore();
		}
		else
		{
			PlayerData.Score = Score;
		}

		// The player's and every enemy's health are reset, and enemies are hidden, so a replay
		// starts from full health and an empty field.
		PlayerData.PlayerPUNHealth.ResetAll();

		foreach(PUNZombie e in Enemies)
		{
			e.GetComponent<PUNHealth>().ResetAll();
			e.gameObject.SetActive(false);
		}

		GameOverPanel.DoFadeIn();

		Menu.money += PlayerData.Score;

		Menu.SaveMoney();

		PlayerData.PlayerIsDead = false;

		PUNEnemySpawner.current.currentEnemies = 0;

		if(GameData.Networked)
		{
			GameOverScoreTxt.text = PhotonNetwork.player.GetScore().ToString();
			EnemiesKilledTxt.text = LocalPlayer.EnemiesKilled.ToString();
			TotalTimeTxt.text = timeInGame.ToString();
			TotalMoneyTxt.text = PhotonNetwork.player.GetScore().ToString();

			Debug.Log(PhotonNetwork.player + " SCORE => " + PlayerData.Score.ToString() + " TIME IN GAME => " + PlayerData.TimeInGame.ToString() + " EnemiesKilled => " + PlayerData.EnemiesKilled);
		}

		if(!GameData.Networked)
		{
			GameOverScoreTxt.text = PlayerData.Score.ToString();
			EnemiesKilledTxt.text = PlayerData.EnemiesKilled.ToString();
			TotalTimeTxt.text = PlayerData.TimeInGame.ToString();
			TotalMoneyTxt.text = PlayerData.Score.ToString();
		}

		PlayerData.Score = 0;
		Score = 0;
		PlayerData.TimeInGame = 0;

		isEnding = true;
	}

	public void ClickHome()
	{
		HomePopUpConfirmation.DoFadeIn();
	}

	/// <summary>
	/// Destroyed player instances compare equal to null. They are collected first and removed in a
	/// second loop, because a List cannot change while foreach enumerates it.
	/// </summary>
	void FixedUpdate()
	{
		List<ConnectedPlayers> playersForRemove = new List<ConnectedPlayers>();

		foreach(ConnectedPlayers cp in Players)
		{
			if(cp.PlayerInstance == null)
			{
				playersForRemove.Add(cp);
			}
		}

		foreach(ConnectedPlayers cp in playersForRemove)
		{
			Players.Remove(cp);
		}

		// The rebroadcast needs LocalPlayer, since each receiver excludes its own instance by it.
		if(playersForRemove.Count > 0)
			if(LocalPlayer != null)
				SendRPCUpdateOtherPlayerList();
	}

	/// <summary>
	/// The popup fades out whatever the answer; only a yes leaves for the menu.
	/// </summary>
	public void ConfirmHome(bool _value)
	{
		if(_value)
		{
			Home();
			PausePanel.DoFadeOut();
		}		

		HomePopUpConfirmation.DoFadeOut();
	}

	public void ClickReplay()
	{
		ReplayPopUpConfirmation.DoFadeIn();
	}

	/// <summary>
	/// Resume runs after Replay to restore the time scale, animator, music and input buttons.
	/// </summary>
	public void ConfirmReplay(bool _value)
	{
		if(_value)
		{
			Replay();
			Resume();
		}

		ReplayPopUpConfirmation.DoFadeOut();
	}

	public void Resume()
	{
		ClosePanelByName("Pause");

		ActivateInputButtons();

		if(GameData.Networked)
		{
			MultiplayerPausePanel.DoFadeOut();
		}
		else
		{
			PausePanel.DoFadeOut();
		}

		PlayerData.PlayerAnimator.enabled = true;

		Time.timeScale = 1;

		MusicAudioSource.mute = false;
	}

	/// <summary>
	/// Saves first while Player still exists. Networked, it leaves the room and zeroes the Photon
	/// score; offline, the local Score is moved into PlayerData.Score. That value is then added to
	/// money before the menu loads asynchronously, with Update showing progress.
	/// </summary>
	public void Home()
	{
		SaveGame();

		if(GameData.Networked)
		{
			PhotonNetwork.LeaveRoom();
			PhotonNetwork.player.SetScore(0);
			GameData.Networked = false;
		}
		else
		{
			PlayerData.Score = Score;
		}

		GameData.EnemiesSpawnedInThisRound = 0;
		PlayerData.Deaths = 0;
		PlayerData.EnemiesKilled = 0;
		PlayerData.EnemiesKilledInActualRound = 0;
		PlayerData.EnemiesKilledWithGrenade = 0;
		PlayerData.TimeInGame = 0;
		// The same starting speeds of 5 and 6 are restored by Replay.
		GameData.MinZombiesSpeed = 5f;
        GameData.MaxZombiesSpeed = 6f;

		Menu.money += PlayerData.Score;

		Menu.SaveMoney();
		PlayerData.Score = 0;
        LoadingScreen.DoFadeIn();
        loadScene = true;
        StartCoroutine(LoadNewScene("Menu"));

	}

	/// <summary>
	/// Resets round, counters and speed ramp as Home does, but stays in the scene.
	/// </summary>
	public void Replay()
	{
		if(GameData.Networked)
		{
			LocalPlayer.WeaponReloaded();
		}
		else
		{
			PlayerData.PUNPlayerScript.WeaponReloaded();
		}

		Menu.money += PlayerData.Score;

		PlayerData.PlayerIsDead = false;
		PlayerData.PlayerPUNHealth.ResetAll();

		PUNEnemySpawner.current.currentEnemies = 0;

		Menu.SaveMoney();

		round = 1;
		RoundTxt.text = "1";
		PlayerData.Score = 0;
		
		
		GameData.EnemiesSpawnedInThisRound = 0;
		PlayerData.Deaths = 0;
		PlayerData.EnemiesKilled = 0;
		PlayerData.EnemiesKilledInActualRound = 0;
		PlayerData.EnemiesKilledWithGrenade = 0;
		PlayerData.TimeInGame = 0;
		GameData.MinZombiesSpeed = 5f;
        GameData.MaxZombiesSpeed = 6f;
		
		Score = 0;

		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(true);
		}

		GameOverPanel.DoFadeOut();

		// The player object is hidden while it moves to a random spawn point and while enemies and
		// DesactivateOnReplay objects are hidden. It then comes back with animation and input on.
		PlayerData.PlayerAnimator.gameObject.SetActive(false);

		Time.timeScale = 1;

		PausePanel.DoFadeOut();

		// Unity's int Random.Range excludes the maximum, so any index of a non-empty SpawnPoints
		// can come out.
		int spawnIndex = UnityEngine.Random.Range(0, SpawnPoints.Length);

		PlayerData.PlayerAnimator.transform.position = SpawnPoints[spawnIndex].position;

		for (int i = 0; i < PUNEnemySpawner.current.Enemies.Length; i++) 
		{
			PUNEnemySpawner.current.Enemies[i].SetActive(false);
		}

		for(int i = 0; i < DesactivateOnReplay.Length; i++)
		{
			DesactivateOnReplay[i].SetActive(false);
		}

		PlayerData.PlayerAnimator.gameObject.SetActive(true);
		PlayerData.PlayerAnimator.enabled = true;
		PlayerData.PUNPlayerScript.takeInput = true;
	}

	bool loadScene = false;

	/// <summary>
	/// The operation is stored in async before yielding, so Update and CheckNoInternet see it at
	/// once.
	/// </summary>
	IEnumerator LoadNewScene(string scene)
	{
      	async = SceneManager.LoadSceneAsync(scene);
        yield return async;
	}

	public void SendRPCUpdateOtherPlayerList()
	{
		photonView.RPC("UpdateOtherPlayersList", PhotonTargets.All);
	}

	[PunRPC]
	void UpdateOtherPlayersList()
	{
		OtherPlayers = new List<ConnectedPlayers>();

		foreach(ConnectedPlayers cp in Players)
		{
			if(cp.PlayerInstance != LocalPlayer.gameObject)
			{
				OtherPlayers.Add(cp);
			}
		}
	}

	/// <summary>
	/// The chain runs: join a random room; if that fails, create "MyMatch"; if creation fails,
	/// retry with a numbered name.
	/// </summary>
	public override void OnJoinedLobby()
	{
		base.OnJoinedLobby();

		PhotonNetwork.JoinRandomRoom();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		base.OnPhotonPlayerConnected(newPlayer);
	}

	/// <summary>
	/// Only a finished view ends spectating and respawns; a skipped or failed ad just logs.
	/// </summary>
	public void WatchVideoToSpawnInstantly()
	{
		var options = new ShowOptions();

        options.resultCallback = HandleShowResult;

        Advertisement.Show("video", options);
	}

	void HandleShowResult(ShowResult result)
	{
		switch(result)
		{
			case ShowResult.Finished:
				DesactivateSpecterMode();
				break;
			case ShowResult.Skipped:
			Debug.Log("The ad was skipped before reaching the end.");
				break;
			case ShowResult.Failed:
			Debug.LogError("The ad failed to be shown.");
				break;
		}
	}

	public void SendRPCSomePlayerHasDeath()
	{
		photonView.RPC("SomePlayerHasDeath", PhotonTargets.All);
	}

	/// <summary>
	/// The refresh is local only, because every client gets its own disconnect callback.
	/// </summary>
	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		base.OnPhotonPlayerDisconnected(otherPlayer);
		SetPlayersNames();
		SetPlayersScore();
	}

	/// <summary>
	/// Handled on every client whose player is spectating. When no other player is alive, the
	/// match ends with the retry button hidden.
	/// </summary>
	[PunRPC]
	void SomePlayerHasDeath()
	{
		if(isSpecter)
		{
			List<GameObject> playersAlive = new List<GameObject>();

			foreach(ConnectedPlayers cp in OtherPlayers)
			{
				// Only the other players are counted; a spectating local player is already dead.
				if(!cp.PlayerInstance.GetComponent<PUNHealth>().isDead)
				{
					playersAlive.Add(cp.PlayerInstance);
				}
			}

			if(playersAlive.Count > 0)
			{
				NextPlayerToSpect();
			}
			else
			{
				SpecterUI.DoFadeOut();

				GameOver();

				GameOverButtonRetry.SetActive(false);
			}
		}			
	}

	/// <summary>
	/// Starts by following OtherPlayers[0], which must not be empty. The shown name comes from the
	/// Photon player whose ID matches that entry.
	/// </summary>
	public void ActivateSpecterMode()
	{
		SpecterUI.DoFadeIn();

		for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) 
		{
			foreach(ConnectedPlayers cp in OtherPlayers)
			{
				if(cp.ID == PhotonNetwork.otherPlayers[i].ID && cp == OtherPlayers[0])
				{
					SpectedPlayerNameTxt.text = PhotonNetwork.otherPlayers[i].NickName;
				}
			}
		}

		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(false);
		}

		PauseButton.SetActive(true);

		LocalPlayer.cameraScript.target = OtherPlayers[0].PlayerInstance;

		isSpecter = true;

		WatchVideoToSpawnInstantlyBt.SetActive(true);
	}

	/// <summary>
	/// The camera returns to the local player, and respawn is requested through PUNHealth's RPC.
	/// </summary>
	public void DesactivateSpecterMode()
	{
		SpecterUI.DoFadeOut();

		for(int i = 0; i < DesactivateOnPause.Length; i++)
		{
			DesactivateOnPause[i].SetActive(true);
		}

		LocalPlayer.cameraScript.target = LocalPlayer.gameObject;

		isSpecter = false;
		PlayerData.PlayerPUNHealth.SendRPCRespawnInstantly();
		ClosePanelByName("Respawn");
	}

	int indexOfPlayerSpecting = 0;

	/// <summary>
	/// The index wraps from the last player back to 0. PreviousPlayerToSpect wraps from -1 to the
	/// last index. Both wrap too when the list shrank below the index.
	/// </summary>
	public void NextPlayerToSpect()
	{
		indexOfPlayerSpecting++;

		if(indexOfPlayerSpecting >= OtherPlayers.Count)
		{
			indexOfPlayerSpecting = 0;
		}

		LocalPlayer.cameraScript.target = OtherPlayers[indexOfPlayerSpecting].PlayerInstance;

		for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) 
		{
			foreach(ConnectedPlayers cp in OtherPlayers)
			{
				if(cp.ID == PhotonNetwork.otherPlayers[i].ID && cp == OtherPlayers[indexOfPlayerSpecting])
				{
					SpectedPlayerNameTxt.text = PhotonNetwork.otherPlayers[i].NickName;
				}
			}
		}
	}

	public void PreviousPlayerToSpect()
	{
		indexOfPlayerSpecting--;

		// With 3 others, stepping back from 0 gives -1 and wraps to 2. If the list shrank to 2
		// while the index stood at 3, 3 - 1 = 2 is still ≥ 2, so it becomes 1.
		if(indexOfPlayerSpecting == -1 || indexOfPlayerSpecting >= OtherPlayers.Count)
		{
			indexOfPlayerSpecting = OtherPlayers.Count - 1;
		}

		LocalPlayer.cameraScript.target = OtherPlayers[indexOfPlayerSpecting].PlayerInstance;

		for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) 
		{
			foreach(ConnectedPlayers cp in OtherPlayers)
			{
				if(cp.ID == PhotonNetwork.otherPlayers[i].ID && cp == OtherPlayers[indexOfPlayerSpecting])
				{
					SpectedPlayerNameTxt.text = PhotonNetwork.otherPlayers[i].NickName;
				}
			}
		}
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		base.OnPhotonRandomJoinFailed(codeAndMsg);

		PhotonNetwork.CreateRoom("MyMatch");
	}

	public override void OnJoinedRoom()
	{
		base.OnJoinedRoom();
		GameData.Networked = true; // the quick match joins from a level started offline

		PauseButton.SetActive(true);

		int i = UnityEngine.Random.Range(0, SpawnPoints.Length);

		GameData.SelectedItems.Add("PlayerSpeed" + PlayerData.PlayerSpeed);

		// PhotonNetwork.Instantiate loads the prefab by name from a Resources folder and spawns it
		// at the origin.
		PhotonNetwork.Instantiate(PlayerData.CharacterData.CharacterPrefab.name, Vector3.zero, Quaternion.identity, 0);

		Play(true);

		// Names and scores go out only after this client's player exists, so every board includes
		// it.
		photonView.RPC("SetPlayersNames", PhotonTargets.All);

		photonView.RPC("SetPlayersScore", PhotonTargets.All);

		connected = true;
	}

	/// <summary>
	/// Returns to the menu group without a scene load. The inventory is saved before DeleteAll
	/// clears it; enemies, players and the spawner count are then reset.
	/// </summary>
	public void ExitGame()
	{
		PauseButton.SetActive(false);

		MenuGroup.SetActive(true);
		PlayButton.SetActive(true);

		// The next character restores the saved items into the same bar.
		SaveGame();
		LocalPlayerInventory.DeleteAll();

		if(connected)
		{
			PhotonNetwork.Disconnect();
			connected = false;
		}
		else
		{
			Score = 0;
			ScoreTxt.gameObject.SetActive(false);
		}

		Player.GetComponent<PUNHealth>().ResetAll();

		// ToArray iterates a copy, so removing from Enemies inside the loop is allowed.
		foreach(PUNZombie zombie in Enemies.ToArray())
		{
			GameManager.current.Enemies.Remove(zombie);
			PUNEnemySpawner.current.currentEnemies--;
			zombie.GetComponent<PUNHealth>().ResetAll();
			zombie.gameObject.SetActive(false);
		}

		Players = new List<ConnectedPlayers>();

		Player.gameObject.SetActive(false);
		
		GameManager.current.Enemies = new List<PUNZombie>();

		PUNEnemySpawner.current.currentEnemies = 0;

		Camera.main.transform.position = startCameraPosition;
	}

	/// <summary>
	/// Clears the local lists and LocalPlayer, so the RPC handlers above must not run until a new
	/// player is spawned.
	/// </summary>
	public override void OnDisconnectedFromPhoton()
	{
		base.OnDisconnectedFromPhoton();

		Enemies = new List<PUNZombie>();
		Players = new List<ConnectedPlayers>();

		LocalPlayer = null;
		
		PUNEnemySpawner.current.currentEnemies = 0;
	}

	public void NickNameEntered()
	{
		NickNameInputField.gameObject.SetActive(false);

		PhotonNetwork.player.NickName = NickNameInputField.text;

		// Photon keeps clients that connect with different version strings apart.
		PhotonNetwork.ConnectUsingSettings("v1.0");
	}
	
	[PunRPC]
	void SetPlayersNames()
	{
		PlayersNicknameTxt[0].text = PhotonNetwork.player.NickName;

		for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) 
		{
			PlayersNicknameTxt[i + 1].gameObject.SetActive(true);

			PlayersNicknameTxt[i + 1].text = PhotonNetwork.otherPlayers[i].NickName;
		}

		for (int i = PhotonNetwork.otherPlayers.Length; i < PlayersNicknameTxt.Length - 1; i++) 
		{
			PlayersNicknameTxt[i + 1].gameObject.SetActive(false);
		}
	}

	public void SendRPCSetPlayerScore()
	{
		photonView.RPC("SetPlayersScore", PhotonTargets.All);
	}

	[PunRPC]
	void SetPlayersScore()
	{
		PlayersScoreTxt[0].text = PhotonNetwork.player.GetScore().ToString();

		for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++) 
		{
			PlayersScoreTxt[i + 1].gameObject.SetActive(true);

			PlayersScoreTxt[i + 1].text = PhotonNetwork.otherPlayers[i].GetScore().ToString();
		}

		for (int i = PhotonNetwork.otherPlayers.Length; i < PlayersScoreTxt.Length - 1; i++) 
		{
			PlayersScoreTxt[i + 1].gameObject.SetActive(false);
		}
	}

	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		base.OnPhotonCreateRoomFailed(codeAndMsg);

		PhotonNetwork.CreateRoom("MyMatch" + errorRoomIndex++);
	}

	/// <summary>
	/// Loads the prefab again by its name from Resources rather than cloning the PlayerPrefab
	/// reference.
	/// </summary>
	void Spawn()
	{
		GameObject newPlayer = Instantiate(Resources.Load(PlayerPrefab.name, typeof(GameObject))) as GameObject;

		int i = UnityEngine.Random.Range(0, SpawnPoints.Length);

		newPlayer.transform.position = SpawnPoints[i].position;
	}

	void OnEnable()
	{
        // Subscribing only while enabled keeps the handler off scenes loaded after this object is
        // disabled.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

	void OnDisable()
	{
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

	/// <summary>
	/// Runs for every scene load while subscribed. Without saved character data it falls back to
	/// PlayerPrefab. Offline it spawns that character; networked, it repeats the OnJoinedRoom spawn
	/// and broadcasts.
	/// </summary>
	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
	{
		if(PlayerData.CharacterData == null)
			PlayerData.CharacterData = new CharacterCreated { CharacterPrefab = PlayerPrefab.GetComponent<Item>(), CharacterName = PlayerPrefab.name };

		if(!GameData.Networked)
		{
			var localPlayer = Instantiate(PlayerData.CharacterData.CharacterPrefab);

			Play(false);
		}
		else
		{
			PauseButton.SetActive(true);

			int i = UnityEngine.Random.Range(0, SpawnPoints.Length);

			GameData.SelectedItems.Add("PlayerSpeed" + PlayerData.PlayerSpeed);

			PhotonNetwork.Instantiate(PlayerData.CharacterData.CharacterPrefab.name, Vector3.zero, Quaternion.identity, 0);

			Play(true);

			photonView.RPC("SetPlayersNames", PhotonTargets.All);

			photonView.RPC("SetPlayersScore", PhotonTargets.All);

			connected = true;
		}
    }

	IEnumerator CheckTimeout(float timeout)
	{
		yield return new WaitForSeconds(timeout);

		if(!connected)
		{
		}
	}

	/// <summary>
	/// Called from Update with 5 seconds. After a second failed check it marks GameData.Timeout,
	/// leaves networked mode and loads the menu.
	/// </summary>
	IEnumerator CheckNoInternet(float duringTime)
	{
		yield return new WaitForSeconds(duringTime);
		
		// A check started 2 seconds after another finds the menu already loading (async set).
		if(Application.internetReachability == NetworkReachability.NotReachable && async == null)
		{	
			Debug.Log("NO INTERNET = DISCONECT");

            GameData.Timeout = true;
            GameData.Networked = false;

            LoadingScreen.DoFadeIn();

			StartCoroutine(LoadNewScene("Menu"));
		}
	}

	/// <summary>
	/// Waits RespawnDelay scaled seconds, so the wait does not advance while time is stopped.
	/// </summary>
	public IEnumerator RespawnPlayer()
	{
		yield return new WaitForSeconds(RespawnDelay);
	}
}
