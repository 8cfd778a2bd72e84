/*
 * Keeps levels, items and a kill count in static fields shared for the app's lifetime;
 * Serializable does not cover static fields.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UserData
{
    public static List<LevelData> LevelsCompleted = new List<LevelData>();
    public static List<LevelData> LevelsBlocked = new List<LevelData>();

    public static List<Item> Items = new List<Item>();

    public static List<Item> SelectedItems = new List<Item>();

    public static int TotalZombiesKilled = 0;
}
