/*
 * Declares Photon networking callbacks and option enums. IPunObservable receives a stream plus
 * message info for view serialization, and IPunPrefabPool supplies the instantiation and
 * destruction of prefabs by id.
 */
using System;
using UnityEngine;

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);

    void Destroy(GameObject gameObject);
}

/// <summary>
/// Byte-backed with explicit numbers, so each member keeps its value even if the members are
/// reordered.
/// </summary>
public enum JoinMode : byte
{
    Default = 0,
    CreateIfNotExists = 1,
    JoinOrRejoin = 2,
    RejoinOnly = 3
}

internal enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

public enum LobbyType : byte
{
    Default = 0,
    /// <summary>
    /// Value 1 is not assigned in this enum.
    /// </summary>
    SqlLobby = 2,
    AsyncRandomLobby = 3
}

public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}

[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0x00,
    Game = 0x01,
    Actor = 0x02,
    /// <summary>
    /// GameAndActor is 0x03, with both flags set, so test members with HasFlag or a bitwise and.
    /// </summary>
    GameAndActor = Game | Actor
}

public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}
