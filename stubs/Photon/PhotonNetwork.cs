// Stands in for the Photon client library's PhotonNetwork: connecting, the lobby, rooms and network
// instantiation, talking to the in-process stand-in server (PhotonServer). Answers come on a later frame.
using System.Linq;
using UnityEngine;
using static PhotonServer;

/// <summary>
/// Each connecting, lobby and room call checks the client state, sets a waiting state and queues
/// its answer with PhotonServer.Later, so callbacks reach MonoBehaviours on a later frame; a failed
/// join restores the state it had before.
/// </summary>
public static class PhotonNetwork
{
    public static PhotonPlayer player => N.local;
    public static ClientState connectionStateDetailed => N.state;
    public static bool connectedAndReady => N.state == ClientState.ConnectedToMaster || N.state == ClientState.JoinedLobby || N.state == ClientState.Joined;
    internal static bool inRoom => N.state == ClientState.Joined;
    public static Room room => inRoom ? N.room : null;
    public static bool isMasterClient => inRoom && N.room.masterId == N.local.ID;
    public static PhotonPlayer[] playerList => inRoom ? N.room.Players : new[] { N.local };
    public static PhotonPlayer[] otherPlayers => inRoom ? N.room.Players.Where(p => p != N.local).ToArray() : new PhotonPlayer[0];

    /// <summary>The lobby's room list as last received; empty outside the lobby.</summary>
    public static RoomInfo[] GetRoomList() => N.state == ClientState.JoinedLobby ? N.list : new RoomInfo[0];

    /// <summary>Connects and then joins the lobby by itself.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (N.state != ClientState.PeerCreated && N.state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed: can only connect while disconnected. State: " + N.state);
            return false;
        }
        N.state = ClientState.ConnectingToMasterserver;
        Later(() =>
        {
            if (!N.reachable)
            {
                N.state = ClientState.Disconnected;
                // This stub only logs a warning when the server is unreachable and sends no
                // callback, whereas PUN also calls OnFailedToConnectToPhoton.
                Debug.LogWarning("Connect failed: the Photon server is unreachable.");
                return;
            }
            N.state = ClientState.ConnectedToMaster;
            Callback("OnConnectedToPhoton");
            EnterLobby();
        });
        return true;
    }

    public static bool JoinLobby()
    {
        if (!OnMaster("JoinLobby")) return false;
        EnterLobby();
        return true;
    }

    public static bool CreateRoom(string roomName) => CreateRoom(roomName, null, null);

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!OnMaster("CreateRoom")) return false;
        var back = N.state;
        N.state = ClientState.Joining;
        Later(() =>
        {
            if (roomName != null && FindRoom(roomName) != null) { Failed(back, "OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist."); return; }
            var o = roomOptions ?? new RoomOptions();
            var r = NewRoom(roomName ?? System.Guid.NewGuid().ToString(), o.MaxPlayers, o.CustomRoomProperties, o.CustomRoomPropertiesForLobby);
            Enter(r);
            Callback("OnCreatedRoom");
            Callback("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!OnMaster("JoinRoom")) return false;
        var back = N.state;
        N.state = ClientState.Joining;
        Later(() =>
        {
            var r = FindRoom(roomName);
            if (r == null) Failed(back, "OnPhotonJoinRoomFailed", 32758, "Game does not exist");
            else if (Full(r)) Failed(back, "OnPhotonJoinRoomFailed", 32765, "Game full");
            else { Enter(r); Callback("OnJoinedRoom"); }
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (!OnMaster("JoinRandomRoom")) return false;
        var back = N.state;
        N.state = ClientState.Joining;
        Later(() =>
        {
            var r = N.rooms.FirstOrDefault(x => !Full(x));
            if (r == null) Failed(back, "OnPhotonRandomJoinFailed", 32760, "No match found");
            else { Enter(r); Callback("OnJoinedRoom"); }
        });
        return true;
    }

    /// <summary>Leaves the room (its networked objects go with it) and goes back to the lobby.</summary>
    public static bool LeaveRoom()
    {
        if (!inRoom) { Debug.LogError("LeaveRoom() failed: the client is not in a room. State: " + N.state); return false; }
        N.state = ClientState.Leaving;
        Later(() =>
        {
            ExitRoom();
            N.state = ClientState.ConnectedToMaster;
            Callback("OnLeftRoom");
            EnterLobby();
        });
        return true;
    }

    /// <summary>Leaves the room, if in one (its networked objects go with it), and disconnects.</summary>
    public static void Disconnect() => Drop();

    /// <summary>Creates Resources' prefab for everyone, owned by this client, and calls OnPhotonInstantiate.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!inRoom) { Debug.LogError("PhotonNetwork.Instantiate(" + prefabName + ") failed: the client is not in a room."); return null; }
        // This stub ignores the group argument, so the new views join no interest group, unlike
        // PUN, which assigns that group to them.
        return Spawn(prefabName, position, rotation, N.local.ID);
    }

    /// <summary>As Instantiate, but owned by the room: only the master client may call it.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!inRoom) { Debug.LogError("PhotonNetwork.InstantiateSceneObject(" + prefabName + ") failed: the client is not in a room."); return null; }
        if (!isMasterClient) { Debug.LogError("PhotonNetwork.InstantiateSceneObject(" + prefabName + ") failed: the client is not the master client."); return null; }
        // This stub drops the data argument, so the new views get no instantiation data, unlike
        // PUN, which hands it to them.
        return Spawn(prefabName, position, rotation, 0);
    }

    /// <summary>Removes a networked object (or a part of one, by its view) for everyone; only its owner (or the master for room objects) may.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (!inRoom) { Debug.LogError("PhotonNetwork.Destroy() failed: the client is not in a room."); return; }
        var view = targetGo ? targetGo.GetComponent<PhotonView>() : null;
        int i = N.networked.FindIndex(n => n.go == targetGo);
        if (view == null || (i < 0 && view.viewID == 0)) { Debug.LogError("PhotonNetwork.Destroy() failed: " + targetGo + " was not instantiated over the network."); return; }
        if (!view.isMine) { Debug.LogError("PhotonNetwork.Destroy() failed: " + targetGo + " belongs to another player."); return; }
        if (i >= 0) N.networked.RemoveAt(i);
        Object.Destroy(targetGo);
    }

    static bool OnMaster(string op)
    {
        if (N.state == ClientState.ConnectedToMaster || N.state == ClientState.JoinedLobby) return true;
        Debug.LogError(op + "() failed: the client is not connected and ready outside a room. State: " + N.state);
        return false;
    }

    static void Failed(ClientState back, string callback, short code, string msg)
    {
        N.state = back;
        Callback(callback, (object)new object[] { code, msg });
    }
}
