// The level jobs offline (M6, C2, G1-G6, G13) through the start's scenes: the menu's level buttons and
// characters into the level, moving and shooting, zombies, rounds, death and respawn, game over, pause,
// replay and home, the loading bar and a lost connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class LevelTests : SceneTests
{
    /// <summary>A new run of the game (Session.Start) with a fixed random sequence.</summary>
    void Fresh()
    {
        // Each test starts from this new session and seed, so money, ammo and zombie choices begin
        // the same.
        Session.Start(prefs);
        UnityEngine.Random.InitState(7);
    }

    /// <summary>Into the level as MenuManager.PlayCharacter takes a character there (before: choices made first).</summary>
    void Play(string character, Action before = null)
    {
        Fresh();
        // before runs after the new session but ahead of the character choice and the scene load.
        // Prefs and prefabs it changes are therefore in place while the level loads, as G1 uses.
        before?.Invoke();
        PlayerData.CharacterData = new CharacterCreated { CharacterName = character, CharacterPrefab = LevelScene.Characters[0] };
        SceneManager.LoadScene("City");
        EngineHost.Run(0.1f);
    }

    /// <summary>
    /// The menu is given a second to come up before its buttons are pressed.
    /// </summary>
    void ToMenu() { SceneManager.LoadScene("Menu"); EngineHost.Run(1); }
    static GameManager Gm => GameManager.current;
    static PUNPlayer Player => Gm.Player;
    static PUNHealth Health => Player.GetComponent<PUNHealth>();
    static PUNEnemySpawner Spawner => PUNEnemySpawner.current;
    static void Click(string path) { Assert.True(View.Find<Button>(path)?.Press() == true, path); EngineHost.Frame(); }
    /// <summary>
    /// Tap waits a second after the press so the opened menu or pop-up is up before the next
    /// lookup.
    /// </summary>
    static void Tap(string path) { Click(path); EngineHost.Run(1); }
    /// <summary>
    /// The 0.3 s after pressing use lets the weapon come into the hand before firing.
    /// </summary>
    static void Equip(int slot) { Click("Slot " + slot + "/Icon"); Click("Slot " + slot + "/Button (use)"); EngineHost.Run(0.3f); }
    static void Hold(string axis, float value, float seconds) { Input.SetAxis(axis, value); EngineHost.Run(seconds); Input.SetAxis(axis, 0); }
    /// <summary>
    /// One frame of the left button fires a single shot. The wait (0.3 s by default) spaces the
    /// shots out.
    /// </summary>
    static void Fire(float wait = 0.3f) { Input.SetMouseButton(0, true); EngineHost.Frame(); Input.SetMouseButton(0, false); EngineHost.Run(wait); }
    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;
    /// <summary>
    /// 1000 damage is far above the 100 health a zombie starts with.
    /// </summary>
    static void Kill(GameObject z) => z.GetComponent<PUNHealth>().TakeDamage(1000, Vector3.zero, Vector3.zero, true, 0);

    /// <summary>A zombie of the pool sent in by hand (the spawner stopped), ahead of the player.</summary>
    static GameObject Zombie(float ahead, int index = 0)
    {
        // The spawner is stopped so the pooled zombie placed here is the only one. A negative
        // ahead puts it behind the player, as G5 does.
        Spawner.MaxEnemies = 0;
        var z = Spawner.Enemies[index];
        z.transform.position = Player.transform.position + Player.transform.forward * ahead;
        z.SetActive(true);
        return z;
    }

    [Fact]
    public void M6_LevelButtonStartsTheLevelWithTheMenusChoiceAndCompletingItOpensTheNext()
    {
        Fresh();
        ToMenu();
        // Level 2 starts locked, so its start pop-up offers no Yes.
        Tap("Play");
        Tap("Level2");
        Assert.False(Shown("StartLevelPopUp/Yes"));
        Tap("Level1");
        Click("StartLevelPopUp/Yes");
        EngineHost.Frame();
        // One frame after Yes, the loading screen already reads 30.
        Assert.StartsWith("LOADING 30", Text("LoadingScreen/Amount"));
        EngineHost.Run(0.5f);
        Assert.Equal("City", SceneManager.GetActiveScene().name);
        // The menu's choices reach the level: pistol and businessman are selected, and the player
        // object takes the character's name.
        Assert.Equal(new[] { "Pistol", "Businessman" }, GameData.SelectedItems);
        Assert.Equal("PlayerBusinessman", PlayerData.CharacterData.CharacterName);
        Assert.Equal("PlayerBusinessman", Player.name);
        Assert.True(Player.transform.Find("Pistol").gameObject.activeSelf);
        Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception"));

        PlayerData.Score = 250;
        // With a score of 250, completing the level brings money from 1000 to 1250. It also saves
        // Level1Completed, which unlocks level 2.
        Level.current.LevelCompleted();
        Assert.Equal(1250, PlayerPrefs.GetInt("Money"));
        Assert.Equal("True", PlayerPrefs.GetString("Level1Completed"));
        ToMenu();
        Tap("Play");
        Tap("Level2");
        Assert.Equal("Level 2", Text("StartLevelPopUp/Message"));
        Assert.True(Shown("StartLevelPopUp/Yes"));
        Tap("StartLevelPopUp/No");
        Tap("Level3");
        Tap("LevelPurchasePopUp/Yes");
        // Level 3 has to be bought, and 1250 is not enough.
        Assert.Equal("NOT ENOUGH MONEY", Text("MessagePopUp/Message"));
        Tap("MessagePopUp/OK");
        Menu.money = 6000;
        Tap("Level3");
        Tap("LevelPurchasePopUp/Yes");
        // Buying it from 6000 leaves 1000, so level 3 costs 5000, and the purchase is saved under
        // Level3.
        Assert.Equal((1000, "true"), (PlayerPrefs.GetInt("Money"), PlayerPrefs.GetString("Level3")));
        Tap("Level3");
        Assert.True(Shown("StartLevelPopUp/Yes"));
    }

    [Fact]
    public void C2_PlayThisCharacterTakesTheLevelAsThatCharacter()
    {
        Fresh();
        // The saved key PlayerHazard with the value Zed makes Zed one of My characters, played
        // with the PlayerHazard prefab.
        PlayerPrefs.SetString("PlayerHazard", "Zed");
        ToMenu();
        Tap("Characters");
        Tap("MyCharacters");
        Click("Zed/Play");
        EngineHost.Run(0.5f);
        Assert.Equal("City", SceneManager.GetActiveScene().name);
        Assert.Equal("Zed", PlayerData.CharacterData.CharacterName);
        Assert.Equal("PlayerHazard", Player.name);
        // Entering the level writes both volume prefs and the start's 988 bullets.
        Assert.True(PlayerPrefs.HasKey("MusicVolume") && PlayerPrefs.HasKey("SoundEffecsVolume"));
        Assert.Equal(988, PlayerPrefs.GetInt("PlayerBulletsAmount"));
    }

    [Fact]
    public void M3_G1_AmmoBoughtAfterALevelReachesTheNextLevel()
    {
        Play("Ann");
        ToMenu();
        Tap("Shop");
        Tap("Next");
        Tap("Ammo/Buy");
        Tap("ConfirmPurchasePopUp/Yes");
        Play("Ann");
        // The 988 start bullets plus the bought ammo give 1076 in the next level.
        Assert.Equal(1076, Player.BulletsAmmount);
    }

    [Fact]
    public void G1_LevelGivesTheStartItemsThenRestoresTheCharactersItemsPositionAndAmmunition()
    {
        // The grenade's prefab here has no particle system, which an item needs not have.
        Action noGlow = () => Object.DestroyImmediate(((GameObject)Resources.Load("Grenade")).GetComponentInChildren<ParticleSystem>(true).gameObject);
        // The first play gives the start items and 988 bullets, with slot 4 empty.
        Play("Ann", noGlow);
        Assert.Same(Player, PlayerData.PUNPlayerScript);
        Assert.True(Gm.PauseButton.activeSelf);
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Medkit" }, Gm.LocalPlayerInventory.ItemsInInventory.Select(i => i.Item.name));
        Assert.Equal(new[] { "1", "1", "1", "1", "0" }, Enumerable.Range(0, 5).Select(i => Text("Slot " + i + "/Amount")));
        Assert.Equal(988, Player.BulletsAmmount);

        Play("Ann", () =>
        {
            noGlow();
            // With prefs cleared, only the saved grenade (amount 2), a position of (5, 7), 300
            // bullets and a selected rifle remain to restore.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("PlayerBulletsAmount", 300);
            PlayerPrefs.SetString("AnnGrenade", "true");
            PlayerPrefs.SetInt("AnnGrenadeAMOUNT", 2);
            PlayerPrefs.SetFloat("AnnPlayerPositionX", 5);
            PlayerPrefs.SetFloat("AnnPlayerPositionZ", 7);
            GameData.SelectedItems.Add("Rifle");
        });
        // The two grenades each take a slot of their own, and their saved amount stays 2.
        Assert.Equal(new[] { "Grenade", "Grenade" }, Gm.LocalPlayerInventory.ItemsInInventory.Select(i => i.Item.name));
        Assert.Equal(new[] { "1", "1", "0" }, Enumerable.Range(0, 3).Select(i => Text("Slot " + i + "/Amount")));
        Assert.Equal(2, PlayerPrefs.GetInt("AnnGrenadeAMOUNT"));
        Assert.True(Near(new Vector3(5, 0, 7), Player.transform.position));
        // 288 is the 300 saved less one cartridge of 12, the cartridge size seen in G2.
        Assert.Equal(288, Player.BulletsAmmount);
        Assert.True(Player.transform.Find("Rifle").gameObject.activeSelf);
    }

    [Fact]
    public void G2_AxesMoveAndTurnTheGunsShootZombiesAndWallsAndAnEmptyCartridgeReloads()
    {
        Play("Ann");
        Spawner.MaxEnemies = 0;
        // Half a second forward moves the player about 5 m and plays the run animation.
        Hold("Vertical", 1, 0.5f);
        Assert.True(Player.GetComponent<Animator>().GetBool("Run"));
        Assert.Equal(5, Player.transform.position.z, 1);
        Equip(0);
        Fire();
        // The pistol shot marks the wall at z 29.5 and leaves 11 of 12 in the cartridge, with 988
        // kept in reserve.
        Assert.Contains(Player.HitsMark, m => m.activeSelf && Mathf.Abs(m.transform.position.z - 29.5f) < 0.01f);
        Assert.Equal("11 / 988", Gm.AmmoTxt.text);

        Hold("Horizontal", -1, 0.6f);
        EngineHost.Frame();
        Assert.False(Player.GetComponent<Animator>().GetBool("Run"));
        // Holding left for 0.6 s turns the player to face 270 degrees.
        Assert.Equal(270, Player.transform.eulerAngles.y, 0);
        var zombie = Zombie(6).GetComponent<PUNHealth>();
        Input.SetMouseButton(0, true);
        EngineHost.Frame();
        Assert.Contains(Player.MuzzleFlashes, f => f.activeSelf);
        Assert.Contains(Player.Shells, s => s.activeSelf);
        Assert.Contains(zombie.Bloods, b => b.activeSelf);
        // One pistol hit takes 25 from 100, so the three shots that follow kill the zombie. Each
        // kill scores 40.
        Assert.Equal(75, zombie.currentHealth);
        Input.SetMouseButton(0, false);
        EngineHost.Run(0.3f);
        for (int i = 0; i < 3; i++) Fire();
        Assert.True(zombie.isDead);
        Assert.Equal(40, Gm.Score);
        Assert.Equal(1, PlayerData.EnemiesKilled);

        // Seven more shots use up the cartridge: 12 − 1 − 1 − 3 − 7 = 0.
        for (int i = 0; i < 7; i++) Fire();
        Assert.Equal("0 / 988", Gm.AmmoTxt.text);
        EngineHost.Run(1);
        // A second later the gun reloads 12 from 988, leaving 976, which is also saved.
        Assert.Equal("12 / 976", Gm.AmmoTxt.text);
        Assert.Equal(976, PlayerPrefs.GetInt("PlayerBulletsAmount"));

        Equip(1);
        Input.SetMouseButton(0, true);
        // The automatic rifle fires every 0.1 s, so five shots in 0.5 s take its 12 down to 7.
        EngineHost.Run(0.5f);
        Input.SetMouseButton(0, false);
        Assert.Equal("7 / 976", Gm.AmmoTxt.text);
    }

    [Fact]
    public void G3_SpawnerSendsZombiesFromHiddenPointsInReachTheyChaseAndBiteAndDieOnce()
    {
        Play("Ann");
        var spawned = new Dictionary<GameObject, Vector3>();
        // Across 500 frames no more than three zombies are active at once. All three come from the
        // two points at z 35, and their bites take health in steps of 10.
        for (int f = 0; f < 500; f++)
        {
            EngineHost.Frame();
            foreach (var z in Spawner.Enemies.Where(z => z.activeSelf && !spawned.ContainsKey(z))) spawned[z] = z.transform.position;
            Assert.True(Spawner.Enemies.Count(z => z.activeSelf) <= 3);
        }
        Assert.Equal(3, spawned.Count);
        Assert.All(spawned.Values, p => Assert.Contains(p, new[] { new Vector3(2, 0, 35), new Vector3(-1, 0, 35) }));
        Assert.Equal(3, GameData.EnemiesSpawnedInThisRound);
        Assert.InRange(Health.currentHealth, 10, 90);
        Assert.Equal(0, Health.currentHealth % 10);
        Assert.Contains(Health.SmallBloods, b => b.activeSelf);

        Spawner.MaxEnemies = 0;
        var zombie = spawned.Keys.First();
        var health = zombie.GetComponent<PUNHealth>();
        // A 30-damage hit shows the zombie's bar at 0.7.
        health.TakeDamage(30, zombie.transform.position, Vector3.up, true, 0);
        EngineHost.Frame();
        var bar = zombie.GetComponentsInChildren<Slider>(true).Single();
        Assert.True(bar.gameObject.activeSelf);
        Assert.Equal(0.7f, bar.value, 3);
        // The second kill changes nothing: the death is counted once, and the animator and bar go
        // off.
        Kill(zombie);
        Kill(zombie);
        EngineHost.Frame();
        Assert.False(zombie.GetComponent<Animator>().enabled || bar.gameObject.activeSelf);
        Assert.Equal(1, PlayerData.EnemiesKilled);
        // 5.1 s after death the zombie is hidden, the spawner counts two, and the manager's enemy
        // list drops it.
        EngineHost.Run(5.1f);
        Assert.False(zombie.activeSelf);
        Assert.Equal(2, Spawner.currentEnemies);
        Assert.DoesNotContain(zombie.GetComponent<PUNZombie>(), Gm.Enemies);

        // Reactivated, the zombie comes back at full health and alive, and is listed again.
        zombie.SetActive(true);
        EngineHost.Frame();
        Assert.Equal(100, health.currentHealth);
        Assert.True(zombie.GetComponent<Animator>().enabled && !health.isDead);
        Assert.Contains(zombie.GetComponent<PUNZombie>(), Gm.Enemies);   // listed again, so game over and exit reach it
    }

    [Fact]
    public void G3_ShooterZombieStopsAimsReloadsShootsAndThrowsGrenades()
    {
        Play("Ann");
        // Pool index 3 is the shooter. With ProbabilityToThrowGrenade at int.MaxValue it throws
        // nothing in the first 4 s, but stops 7.5 to 8 m away and shoots the player down to 95.
        var shooter = Zombie(12, 3).GetComponent<PUNZombie>();
        shooter.ProbabilityToThrowGrenade = int.MaxValue;
        EngineHost.Run(4);
        Assert.Equal(PUNZombie.States.Attack, (PUNZombie.States)shooter.fsm.State);
        Assert.InRange(Vector3.Distance(shooter.transform.position, Player.transform.position), 7.5f, 8f);
        Assert.Equal(95, Health.currentHealth);

        var grenade = shooter.Grenades[0];
        // With 1, a throw follows: half a second later the grenade has left its base, and 2 s
        // after that its explosion effect is on.
        shooter.ProbabilityToThrowGrenade = 1;
        EngineHost.Frame();
        Assert.Equal(shooter.GrenadeBase, grenade.transform.parent);
        EngineHost.Run(0.5f);
        Assert.Null(grenade.transform.parent);
        EngineHost.Run(2);
        Assert.True(grenade.ExplosionEffects[0].activeSelf);
    }

    [Fact]
    public void G4_TwelveKillsMakeRoundTwoAndZombieSpeedsRiseToTheirCap()
    {
        Play("Ann");
        // Each zombie is one of four in the pool, taken as i % 4. Every fourth kill waits 5.1 s so
        // the dead ones have been cleared, as G3 shows, before they are reused.
        void Kills(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (i % 4 == 0) EngineHost.Run(5.1f);
                Kill(Zombie(20, i % 4));
            }
            EngineHost.Frame();
        }
        Kills(11);
        Assert.Equal("1", Gm.RoundTxt.text);
        // The twelfth kill starts round 2, resets the round's kills, and raises the zombie speeds
        // to 6 and 7.
        Kills(1);
        Assert.Equal("2", Gm.RoundTxt.text);
        Assert.Equal((6f, 7f, 0), (GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed, PlayerData.EnemiesKilledInActualRound));
        // Fourteen more kills reach round 3, but the speeds stay at 6 and 7, their cap. A zombie
        // sent in afterwards moves between them.
        Kills(14);
        Assert.Equal("3", Gm.RoundTxt.text);
        Assert.Equal((6f, 7f), (GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed));
        EngineHost.Run(5.1f);
        Assert.InRange(Zombie(20).GetComponent<SetDestination>().AgentSpeed, 6, 7);
    }

    [Fact]
    public void ShotKillsAddOneEachToTheSavedKillCountAcrossARound()
    {
        Play("Ann", () => PlayerPrefs.SetInt("ZombiesKilled", 5));
        Spawner.MaxEnemies = 0;
        Equip(1);
        for (int i = 0; i < 12; i++)
        {
            if (i % 4 == 0) EngineHost.Run(5.1f);
            var z = Zombie(6, i % 4).GetComponent<PUNHealth>();
            Input.SetMouseButton(0, true);
            // The rifle's trigger is held until the zombie dies, for at most 200 frames.
            for (int f = 0; f < 200 && !z.isDead; f++) EngineHost.Frame();
            Input.SetMouseButton(0, false);
        }
        // The 5 saved before the level plus 12 kills make 17, and the twelfth kill starts round 2.
        Assert.Equal(("2", 17), (Gm.RoundTxt.text, PlayerPrefs.GetInt("ZombiesKilled")));
    }

    [Fact]
    public void G5_FireAndBitesKillThePlayerIntoARagdollAndRespawnStartsTheCharacterOver()
    {
        Play("Ann");
        Spawner.MaxEnemies = 0;
        // Standing at (-6, 0, 0) for 0.1 s costs 25 health.
        Player.transform.position = new Vector3(-6, 0, 0);
        EngineHost.Run(0.1f);
        Assert.Equal(75, Health.currentHealth);
        Player.transform.position = Vector3.zero;
        PlayerPrefs.SetFloat("AnnPlayerPositionX", 9);
        // The position saved here, with X set to 9, is what respawn must forget.
        Gm.SaveGame();
        // One zombie in front and one behind bite the player to death within 16 s.
        Zombie(3, 0); Zombie(-3, 1);
        EngineHost.Run(16);
        Assert.True(Player.ragdollCopy.activeSelf && !Player.model.activeSelf);
        Assert.False(Player.ragdollCopy.GetComponent<Animator>().enabled);
        Assert.True(Shown("Respawn/Title") && Shown("Game over/Title"));

        Click("Game over/Retry");
        Player.transform.position = new Vector3(4, 0, 4);
        Click("Respawn/Respawn");
        // Respawn deletes the saved position and items and gives back the start items.
        Assert.False(PlayerPrefs.HasKey("AnnPlayerPositionX") || PlayerPrefs.HasKey("AnnPistol"));
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Medkit" }, Gm.LocalPlayerInventory.ItemsInInventory.Select(i => i.Item.name));
        EngineHost.Run(3);
        Assert.True(!Player.ragdollCopy.activeSelf && Player.model.activeSelf && !Health.isDead);
        Assert.Equal(100, Health.currentHealth);
        // The player comes back at the origin, neither where the test moved them nor at the saved
        // X of 9.
        Assert.True(Near(Vector3.zero, Player.transform.position));
        Assert.False(Shown("Respawn/Title"));
    }

    [Fact]
    public void G6_PauseResumeGameOverReplayAndHomeKeepMoneyPositionAndItems()
    {
        Play("Ann");
        Spawner.MaxEnemies = 0;
        Click("Pause");
        EngineHost.Run(0.6f);
        // Pausing stops time and the player's animator. Declining Home and resuming brings time
        // back.
        Assert.Equal(0, Time.timeScale);
        Assert.False(Player.GetComponent<Animator>().enabled);
        Click("Pause/Home");
        EngineHost.Run(0.1f);
        Click("Home confirmation/No");
        Click("Pause/Resume");
        Assert.Equal(1, Time.timeScale);
        // After 30 s of play the position has been saved.
        EngineHost.Run(30);
        Assert.True(PlayerPrefs.HasKey("AnnPlayerPositionX"));

        Equip(0);
        var zombie = Zombie(8);
        for (int i = 0; i < 4; i++) Fire();
        Assert.Equal("40", Text("Score"));
        Health.TakeDamage(100, Vector3.zero, Vector3.zero, false, 0);
        EngineHost.Run(1);
        // Four pistol shots kill the zombie for 40. Game over shows that score, one kill and 40
        // money, pays it onto the 1000, and stops time.
        Assert.Equal(("40", "1", "40"), (Text("Game over/Score"), Text("Game over/Enemies killed"), Text("Game over/Total money")));
        Assert.Equal(1040, PlayerPrefs.GetInt("Money"));
        Assert.Equal(0, Time.timeScale);

        Click("Game over/Retry");
        EngineHost.Run(0.6f);
        // Retry resets the round, score and kills, and clears the zombie and the game-over panel.
        Assert.Equal((1f, "1", 0, 0), (Time.timeScale, Gm.RoundTxt.text, Gm.Score, PlayerData.EnemiesKilled));
        Assert.False(zombie.activeSelf || Shown("Game over/Title"));
        Click("Pause");
        EngineHost.Run(0.6f);
        Click("Pause/Replay");
        EngineHost.Run(0.1f);
        Click("Replay confirmation/Yes");
        EngineHost.Run(1);
        Assert.False(Shown("Pause/Title") || Gm.MusicAudioSource.mute);
        // This 0.3 s forward walk, about 3 m, is the position that going home keeps. The next play
        // starts at (0, 0, 3).
        Hold("Vertical", 1, 0.3f);
        Click("Pause");
        Click("Pause/Replay");
        EngineHost.Run(0.1f);
        Click("Replay confirmation/No");
        Click("Pause/Home");
        EngineHost.Run(0.1f);
        Click("Home confirmation/Yes");
        EngineHost.Run(0.5f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // The menu shows the 1040 that game over paid.
        Assert.Equal("1040", Text("Money"));

        Play("Ann");
        Assert.True(Near(new Vector3(0, 0, 3), Player.transform.position));
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Medkit" }, Gm.LocalPlayerInventory.ItemsInInventory.Select(i => i.Item.name));
    }

    [Fact]
    public void G13_TheLoadingBarFollowsTheLoadAndTwoFailedChecksSendThePlayerToTheMenu()
    {
        Play("Ann");
        Spawner.MaxEnemies = 0;
        Application.internetReachability = NetworkReachability.NotReachable;
        EngineHost.Run(7.2f);
        // A level played offline is not sent home when the internet goes.
        Assert.Equal("City", SceneManager.GetActiveScene().name);   // played offline: no internet needed
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Click("Quick match");
        Tap("Quick match/Play");
        Assert.True(GameData.Networked);
        Application.internetReachability = NetworkReachability.NotReachable;
        // A 2 s loss inside a networked match is recovered, and the match stays.
        EngineHost.Run(2);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.Run(6);
        Assert.Equal("City", SceneManager.GetActiveScene().name);

        Application.internetReachability = NetworkReachability.NotReachable;
        // A longer loss of 7.2 s returns the player to the menu with a message and clears both
        // Networked and Timeout.
        EngineHost.Run(7.2f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Equal("Failed to join to room", Text("MessagePopUp/Message"));
        Assert.False(GameData.Networked || GameData.Timeout);

        Play("Ann");
        Gm.Home();
        EngineHost.Frame();
        EngineHost.Frame();
        // Two frames after Home, the loading text and bar agree at 30 percent.
        Assert.StartsWith("LOADING 30", Gm.LoadingAmountText.text);
        Assert.Equal(0.3f, Gm.LoadingSlider.value, 3);
    }

    [Fact]
    public void Rules_GameOverThenHomePaysTheRunsScoreOnce()
    {
        Play("Ann");
        Equip(0);
        Zombie(8);
        for (int i = 0; i < 4; i++) Fire();
        Health.TakeDamage(100, Vector3.zero, Vector3.zero, false, 0);
        EngineHost.Run(1);
        // Game over has already paid the 40 onto the 1000 in Menu.money.
        Assert.Equal(1040, Menu.money);
        Click("Game over/Home");
        EngineHost.Run(0.5f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // Going home afterwards saves the same 1040 and does not pay the score a second time.
        Assert.Equal(1040, PlayerPrefs.GetInt("Money"));
    }
}
