// The menu scene as the editor would have built it: Menu and MenuManager with their panels, shop pages
// and items, level buttons, achievements, music and tap sounds, character presets and badges, store
// cards, lobby rows and popups, wired as the scripts expect. Art is blank placeholders. Buttons call
// their handlers as the scene's bindings would.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the menu scene in code. Menu and MenuManager each get their panels, buttons, texts and
/// data, and every button's listeners are bound to the handlers the scene uses. Helpers create UI
/// objects with RectTransforms, faded panels, fields with a Text child, sliders, and audio clips
/// whose length in seconds equals the requested value. Character prefabs are looked up in Resources
/// first, so when LevelScene's prefabs were made beforehand, the menu and the level share the same
/// character objects. Local functions build the repeated rows (shop items, level buttons,
/// achievements, MenuManager panels), and these all point at the shared popups.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// The online maps, in order; Build also hands this array to Menu.Maps.
    /// </summary>
    public static readonly string[] Maps = { "City", "Road" };

    static GameObject Go(string name, Transform parent, bool active = true)
    {
        // Every menu object carries a RectTransform from creation. The parent may be null for root
        // objects and prefabs.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }
    static Text Label(Transform p, string name, string text = "") { var t = Go(name, p).AddComponent<Text>(); t.text = text; return t; }
    /// <summary>
    /// Listeners are added in the order given, so a button with several actions runs them left to
    /// right.
    /// </summary>
    static Button Btn(Transform p, string name, params UnityAction[] calls)
    {
        var b = Go(name, p).AddComponent<Button>();
        foreach (var c in calls) b.onClick.AddListener(c);
        return b;
    }
    // a panel that UIEffects fades: shown at start or faded out (alpha 0, clicks pass through)
    static UIEffects Fader(Transform p, string name, bool shown = false)
    {
        var go = Go(name, p);
        var g = go.AddComponent<CanvasGroup>();
        g.alpha = shown ? 1 : 0; g.blocksRaycasts = shown;
        return go.AddComponent<UIEffects>();
    }
    // an input field with the Text child that shows (and the scripts read) what is typed
    static Text Field(Transform p, string name) => Label(Go(name, p).AddComponent<InputField>().transform, "Text");
    /// <summary>
    /// Only the maximum is set; the value stays at its default.
    /// </summary>
    static Slider Bar(Transform p, string name, float max) { var s = Go(name, p).AddComponent<Slider>(); s.maxValue = max; return s; }
    static RectTransform Rect(Transform p, string name, float w, float h)
    {
        var rt = (RectTransform)Go(name, p).transform;
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }
    /// <summary>
    /// A one-channel clip at 1000 samples per second, so seconds × 1000 samples last that many
    /// seconds; for example, 0.3 gives 300 samples. The int cast drops any fraction of a
    /// millisecond.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    /// <summary>
    /// A root UI object of the given size, turned into an asset; it is used for the four templates
    /// at the end of Build.
    /// </summary>
    static GameObject Prefab(string name, float w, float h)
    {
        var rt = Rect(null, name, w, h);
        EngineHost.MakeAsset(rt.gameObject);
        return rt.gameObject;
    }

    /// <summary>A character prefab ("Player" + name): the level's own (Resources) when given, else a bare one.</summary>
    static Item Character(string name, Item.CharacterTypes type, string description, float speed)
    {
        // Resources.Load gives null when nothing is registered under the name, and then ?? makes a
        // bare asset instead. A prefab that is found is reused, and its Item has its menu fields
        // overwritten.
        var go = Resources.Load<GameObject>("Player" + name) ?? EngineHost.MakeAsset(new GameObject("Player" + name));
        var item = go.GetComponent<Item>() ?? go.AddComponent<Item>();
        item.Type = Item.Types.Character; item.CharacterType = type; item.ItemName = name;
        // ItemName is the bare name without "Player", and the icon is replaced with a new blank
        // Texture.
        item.CharacterDescription = description; item.Speed = speed; item.CharacterIcon = new Texture();
        return item;
    }

    public static void Build()
    {
        var menu = new GameObject("Menu").AddComponent<Menu>();
        var mm = new GameObject("MenuManager").AddComponent<MenuManager>();
        // Purchaser is created only here; the store's Restore button looks it up when clicked.
        new GameObject("Purchaser").AddComponent<Purchaser>();
        menu.MusicAudioSource = new GameObject("Music").AddComponent<AudioSource>();
        menu.AudioSource = new GameObject("Sounds").AddComponent<AudioSource>();
        menu.Musics = new[] { Clip("Track1", 60), Clip("Track2", 90) };
        menu.TapSounds = new[] { Clip("Tap1", 0.1f), Clip("Tap2", 0.1f) };
        menu.FadeInAudio = Clip("FadeIn", 0.3f); menu.FadeOutAudio = Clip("FadeOut", 0.3f);

        var canvas = Go("Canvas", null).transform;
        menu.MenuCanvas = canvas.gameObject.AddComponent<Canvas>();
        menu.MenuCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        menu.MoneyTxt = Label(canvas, "Money");
        // The username label starts hidden.
        menu.Username = Label(canvas, "Username"); menu.Username.gameObject.SetActive(false);
        menu.Maps = Maps;

        // main menu
        var main = menu.MainMenu = Fader(canvas, "MainMenu", true);
        Btn(main.transform, "Play", () => menu.Play(false));
        Btn(main.transform, "Online", () => menu.Play(true));
        Btn(main.transform, "Shop", menu.OpenItemShop);
        Btn(main.transform, "Settings", menu.OpenSettingsPanel);
        Btn(main.transform, "GetMoney", menu.OpenGetMoneyPanel);
        // Fades the main menu out and opens MenuManager's Welcome panel; Welcome's Back button
        // reverses both steps.
        Btn(main.transform, "Characters", main.DoFadeOut, () => mm.OpenPanelByName("Welcome"));

        // popups shared by the shop and the levels
        menu.MessagePopUp = Fader(canvas, "MessagePopUp");
        menu.MessageTxt = Label(menu.MessagePopUp.transform, "Message");
        // OK, Yes and No get no listeners here; only the button references are handed to Menu.
        menu.MessagePopUpOkBt = Btn(menu.MessagePopUp.transform, "OK");
        menu.ConfirmPurchasePopUp = Fader(canvas, "ConfirmPurchasePopUp");
        menu.PurchasePopUpMessageTxt = Label(menu.ConfirmPurchasePopUp.transform, "Message");
        menu.ConfirmPopUpYesBt = Btn(menu.ConfirmPurchasePopUp.transform, "Yes");
        menu.ConfirmPopUpNoBt = Btn(menu.ConfirmPurchasePopUp.transform, "No");

        // item shop: two pages with their markers
        var shop = menu.ItemShop = Fader(canvas, "ItemShop");
        // The pages and both marker arrays are parallel, so index 0 belongs to page 1.
        var pages = menu.ItemShopPages = new[] { Go("Page1", shop.transform), Go("Page2", shop.transform) };
        menu.NavisOnItemShop = new[] { Go("NaviOn1", shop.transform), Go("NaviOn2", shop.transform) };
        menu.NavisOffItemShop = new[] { Go("NaviOff1", shop.transform), Go("NaviOff2", shop.transform) };
        menu.NextItemShopPageBt = Btn(shop.transform, "Next", menu.NextItemShopPage).gameObject;
        menu.PreviousItemShopPageBt = Btn(shop.transform, "Previous", menu.PreviousItemShopPage).gameObject;
        Btn(shop.transform, "Close", menu.CloseItemShop);
        // Adds a shop card on the given page: an Item, an ItemShop with its price, name and price
        // labels, a Buy button and a hidden Select button. Both the Buy button and a tap on the
        // card call ClickBuyItem.
        Item ShopItem(int page, string name, Item.Types type, int price)
        {
            var go = Go(name, pages[page].transform);
            var item = go.AddComponent<Item>(); item.Type = type; item.ItemName = name; item.Icon = new Sprite();
            var s = go.AddComponent<ItemShop>(); s.Price = price;
            go.AddComponent<Button>().onClick.AddListener(() => menu.ClickBuyItem(item)); // tapping an owned item shows its message
            Label(go.transform, "Name", name);
            s.PriceTxt = Label(go.transform, "Price");
            s.NotPurchased = Btn(go.transform, "Buy", () => menu.ClickBuyItem(item)).gameObject;
            s.Purchased = Btn(go.transform, "Select", () => menu.SelectItem(item)).gameObject;
            s.Purchased.SetActive(false);
            // The SELECT label sits inside the Select button.
            s.PurchasedText = Label(s.Purchased.transform, "State", "SELECT");
            return item;
        }
        // A page-one weapon card with firing stats and three sounds. These menu items are separate
        // objects from the level's pickup weapons and carry their own numbers, for example pistol
        // 0.4 s, 20 damage, 10 rounds.
        Item Weapon(string name, Item.WeaponTypes kind, bool automatic, float interval, float damage, int cartridge, int price)
        {
            var w = ShopItem(0, name, Item.Types.Weapon, price);
            w.WeaponType = kind; w.Automatic = automatic; w.TimeBetweenShoot = interval; w.Damage = damage; w.AmmoInCartridge = cartridge;
            w.ShootSound = Clip(name + "Shot", 0.2f); w.NoAmmoSound = Clip("NoAmmo", 0.2f); w.ReloadSound = Clip("Reload", 1);
            Go("shootbase", w.transform); Go("shellbase", w.transform);
            return w;
        }
        var pistol = Weapon("Pistol", Item.WeaponTypes.Pistol, false, 0.4f, 20, 10, 0);
        var rifle = Weapon("Rifle", Item.WeaponTypes.Rifle, true, 0.1f, 15, 30, 2000);
        var grenade = ShopItem(0, "Grenade", Item.Types.Grenade, 800);
        grenade.TimeToExplote = 3; grenade.MaxDamage = 100;
        // The menu's grenade has its Grenade component disabled, a kinematic body and a collider.
        grenade.gameObject.AddComponent<Grenade>().enabled = false;
        grenade.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        grenade.gameObject.AddComponent<SphereCollider>();
        var ammo = ShopItem(1, "Ammo", Item.Types.Ammo, 200); ammo.AmmoAmount = 100;
        // Character cards on page two carry a description and a speed; Businessman is free and
        // Hazard costs 3000.
        var businessman = ShopItem(1, "Businessman", Item.Types.Character, 0);
        businessman.CharacterDescription = "Talks his way out"; businessman.Speed = 10;
        var hazard = ShopItem(1, "Hazard", Item.Types.Character, 3000);
        hazard.CharacterDescription = "Shrugs off the fumes"; hazard.Speed = 12;
        // Pistol and Businessman are the starting items, one for each necessary type.
        menu.StartItems = new[] { pistol, businessman };
        menu.NeccesaryItemTypes = new[] { Item.Types.Weapon, Item.Types.Character };
        menu.OnlyOneSelectedItemTypes = new[] { Item.Types.Weapon, Item.Types.Grenade, Item.Types.Character };

        // levels: 1 open, 2 opens when 1 is completed, 3 is bought with money
        menu.LevelsPanel = Fader(canvas, "LevelsPanel");
        // One start popup and one purchase popup serve all three level buttons.
        var startPopUp = Fader(canvas, "StartLevelPopUp");
        var levelMessage = Label(startPopUp.transform, "Message");
        var startYes = Btn(startPopUp.transform, "Yes"); var startNo = Btn(startPopUp.transform, "No");
        var buyPopUp = Fader(canvas, "LevelPurchasePopUp");
        var levelPrice = Label(buyPopUp.transform, "Price");
        var buyYes = Btn(buyPopUp.transform, "Yes"); var buyNo = Btn(buyPopUp.transform, "No");
        menu.LoadingScreen = Fader(canvas, "LoadingScreen");
        menu.LoadingSlider = Bar(menu.LoadingScreen.transform, "LoadingBar", 1);
        menu.LoadingAmountText = Label(menu.LoadingScreen.transform, "Amount");
        var dots = Label(menu.LoadingScreen.transform, "Loading");
        dots.gameObject.AddComponent<LoadingText>();
        // Creates a numbered level button that calls ClickLevel. Its LevelSettings gets the map,
        // the lock flags, the price and every shared message, popup and loading reference. The
        // three stage sprites are left blank.
        Item Level(int n, string map, bool blocked, bool progressive, int price)
        {
            var go = Go("Level" + n, menu.LevelsPanel.transform);
            go.AddComponent<Image>();
            var item = go.AddComponent<Item>(); item.Type = Item.Types.Level;
            var ls = go.AddComponent<LevelSettings>();
            go.AddComponent<Button>().onClick.AddListener(ls.ClickLevel);
            Label(go.transform, "Number", n.ToString());
            ls.MapName = map; ls.Blocked = blocked; ls.UnlockProgresivelly = progressive; ls.Price = price;
            ls.ShowConfirmStartPopUp = true;
            ls.MessageTxt = menu.MessageTxt; ls.MessagePopUp = menu.MessagePopUp; ls.MessagePopUpOkBt = menu.MessagePopUpOkBt;
            ls.LevelPopUpMessage = levelMessage; ls.PriceTxt = levelPrice;
            ls.ConfirmPopUpYesBt = buyYes; ls.ConfirmPopUpNoBt = buyNo; ls.ConfirmPurchasePopUp = buyPopUp;
            ls.ConfirmStartLevelPopUpYesBt = startYes; ls.ConfirmStartLevelPopUpNoBt = startNo; ls.StartLevelStagePopUp = startPopUp;
            ls.LoadingScreen = menu.LoadingScreen; ls.LoadingSlider = menu.LoadingSlider; ls.LoadingAmountText = menu.LoadingAmountText;
            ls.StageDefault = new Sprite(); ls.StageCompleted = new Sprite(); ls.StageBlocked = new Sprite();
            return item;
        }
        // Level 1 on City is open. Level 2 on Road is blocked and unlocks progressively. Level 3
        // on City is blocked, does not unlock progressively, and costs 5000.
        var levels = new[] { Level(1, "City", false, true, 0), Level(2, "Road", true, true, 0), Level(3, "City", true, false, 5000) };
        Btn(menu.LevelsPanel.transform, "Back", menu.BackToMainMenu);
        // Menu's item list holds all six shop items and the three level items.
        menu.Items = new[] { pistol, rifle, grenade, ammo, businessman, hazard, levels[0], levels[1], levels[2] };

        // settings
        menu.SettingsPanel = Fader(canvas, "SettingsPanel");
        menu.MusicVolumeSlider = Go("MusicVolume", menu.SettingsPanel.transform).AddComponent<Scrollbar>();
        menu.SoundEffecsVolumeSlider = Go("SoundVolume", menu.SettingsPanel.transform).AddComponent<Scrollbar>();
        // Both volume scrollbars start at full, 1.
        menu.MusicVolumeSlider.value = menu.SoundEffecsVolumeSlider.value = 1;
        Btn(menu.SettingsPanel.transform, "Close", menu.CloseSettingsPanel);

        // get money: rewarded video and achievements
        var money = menu.GetMoneyPanel = Fader(canvas, "GetMoneyPanel");
        // VideoByReward and WatchVideoBt are the same button object.
        menu.VideoByReward = menu.WatchVideoBt = Btn(money.transform, "WatchVideo", menu.WatchAds).gameObject;
        menu.RewardByWatchAdsTxt = Label(money.transform, "VideoReward", Menu.RewardByWatchAds.ToString());
        Btn(money.transform, "Close", menu.CloseGetMoneyPanel);
        // Builds an achievement row for any component type. The fields all achievements share (ID,
        // reward and progress texts, progress bar, Completed, NotCompleted) are set through
        // dynamic, so they resolve by name at run time. The Claim button is bound by name to the
        // component's ClaimReward method with Delegate.CreateDelegate, which throws if T has no
        // such method. set then fills in the type's own goal and reward.
        T Achieve<T>(string name, int id, UnityAction<T> set) where T : MonoBehaviour
        {
            var go = Go(name, money.transform);
            var a = go.AddComponent<T>();
            dynamic d = a;
            d.ID = id; d.RewardAmount = Label(go.transform, "Reward"); d.ProgressTxt = Label(go.transform, "Progress");
            d.ProgressSlider = Bar(go.transform, "ProgressBar", 1);
            // The CLAIMED marker starts inactive.
            var claimed = Go("Claimed", go.transform, false); Label(claimed.transform, "Text", "CLAIMED");
            d.Completed = claimed;
            d.NotCompleted = Btn(go.transform, "Claim", (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), a, "ClaimReward"));
            set(a);
            return a;
        }
        // IDs run from 1 to 3, one for each achievement.
        Achieve<KillZombiesAchieve>("Kill100", 1, a => { a.ZombiesToKill = 100; a.Reward = 1000; });
        Achieve<KillZombiesAchieve>("Grenade10", 2, a => { a.ZombiesToKill = 10; a.Reward = 2000; a.WithGrenade = true; });
        Achieve<PlayDaysAchieve>("Play7Days", 3, a => { a.DaysToPlay = 7; a.Reward = 3000; });

        // online lobby of Menu
        menu.TypeNickNameField = Go("NickNamePanel", canvas, false);
        var nick = Field(menu.TypeNickNameField.transform, "NickName");
        // The InputField sits on the Text's parent, as Field builds it.
        menu.NickNameInputField = nick.transform.parent.GetComponent<InputField>();
        menu.EnteredNicknameError = Label(menu.TypeNickNameField.transform, "Error");
        Btn(menu.TypeNickNameField.transform, "OK", menu.NickNameEntered);
        menu.ConnectingToMultiplayer = Fader(canvas, "ConnectingPanel");
        menu.ConnectingDots = Label(menu.ConnectingToMultiplayer.transform, "Dots");
        var lobby = menu.MultiplayerLobby = Fader(canvas, "Lobby");
        menu.CurrentMapTxt = Label(lobby.transform, "Map");
        Btn(lobby.transform, "NextMap", menu.NextMap);
        Btn(lobby.transform, "PreviousMap", menu.PreviousMap);
        Btn(lobby.transform, "CreateRoom", menu.ClickCreateRoom);
        menu.JoinRoomBt = Btn(lobby.transform, "Join", menu.JoinToSelectedRoom).gameObject;
        Btn(lobby.transform, "Close", menu.CloseLobby);
        // The room row is an inactive template under Rooms, with four labels and a highlight Image
        // that starts disabled.
        var row = menu.RoomToInstantiate = Go("RoomRow", Go("Rooms", lobby.transform).transform, false);
        foreach (var n in new[] { "Room name", "Players", "Map Name", "Round" }) Label(row.transform, n);
        var highlight = Go("Select", row.transform).AddComponent<Image>();
        highlight.enabled = false;
        highlight.gameObject.AddComponent<Button>().onClick.AddListener(() => menu.SelectRoom(highlight));
        menu.CreateRoomPanel = Fader(canvas, "CreateRoomPanel");
        menu.NewRoomName = Field(menu.CreateRoomPanel.transform, "RoomName");
        menu.NewRoomMaxPlayers = Field(menu.CreateRoomPanel.transform, "MaxPlayers");
        menu.NewRoomNameError = Label(menu.CreateRoomPanel.transform, "NameError");
        menu.NewRoomMaxPlayersError = Label(menu.CreateRoomPanel.transform, "MaxPlayersError");
        Btn(menu.CreateRoomPanel.transform, "Create", menu.CreateRoom);
        Btn(menu.CreateRoomPanel.transform, "Close", menu.CloseRoomPanel);

        // MenuManager: characters, store, lobby; its panels open and close by name
        var chars = Go("Characters", canvas).transform;
        // MenuManager's panels start inactive, each with an Animator. Open returns a listener that
        // opens a panel by its GameObject name, so the names here must match those calls.
        GameObject Panel(string name) { var go = Go(name, chars, false); go.AddComponent<Animator>(); return go; }
        UnityAction Open(string name) => () => mm.OpenPanelByName(name);
        var welcome = Panel("Welcome").transform;
        // MyCharacters loads the saved characters, then opens LoadCharacter.
        Btn(welcome, "MyCharacters", mm.LoadCharacters, Open("LoadCharacter"));
        Btn(welcome, "Online", mm.ConnectMultiplayer);
        // Store opens the Shop panel, then loads the in-app items.
        Btn(welcome, "Store", Open("Shop"), mm.LoadItemsIAP);
        Btn(welcome, "Back", () => mm.ClosePanelByName("Welcome"), main.DoFadeIn);

        var select = Panel("SelectCharacter").transform;
        mm._GUICharacterPresetLoader = new MenuManager.GUICharacterPresetLoader
        {
            Canvas = Rect(select, "Presets", 0, 150), View = Rect(select, "View", 600, 150), Description = Label(select, "Description")
        };
        mm.BtSelectBoughtChars = Btn(select, "Bought", mm.LoadBoughtCharacters).gameObject;
        Btn(select, "Default", mm.LoadDefaultCharacters);
        Btn(select, "Back", Open("Welcome"));

        var create = Panel("NewCharacter").transform;
        var name = Field(create, "Name");
        // The error label starts with the text "Name".
        mm._CharacterCreatorCanvas = new MenuManager.CharacterCreatorCanvas { Canvas = create, ErrorInfo = Label(create, "Error", "Name") };
        Btn(create, "Create", () => mm.CreateCharacter(name));
        Btn(create, "Back", Open("SelectCharacter"));

        var load = Panel("LoadCharacter").transform;
        mm._CharacterLoader = new MenuManager.CharacterLoader { Canvas = Rect(load, "List", 300, 0), View = Rect(load, "View", 300, 400) };
        // New opens SelectCharacter and loads the default presets.
        Btn(load, "New", Open("SelectCharacter"), mm.LoadDefaultCharacters);
        Btn(load, "Back", Open("Welcome"));

        Label(Panel("Connecting").transform, "Text", "Connecting...");
        var network = Panel("Network").transform;
        mm._Network = new MenuManager.Network { Canvas = Rect(network, "Rooms", 300, 400) };
        mm.NewRoomName = Field(network, "RoomName");
        mm.NewRoomNameError = Label(network, "Error");
        Btn(network, "Create", mm.CreateRoom);
        // Back closes the connection, then returns to Welcome.
        Btn(network, "Back", mm.CloseConnection, Open("Welcome"));
        var popUp = Panel("PopUp").transform;
        Label(popUp, "Text");
        Btn(popUp, "OK", () => mm.ClosePanelByName("PopUp"));
        Label(Panel("Loading").transform, "Text", "Loading .").gameObject.AddComponent<LoadingText>();
        var store = Panel("Shop").transform;
        mm._Shop = new MenuManager.Shop { Canvas = Rect(store, "Cards", 0, 150), View = Rect(store, "View", 600, 150), Description = Label(store, "Description") };
        Btn(store, "Restore", () => UnityEngine.Object.FindObjectOfType<Purchaser>().RestorePurchases());
        Btn(store, "Back", Open("Welcome"));
        // Connecting and Loading were not kept in variables, so they are found by name among the
        // Characters children; the array keeps this order.
        mm.Panels = new[] { welcome, select, create, load, chars.Find("Connecting"), network, popUp, chars.Find("Loading"), store }
            .Select(t => t.gameObject).ToArray();

        // MenuManager's data and prefabs
        mm.CharacterPresets = new[]
        {
            Character("Businessman", Item.CharacterTypes.Businessman, "Talks his way out", 10),
            Character("OldMan", Item.CharacterTypes.OldMan, "Slow but steady", 8),
            Character("Hazard", Item.CharacterTypes.Hazard, "Shrugs off the fumes", 12),
        };
        // Appends id to IAPID only when it doesn't already end with it, so a prefab reused from
        // Resources on a second build keeps a single suffix. For example, "x" becomes "xgasmask",
        // and a value already ending in "gasmask" stays as it is.
        Item Iap(Item item, string id, Item.IAPProductType kind) { if (!item.IAPID.EndsWith(id)) item.IAPID += id; item.ProductType = kind; return item; }
        // Coins is a consumable Score item built as its own asset, not looked up in Resources.
        var coins = EngineHost.MakeAsset(new GameObject("Coins")).AddComponent<Item>();
        coins.Type = Item.Types.Score; coins.ItemName = "Coins"; coins.CharacterDescription = "A bag of coins"; coins.CharacterIcon = new Texture();
        mm.ItemsIAP = new[]
        {
            Iap(Character("SpecialForces", Item.CharacterTypes.SpecialForces, "Trained for it", 13), "specialforces", Item.IAPProductType.NonConsumable),
            Iap(Character("GasMask", Item.CharacterTypes.GasMask, "Breathes anything", 11), "gasmask", Item.IAPProductType.NonConsumable),
            Iap(coins, "coins", Item.IAPProductType.Consumable),
        };

        // Four templates follow, each an asset of fixed size whose buttons call the template's own
        // component: character preset 100×150, badge 300×80, store card 100×150, room row 300×40.
        var preset = Prefab("CharacterPreset", 100, 150);
        var gcp = preset.AddComponent<GUICharacterPreset>();
        gcp.GUIImage = Go("Image", preset.transform).AddComponent<RawImage>();
        gcp.Name = Label(preset.transform, "Name");
        preset.AddComponent<Button>().onClick.AddListener(gcp.Select);
        mm.CharacterPresetPrefab = (RectTransform)preset.transform;

        var badge = Prefab("CharacterBadge", 300, 80);
        var cb = badge.AddComponent<CharacterBadge>();
        cb.GUIImage = Go("Image", badge.transform).AddComponent<RawImage>();
        cb.GUIName = Label(badge.transform, "Name"); cb.GUIType = Label(badge.transform, "Type");
        Btn(badge.transform, "Play", cb.PlayThisCharacter);
        Btn(badge.transform, "Delete", cb.Delete);
        mm.CharacterBadgePrefab = (RectTransform)badge.transform;

        var card = Prefab("IAPPreset", 100, 150);
        var gip = card.AddComponent<GUIItemPreset>();
        gip.GUIImage = Go("Image", card.transform).AddComponent<RawImage>();
        gip.Name = Label(card.transform, "Name"); gip.Price = Label(card.transform, "Price");
        // The OWNED marker starts inactive, and the Buy button calls Select on the card.
        gip.Purchased = Go("Purchased", card.transform, false); Label(gip.Purchased.transform, "Text", "OWNED");
        gip.NotPurchased = Btn(card.transform, "Buy", gip.Select).gameObject;
        mm.IAPPresetPrefab = (RectTransform)card.transform;

        var room = Prefab("GameRoom", 300, 40);
        var ggr = room.AddComponent<GUIGameRoom>();
        ggr.RoomName = Label(room.transform, "Name");
        room.AddComponent<Button>().onClick.AddListener(ggr.JoinRoom);
        mm.GameRoomPrefab = (RectTransform)room.transform;
    }
}
