// The ads, in-app store, cars and mobile input jobs (M8, C4, G11, the ads parts of G5, G10 and G12,
// the mobile branches of G2 and G9), run through the scenes as the start builds them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

public class ServicesTests : SceneTests
{
    /// <summary>
    /// Fails the test with the path as message if no button is found there or it does not press,
    /// then runs the engine one second so the click's effects settle before the next step.
    /// </summary>
    static void Click(string path) { Assert.True(View.Find<Button>(path)?.Press() == true, path); EngineHost.Run(1); }
    /// <summary>
    /// True when any captured log line contains the text, so callers can match a prefix of a longer
    /// message.
    /// </summary>
    static bool Logged(string text) => Debug.Logged.Any(l => l.Contains(text));

    [Fact]
    public void M8_AFinishedAdPaysAndSaves()
    {
        // The money starts at 1000, as the next test's unchanged balance shows, so a finished ad
        // adds 5000 to reach 6000.
        Open();
        Click("GetMoney");
        Assert.True(Shown("GetMoneyPanel/WatchVideo") && !Shown("MainMenu/Play"));
        Click("WatchVideo");
        // The ad reward is written to PlayerPrefs at once, not only shown in the menu text.
        Assert.Equal(6000, PlayerPrefs.GetInt("Money"));
        Assert.Equal("6000", Text("Money"));
        Click("GetMoneyPanel/Close");
        Assert.True(Shown("MainMenu/Play") && !Shown("GetMoneyPanel/WatchVideo"));
    }

    [Fact]
    public void M8_SkippedOrFailedAdsPayNothing()
    {
        Open();
        Click("GetMoney");
        // NextResult is set before each press so that exactly that click's ad ends skipped or
        // failed.
        Advertisement.NextResult = ShowResult.Skipped;
        Click("WatchVideo");
        Advertisement.NextResult = ShowResult.Failed;
        Click("WatchVideo");
        Assert.Equal(1000, PlayerPrefs.GetInt("Money"));
        Assert.Equal("1000", Text("Money"));
        Assert.True(Logged("skipped") && Logged("The ad failed"));
    }

    /// <summary>
    /// Finds the store card by name, whose ItemPrefab carries the store product id used with
    /// PayNext.
    /// </summary>
    static GUIItemPreset Card(string name) => View.Find<GUIItemPreset>(name);

    void OpenStore()
    {
        Open();
        Click("Characters");
        Click("Store");
    }

    [Fact]
    public void C4_AnUnpaidPurchaseFailsAPaidOneIsOwned()
    {
        OpenStore();
        // The store must report its initialization before any purchase is tried.
        Assert.True(Logged("OnInitialized: PASS"));
        // No payment was queued yet, so this first purchase is declined and the ownership key
        // stays absent.
        Click("SpecialForces/Buy");
        Assert.True(Logged("PurchaseFailureReason: PaymentDeclined"));
        Assert.False(PlayerPrefs.HasKey("PlayerSpecialForces"));
        // PayNext queues the next purchase of this product id as paid.
        StoreStandIn.PayNext(Card("SpecialForces").ItemPrefab.IAPID);
        Click("SpecialForces/Buy");
        Assert.Equal("true", PlayerPrefs.GetString("PlayerSpecialForces"));
        Click("Restore");
        // Restore is refused while the platform is still the desktop player.
        Assert.True(Logged("RestorePurchases FAIL. Not supported on this platform. Current = WindowsPlayer"));
    }

