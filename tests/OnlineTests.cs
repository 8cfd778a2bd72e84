// The online jobs (M7, C5, C2 online, G12 and the online branches of G2, G3, G5, G6, G9) through the
// start's menu and level scenes, with the other copies of the game played through the Photon stand-in server.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class OnlineTests : SceneTests
{
    static MenuManager Mm => Object.FindObjectOfType<MenuManager>();
    static T Find<T>(string path) where T : Component => View.Find<T>(path);
    /// <summary>
    /// Click asserts that the press worked, then runs the given number of seconds, one by default.
    /// Shorter runs catch states in between.
    /// </summary>
    static void Click(string path, float run = 1) { Assert.True(Find<Button>(path)?.Press() == true, path); EngineHost.Run(run); }
    static void Type(string field, string text)
    {
        // The helper writes both the InputField and every Text under it, inactive ones included,
        // so code reading either one sees the typed value.
        var f = Find<InputField>(field);
        f.text = text;
        foreach (var t in f.GetComponentsInChildren<Text>(true)) t.text = text;
    }
    /// <summary>
    /// Peer opens a room held by other players, with the map under "m" and the round under "r". The
    /// lobby rows show both.
    /// </summary>
    static Room Peer(string name, int max, string map, int round, params string[] nicks) =>
        PhotonServer.OpenRoom(name, max, new Hashtable { { "m", map }, { "r", round } }, nicks);
    static Transform[] Rows() => Menu.current.RoomsInstantiated.Select(r => r.transform).ToArray();
    /// <summary>
    /// Row joins a row's four labels as name|players|map|round, for example "Alpha|1 / 4|Road|3".
    /// </summary>
    static string Row(Transform r) => string.Join("|", new[] { "Room name", "Players", "Map Name", "Round" }.Select(n => r.Find(n).GetComponent<Text>().text));
    /// <summary>
    /// Panel reads one of MenuManager's panels by name. First throws if no panel has that name.
    /// </summary>
    static bool Panel(string name) => Mm.Panels.First(p => p.name == name).activeSelf;

    void ConnectAs(string nick)
    {
        // ConnectAs gives each click a full second, so it ends with the lobby shown when the
        // server is reachable.
        Click("MainMenu/Online");
        Type("NickName", nick);
        Click("NickNamePanel/OK");
    }

    [Fact]
    public void M7_LobbyListsJoinsAndReusesTheNickname()
    {
        Open();
        // Both rooms exist before we connect, and Beta is already full at 2 of 2.
        Peer("Alpha", 4, "Road", 3, "Ann");
        Peer("Beta", 2, "City", 1, "Cid", "Dan");
        Click("MainMenu/Online");
        Assert.True(Shown("NickNamePanel") && !Shown("Lobby"));
        Click("NickNamePanel/OK");
        // OK with an empty nickname is refused with an error.
        Assert.Equal("Enter a nick name", Text("NickNamePanel/Error"));
        Type("NickName", "Bob");
        PhotonServer.Latency = 40;
        // With 40 of latency and a run of only 0.3 s, the connecting panel is still up and shows
        // one dot. Another 0.4 s adds a second dot.
        Click("NickNamePanel/OK", 0.3f);
        Assert.True(Shown("ConnectingPanel") && !Shown("NickNamePanel"));
        Assert.Equal(".", Text("ConnectingPanel/Dots"));
        EngineHost.Run(0.4f);
        Assert.Equal("..", Text("ConnectingPanel/Dots"));
        EngineHost.Run(2);
        // Once connected, the lobby replaces both the connecting panel and the main menu, and
        // shows the nickname.
        Assert.True(Shown("Lobby") && !Shown("ConnectingPanel") && !Shown("MainMenu/Play"));
        Assert.Equal("Bob", Text("Username"));
        var rows = Rows();
        Assert.Equal(new[] { "Alpha|1 / 4|Road|3", "Beta|2 / 2|City|1" }, rows.Select(Row));
        // Rows are placed 65 units apart, going down.
        Assert.Equal(-65, rows[1].localPosition.y - rows[0].localPosition.y, 3);
        // Being in the lobby neither marks the game as networked nor opens MenuManager's Network
        // panel.
        Assert.False(GameData.Networked || Panel("Network"));

        // From City, NextMap gives Road. Next then Previous returns to Road.
        Click("NextMap"); Assert.Equal("Road", Text("Lobby/Map"));
        Click("NextMap"); Click("PreviousMap", 3); Assert.Equal("Road", Text("Lobby/Map"));
        // A changed round and a new player reach Alpha's row within two seconds, so the row
        // follows the room's updates.
        PhotonServer.Rooms.First(r => r.Name == "Alpha").SetCustomProperties(new Hashtable { { "r", 4 } });
        PhotonServer.Join("Alpha", "Eve");
        EngineHost.Run(2);
        Assert.Equal("Alpha|2 / 4|Road|4", Row(Rows()[0]));
        Click("Beta/Select");
        Click("Lobby/Join");                       // full: ignored
        Assert.True(Shown("Lobby") && PhotonNetwork.room == null);
        Click("Alpha/Select");
        // Joining Alpha loads Road, the map stored in its properties, and marks the game as
        // networked.
        Click("Lobby/Join", 2);
        Assert.Equal(("Alpha", "Road"), (PhotonNetwork.room.Name, SceneManager.GetActiveScene().name));
        Assert.True(GameData.Networked);

        Open();                                    // the next start reuses the nickname
        Click("MainMenu/Online", 2);
        // On the next start, Online goes straight to the lobby with the saved nickname, skipping
        // its panel.
        Assert.True(Shown("Lobby") && !Shown("NickNamePanel"));
        Assert.Equal(("Bob", "Bob"), (Text("Username"), PhotonNetwork.player.NickName));
        Click("Lobby/Close");
        // Closing the lobby brings back the main menu.
        Assert.True(Shown("MainMenu/Play") && !Shown("Lobby"));
    }

    [Fact]
    public void M7_RoomsThatAreGoneAreDropped()
    {
        Open();
        Peer("Alpha", 4, "Road", 1, "Ann", "Fay");
        Peer("Beta", 3, "City", 1, "Cid");
        Peer("Gamma", 4, "City", 1, "Dan");
        ConnectAs("Bob");
        Assert.Equal(3, Rows().Length);
        Click("Beta/Select");
        // Beta's only player leaves while Beta is selected, so the room disappears from the list.
        PhotonServer.Leave(PhotonServer.Rooms[1].Players[0]);
        EngineHost.Run(1);
        // The rows that remain close up in list order.
        Assert.Equal(new[] { "Alpha|2 / 4|Road|1", "Gamma|1 / 4|City|1" }, Rows().Select(Row));
        Click("Lobby/Join");                       // the selected room is gone: nothing is joined
        Assert.True(Shown("Lobby") && PhotonNetwork.room == null);
        Peer("Delta", 4, "Road", 1, "Eve");
        EngineHost.Run(1);
        // A new room is added at the end, and the rows are laid out again at 0, -65 and -130 from
        // the first.
        Assert.Equal(new[] { 0f, -65f, -130f }, Rows().Select(r => r.localPosition.y - Rows()[0].localPosition.y));
        foreach (var p in PhotonServer.Rooms.SelectMany(r => r.Players).ToArray()) PhotonServer.Leave(p);
        EngineHost.Run(1);
        Assert.Empty(Rows());                      // the last room gone leaves no row
        // No room-row clone is left in the scene either.
        Assert.DoesNotContain(EngineHost.Objects, g => g.name == "RoomRow(Clone)");
    }

    [Fact]
    public void M7_FailedToConnectAfterSevenSeconds()
    {
        Open();
        // With the server unreachable, the connection attempt can only time out.
        PhotonServer.Reachable = false;
        ConnectAs("Bob");
        Assert.True(Shown("ConnectingPanel"));
        EngineHost.Run(6);
        Assert.False(Shown("MessagePopUp"));
        // ConnectAs already ran one second after OK, so there is still no popup seven seconds
        // after it, and there is one by eight and a half. The panel falls back to the main menu.
        EngineHost.Run(1.5f);
        Assert.Equal("Failed to connect", Text("MessagePopUp/Message"));
        Assert.True(Shown("MainMenu/Play") && !Shown("ConnectingPanel") && !Shown("Lobby"));
        Click("MessagePopUp/OK");
        Assert.False(Shown("MessagePopUp"));
    }

    [Fact]
    public void M7_CreateRoomReportsEveryErrorThenStartsTheMap()
    {
        Open();
        Peer("Taken", 4, "City", 1, "Ann");
        ConnectAs("Bob");
        Click("Lobby/CreateRoom");
        // An empty form reports both errors at once.
        Click("CreateRoomPanel/Create");
        Assert.Equal(("Enter a Room Name", "Enter the Max players (between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        // A taken name and 9 players report both errors together.
        Type("RoomName", "Taken"); Type("MaxPlayers", "9");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("A room with that name already exists", "Max players must be between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        // A free name clears the name error, but 1 player is still out of range.
        Type("RoomName", "Mine"); Type("MaxPlayers", "1");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("", "Max players must be between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        // 8 is accepted, so only the taken name is reported.
        Type("RoomName", "Taken"); Type("MaxPlayers", "8");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("A room with that name already exists", ""), (Text("NameError"), Text("MaxPlayersError")));
        // None of the failed attempts created a room.
        Assert.Single(PhotonServer.Rooms);
        Click("CreateRoomPanel/Close");
        // NextMap before creating sets Road as the new room's map. The round starts at 1.
        Click("Lobby/NextMap");
        Click("Lobby/CreateRoom");
        Type("RoomName", "Mine"); Type("MaxPlayers", "2");
        Click("CreateRoomPanel/Create", 2);
        var room = PhotonNetwork.room;
        Assert.Equal(("Mine", 2, "Road", 1), (room.Name, (int)room.MaxPlayers, room.CustomProperties["m"], room.CustomProperties["r"]));
        // The player who creates the room is its master client.
        Assert.True(PhotonNetwork.isMasterClient && GameData.Networked);
        Assert.Equal("Road", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void M7_C5_TimeoutReturnShowsBothMenusPopUps()
    {
        Open();
        GameData.Timeout = true;                   // as the level leaves for the menu without internet
        // Loading the menu with Timeout set shows both Menu's message popup and MenuManager's
        // PopUp, and clears the flag. The second load therefore shows neither.
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
        Assert.Equal("Failed to join to room", Text("MessagePopUp/Message"));
        Assert.True(Shown("MessagePopUp") && Panel("PopUp"));
        Assert.Equal("Theresn't internet connection", Text("PopUp/Text"));
        Assert.False(GameData.Timeout);
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
        Assert.False(Shown("MessagePopUp") || Panel("PopUp"));
    }

    [Fact]
    public void C5_LobbyFromMenuManager()
    {
        Open();
        Peer("Alpha", 4, "Road", 1, "Ann");
        // Characters opens MenuManager's Welcome panel.
        Click("MainMenu/Characters");
        // A run of only 0.02 s catches the Connecting panel.
        Click("Welcome/Online", 0.02f);
        Assert.True(Panel("Connecting"));
        EngineHost.Run(1);
        // A second later only Network is open. The game is networked, while Menu's lobby and
        // username stay hidden.
        Assert.True(Panel("Network") && !Panel("Connecting") && !Panel("Welcome"));
        Assert.True(GameData.Networked && !Shown("Lobby") && !Shown("Username"));
        Assert.False(PlayerPrefs.HasKey("Username"));   // Menu's online play still asks for a nickname
        var rows = Object.FindObjectsOfType<GUIGameRoom>();
        // Rooms are listed as GUIGameRoom rows parented under the Network canvas.
        Assert.Equal(new[] { "Alpha" }, rows.Select(r => r.RoomName.text));
        Assert.Equal(Mm._Network.Canvas, rows[0].transform.parent);
        PhotonServer.Leave(PhotonServer.Rooms[0].Players[0]);
        EngineHost.Run(1);
        Assert.Empty(Object.FindObjectsOfType<GUIGameRoom>());   // the last room gone leaves no row
        // Alpha is opened again so that the name check below has a clash to find.
        Peer("Alpha", 4, "Road", 1, "Ann");

        Click("Network/Create");
        // Create reports the empty name, then the taken one, in the same error label.
        Assert.Equal("Enter a Room Name", Text("Network/Error"));
        Type("Network/RoomName", "Alpha");
        Click("Network/Create");
        Assert.Equal("A room with that name already exists", Text("Network/Error"));
        Click("Network/Back");                     // CloseConnection
        // Back drops the networked flag and returns to Welcome.
        Assert.False(GameData.Networked);
        Assert.True(Panel("Welcome"));
        Click("Welcome/Online", 0.02f);            // connected: joins the lobby at once
        Assert.True(Panel("Network"));
        EngineHost.Run(1);
        Assert.True(GameData.Networked);

        Click("Network/Alpha");                    // GUIGameRoom.JoinRoom
        // A room chosen by its row is only recorded in RoomToJoin, and LoadCharacter opens so a
        // character can be picked. The join itself comes on Play.
        Assert.Equal("Alpha", GameData.RoomToJoin);
        Assert.True(Panel("LoadCharacter") && !Panel("Network"));
        Click("LoadCharacter/Back");
        Click("Welcome/Online");
        Type("Network/RoomName", "Mine");
        Click("Network/Create", 2);
        // A room created from this panel gets 32 players and the City map.
        Assert.Equal(("Mine", 32, "City"), (PhotonNetwork.room.Name, (int)PhotonNetwork.room.MaxPlayers, PhotonNetwork.room.CustomProperties["m"]));
        Assert.True(Panel("LoadCharacter") && !Panel("Network"));
    }

    [Fact]
    public void C5_ConnectAndCreateTimeOutWithFailedToConnect()
    {
        Open();
        PhotonServer.Reachable = false;
        Click("MainMenu/Characters");
        // After eight seconds unreachable, the attempt ends on Welcome with the failure popup.
        Click("Welcome/Online", 8);
        Assert.True(Panel("PopUp") && Panel("Welcome") && !Panel("Connecting"));
        Assert.Equal("Failed to connect", Text("PopUp/Text"));

        // The second attempt connects, and the server goes away before Create, so the room
        // creation times out with the same popup.
        Open();
        Click("MainMenu/Characters");
        Click("Welcome/Online");
        PhotonServer.Reachable = false;            // the server goes away before the room is made
        Type("Network/RoomName", "Mine");
        Click("Network/Create", 8);
        Assert.True(Panel("PopUp"));
        Assert.Equal("Failed to connect", Text("PopUp/Text"));
    }

    // ---- the networked level ----

    static GameManager Gm => GameManager.current;
    static PUNPlayer Me => Gm.LocalPlayer;
    /// <summary>
    /// Child searches inactive objects too, as health bars and weapon models can be hidden.
    /// </summary>
    static Transform Child(GameObject go, string name) => go.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    /// <summary>
    /// Names returns the nickname labels that are active and non-empty, in list order.
    /// </summary>
    static string[] Names() => Gm.PlayersNicknameTxt.Where(t => t.gameObject.activeSelf && t.text != "").Select(t => t.text).ToArray();

    /// <summary>Into a room of our own (Bob, master) from the menu's lobby; the spawner sends no zombies unless asked.</summary>
    void Host(int zombies = 0)
    {
        // The counters are zeroed and zombie speed is fixed between 5 and 6, so kills and rounds
        // start from known values.
        Open();
        (GameData.EnemiesSpawnedInThisRound, PlayerData.EnemiesKilledInActualRound, PlayerData.EnemiesKilled) = (0, 0, 0);
        (GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed) = (5, 6);
        ConnectAs("Bob");
        Click("Lobby/CreateRoom");
        Type("RoomName", "Mine"); Type("MaxPlayers", "4");
        Click("CreateRoomPanel/Create", 2);
        // The enemy limit is set once the room's level has loaded and its spawner is current.
        PUNEnemySpawner.current.MaxEnemies = zombies;
    }

    /// <summary>Another player joins our room, instantiates his character and tells everyone the names, as his copy does.</summary>
    static (PhotonPlayer player, GameObject character) Other(string nick, Vector3 at)
    {
        // The short run lets our copy see the newcomer before his character appears.
        var p = PhotonServer.Join(PhotonNetwork.room.Name, nick);
        EngineHost.Run(0.1f);
        // The character is instantiated as owned by the newcomer, and SetPlayersNames is called as
        // his copy would call it. The 1.2 s run lets the name labels update.
        var go = PhotonServer.Instantiate(p, "PlayerOldMan", at, Quaternion.identity);
        PhotonServer.RPC(Gm.photonView, "SetPlayersNames");
        EngineHost.Run(1.2f);
        return (p, go);
    }

    static GameObject ZombieAhead(float distance)
    {
        // A scene object is owned by the room, owner 0, so as master our copy controls it.
        var z = PhotonNetwork.InstantiateSceneObject("Zombie", Me.transform.position + Me.transform.forward * distance, Quaternion.identity, 0, null);
        EngineHost.Run(0.1f);
        return z;
    }

    /// <summary>
    /// Equip presses the slot's icon, then its use button.
    /// </summary>
    static void Equip(int slot) { Click("Slot " + slot + "/Icon", 0.02f); Click("Slot " + slot + "/Button (use)", 0.3f); }
    /// <summary>
    /// The button is held for a single frame, then released, and the engine runs for the given
    /// wait.
    /// </summary>
    static void Mouse(int button, float wait) { Input.SetMouseButton(button, true); EngineHost.Frame(); Input.SetMouseButton(button, false); EngineHost.Run(wait); }
    /// <summary>
    /// Sent looks only at sends recorded from index from onwards, so a test can count what one step
    /// caused.
    /// </summary>
    static bool Sent(string method, int from = 0) => PhotonServer.Sent.Skip(from).Any(s => s.method == method);

    [Fact]
    public void G12_MasterPlaysNamesScoresAndRounds()
    {
        Host(3);
        PlayerPrefs.SetInt("ZombiesKilled", 120);
        // 2.5 s gives the spawner time to bring the three zombies in.
        EngineHost.Run(2.5f);
        Assert.True(Me.photonView.isMine && Me.photonView.ownerId == PhotonNetwork.player.ID && PhotonNetwork.isMasterClient);
        Assert.Equal(new[] { "Bob" }, Names());
        Assert.Null(View.Find<Button>("Quick match"));     // a level entered online offers no quick match
        // Our slot amount and saved bullets are noted, to be compared after Ann arrives.
        var (amounts, stock) = (Text("Slot 0/Amount"), PlayerPrefs.GetInt("PlayerBulletsAmount"));
        int n = PhotonServer.Sent.Count;
        var (ann, annGo) = Other("Ann", new Vector3(3, 0, 0));
        Assert.True(Sent("SyncAnimatorValues", n) && Sent("OnSpawnedNewEnemy", n));   // the newcomer learns the zombies' state
        Assert.Equal(new[] { "Bob", "Ann" }, Names());
        Assert.Equal("Ann", Child(annGo, "player name").GetComponent<Text>().text);
        Assert.Equal((amounts, stock), (Text("Slot 0/Amount"), PlayerPrefs.GetInt("PlayerBulletsAmount")));     // his copy leaves our inventory and saved bullets alone
        Assert.Equal(2, Gm.Players.Count);
        Assert.Equal(annGo, Gm.OtherPlayers.Single().PlayerInstance);

        var zombies = Object.FindObjectsOfType<PUNZombie>();
        Assert.NotEmpty(zombies);
        // Every zombie is a room object, and as master we control it.
        Assert.All(zombies, z => Assert.True(z.photonView.ownerId == 0 && z.photonView.isMine));
        Equip(0);
        var target = zombies[0];
        // The target is moved four units ahead, so one click hits it and scores.
        target.transform.position = Me.transform.position + Me.transform.forward * 4;
        Mouse(0, 0.1f);
        Assert.True(PhotonNetwork.player.GetScore() > 0);
        // Our score is shown in the first score label. Shooting then continues until the target is
        // dead.
        Assert.Equal(PhotonNetwork.player.GetScore().ToString(), Text("Players/Score 0"));
        while (!target.GetComponent<PUNHealth>().isDead) Mouse(0, 0.3f);
        Assert.Equal((1, 0), (Me.EnemiesKilled, annGo.GetComponent<PUNPlayer>().EnemiesKilled));   // the shooter's kill, not the last listed player's
        // Every live zombie takes 1000 damage through the RPC until the round text leaves 1. The
        // loop is capped at 400 steps of 0.2 s.
        for (int i = 0; i < 400 && Gm.RoundTxt.text == "1"; i++)
        {
            foreach (var z in Object.FindObjectsOfType<PUNHealth>().Where(h => h.GetComponent<PUNZombie>() && !h.isDead)) z.SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
            EngineHost.Run(0.2f);
        }
        Assert.Equal("2", Gm.RoundTxt.text);
        // The new round is also written to the room's "r" property.
        Assert.Equal(2, PhotonNetwork.room.CustomProperties["r"]);
        Assert.True(PlayerData.EnemiesKilled >= 12);
        Assert.Equal(121, PlayerPrefs.GetInt("ZombiesKilled"));     // 120 saved and the one shot kill

        // When Ann leaves, the names, the player list and the list of others all shrink back to
        // ours.
        PhotonServer.Leave(ann);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { "Bob" }, Names());
        Assert.Single(Gm.Players);
        Assert.Empty(Gm.OtherPlayers);
    }

    [Fact]
    public void G12_QuickMatchJoinsARandomRoomElseMyMatchThenNumbered()
    {
        // QuickMatch starts a fresh session, sets up the given rooms, and loads City offline with
        // Zed on the second preset. Quick match then goes online under the nickname Bob.
        string QuickMatch(Action rooms)
        {
            Session.Start(prefs);
            rooms();
            PlayerData.CharacterData = new CharacterCreated { CharacterName = "Zed", CharacterPrefab = LevelScene.Characters[1] };
            SceneManager.LoadScene("City");
            EngineHost.Run(1);
            Click("Quick match", 0.1f);                   // GameManager.ExitGame
            Type("Quick match/Nickname", "Bob");
            Click("Quick match/Play", 2);
            Assert.True(GameData.Networked && Me.photonView.isMine);
            // Online, our character keeps the OldMan prefab name, and the nickname becomes Bob
            // instead of Zed.
            Assert.Equal(("PlayerOldMan", "Bob"), (Me.name, PhotonNetwork.player.NickName));
            Assert.True(Shown("Players/Name 0") && Text("Players/Name 0") == "Bob");
            Assert.Equal("1", Text("Slot 0/Amount"));       // the bar holds the items once, not the offline character's too
            return PhotonNetwork.room.Name;
        }
        // With no rooms, quick match creates MyMatch.
        Assert.Equal("MyMatch", QuickMatch(() => { }));
        Click("Quick match", 0.1f);                       // connected: leaves MyMatch before the next one
        Click("Quick match/Play", 2);
        // The second quick match again ends in a room named MyMatch, and the first slot still
        // counts one.
        Assert.Equal(("MyMatch", "1"), (PhotonNetwork.room.Name, Text("Slot 0/Amount")));
        // An open room with space is joined rather than a new one created.
        Assert.Equal("Open", QuickMatch(() => PhotonServer.OpenRoom("Open", 4, null, "Ann")));
        // MyMatch and MyMatch0 each hold one player of one, so the next name in turn is MyMatch1.
        Assert.Equal("MyMatch1", QuickMatch(() => { PhotonServer.OpenRoom("MyMatch", 1, null, "Ann"); PhotonServer.OpenRoom("MyMatch0", 1, null, "Cid"); }));
    }

    [Fact]
    public void G12_G5_DeadPlayerSpectatesStepsAndComesBackNextRound()
    {
        Host();
        var (ann, annGo) = Other("Ann", new Vector3(3, 0, 0));
        var (cid, cidGo) = Other("Cid", new Vector3(-3, 0, 0));
        int n = PhotonServer.Sent.Count;
        Me.transform.position = new Vector3(-6, 0, 0);   // G5: the fire burns through an RPC
        EngineHost.Run(0.1f);
        // The fire's damage arrives through TakeDamage and takes health from 100 to 75.
        Assert.True(Sent("TakeDamage", n) && Me.GetComponent<PUNHealth>().currentHealth == 75);
        Me.transform.position = Vector3.zero;
        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        // Our death is told to the room through SomePlayerHasDeath.
        Assert.True(Me.GetComponent<PUNHealth>().isDead && Sent("SomePlayerHasDeath"));
        Assert.True(Shown("Spectating") && Shown("Respawn/Title"));
        // Spectating starts on the first other player, Ann, and shows her name.
        Assert.Equal((annGo, "Ann"), (Me.cameraScript.target, Text("Spected player")));
        // Next steps to Cid, and Previous returns to Ann.
        Click("Spectating/Next");
        Assert.Equal((cidGo, "Cid"), (Me.cameraScript.target, Text("Spected player")));
        Click("Spectating/Previous");
        Assert.Equal((annGo, "Ann"), (Me.cameraScript.target, Text("Spected player")));
        Click("Spectating/Next");
        Click("Spectating/Next");                         // past Cid, round to Ann
        Assert.Equal((annGo, "Ann"), (Me.cameraScript.target, Text("Spected player")));
        // Next brings the camera to Cid just before he leaves.
        Click("Spectating/Next");
        PhotonServer.Leave(cid);                          // the one watched leaves, the list shrinks
        EngineHost.Run(0.5f);
        // With Cid gone, the list shrinks to Ann, and Next lands on her.
        Click("Spectating/Next");
        Assert.Equal((annGo, "Ann"), (Me.cameraScript.target, Text("Spected player")));
        PhotonServer.RPC(Gm.photonView, "NextRound");     // the master's round: back into play
        EngineHost.Run(1);
        Assert.False(Me.GetComponent<PUNHealth>().isDead || Shown("Spectating") || Shown("Respawn/Title"));
        // Coming back into play puts the camera on our own character again.
        Assert.Equal(Me.gameObject, Me.cameraScript.target);

        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        Click("Spectating/Watch video to spawn");         // the ad is watched to the end
        Assert.False(Me.GetComponent<PUNHealth>().isDead || Shown("Spectating") || Shown("Respawn/Title"));
        Assert.True(Me.model.activeSelf && !Me.ragdollCopy.activeSelf);
        Assert.Contains(PhotonServer.Sent, s => s.method == "RespawnInstantly" && s.target == PhotonTargets.AllBuffered);   // replayed after the buffered death

        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        n = PhotonServer.Sent.Count;
        Click("Respawn/Respawn", 4);                      // G5: respawn for everyone
        Assert.True(Sent("Respawn", n) && !Me.GetComponent<PUNHealth>().isDead);
        // The respawn restores full health, 100.
        Assert.Equal(100, Me.GetComponent<PUNHealth>().currentHealth);
    }

    [Fact]
    public void G12_GuestSpectatorComesBackNextRoundStepsPastLeaversAndEndsWithTheLast()
    {
        Open();
        Peer("AnnRoom", 4, "City", 1, "Ann");
        ConnectAs("Bob");
        // This time we join Ann's room as a guest, and her character is instantiated after we are
        // in.
        Click("AnnRoom/Select");
        Click("Lobby/Join", 2);
        var ann = PhotonNetwork.otherPlayers.Single();
        var annGo = PhotonServer.Instantiate(ann, "PlayerOldMan", new Vector3(3, 0, 0), Quaternion.identity);
        var (cid, _) = Other("Cid", new Vector3(-3, 0, 0));
        var (dan, _) = Other("Dan", new Vector3(0, 0, 3));
        Assert.False(PhotonNetwork.isMasterClient);
        // We die as a guest. NextRound from the master brings us back as well.
        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        PhotonServer.RPC(Gm.photonView, "NextRound");     // Ann's round brings us back here too
        EngineHost.Run(1);
        Assert.False(Me.GetComponent<PUNHealth>().isDead || Shown("Spectating"));

        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        Click("Spectating/Previous");                     // Dan, the last
        // Cid and Dan leave while Dan is being watched. The next step from him lands on Ann, the
        // only one left.
        PhotonServer.Leave(cid);
        PhotonServer.Leave(dan);
        EngineHost.Run(0.5f);
        Click("Spectating/Previous");
        Assert.Equal((annGo, "Ann"), (Me.cameraScript.target, Text("Spected player")));
        // Ann's death and the death notice leave nobody alive, so the game ends. Online, it ends
        // without a retry button.
        PhotonServer.RPC(annGo.GetComponent<PhotonView>(), "TakeDamage", 1000f, Vector3.zero, Vector3.zero, true, 0);
        PhotonServer.RPC(Gm.photonView, "SomePlayerHasDeath");
        EngineHost.Run(2);
        Assert.True(Shown("Game over/Title") && !Shown("Spectating"));
        Assert.False(Gm.GameOverButtonRetry.activeSelf);
    }

    [Fact]
    public void G12_LastOneStandingDiesGameOverWithoutRetry()
    {
        Host();
        var (ann, annGo) = Other("Ann", new Vector3(3, 0, 0));
        // We die first, then Ann, so no living player is left.
        Me.GetComponent<PUNHealth>().SendTakeDamageRPC(1000, Vector3.zero, Vector3.zero);
        EngineHost.Run(1);
        PhotonServer.RPC(annGo.GetComponent<PhotonView>(), "TakeDamage", 1000f, Vector3.zero, Vector3.zero, true, 0);
        // The log is cleared, so the check below sees only what the new zombie writes.
        Debug.Logged.Clear();
        ZombieAhead(10);                                  // nobody left to pursue
        Assert.Empty(Debug.Logged);
        PhotonServer.RPC(Gm.photonView, "SomePlayerHasDeath");
        EngineHost.Run(2);
        Assert.True(Shown("Game over/Title") && !Shown("Spectating"));
        // With the last player dead, the game is over, and online there is no retry.
        Assert.False(Gm.GameOverButtonRetry.activeSelf);
    }

    [Fact]
    public void C2_PlayCharacterJoinsTheChosenRoom()
    {
        Open();
        // Alpha is already at round 2, with Ann inside.
        Peer("Alpha", 4, "City", 2, "Ann");
        // A saved Hazard character named Zed is what will be played.
        PlayerPrefs.SetString("PlayerHazard", "Zed");
        Click("MainMenu/Characters");
        Click("Welcome/Online");
        Click("Network/Alpha");
        Click("Zed/Play", 2);
        // Play joins the chosen room with the character's name as the nickname, in the City scene.
        Assert.Equal(("City", "Alpha", "Zed"), (SceneManager.GetActiveScene().name, PhotonNetwork.room.Name, PhotonNetwork.player.NickName));
        Assert.Equal("PlayerHazard", Me.name);
        Assert.True(Me.photonView.isMine && !PhotonNetwork.isMasterClient);
        // Zed is listed before Ann, and as a guest we are not the master.
        Assert.Equal(new[] { "Zed", "Ann" }, Names());
    }

    [Fact]
    public void C2_RefusedJoinStaysInTheMenuAndACreatedRoomPlaysAtOnce()
    {
        Open();
        Peer("Alpha", 2, "City", 1, "Bob");
        PlayerPrefs.SetString("PlayerHazard", "Zed");
        Click("MainMenu/Characters");
        Click("Welcome/Online");
        Click("Network/Alpha");
        PhotonServer.Join("Alpha", "Cid");                // the room fills before we join
        Click("Zed/Play", 2);
        // The refused join keeps us in the menu with the failure popup over Welcome.
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.True(Panel("PopUp") && Panel("Welcome"));
        Assert.Equal("Failed to join to room", Text("PopUp/Text"));
        Click("PopUp/OK");
        Click("Welcome/Online");
        Type("Network/RoomName", "Mine");
        // Creating Mine puts us in the room before any character is played.
        Click("Network/Create", 2);
        Debug.Logged.Clear();
        Click("Zed/Play", 2);                             // in the room already: no second join
        Assert.Equal(("City", "Mine", "PlayerHazard"), (SceneManager.GetActiveScene().name, PhotonNetwork.room.Name, Me.name));
        // Play in the room we are already in loads City with the character, and logs nothing
        // containing "failed".
        Assert.DoesNotContain(Debug.Logged, l => l.Contains("failed"));
    }

    [Fact]
    public void G2_G3_ShotsAndZombieAttacksGoThroughRPCs()
    {
        Host();
        Equip(0);
        // A second pistol is added while the first is equipped.
        Gm.LocalPlayerInventory.AddItemByItemData(Gm.Items.First(i => i.name == "Pistol"), 1);
        Equip(0);                                          // a second pistol, taken while the first is shown: its ItemToLevel runs and goes
        // The ItemToLevel component on the shown item is gone once it has run.
        Assert.Empty(Me.Items[0].GetComponents<ItemToLevel>());
        var z = ZombieAhead(4);
        // The zombie is a room object under our control, and it moves through PUNAgent.
        Assert.True(z.GetComponent<PhotonView>().isMine && z.GetComponent<PUNAgent>());
        int n = PhotonServer.Sent.Count;
        // With no wait, the muzzle flash is caught while it is still active.
        Mouse(0, 0);
        Assert.Contains(Me.MuzzleFlashes, f => f.activeSelf);
        EngineHost.Run(0.1f);
        Assert.True(Sent("PUNShootSound", n) && Sent("PUNActivateShell", n) && Sent("PUNActivateMuzzleFlash", n));
        Assert.True(Sent("TakeDamage", n) && Sent("NetworkedBlood", n));
        // One pistol shot takes the zombie from 100 to 75 and scores 10.
        Assert.Equal(75, z.GetComponent<PUNHealth>().currentHealth);
        Assert.Equal(10, PhotonNetwork.player.GetScore());
        // The zombie is moved to 1.5 units away and has three seconds to reach us with its melee.
        z.transform.position = Me.transform.position + Me.transform.forward * 1.5f;
        var health = Me.GetComponent<PUNHealth>().currentHealth;
        EngineHost.Run(3);                                 // the zombie's melee
        Assert.True(Sent("AttackMt", n) && Me.GetComponent<PUNHealth>().currentHealth < health);
        PhotonNetwork.Destroy(z);
        EngineHost.Run(0.1f);
        // Emptying the cartridge sends hit marks and then a reload. After 1.5 s the cartridge
        // holds 12 again.
        n = PhotonServer.Sent.Count;
        while (Me.currentAmmoInCartridge > 0) Mouse(0, 0.2f);
        EngineHost.Run(0.1f);
        Assert.True(Sent("PUNActivateHitMark", n) && Sent("PUNReload", n));
        EngineHost.Run(1.5f);
        Assert.Equal(12, Me.currentAmmoInCartridge);
    }

    [Fact]
    public void G6_OnlinePauseKeepsTimeAndHomeLeavesTheRoom()
    {
        Host();
        Click("Pause", 2);
        // Pausing online does not stop time.
        Assert.Equal(1, Time.timeScale);
        Click("Resume");
        PhotonNetwork.player.SetScore(120);
        // A score of 120 at game over is shown and added to the saved 1000 money.
        Gm.GameOver();
        EngineHost.Run(2);
        Assert.Equal("120", Text("Game over/Score"));
        Assert.Equal(1120, PlayerPrefs.GetInt("Money"));
        Click("Game over/Home", 2);
        // Home loads the menu, resets the score, clears the networked flag, and leaves the room,
        // which is then removed from the server.
        Assert.Equal(("Menu", 0, false), (SceneManager.GetActiveScene().name, PhotonNetwork.player.GetScore(), GameData.Networked));
        Assert.Null(PhotonNetwork.room);
        Assert.Empty(PhotonServer.Rooms);
    }

    [Fact]
    public void G9_OwnersGrenadeExplodesForEveryoneAndGoes()
    {
        Host();
        // The third slot holds the grenade.
        Equip(2);
        var grenade = Me.PlayerGrenades.Single();
        int n = PhotonServer.Sent.Count;
        Mouse(1, 0.1f);
        // The right button throws it, and the throw is sent to the room. Frames then run until the
        // grenade leaves the hand.
        Assert.True(Sent("PUNThrowGrenade", n));
        while (grenade.transform.parent != null) EngineHost.Frame();
        EngineHost.Run(1.8f);
        var at = grenade.transform.position;     // a zombie beside it just before it goes off, the thrower clear of both
        var z = PhotonNetwork.InstantiateSceneObject("Zombie", new Vector3(at.x, 0, at.z) + Me.transform.forward, Quaternion.identity, 0, null);
        EngineHost.Frame();
        // The zombie is left with 1 health, so the blast kills it.
        z.GetComponent<PUNHealth>().currentHealth = 1;
        EngineHost.Run(2);
        Assert.True(Sent("PUNExplote", n) && Sent("TakeDamage", n));
        Assert.True(z.GetComponent<PUNHealth>().isDead);
        Assert.Equal(1, Me.EnemiesKilled);                // the thrower's kill
        Assert.Empty(Me.PlayerGrenades);
        EngineHost.Run(6);
        // Six seconds after the blast the grenade object has been destroyed.
        Assert.False(grenade);
    }

    static GameObject NetPrefab<T>(string name, Action<T> set) where T : Component
    {
        // NetPrefab makes an asset with a PhotonView and the configured component, and registers
        // it in Resources under its name for network instantiation.
        var go = EngineHost.MakeAsset(new GameObject(name));
        go.AddComponent<PhotonView>();
        set(go.AddComponent<T>());
        Resources.Add(name, go);
        return go;
    }

    [Fact]
    public void G12_GuestSeesOthersCopiesThroughRPCsAndStreams()
    {
        Open();
        NetPrefab<PUNMuzzleFlash>("Flash", f => f.TimeToDesactivate = 0.5f);
        // Flash deactivates itself after 0.5 s, and Blast destroys itself after 1 s.
        NetPrefab<PUNDestroy>("Blast", d => d.DestroyAfter = 1);
        Peer("AnnRoom", 4, "City", 1, "Ann");
        ConnectAs("Bob");
        Click("AnnRoom/Select");
        Click("Lobby/Join", 2);
        Assert.False(PhotonNetwork.isMasterClient);
        var ann = PhotonNetwork.otherPlayers.Single();
        var annGo = PhotonServer.Instantiate(ann, "PlayerOldMan", new Vector3(3, 0, 0), Quaternion.identity);
        var annView = annGo.GetComponent<PhotonView>();
        // With no owner given, the zombie is a room object.
        var z = PhotonServer.Instantiate(null, "Zombie", new Vector3(0, 0, 20), Quaternion.identity);
        EngineHost.Run(3);
        Assert.Equal(new[] { z }, Object.FindObjectsOfType<PUNZombie>().Select(x => x.gameObject));  // the master spawns, not us
        // A streamed pose at z = 10 is eased towards, and within a second the zombie is less than
        // 0.5 away from it.
        PhotonServer.Serialize(z.GetComponent<PhotonView>(), new Vector3(0, 0, 10), Quaternion.identity);
        EngineHost.Run(1);
        Assert.True((z.transform.position - new Vector3(0, 0, 10)).magnitude < 0.5f);            // PUNAgent eases to the master's pose
        // The animator's Run flag follows the RPC.
        PhotonServer.RPC(z.GetComponent<PhotonView>(), "SyncAnimatorValues", true);
        Assert.True(z.GetComponent<Animator>().GetBool("Run"));

        PhotonServer.RPC(annView, "UsingItemToPlayerConnected", 1, ann.ID);                       // her rifle in hand
        Assert.True(Child(annGo, "Rifle").gameObject.activeSelf && !Child(annGo, "Pistol").gameObject.activeSelf);
        PhotonServer.RPC(annView, "PUNActivateMuzzleFlash");
        Assert.Contains(annGo.GetComponent<PUNPlayer>().MuzzleFlashes, f => f.activeSelf);
        // Her health bar is shown, set to one half.
        PhotonServer.RPC(annView, "UpdateMy3DHealthbar", 0.5f);
        EngineHost.Run(0.1f);
        Assert.Equal(0.5f, Child(annGo, "health bar").GetComponent<Slider>().value);
        Assert.True(Child(annGo, "health bar").gameObject.activeSelf);
        // A reload RPC plays her Reload state, and a grenade RPC plays Throw without logging
        // anything.
        PhotonServer.RPC(annView, "PUNReload");
        EngineHost.Run(0.1f);
        Assert.True(annGo.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Reload"));
        EngineHost.Run(1);
        Debug.Logged.Clear();
        PhotonServer.RPC(annView, "PUNThrowGrenade");
        EngineHost.Run(0.1f);
        Assert.True(annGo.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Throw"));
        Assert.Empty(Debug.Logged);
        // A streamed pose at z = 5 moves her forward, past 0.5 within half a second.
        PhotonServer.Serialize(annView, false, new Vector3(3, 0, 5), Quaternion.identity, 0f, 0f);
        EngineHost.Run(0.5f);
        Assert.True(annGo.transform.position.z > 0.5f);

        Equip(1);                                           // our rifle: told to whoever comes next
        int n = PhotonServer.Sent.Count;
        // When Cid joins, we send exactly one UsingItemToPlayerConnected to the others, carrying
        // slot 1 and our player ID.
        PhotonServer.Join("AnnRoom", "Cid");
        EngineHost.Run(0.2f);
        var told = PhotonServer.Sent.Skip(n).Single(s => s.method == "UsingItemToPlayerConnected");
        Assert.Equal((PhotonTargets.Others, 1, PhotonNetwork.player.ID), (told.target, (int)told.args[0], (int)told.args[1]));

        // Ann's flash is inactive shortly after it spawns. Activated again, it goes off after its
        // 0.5 s.
        var flash = PhotonServer.Instantiate(ann, "Flash", Vector3.zero, Quaternion.identity);
        EngineHost.Run(0.1f);
        Assert.False(flash.activeSelf);
        flash.SetActive(true);
        EngineHost.Run(0.6f);
        Assert.False(flash.activeSelf);
        // After 1.2 s our Blast has been destroyed, while Ann's copy still exists in our game.
        var mine = PhotonNetwork.Instantiate("Blast", Vector3.zero, Quaternion.identity, 0);
        var hers = PhotonServer.Instantiate(ann, "Blast", Vector3.zero, Quaternion.identity);
        EngineHost.Run(1.2f);
        Assert.False(mine);
        Assert.True(hers);
    }

    [Fact]
    public void G9_G12_ZombieGrenadesAreRoomObjectsAndExplode()
    {
        Host();
        // The zombie stands six units ahead. Setting CanShoot, ProbabilityToThrowGrenade to 1 and
        // DistanceToAttack to 10 puts us in range for a throw.
        var z = ZombieAhead(6).GetComponent<PUNZombie>();
        (z.CanShoot, z.ProbabilityToThrowGrenade, z.DistanceToAttack) = (true, 1, 10);
        // An offline grenade is placed in the zombie's inventory, set up with the zombie's own
        // grenade fields, and picked up, so the zombie has one to throw.
        var held = ((GameObject)Object.Instantiate(Resources.Load("Grenadeoffline"), z.InventoryTransform)).GetComponent<Grenade>();
        held.Initialize(z.Grenades, z.InventoryTransform, z.GrenadeBase, z.ThrowGrenadeForce, z.gameObject);
        held.Pickuped();
        int n = PhotonServer.Sent.Count;
        EngineHost.Run(1);
        Assert.True(Sent("PUNThrowGrenade", n));
        // The thrown grenade is a networked room object: its view ID is positive and its owner is
        // 0.
        Assert.Contains(EngineHost.Objects, g => g.GetComponent<Grenade>() && g.GetComponent<PhotonView>().viewID > 0 && g.GetComponent<PhotonView>().ownerId == 0);
        EngineHost.Run(3);
        // It explodes within three seconds. Six seconds later the held grenade has been destroyed,
        // and nothing was logged.
        Assert.True(Sent("PUNExplote", n));
        Debug.Logged.Clear();
        EngineHost.Run(6);
        Assert.False(held);
        Assert.Empty(Debug.Logged);
    }
}
