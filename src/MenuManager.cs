/*
 * Runs a Unity main menu: it switches named panels on and off, lays out scrolling rows of
 * character presets and shop items built from Item arrays, and lists, creates and removes player
 * characters whose names are saved in PlayerPrefs. It also drives Photon: it connects to the
 * lobby, creates or joins rooms and mirrors the lobby's room list as UI entries. The network steps
 * share isJoiningLobby, isJoiningRoom and timeoutCheck. ConnectMultiplayer (when not yet
 * connected) and CreateRoom start a 7-second CheckTimeout, which OnJoinedLobby or
 * OnPhotonJoinRoomFailed stops. PlayCharacter stores the chosen character and, when networked with
 * no room yet, joins one first; OnJoinedRoom then calls it again to load the scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class MenuManager : Photon.PunBehaviour {

	/// <summary>
	/// Serializable so Unity shows these grouped references in the inspector; Canvas is the content
	/// the spawned presets are parented to and resized, and View is the visible area whose width is
	/// used to centre them.
	/// </summary>
	[System.Serializable]
	public class GUICharacterPresetLoader{
		public Transform Canvas;
		public RectTransform View;
		public Text Description;
	}

	[System.Serializable]
	public class Shop{
		public Transform Canvas;
		public RectTransform View;
		public Text Description;
	}

	[System.Serializable]
	public class CharacterCreatorCanvas{
		public Transform Canvas;
		public Text ErrorInfo;
	}

	[System.Serializable]
	public class CharacterLoader{
		public RectTransform Canvas;
		public RectTransform View;
	}

	[System.Serializable]
	public class Network{
		public RectTransform Canvas;
	}

	public GameObject BtSelectBoughtChars;
	public Text NewRoomName;
	public Text NewRoomNameError;
	public RectTransform GameRoomPrefab;
	public Item[] CharacterPresets;
	public Item[] ItemsIAP;
	public GameObject[] Panels;
	public RectTransform CharacterBadgePrefab;
	public RectTransform CharacterPresetPrefab;
	public RectTransform IAPPresetPrefab;
	public GUICharacterPresetLoader _GUICharacterPresetLoader;
	public CharacterCreatorCanvas _CharacterCreatorCanvas;
	public Shop _Shop;
	public CharacterLoader _CharacterLoader;
	public Network _Network;
	public GameObject CharacterSelected;
	private GUICharacterPresetLoader GUICharacterPresetLoader1{
		get{return _GUICharacterPresetLoader;}
		set{_GUICharacterPresetLoader = value;}
	}
	private Shop Shop1{
		get{return _Shop;}
		set{_Shop = value;}
	}
	private CharacterCreatorCanvas CharacterCreatorCanvas1{
		get{return _CharacterCreatorCanvas;}
		set{_CharacterCreatorCanvas = value;}
	}
	private CharacterLoader CharacterLoader1{
		get{return _CharacterLoader;}
		set{_CharacterLoader = value;}
	}
	private Network Network1{
		get{return _Network;}
		set{_Network = value;}
	}


	/// <summary>
	/// Set when this menu asks for the lobby; while false, OnJoinedLobby returns without doing
	/// anything.
	/// </summary>
	private bool isJoiningLobby;
	/// <summary>
	/// Set only by PlayCharacter before JoinRoom, so OnJoinedRoom can tell that join apart from the
	/// one that follows CreateRoom.
	/// </summary>
	private bool isJoiningRoom;
	/// <summary>
	/// The running CheckTimeout, kept so the lobby and join-failure callbacks can stop it; each new
	/// start overwrites the reference.
	/// </summary>
	private Coroutine timeoutCheck;

	[HideInInspector]
	public List<GUIItemPreset> ItemsIAPPurchased = new List<GUIItemPreset>();

	/// <summary>
	/// Spawn guards: each row is built once, and later calls only show, hide or refresh what
	/// exists.
	/// </summary>
	private bool IAPpresetsSpawned;
	private bool characterPresetsSpawned;
	private bool boughtCharactersSpawned;

	// Public variables

	public string currentScene = "City";
	public List<CharacterCreated> CharactersCreated = new List<CharacterCreated>();
	/// <summary>
	/// Badges drawn by DrawLoadedCharacters; a destroyed badge tests false in Unity and is skipped
	/// there.
	/// </summary>
	private List<CharacterBadge> characteBadges = new List<CharacterBadge>();
	[HideInInspector]
	public List<GameObject> RoomsInstantiated = new List<GameObject>();
	/// <summary>
	/// The default and bought rows share one canvas, so LoadDefaultCharacters and
	/// LoadBoughtCharacters switch between them by toggling these objects.
	/// </summary>
	private List<GUICharacterPreset> defaultCharacterSpawned = new List<GUICharacterPreset>();
	private List<GUICharacterPreset> boughtCharacterSpawned = new List<GUICharacterPreset>();

	void Awake () {
		// Resets the time scale to normal whatever value it was left at, so coroutines using
		// WaitForSeconds here (timeouts, panel closing) run in real time.
		Time.timeScale = 1;
	}

	void Start(){
		// The flag is cleared as it is read, so the popup shows once per raised flag; the PopUp
		// opens on top of the other panels and its child "Text" gets the message.
		if(GameData.Timeout){
			GameData.Timeout = false;
			OpenPanelByNameNoCloseOthers ("PopUp");
			for (int i = 0; i < Panels.Length; i++) {
				if (Panels [i].name == "PopUp") {
					Panels [i].transform.FindChild ("Text").GetComponent<Text> ().text = "Theresn't internet connection";
				}
			}
		}
	}

    /// <summary>
    /// Rebuilds CharactersCreated from PlayerPrefs in two passes, bought characters then default
    /// presets, then draws badges for entries without one; repeated calls add nothing already
    /// listed.
    /// </summary>
    public void LoadCharacters()
    {
		bool anyCharacterBought = false;
		for (int i = 0; i < ItemsIAP.Length; i++) {
			if (ItemsIAP [i]. Type == Item.Types.Character) {
				// A character counts as bought when PlayerPrefs has a key equal to its GameObject
				// name; a character created on it is kept apart, under that name plus "Character".
				if (PlayerPrefs.HasKey (ItemsIAP [i].gameObject.name)) {
					anyCharacterBought = true;
				}
				// For a bought item named X, the purchase key is X and the character key is
				// XCharacter, so owning X without having created a character on it adds no entry.
				if (PlayerPrefs.HasKey (CharacterKey (ItemsIAP [i])) && !CharactersCreated.Exists (c => c.CharacterPrefab == ItemsIAP [i])) {
					CharactersCreated.Add (new CharacterCreated { CharacterName = PlayerPrefs.GetString (CharacterKey (ItemsIAP [i])), CharacterPrefab = ItemsIAP [i] });
				}
			}
		}

		// The button shows only while a bought character is found, so a purchase made since shows it.
		BtSelectBoughtChars.SetActive (anyCharacterBought);
			

        // Load chars created
        for (int i = 0; i < CharacterPresets.Length; i++)
        {
            // Created characters are keyed by preset object name, so each preset holds at most one
            // saved character and its value is the character name. A preset listed already (an
            // earlier call, or created since) is not added again.
            if (PlayerPrefs.HasKey(CharacterPresets[i].gameObject.name) && !CharactersCreated.Exists(c => c.CharacterPrefab == CharacterPresets[i]))
            {
                CharacterCreated cc = new CharacterCreated();
				cc.CharacterName = PlayerPrefs.GetString(CharacterPresets[i].gameObject.name);
                cc.CharacterPrefab = CharacterPresets[i];
                CharactersCreated.Add(cc);
            }
        }

        // Draws badges only for names that have no live badge yet.
        DrawLoadedCharacters();
    
    }

	/// <summary>
	/// Hides the default row, shows the bought row and builds it on the first call only; a purchase
	/// made after that first build adds no preset here, and later calls just refresh the shop
	/// entries' status.
	/// </summary>
	public void LoadBoughtCharacters(){

		if (defaultCharacterSpawned.Count > 0) {
			foreach(GUICharacterPreset gcp in defaultCharacterSpawned){
				gcp.gameObject.SetActive (false);
			}
		}
		if (boughtCharacterSpawned.Count > 0) {
			foreach(GUICharacterPreset gcp in boughtCharacterSpawned){
				gcp.gameObject.SetActive (true);
			}
		}

		if (!boughtCharactersSpawned) {
			// Bought characters are collected first so their count is known for the layout below.
			List<Item> characterIAPPurchased = new List<Item> ();
			for (int i = 0; i < ItemsIAP.Length; i++) {
				if (ItemsIAP [i].Type == Item.Types.Character && PlayerPrefs.HasKey (ItemsIAP [i].gameObject.name)) {
					characterIAPPurchased.Add (ItemsIAP[i]);
				}
			}

			float marginLeft = 0;
			RectTransform rectCanvas = _GUICharacterPresetLoader.Canvas.gameObject.GetComponent<RectTransform>();
			// Worked layout: with a prefab width of 100 and 3 items, totalWidth = 105 * 3 = 315;
			// in a 500-wide view marginLeft = (500 - 315) / 2 = 92.5. When the row is as wide as
			// the view or wider, the margin stays 0 and the canvas grows so the row scrolls.
			float totalWidth = (CharacterPresetPrefab.sizeDelta.x + 5) * characterIAPPurchased.Count;
			if (totalWidth < _GUICharacterPresetLoader.View.rect.width) {
				marginLeft = (_GUICharacterPresetLoader.View.rect.width - totalWidth) / 2;
			}

			for (int i = 0; i < characterIAPPurchased.Count; i++) {
				GameObject cc = Instantiate (CharacterPresetPrefab.gameObject, Vector3.zero, Quaternion.identity);
				cc.transform.SetParent (_GUICharacterPresetLoader.Canvas);
				GUICharacterPreset mc = cc.GetComponent<GUICharacterPreset> ();
				mc.GUIImage.texture = characterIAPPurchased [i].CharacterIcon;
				mc.Name.text = characterIAPPurchased [i].ItemName;
				mc.Description = characterIAPPurchased [i].CharacterDescription;
				mc.PlayerPrefab = characterIAPPurchased [i].gameObject;
				boughtCharacterSpawned.Add (mc);
				RectTransform rt = cc.GetComponent<RectTransform> ();

				if (rt) {
					// Slot i is centred at marginLeft + 105 * i + 50 in the example: 142.5, 247.5,
					// 352.5, 5 units up; scale is copied from the prefab because SetParent keeps
					// world position and can change local scale.
					rt.anchoredPosition = new Vector2 (marginLeft + ((CharacterPresetPrefab.sizeDelta.x + 5) * i) + CharacterPresetPrefab.sizeDelta.x / 2, 5);
					rt.localScale = CharacterPresetPrefab.gameObject.transform.localScale;
				}
			}
				
			// Canvas width is both margins plus all slots, 92.5 * 2 + 315 = 500 in the example, so
			// a centred row fills the view exactly.
			rectCanvas.sizeDelta = new Vector2 (marginLeft + marginLeft + ((CharacterPresetPrefab.sizeDelta.x + 5) * characterIAPPurchased.Count), rectCanvas.sizeDelta.y);
			boughtCharactersSpawned = true;
		} else {
			for(int i = 0;i<ItemsIAPPurchased.Count;i++){
				ItemsIAPPurchased [i].UpdateStatus ();
			}
		}
	}

	/// <summary>
	/// Mirror of LoadBoughtCharacters for CharacterPresets: shows the default row, hides the bought
	/// row and builds the default row once with the same centring maths.
	/// </summary>
	public void LoadDefaultCharacters(){
		if (defaultCharacterSpawned.Count > 0) {
			foreach(GUICharacterPreset gcp in defaultCharacterSpawned){
				gcp.gameObject.SetActive (true);
			}
		}
		if (boughtCharacterSpawned.Count > 0) {
			foreach(GUICharacterPreset gcp in boughtCharacterSpawned){
				gcp.gameObject.SetActive (false);
			}
		}

		if (!characterPresetsSpawned) {
			
			float marginLeft = 0;
			RectTransform rectCanvas = _GUICharacterPresetLoader.Canvas.gameObject.GetComponent<RectTransform>();
			float totalWidth = (CharacterPresetPrefab.sizeDelta.x + 5) * CharacterPresets.Length;
			if (totalWidth < _GUICharacterPresetLoader.View.rect.width) {
				marginLeft = (_GUICharacterPresetLoader.View.rect.width - totalWidth) / 2;
			}
			for (int i = 0; i < CharacterPresets.Length; i++) {
				GameObject cc = Instantiate (CharacterPresetPrefab.gameObject, Vector3.zero, Quaternion.identity);
				cc.transform.SetParent (_GUICharacterPresetLoader.Canvas);
				GUICharacterPreset mc = cc.GetComponent<GUICharacterPreset> ();
				mc.GUIImage.texture = CharacterPresets [i].CharacterIcon;
				mc.Name.text = CharacterPresets [i].ItemName;
				mc.Description = CharacterPresets [i].CharacterDescription;
				mc.PlayerPrefab = CharacterPresets [i].gameObject;
				RectTransform rt = cc.GetComponent<RectTransform> ();
				if (rt) {
					rt.anchoredPosition = new Vector2 (marginLeft + ((CharacterPresetPrefab.sizeDelta.x + 5) * i) + CharacterPresetPrefab.sizeDelta.x / 2, 5);
					rt.localScale = CharacterPresetPrefab.gameObject.transform.localScale;
				}
				defaultCharacterSpawned.Add (mc);
			}
			rectCanvas.sizeDelta = new Vector2 (marginLeft + marginLeft + ((CharacterPresetPrefab.sizeDelta.x + 5) * CharacterPresets.Length), rectCanvas.sizeDelta.y);
			characterPresetsSpawned = true;
		}
	}

    public void ConnectMultiplayer()
    {

        // Both branches set isJoiningLobby so OnJoinedLobby acts; only a fresh connection gets the
        // timeout, since an existing connection just joins the lobby.
        if (!PhotonNetwork.connectedAndReady)
        {
            // If not connected
            isJoiningLobby = true;
            PhotonNetwork.ConnectUsingSettings("v1.0");
            OpenPanelByName("Connecting");
			ClosePanelByName ("Welcome");
            // OnJoinedLobby stops this check; if it is not stopped, after 7 seconds CheckTimeout
            // reports failure when still not connected.
            timeoutCheck = StartCoroutine(CheckTimeout(7));
        }
        else
        {
            // If already connected
            isJoiningLobby = true;
            PhotonNetwork.JoinLobby();
			OpenPanelByName ("Network");
        }
    }

    public void CreateRoom()
    {
		bool flagExist = false;

		// The new name is compared exactly, case included, against the rooms in the current lobby
		// list.
		for (int i = 0; i < PhotonNetwork.GetRoomList ().Length; i++) {
			if (PhotonNetwork.GetRoomList () [i].Name == NewRoomName.text) {
				flagExist = true;
				break;
			}
		}

        if (NewRoomName.text != string.Empty && !flagExist)
        {
            RoomOptions roomOptions = new RoomOptions();
            // Only "m" is sent with the lobby listing, so lobby clients can read the room's scene
            // without joining.
            string[] roomPropsInLobby = new string[] { "m" };
            NewRoomNameError.text = string.Empty;

            ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable() { {"m",currentScene} };
            roomOptions.MaxPlayers = 32;
            roomOptions.CustomRoomProperties = customRoomProperties;
            roomOptions.CustomRoomPropertiesForLobby = roomPropsInLobby;

            // When the room is joined, OnJoinedRoom runs with isJoiningRoom false and opens the
            // character list instead of starting play.
            PhotonNetwork.CreateRoom(NewRoomName.text, roomOptions, TypedLobby.Default);
            timeoutCheck = StartCoroutine(CheckTimeout(7));
        }
        else if(NewRoomName.text == string.Empty)
        {
            NewRoomNameError.text = "Enter a Room Name";
        }

		// Checked after the branches above, so a name that is taken always shows this message.
		if (flagExist) {
			NewRoomNameError.text = "A room with that name already exists";
		}
    }

    /// <summary>
    /// Makes RoomsInstantiated match the lobby's room list: stale entries are destroyed and missing
    /// ones are created. Example: rooms {A, B} with entries {A, C}; on room A, A is found and C is
    /// queued and destroyed; on room B no entry matches, so one is created, leaving {A, B}.
    /// </summary>
    public override void OnReceivedRoomListUpdate()
    {
        base.OnReceivedRoomListUpdate();

        // Room List Update Received
        if (PhotonNetwork.GetRoomList().Length == 0) { foreach (GameObject go in RoomsInstantiated) Destroy(go); RoomsInstantiated.Clear(); }
        foreach (RoomInfo ri in PhotonNetwork.GetRoomList())
        {
            // Delete all rooms instantiated in the canvas if it doesn't exist yet
            bool flagExist = false;

            if (RoomsInstantiated.Count > 0)
            {   
                // Describe al objects to be deleted
                List<GameObject> toBeDeletedList = new List<GameObject>();

                foreach (GameObject go in RoomsInstantiated)
                {
                    GUIGameRoom guiGameRoom = go.GetComponent<GUIGameRoom>();

                    if (guiGameRoom.RoomName.text == ri.Name)
                    {
                        flagExist = true;
                    }

                    // Stale entries are queued rather than removed at once, because
                    // RoomsInstantiated is being enumerated.
                    if (!RoomExists(guiGameRoom.RoomName.text))
                    {
                        toBeDeletedList.Add(go);
                    }
                }

                // If there's a list of objects to be deleted delete them
                if (toBeDeletedList.Count > 0)
                {
                    foreach (GameObject go in toBeDeletedList)
                    {
                        RoomsInstantiated.Remove(go);
                        Destroy(go);
                    }
                }
            }

            // Instantiate a new GameRoomGUI if it doesn't exist yet
            if (!flagExist)
            {
                GameObject go = Instantiate(GameRoomPrefab.gameObject, Vector3.zero, Quaternion.identity);
				// The entry is only parented under the network canvas; no position is set here.
				go.transform.SetParent (_Network.Canvas.transform);

                GUIGameRoom guiGameRoom = go.GetComponent<GUIGameRoom>();


                // The name is set only when the entry has a RoomName text, but the entry is added
                // to the list either way.
                if (guiGameRoom.RoomName)
                {
                    guiGameRoom.RoomName.text = ri.Name;
                }

                RoomsInstantiated.Add(go);
            }
        }
    }


    /// <summary>
    /// Linear scan of the current room list with an exact name match.
    /// </summary>
    private bool RoomExists(string nameOfRoom)
    {

        foreach (RoomInfo ri in PhotonNetwork.GetRoomList())
        {
            if (ri.Name == nameOfRoom)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Waits the given seconds, then acts only if Photon is still not connected and ready; if it is
    /// connected the coroutine ends without effect.
    /// </summary>
    IEnumerator CheckTimeout(float timeout)
    {

        yield return new WaitForSeconds(timeout);

        // If after the timeout we haven't connected don't connect
        if (!PhotonNetwork.connectedAndReady)
        {
			isJoiningLobby = false;

            // Open PopUp Panel to say that failed the conenction
            OpenPanelByName("PopUp");
			for (int i = 0; i < Panels.Length; i++) {
				if (Panels [i].name == "PopUp") {
					Panels [i].transform.FindChild ("Text").GetComponent<Text> ().text = "Failed to connect";
				}
			}

			OpenPanelByNameNoCloseOthers ("Welcome");

			ClosePanelByName ("Connecting");

        }
    }

    // Override Callbacks

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        // Clearing isJoiningRoom keeps a later OnJoinedRoom from starting play on its own.
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        isJoiningRoom = false;

        // The pending timeout is stopped through the Coroutine it was started as.
        if (timeoutCheck != null) StopCoroutine(timeoutCheck);


		OpenPanelByName ("PopUp");
		for (int i = 0; i < Panels.Length; i++) {
			if (Panels [i].name == "PopUp") {
				// The first Text found under the PopUp panel receives the message.
				Panels [i].GetComponentInChildren<Text> ().text = "Failed to join to room";
			}
		}

		OpenPanelByNameNoCloseOthers ("Welcome");
		ClosePanelByName ("Connecting");
    }

    /// <summary>
    /// After PlayCharacter's JoinRoom the room is now set, so the second PlayCharacter call loads
    /// the scene; otherwise (after CreateRoom) the character list is shown.
    /// </summary>
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        if (isJoiningRoom) { PlayCharacter(PlayerData.CharacterData); return; }

        LoadCharacters();
        OpenPanelByName("LoadCharacter");

    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        if (!isJoiningLobby) return; // a lobby joined by Menu's own online play

        // Marks the session online, which PlayCharacter and CloseConnection check.
        GameData.Networked = true;

		isJoiningLobby = false;

        // The CheckTimeout started in ConnectMultiplayer is stopped, so it cannot fire later.
        if (timeoutCheck != null) StopCoroutine(timeoutCheck);

        // Open List Room panel

		ClosePanelByName ("Connecting");
        OpenPanelByName("Network");



    }

	/// <summary>
	/// Builds the shop row once, centred like the character rows; each entry with a GUIItemPreset
	/// is filled from its Item, tracked in ItemsIAPPurchased and given its status at once.
	/// </summary>
	public void LoadItemsIAP(){
		if (!IAPpresetsSpawned) {

			float marginLeft = 0;
			RectTransform rectCanvas = _Shop.Canvas.gameObject.GetComponent<RectTransform>();
			float totalWidth = (IAPPresetPrefab.sizeDelta.x + 5) * ItemsIAP.Length;
			if (totalWidth < _Shop.View.rect.width) {
				marginLeft = (_Shop.View.rect.width - totalWidth) / 2;
			}

			for (int i = 0; i < ItemsIAP.Length; i++) {
				GameObject cc = Instantiate (IAPPresetPrefab.gameObject, Vector3.zero, Quaternion.identity);
				cc.transform.SetParent (_Shop.Canvas);
				GUIItemPreset gip = cc.GetComponent<GUIItemPreset> ();

				// An instance without GUIItemPreset is still positioned but not filled or tracked.
				if (gip) {
					gip.GUIImage.texture = ItemsIAP [i].CharacterIcon;
					gip.Name.text = ItemsIAP [i].ItemName;
					gip.Description = ItemsIAP [i].CharacterDescription;
					gip.ItemPrefab = ItemsIAP [i];
					ItemsIAPPurchased.Add (gip); gip.UpdateStatus ();
				}

				RectTransform rt = cc.GetComponent<RectTransform> ();
				if (rt) {
					rt.anchoredPosition = new Vector2 (marginLeft + ((IAPPresetPrefab.sizeDelta.x + 5) * i) + IAPPresetPrefab.sizeDelta.x / 2, 5);
					rt.localScale = IAPPresetPrefab.gameObject.transform.localScale;
				}
			}
			rectCanvas.sizeDelta = new Vector2 (marginLeft + marginLeft + ((IAPPresetPrefab.sizeDelta.x + 5) * ItemsIAP.Length), rectCanvas.sizeDelta.y);
			IAPpresetsSpawned = true;
		}
	}

	public void CloseConnection(){
        // Leaves the room only for an online session and then clears the flag, so a second call
        // does nothing.
        if (GameData.Networked){
			PhotonNetwork.LeaveRoom ();
			GameData.Networked = false;
		}

    }

	/// <summary>
	/// Adds a badge for each created character whose name has no live badge and fills it with the
	/// character's data and prefab details.
	/// </summary>
	void DrawLoadedCharacters(){
		for (int i = 0; i < CharactersCreated.Count; i++) {
			bool flagExisting = false;
			// A live badge is matched by its visible name, so two created characters with equal
			// names get only one badge; a deleted character's badge no longer counts.
			foreach (CharacterBadge cb in characteBadges) {
				if (cb && cb.GUIName.text == CharactersCreated[i].CharacterName) {
					flagExisting = true;
					break;
				}
			}
			if (!flagExisting) {
				GameObject go = Instantiate (CharacterBadgePrefab.gameObject, Vector3.zero, Quaternion.identity);
				go.transform.SetParent (_CharacterLoader.Canvas.transform);

				CharacterBadge cb = go.GetComponent<CharacterBadge>();

				characteBadges.Add(cb);

				RectTransform rt = go.GetComponent<RectTransform>();
				if (rt) {
					// Badges stack downward by list index: with a badge height of 60, index 2 sits
					// at y = -(65 * 2) = -130.
					rt.anchoredPosition = new Vector2 (5, -((CharacterBadgePrefab.sizeDelta.y + 5) * i));
					rt.localScale = CharacterBadgePrefab.gameObject.transform.localScale;
				}

				if (cb) {
					cb.CharacterData = CharactersCreated [i];
					cb.GUIName.text = CharactersCreated [i].CharacterName;
					cb.GUIType.text = CharactersCreated [i].CharacterPrefab.CharacterType.ToString();
					cb.GUIImage.texture = CharactersCreated [i].CharacterPrefab.CharacterIcon;
				}
					
				// Canvas height covers all characters, 65 * 3 = 195 for three, so the list scrolls
				// when taller than the view.
				_CharacterLoader.Canvas.sizeDelta = new Vector2 (_CharacterLoader.Canvas.sizeDelta.x, (CharacterBadgePrefab.sizeDelta.y + 5) * CharactersCreated.Count);

			}
		}

	}

    /// <summary>
    /// The key a character made on this preset is saved under: the preset's name, plus "Character"
    /// for a bought preset, whose name is the purchase's own key.
    /// </summary>
    string CharacterKey(Item preset)
    {
        return preset.gameObject.name + (Array.IndexOf(ItemsIAP, preset) < 0 ? "" : "Character");
    }

    /// <summary>
    /// Only the list and PlayerPrefs change here; badges already drawn are left as they are.
    /// </summary>
    public void RemoveCharacter(CharacterCreated character)
    {


        foreach (CharacterCreated cc in CharactersCreated)
        {
            // Every entry with the same prefab and name goes. The loop breaks straight after the
            // change.
            if (cc.CharacterPrefab == character.CharacterPrefab && cc.CharacterName == character.CharacterName)
            {
				CharactersCreated.RemoveAll (c => c.CharacterPrefab == character.CharacterPrefab && c.CharacterName == character.CharacterName);
                // Deleting the preset's key (CharacterKey) removes the only
                // saved record, so the character does not return on the next LoadCharacters.
                PlayerPrefs.DeleteKey(CharacterKey(character.CharacterPrefab));
                // Continuing the foreach after RemoveAll changed the list would throw
                // InvalidOperationException, so the break is needed.
                break;
            }
        }
    }

    public void PlayCharacter(CharacterCreated character)
    {
        // The character name becomes the Photon nickname seen by other players.
        PhotonNetwork.player.NickName = character.CharacterName;
        PlayerPrefs.SetFloat("MusicVolume", GameData.MusicVolume);
        PlayerPrefs.SetFloat("SoundEffecsVolume", GameData.SoundEffectVolume);

        // Kept in PlayerData so OnJoinedRoom can pass it back in after the join completes.
        PlayerData.CharacterData = character;
        // Online, the room is joined first; OnJoinedRoom plays the character again once we are in
        // it. After CreateRoom we are in the room already.
        if (GameData.Networked && PhotonNetwork.room == null)
        {
			isJoiningRoom = true;
			PhotonNetwork.JoinRoom (GameData.RoomToJoin);
			OpenPanelByName ("Connecting");
			return;
        }
        // LoadScene takes effect after the current frame, so the Loading panel call still runs.
        SceneManager.LoadScene(currentScene);
        OpenPanelByName("Loading");
    }

    /// <summary>
    /// Validates the name in order (empty, taken by another character, preset already used), saves
    /// it under the selected preset's key and redraws the badges; on failure only the red error
    /// text changes.
    /// </summary>
    public void CreateCharacter(UnityEngine.UI.Text textName)
    {
		_CharacterCreatorCanvas.ErrorInfo.text = string.Empty;
			bool flagExist = false;

			// Insert character name
			if (textName.text == string.Empty) {
				flagExist = true;
				_CharacterCreatorCanvas.ErrorInfo.text = "Insert a name";
			}

			// Check the name is available
			foreach (CharacterCreated cc in CharactersCreated) {
				if (cc.CharacterName == textName.text) {
					flagExist = true;
					_CharacterCreatorCanvas.ErrorInfo.text = "There's already a character with that name";
					break;
				}
			}

			// A preset keeps one character under its key, so a second one would overwrite the first.
			if (!flagExist && PlayerPrefs.HasKey (CharacterKey (CharacterSelected.GetComponent<Item> ()))) {
				flagExist = true;
				_CharacterCreatorCanvas.ErrorInfo.text = "There's already a character of that type";
			}

			if (!flagExist) {
				// On success the same text is reused as the field label, reset to "Name" in white.
				_CharacterCreatorCanvas.ErrorInfo.color = Color.white;
				_CharacterCreatorCanvas.ErrorInfo.text = "Name";
				OpenPanelByName("LoadCharacter");
				ClosePanelByName("NewCharacter");

				// Saved under the selected preset's key (CharacterKey), free as checked above.
				PlayerPrefs.SetString(CharacterKey(CharacterSelected.GetComponent<Item>()), textName.text);
				CharacterCreated cc = new CharacterCreated ();
				cc.CharacterPrefab = CharacterSelected.GetComponent<Item> ();
				cc.CharacterName = textName.text;
				if (!CharactersCreated.Contains (cc)) {
					CharactersCreated.Add (cc);
				}
				DrawLoadedCharacters ();
			} else {
				_CharacterCreatorCanvas.ErrorInfo.color = Color.red;
			}
    }

    /// <summary>
    /// Opens every panel with this name and starts the animated close of all others; a panel with
    /// an Animator also gets "Open" set to true to play its opening state.
    /// </summary>
    public void OpenPanelByName(String name)
    {
        for (int i = 0; i < Panels.Length; i++)
        {
            if (Panels[i].name == name)
            {
                Panels[i].SetActive(true);
                if (Panels[i].GetComponent<Animator>()) Panels[i].GetComponent<Animator>().SetBool("Open", true);
            }
            else
            {
				ClosePanel (Panels [i]);
            }
        }
    }
		
	/// <summary>
	/// Same opening as OpenPanelByName but leaves other panels untouched, for popups shown over the
	/// current screen.
	/// </summary>
	public void OpenPanelByNameNoCloseOthers(String name)
	{
		for (int i = 0; i < Panels.Length; i++)
		{
			if (Panels[i].name == name)
			{
				Panels[i].SetActive(true);
				if (Panels[i].GetComponent<Animator>()) Panels[i].GetComponent<Animator>().SetBool("Open", true);
			}
		}
	}

	/// <summary>
	/// Closes every panel with this name through the same delayed close.
	/// </summary>
	public void ClosePanelByName(String name)
	{
		for (int i = 0; i < Panels.Length; i++)
		{
			if (Panels[i].name == name)
			{
				ClosePanel (Panels [i]);
			}
		}
	}

	public void ClosePanel(GameObject panel){
		// The close runs as a coroutine on this component, so each call returns before the panel
		// is deactivated.
		StartCoroutine (ClosePanelI (panel));
	}

	IEnumerator ClosePanelI(GameObject panel){
		Animator panelAnimator = panel.GetComponent<Animator>();
		if (panelAnimator) {
			panelAnimator.SetBool ("Open", false);
		}
		// Panels are deactivated only after 0.7 s so the "Open"=false animation can play; a panel
		// reopened inside that window (its "Open" set again) stays on.
		yield return new WaitForSeconds (0.7f);
		// A panel without an Animator is always deactivated after the delay.
		if (!panelAnimator || !panelAnimator.GetBool ("Open")) panel.SetActive (false);
	
	}
}
