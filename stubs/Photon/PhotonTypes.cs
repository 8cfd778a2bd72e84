// Stands in for the Photon client library (PUN): the plain types src/ uses: players, rooms, room
// options, the RPC attribute and targets, the serialize stream, PhotonView and the Photon base behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key] { get => TryGetValue(key, out var v) ? v : null; set => base[key] = value; }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        [NonSerialized] PhotonView view;
        public PhotonView photonView { get { if (view == null) view = GetComponent<PhotonView>(); return view; } }
    }

    /// <summary>Receives the network callbacks as overrides (they are found by name, as on any MonoBehaviour).</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, AllBuffered }

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnected }

public struct PhotonMessageInfo { }

public class PhotonStream
{
    readonly List<object> data;
    int read;
    internal PhotonStream(bool write, List<object> data) { isWriting = write; this.data = data; }
    public bool isWriting { get; }
    public void SendNext(object obj) => data.Add(obj);
    public object ReceiveNext() => data[read++];
}

public class PhotonPlayer
{
    int score;
    public int ID { get; internal set; } = -1;
    public string NickName { get; set; } = "";
    public int GetScore() => score;
    public void SetScore(int newScore) => score = newScore;
    public void AddScore(int scoreToAdd) => score += scoreToAdd;
    public override string ToString() => "#" + ID.ToString("00") + " '" + NickName + "'";
}

/// <summary>A room as the lobby lists it: only the properties the room shows in the lobby.</summary>
public class RoomInfo
{
    internal int count;
    public string Name { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public virtual int PlayerCount => count;
}

/// <summary>A room on the stand-in server (PhotonServer.Rooms); PhotonNetwork.room is the one the client is in.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal string[] lobbyProps;
    internal int nextActor = 1, masterId;
    public override int PlayerCount => players.Count;
    public PhotonPlayer[] Players => players.OrderBy(p => p.ID).ToArray();

    /// <summary>Merges the properties (a null value removes one); the room's players and the lobby hear of it.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (var kv in propertiesToSet)
            if (kv.Value == null) CustomProperties.Remove(kv.Key); else CustomProperties[kv.Key] = kv.Value;
        if (PhotonServer.N.room == this) PhotonServer.Later(() => PhotonServer.Callback("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
        PhotonServer.LobbyChanged();
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>A networked object's identity: its id, its owner (0 = the room, run by the master client) and its RPCs.</summary>
public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID;
    public int ownerId;
    /// <summary>Components whose OnPhotonSerializeView writes this object's state while the client owns it.</summary>
    public List<Component> ObservedComponents = new List<Component>();

    public bool isMine => ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient);
    /// <summary>The player in the room who owns this view (none for the room's own objects or outside a room).</summary>
    public PhotonPlayer owner => PhotonNetwork.room?.players.FirstOrDefault(p => p.ID == ownerId);

    /// <summary>All and AllBuffered run here at once and go to the others; Others only goes to the others.
    /// Outside a room nothing is sent and what targets this copy still runs here.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        parameters = parameters ?? new object[0];
        if (PhotonNetwork.inRoom) PhotonServer.Send(this, methodName, target, parameters);
        if (target != PhotonTargets.Others) PhotonServer.Execute(this, methodName, parameters);
    }
}
