// Stands in for the Photon cloud server, in process: it keeps the rooms (players, maximum, custom and
// lobby properties, master client), the lobby's room list, networked objects and their owners, and
// routes RPCs. A hidden per-frame pump delivers its answers to the client as network callbacks, sent
// to every MonoBehaviour that declares them. The host plays the other copies of the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public static class PhotonServer
{
    internal class State
    {
        internal readonly GameObject pump;
        internal readonly List<Room> rooms = new List<Room>();
        internal readonly PhotonPlayer local = new PhotonPlayer();
        internal ClientState state = ClientState.PeerCreated;
        internal Room room;
        internal RoomInfo[] list = new RoomInfo[0];
        internal bool listPending, reachable = true;
        internal int latency = 3;
        internal float nextSerialize;
        internal readonly List<(int frame, Action act)> queue = new List<(int, Action)>();
        internal readonly List<(GameObject go, int owner)> networked = new List<(GameObject, int)>();
        internal readonly Dictionary<int, int> lastView = new Dictionary<int, int>();
        internal readonly List<(PhotonView view, string method, PhotonTargets target, object[] args)> sent = new List<(PhotonView, string, PhotonTargets, object[])>();

        internal State()
        {
            pump = new GameObject("PhotonMono");
            pump.AddComponent<Pump>();
            Object.DontDestroyOnLoad(pump);
        }
    }

    static State state;

    /// <summary>The server and client state; made anew after EngineHost.Reset (which takes the pump away).</summary>
    internal static State N => state != null && state.pump ? state : (state = new State());

    // ---- Host API: the other copies of the game, and the server's settings ----

    /// <summary>When false, connecting fails and a connected client is dropped on the next frame.</summary>
    public static bool Reachable { get => N.reachable; set => N.reachable = value; }
    /// <summary>Frames an answer takes to reach the client (at least 1).</summary>
    public static int Latency { get => N.latency; set => N.latency = Math.Max(1, value); }
    public static IReadOnlyList<Room> Rooms => N.rooms;
    /// <summary>RPCs this client sent to the other players (the latest 1000).</summary>
    public static IReadOnlyList<(PhotonView view, string method, PhotonTargets target, object[] args)> Sent => N.sent;

    /// <summary>Another player opens a room; every given property shows in the lobby. The players join it in order.</summary>
    public static Room OpenRoom(string name, int maxPlayers, Hashtable properties, params string[] nickNames)
    {
        if (FindRoom(name) != null) throw new InvalidOperationException("A room named " + name + " exists.");
        var r = NewRoom(name, (byte)maxPlayers, properties, properties?.Keys.Select(k => k.ToString()).ToArray());
        foreach (var nick in nickNames) Join(name, nick);
        return r;
    }

    /// <summary>Another player joins the room; a client in it hears OnPhotonPlayerConnected.</summary>
    public static PhotonPlayer Join(string roomName, string nickName)
    {
        var r = FindRoom(roomName) ?? throw new InvalidOperationException("No room named " + roomName);
        if (Full(r)) throw new InvalidOperationException("Room " + roomName + " is full.");
        var p = new PhotonPlayer { ID = r.nextActor++, NickName = nickName };
        r.players.Add(p);
        if (r.players.Count == 1) r.masterId = p.ID;
        if (N.room == r) Later(() => Callback("OnPhotonPlayerConnected", p));
        LobbyChanged();
        return p;
    }

    /// <summary>Another player leaves: his objects go, the master passes to the lowest id, an empty room closes.</summary>
    public static void Leave(PhotonPlayer player)
    {
        var r = N.rooms.FirstOrDefault(x => x.players.Contains(player)) ?? throw new InvalidOperationException(player + " is in no room.");
        if (N.room == r)
            Later(() =>
            {
                foreach (var n in N.networked.Where(n => n.owner == player.ID).ToList()) { N.networked.Remove(n); Object.Destroy(n.go); }
                Callback("OnPhotonPlayerDisconnected", player);
            });
        RemovePlayer(r, player);
    }

    /// <summary>Another player in the client's room instantiates a prefab of Resources (owner null: the master, a room
    /// object): its copy appears here now.</summary>
    public static GameObject Instantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
    {
        if (N.room == null || (owner != null && !N.room.players.Contains(owner))) throw new InvalidOperationException(owner + " is not in the client's room.");
        return Spawn(prefabName, position, rotation, owner?.ID ?? 0);
    }

    /// <summary>An RPC from another player arrives at this client's copy of the view now.</summary>
    public static void RPC(PhotonView view, string methodName, params object[] parameters) => Execute(view, methodName, parameters ?? new object[0]);

    /// <summary>Another player's state for his copy of the view arrives now: its observed components read the values in order.</summary>
    public static void Serialize(PhotonView view, params object[] values)
    {
        var stream = new PhotonStream(false, values.ToList());
        foreach (var c in view.ObservedComponents)
            if (c is MonoBehaviour mb && mb) Call(mb, "OnPhotonSerializeView", stream, new PhotonMessageInfo());
    }

    // ---- The server's and client's work ----

    internal static void Later(Action act) => N.queue.Add((Time.frameCount + N.latency, act));

    internal static Room FindRoom(string name) => N.rooms.FirstOrDefault(r => r.Name == name);
    internal static bool Full(Room r) => r.MaxPlayers > 0 && r.players.Count >= r.MaxPlayers;

    internal static Room NewRoom(string name, byte maxPlayers, Hashtable properties, string[] lobbyProps)
    {
        var r = new Room { Name = name, MaxPlayers = maxPlayers, lobbyProps = lobbyProps ?? new string[0] };
        if (properties != null) foreach (var kv in properties) r.CustomProperties[kv.Key] = kv.Value;
        N.rooms.Add(r);
        LobbyChanged();
        return r;
    }

    internal static void Enter(Room r)
    {
        N.local.ID = r.nextActor++;
        r.players.Add(N.local);
        if (r.players.Count == 1) r.masterId = N.local.ID;
        N.room = r;
        N.state = ClientState.Joined;
        N.networked.Clear();
    }

    /// <summary>The client leaves its room; the networked objects it sees are removed.</summary>
    internal static void ExitRoom()
    {
        RemovePlayer(N.room, N.local);
        foreach (var n in N.networked) if (n.go) Object.Destroy(n.go);
        N.networked.Clear();
        N.room = null;
        N.local.ID = -1;
    }

    /// <summary>The client leaves its room, if in one, and is disconnected: nothing more it waits for comes.</summary>
    internal static void Drop()
    {
        if (N.room != null) ExitRoom();
        N.queue.Clear();
        N.state = ClientState.Disconnected;
        Callback("OnDisconnectedFromPhoton");
    }

    static void RemovePlayer(Room r, PhotonPlayer p)
    {
        r.players.Remove(p);
        if (r.players.Count == 0) N.rooms.Remove(r);
        else if (r.masterId == p.ID)
        {
            r.masterId = r.players.Min(x => x.ID);
            if (N.room == r && p != N.local) Later(() => Callback("OnMasterClientSwitched", r.players.First(x => x.ID == r.masterId)));
        }
        LobbyChanged();
    }

    internal static void EnterLobby() => Later(() =>
    {
        N.state = ClientState.JoinedLobby;
        N.list = Listing();
        Callback("OnJoinedLobby");
        Callback("OnReceivedRoomListUpdate");
    });

    /// <summary>A client in the lobby gets the new room list on a later frame.</summary>
    internal static void LobbyChanged()
    {
        if (N.state != ClientState.JoinedLobby || N.listPending) return;
        N.listPending = true;
        Later(() =>
        {
            N.listPending = false;
            if (N.state != ClientState.JoinedLobby) return;
            N.list = Listing();
            Callback("OnReceivedRoomListUpdate");
        });
    }

    static RoomInfo[] Listing() => N.rooms.Select(r =>
    {
        var info = new RoomInfo { Name = r.Name, MaxPlayers = r.MaxPlayers, count = r.PlayerCount };
        foreach (var key in r.lobbyProps) if (r.CustomProperties.ContainsKey(key)) info.CustomProperties[key] = r.CustomProperties[key];
        return info;
    }).ToArray();

    /// <summary>Copies the prefab with its views given ids and the owner before it wakes, then calls OnPhotonInstantiate.</summary>
    internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner)
    {
        var prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null) { Debug.LogError("PhotonNetwork.Instantiate: Resources holds no prefab \"" + prefabName + "\"."); return null; }
        var views = prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) { Debug.LogError("PhotonNetwork.Instantiate: prefab \"" + prefabName + "\" has no PhotonView."); return null; }
        var saved = views.Select(v => (v.viewID, v.ownerId)).ToArray();
        GameObject go;
        try
        {
            foreach (var v in views)
            {
                N.lastView[owner] = N.lastView.TryGetValue(owner, out var last) ? last + 1 : 1;
                v.viewID = owner * 1000 + N.lastView[owner];
                v.ownerId = owner;
            }
            go = (GameObject)Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < views.Length; i++) (views[i].viewID, views[i].ownerId) = saved[i];
        }
        N.networked.Add((go, owner));
        foreach (var mb in go.GetComponents<MonoBehaviour>()) Call(mb, "OnPhotonInstantiate", new PhotonMessageInfo());
        return go;
    }

    internal static void Send(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        N.sent.Add((view, method, target, args));
        if (N.sent.Count > 1000) N.sent.RemoveAt(0);
    }

    /// <summary>Runs an RPC on the view's object: each of its MonoBehaviours' [PunRPC] method of that name.</summary>
    internal static void Execute(PhotonView view, string method, object[] args)
    {
        bool found = false;
        foreach (var mb in view.GetComponents<MonoBehaviour>())
            foreach (var m in Messages.Find(mb.GetType(), method, int.MaxValue))
                if (m.IsDefined(typeof(PunRPC)) && Fits(m, args)) { Invoke(mb, m, args); found = true; break; }
        if (!found) Debug.LogError("PhotonView " + view.viewID + " has no method \"" + method + "\" marked [PunRPC] for " + args.Length + " arguments.");
    }

    /// <summary>A network callback, to every MonoBehaviour in the scene that declares it.</summary>
    internal static void Callback(string name, params object[] args)
    {
        foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>())
            if (mb) Call(mb, name, args);
    }

    static void Call(MonoBehaviour mb, string name, params object[] args)
    {
        var m = Messages.Find(mb.GetType(), name, int.MaxValue).FirstOrDefault(x => Fits(x, args));
        if (m != null) Invoke(mb, m, args);
    }

    static bool Fits(MethodInfo m, object[] args)
    {
        var ps = m.GetParameters();
        if (ps.Length < args.Length || ps.Skip(args.Length).Any(p => !p.HasDefaultValue)) return false;
        for (int i = 0; i < args.Length; i++)
            if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]) && !(ps[i].ParameterType.IsPrimitive && args[i].GetType().IsPrimitive)) return false;
        return true;
    }

    static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
    {
        var ps = m.GetParameters();
        var a = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            a[i] = i >= args.Length ? ps[i].DefaultValue : args[i] != null && ps[i].ParameterType.IsPrimitive ? Convert.ChangeType(args[i], ps[i].ParameterType) : args[i];
        try
        {
            if (m.Invoke(mb, a) is IEnumerator routine) mb.StartCoroutine(routine);
        }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    /// <summary>Each frame: drops the client if the server went away, delivers due answers, and lets owned
    /// views write their observed state ten times a second.</summary>
    class Pump : MonoBehaviour
    {
        void Update()
        {
            var n = N;
            if (!n.reachable && n.state != ClientState.PeerCreated && n.state != ClientState.Disconnected && n.state != ClientState.ConnectingToMasterserver)
                Drop();
            while (n.queue.Count > 0 && n.queue[0].frame <= Time.frameCount)
            {
                var act = n.queue[0].act;
                n.queue.RemoveAt(0);
                act();
            }
            if (n.state == ClientState.Joined && Time.unscaledTime >= n.nextSerialize)
            {
                n.nextSerialize = Time.unscaledTime + 0.1f;
                foreach (var view in Object.FindObjectsOfType<PhotonView>())
                    if (view.isMine)
                        foreach (var c in view.ObservedComponents)
                            if (c is MonoBehaviour mb && mb) Call(mb, "OnPhotonSerializeView", new PhotonStream(true, new List<object>()), new PhotonMessageInfo());
            }
        }
    }
}
