/*
 * Serializable record pairing a player's GameObject with an integer ID.
 */
using UnityEngine;

[System.Serializable]
public class ConnectedPlayers
{
    public GameObject PlayerInstance;
    public int ID;
}
