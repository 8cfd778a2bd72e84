// What the scene tests share: a fresh run of the game (Session) and each test's own prefs file, the
// menu opened as the start opens it, and the texts and panels read off the screen.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>A fresh run of the game: the engine reset, the statics a new process starts with, its own prefs file.</summary>
public static class Session
{
    public static void Start(string prefs)
    {
        EngineHost.Reset();
        Menu.money = 1000;
        UserData.Items.Clear(); UserData.SelectedItems.Clear(); UserData.LevelsBlocked.Clear(); UserData.LevelsCompleted.Clear();
        GameData.SelectedItems.Clear(); GameData.Networked = GameData.Timeout = false; GameData.MusicVolume = GameData.SoundEffectVolume = 0;
        (GameData.EnemiesSpawnedInThisRound, GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed) = (0, 5, 6);
        (PlayerData.CharacterData, PlayerData.PlayerBulletsAmount, PlayerData.PlayerSpeed, PlayerData.TimeInGame) = (null, 1000, 0, 0);
        PlayerData.Score = PlayerData.EnemiesKilled = PlayerData.EnemiesKilledInActualRound = PlayerData.EnemiesKilledWithGrenade = 0;
        foreach (var f in typeof(Purchaser).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)) f.SetValue(null, null);
        PlayerPrefs.FilePath = prefs;
        Scenes.Register();
    }
}

public abstract class SceneTests : IDisposable
{
    protected readonly string prefs = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid() + ".json");
    protected SceneTests() => PlayerPrefs.FilePath = prefs;
    public void Dispose() => File.Delete(prefs);

    protected void Open()
    {
        Session.Start(prefs);
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
    }
    protected static string Text(string path) => View.Find<Text>(path).text;
    protected static bool Shown(string path) => View.Visible(View.Find<Transform>(path).gameObject);
}