    [Fact]
    public void C4_TheStoreOutlivesTheMenuAndAppleRestoresOwnedCharacters()
    {
        OpenStore();
        // The id is read before the menu is reloaded and used after it, so this only passes if the
        // product keeps the same id in the reloaded store.
        string id = Card("GasMask").ItemPrefab.IAPID;
        SceneManager.LoadScene("Menu");
        EngineHost.Run(1);
        Click("Characters");
        Click("Store");
        StoreStandIn.PayNext(id);
        // Two paid purchases are queued before either click, each for its own product id.
        StoreStandIn.PayNext(Card("Coins").ItemPrefab.IAPID);
        Click("GasMask/Buy");
        Click("Coins/Buy");
        Assert.True(Logged("ProcessPurchase: PASS. Product: '" + id));
        Assert.Equal("true", PlayerPrefs.GetString("PlayerGasMask"));
        // The coin product saves no "Coins" key.
        Assert.False(PlayerPrefs.HasKey("Coins"));
        // Wiping prefs and switching to iPhone means only the restore can bring the GasMask key
        // back.
        PlayerPrefs.DeleteAll();
        Application.platform = RuntimePlatform.IPhonePlayer;
        Click("Restore");
        Assert.True(Logged("RestorePurchases continuing: True"));
        Assert.Equal("true", PlayerPrefs.GetString("PlayerGasMask"));
        // SpecialForces was never bought here, so restore must not grant it.
        Assert.False(PlayerPrefs.HasKey("PlayerSpecialForces"));
    }

    [Fact]
    public void C4_ACharacterBoughtAfterTheListWasOpenedCanBeChosen()
    {
        Open();
        Click("Characters");
        Click("MyCharacters");
        // The character list is opened and left before the purchase, so the later list must pick
        // up the new purchase.
        Click("LoadCharacter/Back");
        Click("Store");
        StoreStandIn.PayNext(Card("SpecialForces").ItemPrefab.IAPID);
        Click("SpecialForces/Buy");
        Click("Shop/Back");
        Click("MyCharacters");
        Click("LoadCharacter/New");
        Click("Bought");
        Assert.True(Shown("SelectCharacter/SpecialForces"));
    }

    [Fact]
    public void C4_ACharacterMadeOnABoughtOneIsKeptApartFromThePurchase()
    {
        // A saved Hazard character named Bob exists before the store opens.
        PlayerPrefs.SetString("PlayerHazard", "Bob");
        OpenStore();
        StoreStandIn.PayNext(Card("GasMask").ItemPrefab.IAPID);
        Click("GasMask/Buy");
        Click("Shop/Back");
        Click("MyCharacters");
        Click("LoadCharacter/New");
        Click("Bought");
        Click("SelectCharacter/GasMask");
        View.Find<Text>("NewCharacter/Name/Text").text = "Zed";
        Click("NewCharacter/Create");
        // Reopening the menu reloads the characters from prefs.
        Open();
        Click("Characters");
        Click("MyCharacters");
        // Each saved character keeps its own type, so Zed built on the bought GasMask does not
        // overwrite Bob's.
        Assert.Equal(("GasMask", "Hazard"), (Text("Zed/Type"), Text("Bob/Type")));
        Click("Zed/Delete");
        Click("LoadCharacter/Back");
        Click("Store");
        // Deleting the made character must leave the purchase marked as owned on its store card.
        Assert.True(Card("GasMask").Purchased.activeSelf);
    }

    // ---- the level ----

