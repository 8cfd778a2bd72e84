// The menu jobs (M1-M5, M9, M10, C1-C3, C6) and the helpers UIEffects, LoadingText, ValueBar and
// DesactivateWithCondition, run through the menu scene as the start builds it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests : SceneTests
{
    /// <summary>
    /// Menu.current is read again on every access, so after each Open the helpers see the menu of
    /// the scene just loaded, not one left over from an earlier load.
    /// </summary>
    static Menu Menu => Menu.current;
    /// <summary>
    /// The MenuManager is found by type on every access, for the same reason: each Open brings a
    /// new scene with its own manager.
    /// </summary>
    static MenuManager Mm => Object.FindObjectOfType<MenuManager>();
    static T Find<T>(string path) where T : Component => View.Find<T>(path);
    /// <summary>
    /// The helper returns false both when no button sits at the path and when the button's Press
    /// reports failure. It then runs the engine for one second, so popups, panel changes and saves
    /// set off by the press have happened before the next assertion.
    /// </summary>
    static bool Press(string path) { bool done = Find<Button>(path)?.Press() == true; EngineHost.Run(1); return done; }
    /// <summary>
    /// This is the asserting form: a missing or refused button fails the test, with the path as the
    /// message. Press is called directly only where a refusal is the expected result.
    /// </summary>
    static void Click(string path) => Assert.True(Press(path), path);
    /// <summary>
    /// First throws when no item has that name, so a renamed item fails the test here rather than
    /// comparing against null.
    /// </summary>
    static Item ItemOf(string name) => Menu.Items.First(i => i.name == name);
    /// <summary>
    /// A purchase always takes two presses: the item's Buy button opens the confirmation popup, and
    /// Yes commits the purchase.
    /// </summary>
    static void Buy(string name) { Click(name + "/Buy"); Click("ConfirmPurchasePopUp/Yes"); }

    [Fact]
    public void M1_MenuOpensWithDefaultsThenWithSavedState()
    {
        // A first start with empty prefs writes the defaults: 1000 money, with Pistol and
        // Businessman stored as selected.
        Open();
        Assert.Equal("1000", Text("Money"));
        Assert.Equal(1000, PlayerPrefs.GetInt("Money"));
        // The shop's first page and its navigation marker start shown, and the second page and its
        // marker start hidden.
        Assert.True(Find<Transform>("Page1").gameObject.activeSelf && Find<Transform>("NaviOn1").gameObject.activeSelf);
        Assert.False(Find<Transform>("Page2").gameObject.activeSelf || Find<Transform>("NaviOn2").gameObject.activeSelf);
        Assert.False(Menu.JoinRoomBt.activeSelf);
        Assert.Equal("true", PlayerPrefs.GetString("PistolSelected"));
        Assert.Equal("true", PlayerPrefs.GetString("Businessman"));

        // The second half seeds a saved state before reopening: 300 money, Rifle owned and
        // selected, Pistol no longer selected, and music at 0.4. The menu must load every part of
        // it.
        PlayerPrefs.SetInt("Money", 300); PlayerPrefs.SetString("Rifle", "true"); PlayerPrefs.SetString("RifleSelected", "true");
        PlayerPrefs.SetString("PistolSelected", "false"); PlayerPrefs.SetFloat("MusicVolume", 0.4f);
        Open();
        Assert.Equal("300", Text("Money"));
        Assert.Contains(ItemOf("Rifle"), UserData.Items);
        // The selected items come back in this order. Pistol drops out because its Selected key
        // now holds "false".
        Assert.Equal(new[] { "Rifle", "Businessman" }, UserData.SelectedItems.Select(i => i.name));
        // Both the slider and the music source carry the saved 0.4, compared to three decimal
        // places.
        Assert.Equal(0.4f, Menu.MusicVolumeSlider.value, 3);
        Assert.Equal(0.4f, Menu.MusicAudioSource.volume, 3);
    }

    [Fact]
    public void M2_ShopShowsItemsAndWrapsPages()
    {
        Open();
        Click("Shop");
        // The shop replaces the main menu, so its Play button is hidden.
        Assert.True(Shown("ItemShop/Rifle") && !Shown("MainMenu/Play"));
        Assert.Equal("2000", Text("Rifle/Price"));
        // Pistol is owned and selected from the start, so its state label offers UNSELECT and it
        // shows Select instead of Buy. Rifle is not owned and shows only Buy.
        Assert.Equal("UNSELECT", Text("Pistol/State"));
        Assert.True(Shown("Rifle/Buy") && !Shown("Rifle/Select") && Shown("Pistol/Select"));
        // Previous on the first page wraps round to the last page, where Hazard is and Rifle is
        // not.
        Click("Previous");
        Assert.True(Shown("Hazard") && !Shown("Rifle"));
        // Two presses of Next from the last page: the first wraps to page 1, the second reaches
        // page 2 with Ammo, which is why NaviOn2 lights and NaviOn1 goes out.
        Click("Next");
        Click("Next");
        Assert.True(Shown("Ammo") && Find<Transform>("NaviOn2").gameObject.activeSelf && !Find<Transform>("NaviOn1").gameObject.activeSelf);
        Click("Ammo/Buy");
        // The confirmation message puts the item name before a figure wrapped in a white colour
        // tag.
        Assert.Equal("Ammo <color=white>100</color>", Text("ConfirmPurchasePopUp/Message"));
        // No closes the popup without buying anything.
        Click("ConfirmPurchasePopUp/No");
        // Pressing the card itself, not its Buy button, opens the message popup with the item's
        // description.
        Click("Businessman");
        Assert.Contains("Description: <color=white>Talks his way out</color>", Text("MessagePopUp/Message"));
        Click("MessagePopUp/OK");
        Click("Close");
        // Closing the shop brings the main menu back and hides the shop's cards.
        Assert.True(Shown("MainMenu/Play") && !Find<Transform>("Ammo").gameObject.activeSelf);
    }

    [Fact]
    public void M3_BuyWithMoneyAmmoAndNotEnoughMoney()
    {
        Open();
        Click("Shop");
        Click("Rifle/Buy");
        // The confirmation popup carries the item's description and hides the shop while it is
        // open.
        Assert.Contains("Automatic", Text("ConfirmPurchasePopUp/Message"));
        Assert.False(Shown("Rifle"));
        // Rifle costs 2000 against 1000 in hand, so the purchase is refused and the saved money
        // stays at 1000.
        Click("ConfirmPurchasePopUp/Yes");
        Assert.Equal("NOT ENOUGH MONEY", Text("MessagePopUp/Message"));
        Assert.Equal(1000, PlayerPrefs.GetInt("Money"));
        // OK on the refusal leads on to the panel for getting money, not back to the shop.
        Click("MessagePopUp/OK");
        Assert.True(Shown("GetMoneyPanel/WatchVideo") && !Shown("Rifle"));
        Click("GetMoneyPanel/Close");
        // Closing that panel returns to the shop, still without the main menu.
        Assert.True(Shown("Rifle") && !Shown("MainMenu/Play"));

        Buy("Grenade");
        // Money goes from 1000 to 200, so Grenade costs 800. The owned flag is saved as "true",
        // and the card switches from Buy to Select.
        Assert.Equal("200", Text("Money"));
        Assert.Equal(200, PlayerPrefs.GetInt("Money"));
        Assert.Equal("true", PlayerPrefs.GetString("Grenade"));
        Assert.True(Shown("Grenade/Select") && !Shown("Grenade/Buy"));
        // Ammo is on the second page.
        Click("Next");
        Buy("Ammo");
        // Ammo takes the remaining 200 and raises PlayerBulletsAmount to 1100, instead of setting
        // an owned flag. Its key stays unset, so GetString returns an empty string, and Buy stays
        // shown for repeat purchases.
        Assert.Equal(0, PlayerPrefs.GetInt("Money"));
        Assert.Equal(1100, PlayerPrefs.GetInt("PlayerBulletsAmount"));
        Assert.Equal("", PlayerPrefs.GetString("Ammo"));
        Assert.True(Shown("Ammo/Buy"));
        // A reopen reads everything back: 0 money, Grenade owned, and 1100 bullets loaded into
        // PlayerData.
        Open();
        Assert.Equal("0", Text("Money"));
        Assert.Contains(ItemOf("Grenade"), UserData.Items);
        Assert.Equal(1100, PlayerData.PlayerBulletsAmount);
    }

    [Fact]
    public void M4_OneSelectedPerTypeAndNecessaryTypesKeepOne()
    {
        // 5000 covers Rifle at 2000 and Grenade at 800.
        PlayerPrefs.SetInt("Money", 5000);
        Open();
        Click("Shop");
        // Select on the already selected Pistol leaves it selected: a weapon type must keep one
        // selected item.
        Click("Pistol/Select");
        Assert.Equal("UNSELECT", Text("Pistol/State"));
        Assert.Equal("true", PlayerPrefs.GetString("PistolSelected"));
        Buy("Rifle");
        // Selecting Rifle deselects Pistol in both the prefs and the labels, so only one item per
        // type stays selected.
        Click("Rifle/Select");
        Assert.Equal(("false", "true"), (PlayerPrefs.GetString("PistolSelected"), PlayerPrefs.GetString("RifleSelected")));
        Assert.Equal(("SELECT", "UNSELECT"), (Text("Pistol/State"), Text("Rifle/State")));
        Buy("Grenade");
        Click("Grenade/Select");
        Assert.Contains(ItemOf("Grenade"), UserData.SelectedItems);
        // Unlike the pistol, a second press on the grenade does remove it from the selection, so
        // its type may be left with none.
        Click("Grenade/Select");
        Assert.Equal("false", PlayerPrefs.GetString("GrenadeSelected"));
        Assert.DoesNotContain(ItemOf("Grenade"), UserData.SelectedItems);
        Open();
        // After a reopen only Rifle and Businessman are selected. The "false" saved for the
        // grenade keeps it out.
        Assert.Equal(new[] { "Rifle", "Businessman" }, UserData.SelectedItems.Select(i => i.name));
    }

    [Fact]
    public void M5_VolumesFollowTheScrollbarsAndStartLevelSavesThem()
    {
        Open();
        // With no saved volume, the music starts at 1.
        Assert.Equal(1f, GameData.MusicVolume);
        Click("Settings");
        // The scrollbars are set directly. A single frame is enough for GameData and the music
        // source to follow, but nothing is written to the prefs yet.
        Find<Scrollbar>("MusicVolume").value = 0.3f;
        Find<Scrollbar>("SoundVolume").value = 0.6f;
        EngineHost.Frame();
        Assert.Equal((0.3f, 0.6f, 0.3f), (GameData.MusicVolume, GameData.SoundEffectVolume, Menu.MusicAudioSource.volume));
        Assert.False(PlayerPrefs.HasKey("MusicVolume"));
        Click("SettingsPanel/Close");
        // The volumes are saved only when a level actually starts: Play, then Level1, then Yes on
        // its popup.
        Click("Play");
        Click("Level1");
        Assert.Equal("Level 1", Text("StartLevelPopUp/Message"));
        Click("StartLevelPopUp/Yes");
        Assert.Equal((0.3f, 0.6f), (PlayerPrefs.GetFloat("MusicVolume"), PlayerPrefs.GetFloat("SoundEffecsVolume")));
        // Level 1 loads the City scene.
        Assert.Equal("City", SceneManager.GetActiveScene().name);
        Open();
        // A reopen loads both saved volumes back into the sliders.
        Assert.Equal((0.3f, 0.6f), (Menu.MusicVolumeSlider.value, Menu.SoundEffecsVolumeSlider.value));
    }

    [Fact]
    public void M9_AchievementsShowProgressAndPayOnce()
    {
        // The seeded numbers complete two achievements: 120 of 100 kills, and a first start 8 days
        // back against the 7 needed. The grenade one stays at 4 of 10.
        PlayerPrefs.SetInt("ZombiesKilled", 120); PlayerPrefs.SetInt("ZombiesKilledWithGrenade", 4);
        PlayerPrefs.SetString("DateInitialized", DateTime.Now.AddDays(-8).ToString());
        Open();
        Click("GetMoney");
        Assert.Equal(("120 / 100", "4 / 10", "8 / 7"), (Text("Kill100/Progress"), Text("Grenade10/Progress"), Text("Play7Days/Progress")));
        // The progress bar's value is the raw count, 4, not a fraction of the goal.
        Assert.Equal(4, Find<Slider>("Grenade10/ProgressBar").value);
        // Press rather than Click, because claiming an unfinished achievement must be refused.
        Assert.False(Press("Grenade10/Claim"));
        Click("Kill100/Claim");
        Click("Play7Days/Claim");
        // Starting money of 1000 plus both rewards makes 5000, so the two claims together pay
        // 4000.
        Assert.Equal(5000, PlayerPrefs.GetInt("Money"));
        // A claimed achievement hides its Claim button and shows its Claimed marker.
        Assert.True(Shown("Kill100/Claimed") && !Find<Button>("Kill100/Claim").gameObject.activeSelf);
        // After a reopen the claimed markers persist and the money is still 5000, so nothing is
        // paid twice.
        Open();
        Click("GetMoney");
        Assert.True(Shown("Kill100/Claimed") && Shown("Play7Days/Claimed") && !Shown("Grenade10/Claimed"));
        Assert.Equal("5000", Text("Money"));
    }

    [Fact]
    public void M10_MusicPlaysOnAndTapsSound()
    {
        Open();
        var music = Menu.MusicAudioSource;
        Assert.True(music.isPlaying);
        Assert.Contains(music.clip, Menu.Musics);
        // Once the music is stopped, a single frame is enough for the menu to play again a clip
        // from Musics.
        music.Stop();
        EngineHost.Frame();
        Assert.True(music.isPlaying);
        // The separate effects source stays silent until a button is tapped. Press is called
        // directly here, so no second of play passes before the check.
        Assert.False(Menu.AudioSource.isPlaying);
        Find<Button>("Settings").Press();
        Assert.True(Menu.AudioSource.isPlaying);
    }

    [Fact]
    public void C1_CreateCharacterChecksTheName()
    {
        Open();
        Click("Characters");
        Click("MyCharacters");
        Click("LoadCharacter/New");
        // The new-character selection holds three preset cards.
        Assert.Equal(3, Mm._GUICharacterPresetLoader.Canvas.childCount);
        // Hovering a card shows that preset's description in the selection panel.
        Find<GUICharacterPreset>("OldMan").Hover();
        Assert.Equal("Slow but steady", Text("SelectCharacter/Description"));
        // Choosing a preset hides the selection and opens the name form.
        Click("Hazard");
        Assert.True(Shown("NewCharacter/Create") && !Find<Transform>("SelectCharacter").gameObject.activeSelf);
        // Creating with no name is refused with an error.
        Click("NewCharacter/Create");
        Assert.Equal("Insert a name", Text("NewCharacter/Error"));
        // The name is written to the field's child Text, which is the text the form reads.
        Find<Text>("NewCharacter/Name/Text").text = "Bob";
        Click("NewCharacter/Create");
        // A character is saved under the key "Player" plus the preset name, with the character's
        // name as the value. Its badge, named after the character, shows the preset as its type.
        Assert.Equal("Bob", PlayerPrefs.GetString("PlayerHazard"));
        Assert.Equal("Hazard", Text("Bob/Type"));
        Assert.False(Find<Transform>("NewCharacter").gameObject.activeSelf);
        Click("LoadCharacter/New");
        Click("OldMan");
        Find<Text>("NewCharacter/Name/Text").text = "Bob";
        // The same name on a different preset is refused, and nothing is saved for OldMan.
        Click("NewCharacter/Create");
        Assert.Equal("There's already a character with that name", Text("NewCharacter/Error"));
        Assert.False(PlayerPrefs.HasKey("PlayerOldMan"));
        Click("NewCharacter/Back");
        Click("Hazard");                           // a second character on a preset would overwrite Bob
        Find<Text>("NewCharacter/Name/Text").text = "Ann";
        Click("NewCharacter/Create");
        // The one-per-preset check gives its own message, and the name saved for Hazard stays Bob.
        Assert.Equal(("There's already a character of that type", "Bob"), (Text("NewCharacter/Error"), PlayerPrefs.GetString("PlayerHazard")));
    }

    [Fact]
    public void C2_SavedCharactersDeleteAndPlay()
    {
        // Two characters are seeded straight into the prefs, as an earlier session would have left
        // them.
        PlayerPrefs.SetString("PlayerHazard", "Bob"); PlayerPrefs.SetString("PlayerOldMan", "Ann");
        Open();
        Click("Characters");
        Click("MyCharacters");
        Assert.Equal(("Hazard", "OldMan"), (Text("Bob/Type"), Text("Ann/Type")));
        // The first badge sits at y = -85.
        Assert.Equal(-85, ((RectTransform)Find<CharacterBadge>("Bob").transform).anchoredPosition.y);
        // Delete removes both the badge and its pref key.
        Click("Bob/Delete");
        Assert.Null(Find<Transform>("Bob"));
        Assert.False(PlayerPrefs.HasKey("PlayerHazard"));
        // The volume is changed without being saved. Playing a character must save it, just as
        // starting a level does.
        Menu.MusicVolumeSlider.value = 0.5f;
        EngineHost.Frame();
        Click("Ann/Play");
        Assert.Equal("Ann", PlayerData.CharacterData.CharacterName);
        // Play fills PlayerData with the character's name, and with a prefab named after the pref
        // key, then loads City.
        Assert.Equal("PlayerOldMan", PlayerData.CharacterData.CharacterPrefab.name);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal("City", SceneManager.GetActiveScene().name);
        // The deletion persists through a reopen, and Ann is still listed.
        Open();
        Click("Characters");
        Click("MyCharacters");
        Assert.Null(Find<Transform>("Bob"));
        Assert.NotNull(Find<CharacterBadge>("Ann"));
    }

    [Fact]
    public void C2_ADeletedNameIsFreeAgainAndItsNewCharacterListed()
    {
        PlayerPrefs.SetString("PlayerHazard", "Bob");
        Open();
        Click("Characters");
        Click("MyCharacters");
        // The list is left and opened again before the delete, so the delete runs on a list that
        // has been built twice.
        Click("LoadCharacter/Back");
        Click("MyCharacters");
        Click("Bob/Delete");
        Click("LoadCharacter/New");
        Click("OldMan");
        Find<Text>("NewCharacter/Name/Text").text = "Bob";
        // Once Bob is deleted, his name counts as free, and creating Bob on OldMan succeeds.
        Click("NewCharacter/Create");
        // After a successful create, the error label holds "Name" rather than an error message.
        Assert.Equal("Name", Text("NewCharacter/Error"));
        Assert.Equal("Bob", PlayerPrefs.GetString("PlayerOldMan"));
        Assert.Equal("OldMan", Text("Bob/Type"));
    }

    [Fact]
    public void C3_CardsAreLaidOutCentredAndToggle()
    {
        // SpecialForces counts as owned because its Player key holds "true".
        PlayerPrefs.SetString("PlayerSpecialForces", "true");
        Open();
        Click("Characters");
        Click("MyCharacters");
        Click("LoadCharacter/New");
        // Xs reads the x positions of the active cards, in child order, so hidden cards drop out.
        float[] Xs() => Mm._GUICharacterPresetLoader.Canvas.Cast<Transform>().Where(t => t.gameObject.activeSelf)
            .Select(t => ((RectTransform)t).anchoredPosition.x).ToArray();
        // The three default cards sit 105 apart with the middle one at 297.5, on a canvas 600
        // wide.
        Assert.Equal(new[] { 192.5f, 297.5f, 402.5f }, Xs());
        Assert.Equal(600, ((RectTransform)Mm._GUICharacterPresetLoader.Canvas).sizeDelta.x);
        // The Bought filter leaves only the owned SpecialForces, and it takes the middle position,
        // 297.5.
        Click("Bought");
        Assert.Equal(new[] { 297.5f }, Xs());
        Assert.True(Shown("SpecialForces") && !Shown("Hazard"));
        Click("Default");
        // Default shows the three preset cards again.
        Assert.Equal(3, Xs().Length);
        Click("SelectCharacter/Back");
        Click("Store");
        var cards = Mm._Shop.Canvas.GetComponentsInChildren<GUIItemPreset>();
        // The store lists the buyable presets in this order. Each card has Purchased and
        // NotPurchased objects that are toggled against each other.
        Assert.Equal(new[] { "SpecialForces", "GasMask", "Coins" }, cards.Select(c => c.Name.text));
        Assert.True(cards[0].Purchased.activeSelf && !cards[0].NotPurchased.activeSelf);
        Assert.True(!cards[1].Purchased.activeSelf && cards[1].NotPurchased.activeSelf);
        cards[1].Hover();
        Assert.Equal("Breathes anything", Text("Shop/Description"));
        PlayerPrefs.SetString("PlayerGasMask", "true");
        // UpdateStatus reads the prefs again, so writing PlayerGasMask and calling it turns the
        // card to purchased without rebuilding the list.
        cards[1].UpdateStatus();
        Assert.True(cards[1].Purchased.activeSelf);
    }

    [Fact]
    public void C6_PanelsCloseAfterTheirAnimation()
    {
        Open();
        var mm = Mm;
        GameObject P(string n) => mm.Panels.First(p => p.name == n);
        mm.OpenPanelByName("Welcome");
        EngineHost.Run(1);
        // The NoCloseOthers variant leaves Welcome open beside Shop.
        mm.OpenPanelByNameNoCloseOthers("Shop");
        Assert.True(P("Welcome").activeSelf && P("Shop").activeSelf);
        // OpenPanelByName closes the other panels, but only after their animation. Half a second
        // later Welcome is still active with its Animator's Open flag cleared, and by 0.8 s it and
        // Shop are inactive while Network stays open.
        mm.OpenPanelByName("Network");
        EngineHost.Run(0.5f);
        Assert.True(P("Welcome").activeSelf && P("Network").activeSelf);
        Assert.False(P("Welcome").GetComponent<Animator>().GetBool("Open"));
        EngineHost.Run(0.3f);
        Assert.True(!P("Welcome").activeSelf && !P("Shop").activeSelf && P("Network").activeSelf);
        mm.ClosePanelByName("Network");
        // A panel closed on its own follows the same delay and is inactive 0.8 s later.
        EngineHost.Run(0.8f);
        Assert.False(P("Network").activeSelf);
    }

    [Fact]
    public void K6_UIEffectsFadeAndLoadingTextCycles()
    {
        Open();
        var shop = Menu.ItemShop; var group = shop.GetComponent<CanvasGroup>();
        // During the fade in, alpha is between 0.3 and 0.5 at 0.2 s. Raycasts are blocked only
        // once the group is fully visible, by 0.6 s.
        shop.DoFadeIn();
        EngineHost.Run(0.2f);
        Assert.InRange(group.alpha, 0.3f, 0.5f);
        Assert.False(group.blocksRaycasts);
        EngineHost.Run(0.4f);
        Assert.Equal(1, group.alpha);
        Assert.True(group.blocksRaycasts);
        shop.DoFadeOut();
        // After a fade out the group no longer blocks raycasts.
        EngineHost.Run(0.6f);
        Assert.False(group.blocksRaycasts);

    }

    [Fact]
    public void K6_LoadingTextDotsAndBlinks()
    {
        // This test starts from an empty engine with three bare objects, not from the menu scene.
        EngineHost.Reset();
        Text dots = null, blink = null, both = null;
        EngineHost.Build(() =>
        {
            // Dots has a default LoadingText: progressive dots and no fade.
            dots = new GameObject("Dots").AddComponent<Text>();
            dots.gameObject.AddComponent<LoadingText>();
            blink = new GameObject("Blink").AddComponent<Text>();
            // Blink starts at alpha 0 with dots off and fading on. The fade needs the CanvasGroup
            // and UIEffects on the same object.
            blink.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            blink.gameObject.AddComponent<UIEffects>();
            var lt = blink.gameObject.AddComponent<LoadingText>();
            lt.ProgressiveDots = false; lt.FadeInFadeOut = true;
            both = new GameObject("Both").AddComponent<Text>();
            both.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            both.gameObject.AddComponent<UIEffects>();
            // Both keeps the default dots and turns the fade on as well.
            both.gameObject.AddComponent<LoadingText>().FadeInFadeOut = true;
        });
        var alpha = blink.GetComponent<CanvasGroup>();
        // The trace: "." at 0.2 s, ".." at 0.7 s, "..." at 1.2 s, and back to "." at 1.7 s, so a
        // dot is added every half second and the text wraps after three. Blink's alpha stays 0
        // until it starts rising near 1.2 s, is at 1 by 1.7 s, and is falling again at 2.3 s.
        EngineHost.Run(0.2f);
        Assert.Equal(("Loading .", 0f), (dots.text, alpha.alpha));
        EngineHost.Run(0.5f);
        Assert.Equal(("Loading ..", 0f), (dots.text, alpha.alpha));
        EngineHost.Run(0.5f);
        Assert.Equal("Loading ...", dots.text);
        Assert.InRange(alpha.alpha, 0.2f, 0.6f);
        EngineHost.Run(0.5f);
        Assert.Equal(("Loading .", 1f), (dots.text, alpha.alpha));
        EngineHost.Run(0.6f);
        Assert.InRange(alpha.alpha, 0.2f, 0.6f);
        // With dots off, Blink's text is never written.
        Assert.Equal("", blink.text);
        Assert.Equal((dots.text, alpha.alpha), (both.text, both.GetComponent<CanvasGroup>().alpha));   // both modes on: dots and fades as each alone
    }

    [Fact]
    public void K6_ValueBarAndDesactivateWithCondition()
    {
        EngineHost.Reset();
        ValueBar bar = null; DesactivateWithCondition timed = null, particles = null;
        EngineHost.Build(() =>
        {
            bar = new GameObject("Health").AddComponent<ValueBar>();
            bar.Bar = (RectTransform)new GameObject("Bar", typeof(RectTransform)).transform;
            bar.BarBG = (RectTransform)new GameObject("BG", typeof(RectTransform)).transform;
            // The bar and its background both start 200 by 20.
            bar.BarBG.sizeDelta = new Vector2(200, 20); bar.Bar.sizeDelta = new Vector2(200, 20);
            bar.ValueText = new GameObject("Value").AddComponent<Text>();
            bar.Value = 30;
            timed = new GameObject("Flash").AddComponent<DesactivateWithCondition>();
            timed.AfterTime = true; timed.TimeToDesactivate = 1;
            var ps = new GameObject("Blood").AddComponent<ParticleSystem>();
            ps.loop = false; ps.duration = 0.5f;
            particles = ps.gameObject.AddComponent<DesactivateWithCondition>();
            particles.OnParticleStop = true;
        });
        EngineHost.Frame();
        // One frame resizes the bar to 60 wide, 30% of the 200-wide background, keeps its height
        // at 20, and writes the value as text.
        Assert.Equal((60f, 20f), (bar.Bar.sizeDelta.x, bar.Bar.sizeDelta.y));
        Assert.Equal("30", bar.ValueText.text);
        // Once CustomText is set, it replaces the number.
        bar.CustomText = "DEAD";
        // At 0.6 s the non-looping 0.5 s particle system has stopped and its object is
        // deactivated, while the one-second timer is still running.
        EngineHost.Run(0.6f);
        Assert.Equal("DEAD", bar.ValueText.text);
        Assert.True(timed.gameObject.activeSelf);
        Assert.False(particles.gameObject.activeSelf);
        // At 1.1 s the timed object is off.
        EngineHost.Run(0.5f);
        Assert.False(timed.gameObject.activeSelf);
        // Enabling the object again restarts its timer, so half a second later it is still active.
        timed.gameObject.SetActive(true);
        EngineHost.Run(0.5f);
        Assert.True(timed.gameObject.activeSelf);
    }
}
