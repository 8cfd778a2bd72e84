// The online jobs (M7, C5) through the menu scene as the start builds it, with other copies of the
// game played through the Photon stand-in server.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class OnlineTests : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "online-" + Guid.NewGuid() + ".json");
    public OnlineTests() => PlayerPrefs.FilePath = prefs;
    public void Dispose() => File.Delete(prefs);

    void Open()
    {
        Session.Start(prefs);
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
    }
    static MenuManager Mm => Object.FindObjectOfType<MenuManager>();
    static T Find<T>(string path) where T : Component => View.Find<T>(path);
    static string Text(string path) => Find<Text>(path).text;
    static bool Shown(string path) => Find<Transform>(path) is Transform t && View.Visible(t.gameObject);
    static void Click(string path, float run = 1) { Assert.True(Find<Button>(path)?.Press() == true, path); EngineHost.Run(run); }
    static void Type(string field, string text)
    {
        var f = Find<InputField>(field);
        f.text = text;
        foreach (var t in f.GetComponentsInChildren<Text>(true)) t.text = text;
    }
    static Room Peer(string name, int max, string map, int round, params string[] nicks) =>
        PhotonServer.OpenRoom(name, max, new Hashtable { { "m", map }, { "r", round } }, nicks);
    static Transform[] Rows() => Menu.current.RoomsInstantiated.Select(r => r.transform).ToArray();
    static string Row(Transform r) => string.Join("|", new[] { "Room name", "Players", "Map Name", "Round" }.Select(n => r.Find(n).GetComponent<Text>().text));
    static bool Panel(string name) => Mm.Panels.First(p => p.name == name).activeSelf;

    void ConnectAs(string nick)
    {
        Click("MainMenu/Online");
        Type("NickName", nick);
        Click("NickNamePanel/OK");
    }

    [Fact]
    public void M7_LobbyListsJoinsAndReusesTheNickname()
    {
        Open();
        Peer("Alpha", 4, "Road", 3, "Ann");
        Peer("Beta", 2, "City", 1, "Cid", "Dan");
        Click("MainMenu/Online");
        Assert.True(Shown("NickNamePanel") && !Shown("Lobby"));
        Click("NickNamePanel/OK");
        Assert.Equal("Enter a nick name", Text("NickNamePanel/Error"));
        Type("NickName", "Bob");
        PhotonServer.Latency = 40;
        Click("NickNamePanel/OK", 0.3f);
        Assert.True(Shown("ConnectingPanel") && !Shown("NickNamePanel"));
        Assert.Equal(".", Text("ConnectingPanel/Dots"));
        EngineHost.Run(0.4f);
        Assert.Equal("..", Text("ConnectingPanel/Dots"));
        EngineHost.Run(2);
        Assert.True(Shown("Lobby") && !Shown("ConnectingPanel") && !Shown("MainMenu/Play"));
        Assert.Equal("Bob", Text("Username"));
        var rows = Rows();
        Assert.Equal(new[] { "Alpha|1 / 4|Road|3", "Beta|2 / 2|City|1" }, rows.Select(Row));
        Assert.Equal(-65, rows[1].localPosition.y - rows[0].localPosition.y, 3);
        Assert.False(GameData.Networked || Panel("Network"));

        Click("NextMap"); Assert.Equal("Road", Text("Lobby/Map"));
        Click("NextMap"); Click("PreviousMap", 3); Assert.Equal("Road", Text("Lobby/Map"));
        PhotonServer.Rooms.First(r => r.Name == "Alpha").SetCustomProperties(new Hashtable { { "r", 4 } });
        PhotonServer.Join("Alpha", "Eve");
        EngineHost.Run(2);
        Assert.Equal("Alpha|2 / 4|Road|4", Row(Rows()[0]));
        Click("Beta/Select");
        Click("Lobby/Join");                       // full: ignored
        Assert.True(Shown("Lobby") && PhotonNetwork.room == null);
        Click("Alpha/Select");
        Click("Lobby/Join", 2);
        Assert.Equal(("Alpha", "Road"), (PhotonNetwork.room.Name, SceneManager.GetActiveScene().name));
        Assert.True(GameData.Networked);

        Open();                                    // the next start reuses the nickname
        Click("MainMenu/Online", 2);
        Assert.True(Shown("Lobby") && !Shown("NickNamePanel"));
        Assert.Equal(("Bob", "Bob"), (Text("Username"), PhotonNetwork.player.NickName));
        Click("Lobby/Close");
        Assert.True(Shown("MainMenu/Play") && !Shown("Lobby"));
    }

    [Fact]
    public void M7_RoomsThatAreGoneAreDropped()
    {
        Open();
        Peer("Alpha", 4, "Road", 1, "Ann", "Fay");
        Peer("Beta", 3, "City", 1, "Cid");
        ConnectAs("Bob");
        Assert.Equal(2, Rows().Length);
        PhotonServer.Leave(PhotonServer.Rooms[1].Players[0]);
        EngineHost.Run(1);
        Assert.Equal(new[] { "Alpha|2 / 4|Road|1" }, Rows().Select(Row));
        foreach (var p in PhotonServer.Rooms[0].Players) PhotonServer.Leave(p);
        EngineHost.Run(1);
        Assert.Empty(Rows());                      // the last room gone leaves no row
        Assert.DoesNotContain(EngineHost.Objects, g => g.name == "RoomRow(Clone)");
    }

    [Fact]
    public void M7_FailedToConnectAfterSevenSeconds()
    {
        Open();
        PhotonServer.Reachable = false;
        ConnectAs("Bob");
        Assert.True(Shown("ConnectingPanel"));
        EngineHost.Run(6);
        Assert.False(Shown("MessagePopUp"));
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
        Click("CreateRoomPanel/Create");
        Assert.Equal(("Enter a Room Name", "Enter the Max players (between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        Type("RoomName", "Taken"); Type("MaxPlayers", "9");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("A room with that name already exists", "Max players must be between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        Type("RoomName", "Mine"); Type("MaxPlayers", "1");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("", "Max players must be between 2-8)"), (Text("NameError"), Text("MaxPlayersError")));
        Type("RoomName", "Taken"); Type("MaxPlayers", "8");
        Click("CreateRoomPanel/Create");
        Assert.Equal(("A room with that name already exists", ""), (Text("NameError"), Text("MaxPlayersError")));
        Assert.Single(PhotonServer.Rooms);
        Click("CreateRoomPanel/Close");
        Click("Lobby/NextMap");
        Click("Lobby/CreateRoom");
        Type("RoomName", "Mine"); Type("MaxPlayers", "2");
        Click("CreateRoomPanel/Create", 2);
        var room = PhotonNetwork.room;
        Assert.Equal(("Mine", 2, "Road", 1), (room.Name, (int)room.MaxPlayers, room.CustomProperties["m"], room.CustomProperties["r"]));
        Assert.True(PhotonNetwork.isMasterClient && GameData.Networked);
        Assert.Equal("Road", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void M7_C5_TimeoutReturnShowsBothMenusPopUps()
    {
        Open();
        GameData.Timeout = true;                   // as the level leaves for the menu without internet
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
        Click("MainMenu/Characters");
        Click("Welcome/Online", 0.02f);
        Assert.True(Panel("Connecting"));
        EngineHost.Run(1);
        Assert.True(Panel("Network") && !Panel("Connecting") && !Panel("Welcome"));
        Assert.True(GameData.Networked && !Shown("Lobby"));
        var rows = Object.FindObjectsOfType<GUIGameRoom>();
        Assert.Equal(new[] { "Alpha" }, rows.Select(r => r.RoomName.text));
        Assert.Equal(Mm._Network.Canvas, rows[0].transform.parent);

        Click("Network/Create");
        Assert.Equal("Enter a Room Name", Text("Network/Error"));
        Type("Network/RoomName", "Alpha");
        Click("Network/Create");
        Assert.Equal("A room with that name already exists", Text("Network/Error"));
        Click("Network/Back");                     // CloseConnection
        Assert.False(GameData.Networked);
        Assert.True(Panel("Welcome"));
        Click("Welcome/Online", 0.02f);            // connected: joins the lobby at once
        Assert.True(Panel("Network"));
        EngineHost.Run(1);
        Assert.True(GameData.Networked);

        Click("Network/Alpha");                    // GUIGameRoom.JoinRoom
        Assert.Equal("Alpha", GameData.RoomToJoin);
        Assert.True(Panel("LoadCharacter") && !Panel("Network"));
        Click("LoadCharacter/Back");
        Click("Welcome/Online");
        Type("Network/RoomName", "Mine");
        Click("Network/Create", 2);
        Assert.Equal(("Mine", 32, "City"), (PhotonNetwork.room.Name, (int)PhotonNetwork.room.MaxPlayers, PhotonNetwork.room.CustomProperties["m"]));
        Assert.True(Panel("LoadCharacter") && !Panel("Network"));
    }

    [Fact]
    public void C5_ConnectAndCreateTimeOutWithFailedToConnect()
    {
        Open();
        PhotonServer.Reachable = false;
        Click("MainMenu/Characters");
        Click("Welcome/Online", 8);
        Assert.True(Panel("PopUp") && !Panel("Connecting"));
        Assert.Equal("Failed to connect", Text("PopUp/Text"));

        Open();
        Click("MainMenu/Characters");
        Click("Welcome/Online");
        PhotonServer.Reachable = false;            // the server goes away before the room is made
        Type("Network/RoomName", "Mine");
        Click("Network/Create", 8);
        Assert.True(Panel("PopUp"));
        Assert.Equal("Failed to connect", Text("PopUp/Text"));
    }
}
