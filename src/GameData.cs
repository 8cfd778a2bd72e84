/*
 * Static values shared across scenes without an instance: volumes, room and item choices, round
 * counters, the enemy agent list and zombie speed bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameData 
{
    public static float MusicVolume;
    public static string RoomToJoin;
    public static List<string> SelectedItems = new List<string>();
    public static int EnemiesSpawnedInThisRound;
    /// <summary>
    /// Selects between Photon RPC paths and direct local calls elsewhere, such as in respawn and
    /// damage.
    /// </summary>
    public static bool Networked;
    public static bool Timeout;
    public static List<NavMeshAgent> Enemies = new List<NavMeshAgent>();
    public static float SoundEffectVolume;
    /// <summary>
    /// Default zombie speeds: minimum 5, maximum 6, limit 7.
    /// </summary>
    public static float MinZombiesSpeed = 5;
    public static float MaxZombiesSpeed = 6;
    public static float LimitZombiesSpeed = 7;
}
