using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class Menu : Photon.PunBehaviour
{
    public GameObject[] ItemShopPages;
    public GameObject[] NavisOnItemShop;
    public GameObject[] NavisOffItemShop;
    public GameObject NextItemShopPageBt;
    public GameObject PreviousItemShopPageBt;
    public Canvas MenuCanvas;
    public static int RewardByWatchAds = 5000;
    public GameObject VideoByReward;
    public string[] Maps;
    public Slider LoadingSlider;
    public Text Username;
    public Text LoadingAmountText;
    public UIEffects LoadingScreen;
    public Text CurrentMapTxt;
    public GameObject JoinRoomBt;
    public Text NewRoomMaxPlayers;
    public Text NewRoomName;
    public Text NewRoomNameError;
    public Text NewRoomMaxPlayersError;
    public UIEffects CreateRoomPanel;
    public Text EnteredNicknameError;
    public GameObject RoomToInstantiate;
    public UIEffects MultiplayerLobby;
    public UIEffects ConnectingToMultiplayer;
    public Text ConnectingDots;
    public GameObject TypeNickNameField;
    public InputField NickNameInputField;
    public GameObject WatchVideoBt;

    public AudioClip[] Musics;
    public AudioSource MusicAudioSource;
    public int Money = 1000;
    [HideInInspector]
    public static int money = 1000;
    public Text RewardByWatchAdsTxt;
    public Scrollbar MusicVolumeSlider;
    public Scrollbar SoundEffecsVolumeSlider;
    public AudioSource AudioSource;
    public AudioClip[] TapSounds;
    public AudioClip FadeInAudio;
    public AudioClip FadeOutAudio;
    public Button MessagePopUpOkBt;
    public Text PurchasePopUpMessageTxt;
    public UIEffects MessagePopUp;
    public UIEffects ConfirmPurchasePopUp;
    public Text MessageTxt;
    public Button ConfirmPopUpYesBt;
    public Button ConfirmPopUpNoBt;
    public UIEffects MainMenu;
    public UIEffects ItemShop;
    public UIEffects LevelsPanel;
    public UIEffects SettingsPanel;
    public UIEffects GetMoneyPanel;
    public Item.Types[] OnlyOneSelectedItemTypes;
    public Item.Types[] NeccesaryItemTypes;
    public Item[] StartItems;
    public Item[] Items;
    [HideInInspector]
    public List<GameObject> RoomsInstantiated = new List<GameObject>();
    public static Menu current;
    public Text MoneyTxt;
    private int previousMoneyValue;
    private bool activateItems;
    private bool isJoiningLobby;
    private float connectingTimer;
    private Image roomSelected;
    private int indexMap;
    private int actualItemShopPage;
    //Photon
    private bool loadScene;
    private AsyncOperation async;
    private RoomInfo roomSelectedInfo;
    private bool isJoiningBySelection;
    private bool hasEnteredNickname;

    void Awake()
    {
        // Resets the time scale so the menu animates and runs its coroutines, even when an earlier
        // scene left time paused or slowed.
        Time.timeScale = 1;
        // These lists are rebuilt from scratch on every menu load, from PlayerPrefs and
        // StartItems, so nothing carries over between scenes.
        UserData.SelectedItems = new List<Item>();
        UserData.Items = new List<Item>();

        // The first Menu to wake keeps the static reference. Later instances do not replace it.
        if (current == null)
        { current = this; }
        if (PlayerPrefs.HasKey("PlayerBulletsAmount"))
        { PlayerData.PlayerBulletsAmount = PlayerPrefs.GetInt("PlayerBulletsAmount"); }

        for (int i = 0; i < ItemShopPages.Length; i++)
        {
            ItemShopPages[i].SetActive(false);
        }

        for (int i = 0; i < NavisOnItemShop.Length; i++)
        {
            NavisOnItemShop[i].SetActive(false);
        }

        // The current shop page index is 0 at this point, so the first page and its navigation
        // marker start visible. This needs at least one page and one marker.
        NavisOnItemShop[actualItemShopPage].SetActive(true);
        ItemShopPages[actualItemShopPage].SetActive(true);

        // Money has to be loaded before the check below. If the saved key is missing, the static
        // field falls back to the Inspector value.
        LoadMoney();
        // Saved selections are loaded before the start items. That way a start item of a necessary
        // type is only added when nothing of its type is already selected.
        LoadSelectedItems();

        if (!PlayerPrefs.HasKey("Money"))
        { money = Money; }

        MoneyTxt.text = money.ToString();
        // Caches the shown value, so Update rewrites the text only when the money changes.
        previousMoneyValue = money;

        //Carga items que siempre son necesarios e incluidos
        for (int i = 0; i < StartItems.Length; i++)
        {
            if (StartItems[i].Type == Item.Types.Character)
            {
                PlayerData.PlayerSpeed = StartItems[i].Speed;
            }
            for (int f = 0; f < NeccesaryItemTypes.Length; f++)
            {
                // A start item is auto-selected only if its type is in NeccesaryItemTypes and no
                // other selected item has the same type. Saved choices therefore win over
                // defaults.
                if (StartItems[i].Type == NeccesaryItemTypes[f] && IsItemAllowedToBeSelected(StartItems[i], NeccesaryItemTypes) && !UserData.SelectedItems.Contains(StartItems[i]))
                {
                    UserData.SelectedItems.Add(StartItems[i]);
                    PlayerPrefs.SetString(StartItems[i].name + "Selected", "true");
                }
            }
            // Start items always count as owned, whether or not they were selected.
            UserData.Items.Add(StartItems[i]);
        }

        // Load first, then save. This merges saved purchases with the start items and writes them
        // all back, so start items are persisted as purchased.
        LoadPurchasedItems();
        SavePurchasedItems();
        SaveMoney();

        if (PlayerPrefs.HasKey("MusicVolume"))
        {
            GameData.MusicVolume = PlayerPrefs.GetFloat("MusicVolume");
            MusicVolumeSlider.value = GameData.MusicVolume;
        }

        if (PlayerPrefs.HasKey("SoundEffecsVolume"))
        {
            GameData.SoundEffectVolume = PlayerPrefs.GetFloat("SoundEffecsVolume");
            SoundEffecsVolumeSlider.value = GameData.SoundEffectVolume;
        }
    }

    // Use this for initialization
    void Start()
    {

        CurrentMapTxt.text = Maps[0];

        // Every non-level item is turned on and then straight back off again. Anything that runs
        // when an item becomes active or inactive happens once before the shop is first shown.
        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].Type != Item.Types.Level)
            {
                Items[i].gameObject.SetActive(true);
            }
        }

        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].Type != Item.Types.Level)
            {
                Items[i].gameObject.SetActive(false);
            }
        }

        JoinRoomBt.SetActive(false);
    }


    // Update is called once per frame
    void Update()
    {
        // The rewarded-video button is only visible while an ad is ready to play. This check runs
        // every frame.
        if (Advertisement.IsReady())
        {
            VideoByReward.SetActive(true);
        }
        else
        {
            VideoByReward.SetActive(false);
        }

        //Photon.
        if (loadScene)
        {
            LoadingSlider.value = async.progress;
            // Progress runs from 0 to 1 and is scaled to a percentage. For example, 0.45 is shown
            // as "LOADING 45%".
            LoadingAmountText.text = "LOADING " + Mathf.Abs(async.progress * 100) + "%";
        }

        if (isJoiningLobby)
        {
            // The dots cycle every 1.5 s: one dot for 0 to 0.5 s, two for 0.5 to 1 s, three for 1
            // to 1.5 s, then the timer resets.
            connectingTimer += Time.deltaTime;

            if (connectingTimer >= 0 && connectingTimer < 0.5f)
            {
                ConnectingDots.text = ".";
            }
            if (connectingTimer >= 0.5f && connectingTimer < 1f)
            {
                ConnectingDots.text = "..";
            }
            if (connectingTimer >= 1f && connectingTimer < 1.5f)
            {
                ConnectingDots.text = "...";
            }
            if (connectingTimer >= 1.5f)
            {
                connectingTimer = 0;
            }
        }

        if (money != previousMoneyValue)
        {
            MoneyTxt.text = money.ToString();
            previousMoneyValue = money;
        }

        // Once a track ends, a new one is picked at random, so the same track can play twice in a
        // row.
        if (!MusicAudioSource.isPlaying && Musics.Length > 0)
        {
            int rand = UnityEngine.Random.Range(0, Musics.Length);

            MusicAudioSource.clip = Musics[rand];
            MusicAudioSource.Play();
        }

        // The sliders are the live source for the volumes. They are only written to PlayerPrefs in
        // StartLevel.
        GameData.MusicVolume = MusicVolumeSlider.value;
        GameData.SoundEffectVolume = SoundEffecsVolumeSlider.value;
        MusicAudioSource.volume = GameData.MusicVolume;
    }

    public void CloseLobby()
    {
        MultiplayerLobby.DoFadeOut();
        MainMenu.DoFadeIn();
    }

    public void Play(bool _networked)
    {
        if (_networked)
        {
            // Connect to our server
            MainMenu.DoFadeOut();

            // On first online play the player must type a nickname. After that, the saved name is
            // put in the field and submitted automatically.
            if (!PlayerPrefs.HasKey("Username"))
            {
                TypeNickNameField.SetActive(true);
            }
            else
            {
                NickNameInputField.text = PlayerPrefs.GetString("Username");
                NickNameEntered();
            }


        }
        else
        {
            LevelsPanel.DoFadeIn();
            MainMenu.DoFadeOut();
        }
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();

        // The lobby panel opens only when the join came from a nickname submission.
        // hasEnteredNickname works as a one-shot flag.
        if (hasEnteredNickname)
        {
            hasEnteredNickname = false;
            isJoiningLobby = false;

            ConnectingToMultiplayer.DoFadeOut();
            Username.gameObject.SetActive(true);
            MultiplayerLobby.DoFadeIn();



        }

    }
    

    public void JoinToSelectedRoom()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        roomSelectedInfo = null;

        // A selected row whose room is gone was destroyed with it, so nothing is read from it.
        for (int i = 0; i < rooms.Length && roomSelected; i++)            {
            // The name is read from the "Room name" child of the selected row's parent. If no
            // listed room matches, roomSelectedInfo stays null and nothing is joined.
            string roomName = roomSelected.transform.parent.FindChild("Room name").GetComponent<Text>().text;

            if (rooms[i].Name == roomName)
            {
                roomSelectedInfo = rooms[i];
            }
        }

        // A full room, or one no longer listed, is ignored without any message.
        if (roomSelectedInfo != null && roomSelectedInfo.PlayerCount < roomSelectedInfo.MaxPlayers)
        {
            isJoiningBySelection = true;
            GameData.Networked = true;
            PhotonNetwork.JoinRoom(roomSelectedInfo.Name);
            // The scene load starts right after the join request, without waiting for
            // OnJoinedRoom.
            StartLevel();
        }
    }

    public void NextItemShopPage()
    {
        actualItemShopPage++;

        // Wraps from the last page back to the first. NavisOnItemShop must have at least as many
        // entries as ItemShopPages.
        if (actualItemShopPage == ItemShopPages.Length)
        {
            actualItemShopPage = 0;
        }

        for (int i = 0; i < ItemShopPages.Length; i++)
        {
            ItemShopPages[i].SetActive(false);
        }

        for (int i = 0; i < NavisOnItemShop.Length; i++)
        {
            NavisOnItemShop[i].SetActive(false);
        }

        NavisOnItemShop[actualItemShopPage].SetActive(true);
        ItemShopPages[actualItemShopPage].SetActive(true);
    }

    void OnEnable()
    {
        // Tell our 'OnLevelFinishedLoading' function to start listening for a scene change as soon as this script is enabled.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnDisable()
    {
        // Tell our 'OnLevelFinishedLoading' function to stop listening for a scene change as soon as this script is disabled. Remember to always have an unsubscription for every delegate you subscribe to!
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    // This function is called each time a new scene is loaded.
    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // GameData.Timeout is set elsewhere, before the menu scene reloads. MenuManager.Start,
        // which runs after this, shows its own popup for it and clears it.
        if (GameData.Timeout)
        {
            MessagePopUpOkBt.onClick.RemoveAllListeners();
            MessagePopUpOkBt.onClick.AddListener(() => FadeOutMessagePopUp(false));
            MessageTxt.text = "Failed to join to room";
            MessagePopUp.DoFadeIn();
        }
    }

    public void PreviousItemShopPage()
    {
        actualItemShopPage--;

        // Wraps from the first page to the last.
        if (actualItemShopPage == -1)
        {
            actualItemShopPage = ItemShopPages.Length - 1;
        }

        for (int i = 0; i < ItemShopPages.Length; i++)
        {
            ItemShopPages[i].SetActive(false);
        }

        for (int i = 0; i < NavisOnItemShop.Length; i++)
        {
            NavisOnItemShop[i].SetActive(false);
        }

        NavisOnItemShop[actualItemShopPage].SetActive(true);
        ItemShopPages[actualItemShopPage].SetActive(true);
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
    }

    public void SelectRoom(Image _room)
    {
        // The list is refreshed before selecting, so stale rows are removed and counts are
        // updated.
        OnReceivedRoomListUpdate();

        if (_room != null)
        {
            JoinRoomBt.SetActive(true);
            // Only one row is highlighted at a time. The previous row's Image is switched off.
            if (roomSelected)
            { roomSelected.enabled = false; }
            roomSelected = _room;
            roomSelected.enabled = true;
        }
    }
    public override void OnConnectedToPhoton()
    {
        base.OnConnectedToPhoton();
        if (!hasEnteredNickname) return; // a connection MenuManager made, without a nickname

        Username.text = PhotonNetwork.player.NickName;
        Username.gameObject.SetActive(true);
        // The nickname is saved once the connection is made, so the next online play skips the
        // nickname prompt.
        PlayerPrefs.SetString("Username", Username.text);
    }

    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();

        Username.gameObject.SetActive(false);

    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();


    }

    public override void OnReceivedRoomListUpdate()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        if (rooms.Length == 0) { foreach (GameObject _room in RoomsInstantiated) Destroy(_room); RoomsInstantiated.Clear(); }

        foreach (RoomInfo room in rooms)
        {
            bool isNew = true;

            // Every row whose name is no longer in the room list is destroyed.
            if (RoomsInstantiated.Count > 0)
            {
                List<GameObject> roomsToDestroy = new List<GameObject>();

                foreach (GameObject _room in RoomsInstantiated)
                {
                    Text RoomName = _room.transform.FindChild("Room name").GetComponent<Text>();

                    if (RoomName.text == room.Name) //Si el nombre es el mismo es que la respectiva sala ya esta instanciada
                    {
                        isNew = false;
                        Text PlayerCount = _room.transform.FindChild("Players").GetComponent<Text>();
                        Text Round = _room.transform.FindChild("Round").GetComponent<Text>();
                        // Rooms are expected to carry an "r" property and a "m" property, as set
                        // in CreateRoom. If a room lacks them, this line throws.
                        Round.text = room.CustomProperties["r"].ToString();
                        PlayerCount.text = (room.PlayerCount).ToString() + " / " + (room.MaxPlayers).ToString();
                    }

                    if (!RoomExists(RoomName.text))
                    {
                        roomsToDestroy.Add(_room);
                    }
                }
                if (roomsToDestroy.Count > 0)
                {
                    foreach (GameObject _room in roomsToDestroy)
                    {
                        RoomsInstantiated.Remove(_room);
                        Destroy(_room);
                    }
                    // The rows left move up to their new indices, so a row added later by its
                    // index does not land on one of them.
                    for (int i = 0; i < RoomsInstantiated.Count; i++)
                    {
                        Vector3 temp = RoomToInstantiate.transform.localPosition;
                        temp.y -= 65 * i;
                        RoomsInstantiated[i].transform.localPosition = temp;
                    }
                }
            }

            if (isNew)
            {
                GameObject myRoom = Instantiate(RoomToInstantiate);


                Text RoomName = myRoom.transform.FindChild("Room name").GetComponent<Text>();
                Text PlayerCount = myRoom.transform.FindChild("Players").GetComponent<Text>();
                Text MapName = myRoom.transform.FindChild("Map Name").GetComponent<Text>();
                Text Round = myRoom.transform.FindChild("Round").GetComponent<Text>();
                RoomName.text = room.Name;
                Round.text = room.CustomProperties["r"].ToString();
                MapName.text = room.CustomProperties["m"].ToString();
                PlayerCount.text = (room.PlayerCount).ToString() + " / " + (room.MaxPlayers).ToString();
                myRoom.transform.SetParent(RoomToInstantiate.transform.parent);
                myRoom.transform.localScale = RoomToInstantiate.transform.localScale;
                myRoom.transform.position = RoomToInstantiate.transform.position;
                myRoom.SetActive(true);
                RoomsInstantiated.Add(myRoom);

                // The new row is placed by its index in RoomsInstantiated, 65 units per row. For
                // example, the third row sits 130 units below the template.
                int roomsCount = 0;

                foreach (GameObject _room in RoomsInstantiated)
                {
                    Text roomN = _room.transform.FindChild("Room name").GetComponent<Text>();
                    if (roomN.text == RoomName.text)
                    {
                        Vector3 temp = myRoom.transform.localPosition;
                        temp.y -= 65 * roomsCount;
                        myRoom.transform.localPosition = temp;
                        break;
                    }
                    roomsCount++;
                }
            }
        }
    }
    private bool RoomExists(string nameOfRoom)
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        foreach (RoomInfo room in rooms)
        {
            if (room.Name == nameOfRoom)
            {
                return true;
            }
        }
        return false;
    }

    public void ClickCreateRoom()
    {
        CreateRoomPanel.DoFadeIn();
    }

    public void CloseRoomPanel()
    {
        CreateRoomPanel.DoFadeOut();
    }

    public void StartLevel()
    {
        // The canvas is switched to overlay before the level loads, so the menu UI draws on top
        // regardless of camera.
        MenuCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        PlayerPrefs.SetFloat("MusicVolume", GameData.MusicVolume);
        PlayerPrefs.SetFloat("SoundEffecsVolume", GameData.SoundEffectVolume);

        // Selected item names are appended to GameData.SelectedItems and never cleared here.
        // Calling this twice adds the names twice.
        foreach (Item _item in UserData.SelectedItems)
        {
            if (_item != null)
            {
                GameData.SelectedItems.Add(_item.name);
            }
        }

        // Offline, the selected item objects themselves are detached and kept across the scene
        // change. Character items are excluded and are not kept.
        if (!GameData.Networked)
        {
            foreach (Item _item in UserData.SelectedItems)
            {
                if (_item != null)
                {
                    _item.GetComponent<ItemShop>().enabled = false;
                    _item.gameObject.SetActive(true);
                    _item.transform.parent = null;
                    _item.transform.position = Vector3.zero;

                    // Characters are not marked to survive the load, unlike other item types.
                    if (_item.Type != Item.Types.Character)
                    { DontDestroyOnLoad(_item); }

                    if (_item.ShootBase)
                    {
                        DontDestroyOnLoad(_item.ShootBase);
                    }
                }
            }
        }
        else
        {
            LoadingScreen.DoFadeIn();
            loadScene = true;

            if (isJoiningBySelection)
            {
                isJoiningBySelection = false;
                // When joining a listed room, the map comes from the selected row's "Map Name"
                // text, not from indexMap.
                string mapName = roomSelected.transform.parent.FindChild("Map Name").GetComponent<Text>().text;
                StartCoroutine(LoadNewScene(mapName));
            }
            else
            {
                StartCoroutine(LoadNewScene(Maps[indexMap]));
            }

        }
    }

    IEnumerator LoadNewScene(string scene)
    {
        async = SceneManager.LoadSceneAsync(scene);
        yield return async;
    }

    public void CreateRoom()
    {
        bool exists = false;
        // Text that is no number (a lone "-" or a space) reads as 0, which the 2-8 check refuses.
        int maxPlayers; int.TryParse(NewRoomMaxPlayers.text, out maxPlayers);
        NewRoomNameError.text = string.Empty;
        NewRoomMaxPlayersError.text = string.Empty;

        for (int i = 0; i < PhotonNetwork.GetRoomList().Length; i++)
        {
            if (PhotonNetwork.GetRoomList()[i].Name == NewRoomName.text)
            {
                exists = true;
                break;
            }
        }

        // A room is valid when it has a non-empty, unused name and a max-player count from 2 to 8.
        if (NewRoomName.text != string.Empty && NewRoomMaxPlayers.text != string.Empty && maxPlayers < 9 && maxPlayers > 1 && !exists)
        {

            RoomOptions roomOptions = new RoomOptions();
            string[] propsInLobby = { "m", "r" }; //La llave m = Map ;; La llave r = Round
            // "m" holds the map name and "r" holds the round, starting at 1. Both are exposed to
            // the lobby so the room list can show them.
            var initialProperties = new ExitGames.Client.Photon.Hashtable() { { "m", Maps[indexMap] }, { "r", 1 }};
            roomOptions.MaxPlayers = byte.Parse(NewRoomMaxPlayers.text);
            roomOptions.CustomRoomProperties = initialProperties;
            roomOptions.CustomRoomPropertiesForLobby = propsInLobby;
            GameData.Networked = true;
            PhotonNetwork.CreateRoom(NewRoomName.text, roomOptions, TypedLobby.Default);
            StartLevel();

        }
        else
        {
            if (NewRoomName.text == string.Empty)
            { NewRoomNameError.text = "Enter a Room Name"; }
        }
        // The error checks run after the attempt, so every problem gets reported in the same
        // click.
        if (exists)
        {
            NewRoomNameError.text = "A room with that name already exists";
        }

        if (NewRoomMaxPlayers.text == string.Empty)
        {
            NewRoomMaxPlayersError.text = "Enter the Max players (between 2-8)";
        }
        else if (maxPlayers > 8 || maxPlayers < 2)
        {
            NewRoomMaxPlayersError.text = "Max players must be between 2-8)";
        }
    }

    public void NickNameEntered()
    {
        // The flag is set before any checks, so OnJoinedLobby can open the lobby once the
        // connection finishes.
        hasEnteredNickname = true;

        if (NickNameInputField.text != string.Empty)
        {
            if (!PhotonNetwork.connectedAndReady)
            {
                isJoiningLobby = true;

                ConnectingToMultiplayer.DoFadeIn();
                TypeNickNameField.SetActive(false);


                PhotonNetwork.player.NickName = NickNameInputField.text;

                Username.text = PlayerPrefs.GetString("Username");

                // The version string keeps clients with different values apart on the server.
                PhotonNetwork.ConnectUsingSettings("v1.0");

                // If the player is not connected and ready after 7 s, the timeout path takes the
                // UI back to the main menu.
                StartCoroutine(CheckTimeout(7));

            }
            else
            {
                PhotonNetwork.JoinLobby();


                Username.text = PlayerPrefs.GetString("Username");
                Username.gameObject.SetActive(true);

                MultiplayerLobby.DoFadeIn();
            }

        }
        else if (!NickNameInputField.gameObject.activeInHierarchy)
        {
            Username.text = PlayerPrefs.GetString("Username");
            Username.gameObject.SetActive(true);

            MultiplayerLobby.DoFadeIn();
        }
        else
        {
            EnteredNicknameError.text = "Enter a nick name";
        }
    }

    IEnumerator CheckTimeout(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        if (!PhotonNetwork.connectedAndReady)
        {
            isJoiningLobby = false;
            hasEnteredNickname = false;

            MessagePopUpOkBt.onClick.RemoveAllListeners();
            MessagePopUpOkBt.onClick.AddListener(() => FadeOutMessagePopUp(false));

            MessageTxt.text = "Failed to connect";
            MessagePopUp.DoFadeIn();
            MainMenu.DoFadeIn();
            ConnectingToMultiplayer.DoFadeOut();


            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(false);
                }
            }
        }


    }

    public void FadeOutLevelsPanel(float speed)
    {
        PlayRandomTapSound();
        LevelsPanel.FadeSpeed = speed;
        LevelsPanel.DoFadeOut();
    }

    public void OpenGetMoneyPanel()
    {
        if (GetMoneyPanel)
        {
            PlayRandomTapSound();
            GetMoneyPanel.DoFadeIn();
            MainMenu.DoFadeOut();
        }
    }

    public void CloseGetMoneyPanel()
    {
        PlayRandomTapSound();
        // activateItems is set when the "not enough money" popup sends the player here. Closing
        // the panel shows the shop items again, else the main menu.
        if (activateItems)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(true);
                }
            }
            activateItems = false;
        }
        else
        {
            MainMenu.DoFadeIn();
        }

        GetMoneyPanel.DoFadeOut();
    }

    public void BackToMainMenu()
    {
        PlayRandomTapSound();

        LevelsPanel.DoFadeOut();
        MainMenu.DoFadeIn();
    }

    public void OpenSettingsPanel()
    {
        PlayRandomTapSound();

        SettingsPanel.DoFadeIn();
        MainMenu.DoFadeOut();
    }

    public void CloseSettingsPanel()
    {
        PlayRandomTapSound();

        SettingsPanel.DoFadeOut();
        MainMenu.DoFadeIn();
    }

    public void OpenItemShop()
    {
        PlayRandomTapSound();

        // Level items are shown here too, but closing the shop hides only the non-level ones.
        for (int i = 0; i < Items.Length; i++)
        {
            Items[i].gameObject.SetActive(true);
        }
        ItemShop.DoFadeIn();
        MainMenu.DoFadeOut();
    }

    public void NextMap()
    {
        indexMap++;
        if (indexMap == Maps.Length)
        {
            indexMap = 0;
        }
        CurrentMapTxt.text = Maps[indexMap];
    }

    public void PreviousMap()
    {
        indexMap--;
        if (indexMap < 0)
        {
            indexMap = Maps.Length - 1;
        }

        CurrentMapTxt.text = Maps[indexMap];
    }

    public void CloseItemShop()
    {
        PlayRandomTapSound();

        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i].Type != Item.Types.Level)
            {
                Items[i].gameObject.SetActive(false);
            }
        }

        ItemShop.DoFadeOut();
        MainMenu.DoFadeIn();
    }

    public void ClickBuyItem(Item _item)
    {
        AudioSource.PlayOneShot(FadeInAudio);
        ItemShop item = _item.GetComponent<ItemShop>();


        // Item objects are hidden while a popup is open and shown again when it closes.
        if (!item.isPurchased)
        {
            ConfirmPopUpYesBt.onClick.RemoveAllListeners();
            ConfirmPopUpNoBt.onClick.RemoveAllListeners();

            PurchasePopUpMessageTxt.text = item.message;
            ConfirmPopUpYesBt.onClick.AddListener(() => ConfirmPurchase(true, _item));
            ConfirmPopUpNoBt.onClick.AddListener(() => ConfirmPurchase(false, _item));

            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(false);
                }
            }
            ConfirmPurchasePopUp.DoFadeIn();

        }
        else
        {


            MessagePopUp.DoFadeIn();

            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(false);
                }
            }

            MessagePopUpOkBt.onClick.RemoveAllListeners();
            MessagePopUpOkBt.onClick.AddListener(() => FadeOutMessagePopUp());

            // Font size differs by message: 40 for item messages, 60 for the money warning.
            MessageTxt.fontSize = 40;
            MessageTxt.text = item.message;
        }
    }

    public void ConfirmPurchase(bool _value, Item _item)
    {
        ItemShop item = _item.GetComponent<ItemShop>();
        if (_value)
        {
            ConfirmPurchasePopUp.DoFadeOut();

            // With too little money, nothing is charged and the items stay hidden until the popup
            // closes.
            if (money >= item.Price)
            {
                money -= item.Price;
                // Ammo is a consumable. It adds to the saved bullet count instead of being
                // recorded as owned.
                if (_item.Type != Item.Types.Ammo)
                {
                    UserData.Items.Add(_item);
                    SavePurchasedItems();
                }
                else
                {
                    PlayerData.PlayerBulletsAmount += _item.AmmoAmount;
                    PlayerPrefs.SetInt("PlayerBulletsAmount", PlayerData.PlayerBulletsAmount);
                }

                for (int i = 0; i < Items.Length; i++)
                {
                    if (Items[i].Type != Item.Types.Level)
                    {
                        Items[i].gameObject.SetActive(true);
                    }
                }

            }
            else
            {
                MessagePopUpOkBt.onClick.RemoveAllListeners();
                MessagePopUpOkBt.onClick.AddListener(() => FadeOutMessagePopUp());
                MessageTxt.fontSize = 60;
                MessageTxt.text = "NOT ENOUGH MONEY";
                MessagePopUp.DoFadeIn();
            }
        }
        else
        {
            AudioSource.PlayOneShot(FadeOutAudio);
            ConfirmPurchasePopUp.DoFadeOut();
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(true);
                }
            }
        }

        // Money is saved whichever button was pressed. SaveMoney skips the write when the value is
        // unchanged.
        SaveMoney();
    }

    private void PlayRandomTapSound()
    {
        if (TapSounds.Length > 0)
        {
            int rand = UnityEngine.Random.Range(0, TapSounds.Length);

            AudioSource.PlayOneShot(TapSounds[rand]);
        }
    }

    public void FadeOutMessagePopUp(bool activateItemsIfCondition = true)
    {
        MessagePopUp.DoFadeOut();

        // The popup text decides the next step. Changing the "NOT ENOUGH MONEY" string also breaks
        // this redirect to the get-money panel.
        if (MessageTxt.text == "NOT ENOUGH MONEY")
        {
            GetMoneyPanel.DoFadeIn();
            activateItems = true;

            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(false);
                }
            }
        }
        else if (activateItemsIfCondition)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i].Type != Item.Types.Level)
                {
                    Items[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public void SelectItem(Item _item)
    {
        ItemShop itemShop = _item.GetComponent<ItemShop>();
        bool isSelected = !itemShop.isSelected;

        // An item can only be deselected when IsItemAllowedToBeSelected returns false for the
        // necessary types. That covers items of other types, and necessary-type items when another
        // of the same type is also selected.
        if (!isSelected)//Deseleccionar
        {
            Debug.Log("IS SELECTED, NOW ISNOT SELECTED");
            if (!IsItemAllowedToBeSelected(_item, NeccesaryItemTypes))
            {
                UserData.SelectedItems.Remove(_item);

                PlayerPrefs.SetString(_item.name + "Selected", "false");
            }
        }
        else // seleccionar
        {
            // Selecting an item replaces any selected item of the same type, so there is at most
            // one per type.
            Item ItemSelected = ItemSelectedByType(_item.Type);
            if (ItemSelected)
            {
                UserData.SelectedItems.Remove(ItemSelected);
                PlayerPrefs.SetString(ItemSelected.name + "Selected", "false");
            }

            UserData.SelectedItems.Add(_item);

            PlayerPrefs.SetString(_item.name + "Selected", "true");
        }
    }

    private Item ItemSelectedByType(Item.Types _itemType)
    {
        foreach (Item _item in UserData.SelectedItems)
        {
            if (_item.Type == _itemType)
            {
                return _item;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true only when the item's type is in the list and no other selected item shares that
    /// type.
    /// </summary>
    private bool IsItemAllowedToBeSelected(Item _item, Item.Types[] _itemTypesCustom)
    {
        bool foundIt = false;
        for (int i = 0; i < _itemTypesCustom.Length; i++)
        {
            if (_item.Type == _itemTypesCustom[i])
            {
                foundIt = true;
            }
        }

        if (foundIt)
        {
            foreach (Item _selectedItem in UserData.SelectedItems)
            {
                if (_selectedItem != _item)
                {
                    if (_selectedItem.Type == _item.Type)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    public void SavePurchasedItems()
    {
        foreach (Item _item in UserData.Items)
        {
            if (_item != null)
            {
                // Purchases are stored as one PlayerPrefs key per item name with the value "true".
                // Items with the same name share one key.
                PlayerPrefs.SetString(_item.name, "true");
            }
        }
    }

    private void LoadSelectedItems()
    {
        for (int i = 0; i < Items.Length; i++)
        {
            if (PlayerPrefs.GetString(Items[i].name + "Selected") == "true" && !UserData.SelectedItems.Contains(Items[i]))
            {
                UserData.SelectedItems.Add(Items[i]);
            }
        }
    }
    private void LoadPurchasedItems()
    {
        for (int i = 0; i < Items.Length; i++)
        {
            if (PlayerPrefs.GetString(Items[i].name) == "true" && !UserData.Items.Contains(Items[i]))
            {
                UserData.Items.Add(Items[i]);
            }
        }
    }

    private void NotEnoughMoney()
    {

    }



    public void ShareWithGoogle()
    {

    }

    public void ShareWithFacebook()
    {

    }

    public void WatchAds()
    {
        ShowAdsByReward();
    }

    void ShowAdsByReward()
    {
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show("rewardedVideo", options);
    }

    void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                money += RewardByWatchAds;
                SaveMoney();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }



    public static void SaveMoney()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so with zero money nothing is written
        // and the key stays absent.
        if (PlayerPrefs.GetInt("Money") != money)
        {
            PlayerPrefs.SetInt("Money", money);
        }
    }
    public static void LoadMoney()
    {
        if (PlayerPrefs.HasKey("Money"))
        {
            // Only overwrites the static value when a saved amount exists. Otherwise the current
            // value is kept.
            if (PlayerPrefs.GetInt("Money") != money)
            {
                money = PlayerPrefs.GetInt("Money");
            }
        }
    }
}