    /// <summary>Into the level as PlayCharacter takes a character there (online: into a room of its own); the spawner stopped, zombies come by hand.</summary>
    void PlayLevel(Action before = null, bool online = false)
    {
        Session.Start(prefs);
        // The callback runs after the session starts but before the online connect and scene load,
        // so prefs it sets are in place when the level reads them.
        before?.Invoke();
        if (online)
        {
            GameData.Networked = true;
            PhotonNetwork.player.NickName = "Ann";
            PhotonNetwork.ConnectUsingSettings("v1.0");
            // The short runs let the connect and then the room creation complete before the next
            // call.
            EngineHost.Run(0.2f);
            PhotonNetwork.CreateRoom("Room");
            EngineHost.Run(0.2f);
        }
        (GameData.EnemiesSpawnedInThisRound, GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed) = (0, 5, 6);
        PlayerData.Score = PlayerData.EnemiesKilled = PlayerData.EnemiesKilledInActualRound = PlayerData.EnemiesKilledWithGrenade = 0;
        // A fixed seed keeps the random choices in the level the same on every run.
        UnityEngine.Random.InitState(7);
        PlayerData.CharacterData = new CharacterCreated { CharacterName = "Ann", CharacterPrefab = LevelScene.Characters[0] };
        SceneManager.LoadScene("City");
        // One frame lets the scene's objects start so PUNEnemySpawner.current exists before the
        // spawner is turned off.
        EngineHost.Frame();
        PUNEnemySpawner.current.enabled = false;
        EngineHost.Run(0.1f);
    }
    static GameManager Gm => GameManager.current;
    static PUNPlayer Player => Gm.Player;
    /// <summary>
    /// The axis is reset to zero after the run, so movement stops once the hold ends.
    /// </summary>
    static void Hold(string axis, float value, float seconds) { Input.SetAxis(axis, value); EngineHost.Run(seconds); Input.SetAxis(axis, 0); }
    /// <summary>
    /// One frame after the change lets scripts read the button press or release.
    /// </summary>
    static void Touch(string button, bool held) { CrossPlatformInputManager.SetButton(button, held); EngineHost.Frame(); }
    /// <summary>
    /// Picks the inventory slot's icon first, then its use button, to equip that item.
    /// </summary>
    static void Equip(int slot) { Click("Slot " + slot + "/Icon"); Click("Slot " + slot + "/Button (use)"); }
    static Item ItemOf(string name) => Gm.Items.First(i => i.name == name);
    /// <summary>
    /// Horizontal distance with the height difference dropped.
    /// </summary>
    static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }

    [Fact]
    public void G11_EnterDriveIntoAZombieExitAndTheFarCarHides()
    {
        PlayLevel();
        var car = Object.FindObjectOfType<RCC_EnterExitCar>();
        Assert.False(Shown("Enter car"));
        // One second of walking forward is what puts the player near enough for the enter button
        // to show.
        Hold("Vertical", 1, 1);
        EngineHost.Frame();
        Assert.True(Shown("Enter car"));
        Click("Enter car");
        Assert.True(car.isPlayerIn && !Player.gameObject.activeSelf);
        Assert.True(Shown("Exit car") && !Shown("Enter car"));
        var zombie = PUNEnemySpawner.current.Enemies[0];
        // The zombie is placed 18 units ahead of the car, slightly to the side, so driving
        // straight for two seconds runs into it.
        zombie.transform.position = car.transform.position + new Vector3(0.8f, 0, 18);
        zombie.SetActive(true);
        Input.SetAxis("Vertical", 1);
        EngineHost.Run(2);
        Input.SetAxis("Vertical", 0);
        Assert.True(zombie.GetComponent<PUNHealth>().isDead);
        // The hit zombie is left dead with its Animator turned off.
        Assert.False(zombie.GetComponent<Animator>().enabled);
        EngineHost.Run(3);
        Click("Exit car");
        Assert.True(Player.gameObject.activeSelf && !car.isPlayerIn && Gm.PlayerCar == null);
        // Leaving the car puts the player between 2 and 3 units from it on the ground plane.
        Assert.InRange(Flat(Player.transform.position, car.transform.position), 2, 3);
        // Facing the player the other way makes the forward walk lead away from the car.
        Player.transform.rotation = Quaternion.Euler(0, 180, 0);
        Hold("Vertical", 1, 10);
        // Ten seconds of walking away takes the player far enough for the car to be hidden, and
        // three seconds back brings it into range again.
        Assert.False(car.gameObject.activeSelf);
        Hold("Vertical", -1, 3);
        Assert.True(car.gameObject.activeSelf);
    }

    [Fact]
    public void G11_ASlowCarSparesZombiesAndATippedCarEjectsItsDriverForGood()
    {
        PlayLevel();
        var car = Object.FindObjectOfType<RCC_EnterExitCar>();
        Hold("Vertical", 1, 1);
        Click("Enter car");
        var zombie = PUNEnemySpawner.current.Enemies[0];
        zombie.transform.position = car.transform.position + new Vector3(0, 0, 6);
        zombie.SetActive(true);
        // At 0.15 throttle for two seconds the car reaches the zombie six units ahead too slowly
        // to kill it.
        Hold("Vertical", 0.15f, 2);
        Assert.False(zombie.GetComponent<PUNHealth>().isDead);
        // The car is laid on its side, 90 degrees about z.
        car.transform.rotation = Quaternion.Euler(0, 0, 90);
        EngineHost.Run(2.5f);
        // After 2.5 seconds tipped the driver is still inside; by 3.5 seconds the car has ejected
        // him, so the ejection comes between those two times.
        Assert.True(car.isPlayerIn);
        EngineHost.Run(1);
        Assert.True(Player.gameObject.activeSelf && !car.isPlayerIn);
        Assert.Null(Gm.PlayerCar);
        Assert.True(Shown("Enter car") && !Shown("Exit car"));
    }

    [Fact]
    public void G2_OnAPhoneTheStickMovesAndTheShootButtonFires()
    {
        // Sets the bullet count in prefs before the level loads.
        PlayLevel(() => PlayerPrefs.SetInt("PlayerBulletsAmount", 24));
        Application.platform = RuntimePlatform.Android;
        Hold("Vertical", 1, 0.3f);
        // On Android the keyboard axis is ignored, so the player has not moved along z.
        Assert.Equal(0, Player.transform.position.z, 2);
        // The cross-platform stick's axis, unlike the plain input axis, moves the player about
        // five units in half a second.
        CrossPlatformInputManager.SetAxis("Vertical", 1);
        EngineHost.Run(0.5f);
        CrossPlatformInputManager.SetAxis("Vertical", 0);
        Assert.True(Player.GetComponent<Animator>().GetBool("Run"));
        Assert.Equal(5, Player.transform.position.z, 1);
        Equip(0);
        Touch("Shoot", true);
        EngineHost.Run(0.5f);
        Touch("Shoot", false);
        // Half a second of holding Shoot with the first weapon leaves 11 of 12 rounds, and the
        // same hold with the second leaves 6.
        Assert.Equal("11 / 12", Gm.AmmoTxt.text);
        Equip(1);
        Touch("Shoot", true);
        EngineHost.Run(0.5f);
        Touch("Shoot", false);
        Assert.Equal("6 / 12", Gm.AmmoTxt.text);
    }

    [Fact]
    public void G9_OnAPhoneTheGrenadeButtonThrows()
    {
        PlayLevel();
        Application.platform = RuntimePlatform.IPhonePlayer;
        Equip(2);
        var zombie = PUNEnemySpawner.current.Enemies[0];
        zombie.transform.position = Player.transform.position + new Vector3(0, 0, 8);
        zombie.SetActive(true);
        // Holding the right mouse button for a second readies one grenade.
        Input.SetMouseButton(1, true);
        EngineHost.Run(1);
        Input.SetMouseButton(1, false);
        Assert.Single(Player.PlayerGrenades);
        // The touch Grenade button then throws the readied grenade, even though it was readied
        // with the mouse.
        Touch("Grenade", true);
        Touch("Grenade", false);
        EngineHost.Run(3);
        Assert.Empty(Player.PlayerGrenades);
        Assert.DoesNotContain(Gm.LocalPlayerInventory.ItemsInInventory, i => i.Item.name == "Grenade");
        // The zombie eight units in front takes damage from the blast.
        Assert.True(zombie.GetComponent<PUNHealth>().currentHealth < 100);
    }

    [Fact]
    public void G5_WatchingAnAdRespawnsWithTheItemsKept()
    {
        PlayLevel();
        Player.GetComponent<PUNHealth>().TakeDamage(30, Vector3.zero, Vector3.zero, true, 0);
        Equip(3);
        // The damaged state with the item equipped is saved before the fatal hit.
        Gm.SaveGame();
        Player.GetComponent<PUNHealth>().TakeDamage(1000, Vector3.zero, Vector3.zero, true, 0);
        EngineHost.Run(1);
        Assert.True(Shown("Respawn/Watch ads to respawn with items"));
        // Retry is pressed before the ad button, and the ad respawn must still work after it.
        Click("Game over/Retry");
        Click("Respawn/Watch ads to respawn with items");
        EngineHost.Run(3);
        Assert.False(Player.GetComponent<PUNHealth>().isDead);
        // Empty slots are filtered out, and the three items held before death remain.
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade" }, Gm.LocalPlayerInventory.ItemsInInventory.Where(i => i.Item).Select(i => i.Item.name));
        // The saved item key is prefixed with the character name, Ann.
        Assert.True(PlayerPrefs.HasKey("AnnPistol"));
        Assert.False(Shown("Respawn/Title"));
    }

    [Fact]
    public void G12_AnAdRespawnsASpectatorAtOnce()
    {
        PlayLevel(null, true);
        // A second player, Bob, joins the room and is spawned five units to the side.
        PhotonServer.Instantiate(PhotonServer.Join("Room", "Bob"), "PlayerBusinessman", new Vector3(5, 0, 0), Quaternion.identity);
        EngineHost.Run(1.5f);
        var health = Player.GetComponent<PUNHealth>();
        health.TakeDamage(1000, Vector3.zero, Vector3.zero, true, 0);
        EngineHost.Run(1);
        // After dying online the local player spectates Bob.
        Assert.Equal("Bob", Text("Spected player"));
        Assert.True(Shown("Watch video to spawn"));
        // A skipped ad must leave the player dead; only the second, finished ad revives.
        Advertisement.NextResult = ShowResult.Skipped;
        Click("Watch video to spawn");
        Assert.True(health.isDead);
        Click("Watch video to spawn");
        Assert.False(health.isDead);
        Assert.False(Shown("Watch video to spawn"));
    }

    [Fact]
    public void G5_OnlineTheAdsRespawnReachesTheOtherPlayers()
    {
        // This test is online, with the player alone in its own room.
        PlayLevel(null, true);
        var health = Player.GetComponent<PUNHealth>();
        health.TakeDamage(1000, Vector3.zero, Vector3.zero, true, 0);
        EngineHost.Run(1);
        Click("Respawn/Watch ads to respawn with items");
        EngineHost.Run(3);
        Assert.False(health.isDead);
        Assert.Contains(PhotonServer.Sent, r => r.view == health.photonView && r.method == "Respawn" && r.target == PhotonTargets.AllBuffered);   // kept for players who join later, after the buffered damage
    }

    [Fact]
    public void G10_AnAdGivesTheMissingNeedsAndTheCraftThenGoesThrough()
    {
        PlayLevel();
        // The craft needs 2 Ammo and 1 Pistol and yields a Grenade after one second.
        var crafter = new ItemCrafter { ItemResult = ItemOf("Grenade"), CraftTime = 1,
            ItemNeeds = new[] { new ItemNeed { ItemNeeded = ItemOf("Ammo"), Amount = 2 }, new ItemNeed { ItemNeeded = ItemOf("Pistol"), Amount = 1 } } };
        var list = new GameObject("Crafts").AddComponent<GUICraftListLoader>();
        // Starting the craft without the needed Ammo shows the panel offering an ad for the
        // missing items.
        list.SelectCraft(0, crafter);
        EngineHost.Run(1);
        Assert.True(Shown("GetRemainingItems/Watch ads to get remaining items"));
        Advertisement.NextResult = ShowResult.Skipped;
        Click("Watch ads to get remaining items");
        // A skipped ad adds nothing, so the four starting items remain.
        Assert.Equal(4, Gm.LocalPlayerInventory.ItemsInInventory.Count);
        list.SelectCraft(0, crafter);
        EngineHost.Run(1);
        Click("Watch ads to get remaining items");
        // A finished ad adds only what is missing, here two Ammo, and closes the panel.
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Medkit", "Ammo", "Ammo" }, Gm.LocalPlayerInventory.ItemsInInventory.Select(i => i.Item.name));
        Assert.False(Gm.Panels.First(p => p.name == "GetRemainingItems").activeSelf);
        list.SelectCraft(0, crafter);
        EngineHost.Run(1.5f);
        // The craft consumes the Pistol and both Ammo and adds a Grenade; empty slots left by the
        // removed items are filtered out.
        Assert.Equal(new[] { "Rifle", "Grenade", "Medkit", "Grenade" }, Gm.LocalPlayerInventory.ItemsInInventory.Where(i => i.Item).Select(i => i.Item.name));
    }
}
