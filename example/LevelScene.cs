// The level scene as an editor would have built it, for the start and the tests: GameManager with its
// HUD, inventory bar and panels, the camera, the spawner with its pool of zombies, and the prefabs the
// level hands around (the characters that Resources and the menu's characters give, the zombie, the
// items and grenades). Art is left blank; placeholder clips stand in for the animations.
using System.Collections.Generic;
using System.Linq;
using DordeVo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the level's assets and scene in code. Prefabs makes the item, grenade, zombie and
/// character prefabs once and registers them in Resources. Build lays out the ground, wall, fire
/// and cameras, then the GameManager with its whole canvas, then the enemy spawner with its pooled
/// zombies. Prefabs fills the shared items dictionary first, because Character, Build and
/// LevelItems all read it by name. Build always calls Prefabs before anything else, so the shooter
/// zombies can load the "Grenadeoffline" prefab. Small helpers (Go, Asset, Pool, Clips, Label, Btn,
/// Fade) keep each object's setup to a few lines.
/// </summary>
public static class LevelScene
{
    /// <summary>
    /// Null until Prefabs first runs. After that it holds the five character prefabs in the order
    /// Businessman, OldMan, Hazard, SpecialForces, GasMask, so index 0 is the level's player
    /// prefab.
    /// </summary>
    static Item[] characters;
    /// <summary>
    /// Holds only pickup items, keyed by their ItemName, so the non-pickup "Grenadeoffline" is left
    /// out. It is rebuilt from empty each time Prefabs runs.
    /// </summary>
    static Dictionary<string, Item> items;
    /// <summary>
    /// The melee zombie asset registered as "Zombie"; it is the only entry in the spawner's list of
    /// enemy prefabs.
    /// </summary>
    static GameObject zombiePrefab;

    /// <summary>The character prefabs ("Player" + character type, an Item of type Character on the root), in Resources by name.</summary>
    public static Item[] Characters { get { Prefabs(); return characters; } }

    /// <summary>Makes the prefabs the level and the menu's characters use (again after EngineHost.Reset).</summary>
    public static void AddPrefabs() => Prefabs();

    /// <summary>
    /// Returns -1 for a layer name the project doesn't define, as LayerMask.NameToLayer does.
    /// </summary>
    static int Layer(string name) => LayerMask.NameToLayer(name);

    /// <summary>
    /// With a parent, SetParent(parent, false) keeps local values, and position is then taken in
    /// the parent's space; without a parent it is in world space. When active is false the object
    /// is switched off after setup and stays off until something activates it.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, Vector3 position = default, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Makes a root object, hands it to EngineHost.MakeAsset and returns the result; every prefab
    /// in this class is made this way.
    /// </summary>
    static GameObject Asset(string name) => EngineHost.MakeAsset(new GameObject(name));

    /// <summary>Objects of a pool that switch themselves off after a while (flashes, shells, marks, blood).</summary>
    static GameObject[] Pool(string name, Transform parent, int count, float lifetime, bool body = false)
    {
        // Each entry starts inactive and gets a DesactivateWithCondition with AfterTime on and
        // TimeToDesactivate set to lifetime. With body true each entry also gets a Rigidbody,
        // which the ejected shells use. For example, Pool("Blood", t, 3, 1f) gives three inactive
        // children of t, each with TimeToDesactivate 1.
        var pool = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            pool[i] = Go(name, parent, default, false);
            var off = pool[i].AddComponent<DesactivateWithCondition>();
            off.AfterTime = true;
            off.TimeToDesactivate = lifetime;
            if (body) pool[i].AddComponent<Rigidbody>();
        }
        return pool;
    }

    static Animator Clips(GameObject go, params (string state, float length, string parameter, (float, string)[] events)[] clips)
    {
        // Every animator first gets an Idle clip of one second with no parameter, then the given
        // clips. Each tuple gives the state, its length in seconds, the parameter passed to
        // AddClip, and the animation events as (time, method name) pairs.
        var animator = go.AddComponent<Animator>();
        animator.AddClip("Idle", 1f, null);
        foreach (var c in clips) animator.AddClip(c.state, c.length, c.parameter, c.events);
        return animator;
    }

    /// <summary>
    /// Lets the clip tuples write an event list inline; Events() with no arguments gives an empty
    /// array.
    /// </summary>
    static (float, string)[] Events(params (float, string)[] events) => events;

    // ---- prefabs ----

    static void Prefabs()
    {
        // Returns early only while the first character still exists. Unity's object test turns
        // false once that object has been destroyed, and then the whole set is made again: items,
        // Resources entries, zombie and characters.
        if (characters != null && characters[0]) return;
        // This must be filled before Character runs, because every character reads
        // items["Pistol"], ["Rifle"], ["Grenade"] and ["Medkit"], and a missing key would throw.
        items = new Dictionary<string, Item>();
        Weapon("Pistol", Item.WeaponTypes.Pistol, 25, 0.25f, false, 12);
        Weapon("Rifle", Item.WeaponTypes.Rifle, 20, 0.1f, true, 30);
        GrenadeItem("Grenade", true);
        // Ammo and Medkit are pickups whose amounts are set after creation: 60 rounds and 50
        // health.
        var ammo = ItemAsset("Ammo", Item.Types.Ammo, true);
        ammo.AmmoAmount = 60;
        var medkit = ItemAsset("Medkit", Item.Types.Health, true);
        medkit.HealthAmount = 50;
        // The player's pickup grenade is also registered under "Grenade". "Grenadeoffline" is a
        // separate non-pickup grenade that the shooter zombies load into their inventory.
        Resources.Add("Grenade", items["Grenade"].gameObject);
        Resources.Add("Grenadeoffline", GrenadeItem("Grenadeoffline", false).gameObject);
        // The prefab zombie is the melee kind with no parent; shooter zombies exist only in the
        // scene that Build makes.
        zombiePrefab = Zombie("Zombie", false, null, true);
        Resources.Add("Zombie", zombiePrefab);
        // Enum.Parse needs each name to match an Item.CharacterTypes member exactly, or it throws.
        // The prefab name is the same name with "Player" in front, for example "PlayerHazard".
        characters = new[] { "Businessman", "OldMan", "Hazard", "SpecialForces", "GasMask" }
            .Select(n => Character("Player" + n, System.Enum.Parse<Item.CharacterTypes>(n))).ToArray();
        foreach (var c in characters) Resources.Add(c.name, c.gameObject);
        // Called last, once the dictionary and every character exist.
        LevelItems.Prefabs(items, characters);
    }

    /// <summary>An item as it lies in the world: a pickup that glows, on the Default layer.</summary>
    static Item ItemAsset(string name, Item.Types type, bool pickup)
    {
        // Every item, pickup or not, is tagged "Item" and gets a Sprite icon named after it and a
        // Glow child with a ParticleSystem.
        var go = Asset(name);
        go.tag = "Item";
        var item = go.AddComponent<Item>();
        item.Type = type;
        item.ItemName = name;
        item.Icon = new Sprite { name = name };
        Go("Glow", go.transform).AddComponent<ParticleSystem>();
        // Pickups get a trigger sphere and a Pickup component and go into the dictionary,
        // replacing any earlier entry of the same name.
        if (pickup)
        {
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<Pickup>();
            items[name] = item;
        }
        return item;
    }

    static void Weapon(string name, Item.WeaponTypes kind, float damage, float interval, bool automatic, int cartridge)
    {
        // Weapons are always pickups. The fields set here are the ones Character later copies onto
        // the player's shown items.
        var item = ItemAsset(name, Item.Types.Weapon, true);
        item.WeaponType = kind;
        item.Damage = damage;
        item.TimeBetweenShoot = interval;
        item.Automatic = automatic;
        item.AmmoInCartridge = cartridge;
        // Two child points: shootbase 0.4 forward of the weapon's origin, and shellbase slightly
        // up and to the side. Character recreates both, by these names, on its own copies.
        Go("shootbase", item.transform, new Vector3(0, 0, 0.4f));
        Go("shellbase", item.transform, new Vector3(0.05f, 0.05f, 0));
    }

    static Item GrenadeItem(string name, bool pickup)
    {
        var item = ItemAsset(name, Item.Types.Grenade, pickup);
        // Both the Item and the Grenade component carry MaxDamage 100, and TimeToExplote is 2.
        item.TimeToExplote = 2;
        item.MaxDamage = 100;
        var go = item.gameObject;
        go.AddComponent<Rigidbody>().isKinematic = true;
        // A pickup grenade already has the trigger sphere from ItemAsset; the non-pickup one gets
        // a small solid sphere of radius 0.1 instead.
        if (!pickup) go.AddComponent<SphereCollider>().radius = 0.1f;
        go.AddComponent<PhotonView>();
        var grenade = go.AddComponent<Grenade>();
        // True for the player's pickup grenade and false for the zombies' offline one.
        grenade.IsOfPlayer = pickup;
        grenade.MaxDamage = 100;
        grenade.ExplosionEffects = Pool("Explosion", go.transform, 1, 2f);
        return item;
    }

    /// <summary>A zombie: melee (Attack1 and Attack2 call SendDamageToPlayer) or a shooter that reloads and throws grenades.</summary>
    static GameObject Zombie(string name, bool shooter, Transform parent, bool asset)
    {
        // An asset stays at the root and active. A scene zombie goes under parent and starts
        // inactive, as a member of the spawner's pool.
        var z = asset ? Asset(name) : Go(name, parent, default, false);
        z.tag = "Zombie";
        z.layer = Layer("Zombie");
        z.AddComponent<PhotonView>();
        z.AddComponent<Rigidbody>().isKinematic = true;
        z.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        z.AddComponent<NavMeshAgent>();
        // Events fire at fixed points of each clip. Both melee attacks call SendDamageToPlayer
        // halfway through their one-second clip. Reload calls WeaponReloaded at 1.4 s of its 1.5 s
        // clip. A throw calls GrenadeThrowed at 0.4 s and FinishThrowingGrenade at 0.9 s.
        var animator = Clips(z, ("Run", 0.8f, "Run", Events()),
            ("Attack", 1f, "Attack1", Events((0.5f, "SendDamageToPlayer"))),
            ("Attack 2", 1f, "Attack2", Events((0.5f, "SendDamageToPlayer"))),
            ("Reload", 1.5f, "Reload", Events((1.4f, "WeaponReloaded"))),
            ("Throw", 1f, "Grenade", Events((0.4f, "GrenadeThrowed"), (0.9f, "FinishThrowingGrenade"))));
        var health = z.AddComponent<PUNHealth>();
        health.Bloods = Pool("Blood", z.transform, 3, 1f);
        health.SmallBloods = Pool("Small blood", z.transform, 3, 1f);
        var destination = z.AddComponent<SetDestination>();
        var zombie = z.AddComponent<PUNZombie>();
        zombie.Damage = 10;
        // One AudioSource serves both shooting and reloading for zombies, whereas the player gets
        // two.
        zombie.ShootAudioSource = zombie.ReloadAudioSource = z.AddComponent<AudioSource>();
        zombie.InventoryTransform = Go("Inventory", z.transform, new Vector3(0, 1, -0.3f)).transform;
        zombie.GrenadeBase = Go("Hand", z.transform, new Vector3(0.3f, 1.5f, 0.3f)).transform;
        zombie.ShootBase = Go("Gun", z.transform, new Vector3(0, 1.5f, 0.6f)).transform;
        zombie.MuzzleFlashes = Pool("Muzzle flash", z.transform, 3, 0.05f);
        // Empty here; Build replaces it with the shared Ammo and Medkit copies for every scene
        // zombie.
        zombie.Pickups = new GameObject[0];
        zombie.ProbabilityToThrowPickup = 10;
        // A canvas 2.3 units above the feet, holding a health slider that starts inactive at full
        // value 1.
        var bar = Go("Canvas 3D", z.transform, new Vector3(0, 2.3f, 0)); bar.AddComponent<Canvas>();
        Go("health bar", bar.transform, default, false).AddComponent<Slider>().value = 1;
        if (shooter)
        {
            zombie.CanShoot = zombie.CanThrowGrenade = true;
            // Loads the "Grenadeoffline" prefab that Prefabs registered, so this branch works only
            // after Prefabs has run. The copy is renamed "Grenade", which drops the "(Clone)"
            // suffix, and becomes the zombie's starting grenade.
            var held = (GameObject)Object.Instantiate(Resources.Load("Grenadeoffline"), zombie.InventoryTransform);
            held.name = "Grenade";
            zombie.StartGrenades.Add(held.GetComponent<Grenade>());
            // Shooters hit for 5 instead of 10 and have DistanceToAttack 10; their arrivedDistance
            // of 8 lies inside that range.
            zombie.Damage = 5;
            zombie.ProbabilityToThrowGrenade = 300;
            zombie.DistanceToAttack = 10;
            destination.arrivedDistance = 8;
        }
        return z;
    }

    static Item Character(string name, Item.CharacterTypes type)
    {
        // Character prefabs are tagged "Player" and put on the Player layer. The returned Item is
        // what Resources and the characters array refer to.
        var p = Asset(name);
        p.tag = "Player";
        p.layer = Layer("Player");
        var item = p.AddComponent<Item>();
        item.Type = Item.Types.Character;
        item.CharacterType = type;
        item.ItemName = name;
        item.CharacterIcon = new Texture { name = name };
        item.Icon = new Sprite { name = name };
        // The player's Rigidbody is left non-kinematic, unlike the zombies'.
        p.AddComponent<Rigidbody>();
        p.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        Clips(p, ("Run", 0.8f, "Run", Events()),
            ("Reload", 1f, "Reload", Events((0.9f, "WeaponReloaded"))),
            ("Throw", 1f, "Grenade", Events((0.4f, "GrenadeThrowed"), (0.9f, "FinishThrowingGrenade"))));
        var view = p.AddComponent<PhotonView>();
        var health = p.AddComponent<PUNHealth>();
        var inventory = p.AddComponent<PlayerInventory>();
        // Starts with references to the pickup assets themselves, not copies of them.
        inventory.StartItems = new List<Item> { items["Pistol"], items["Rifle"], items["Grenade"], items["Medkit"] };
        p.AddComponent<RCC_EnterExitPlayer>();
        var player = p.AddComponent<PUNPlayer>();
        // Adds PUNPlayer to the components this PhotonView observes, so it takes part in the
        // view's network serialisation.
        view.ObservedComponents.Add(player);
        // Starts equal to the pistol's cartridge of 12.
        player.AmmoInCartridge = 12;
        player.ShootAudioSource = p.AddComponent<AudioSource>();
        player.ReloadAudioSource = p.AddComponent<AudioSource>();
        player.model = Go("Model", p.transform);
        // The ragdoll copy sits inactive under the player with its own Animator.
        player.ragdollCopy = Go("Ragdoll", p.transform, default, false);
        player.ragdollCopy.AddComponent<Animator>();
        player.PistolBase = Go("PistolBase", p.transform, new Vector3(0.3f, 1.4f, 0.5f)).transform;
        player.GrenadeBase = Go("GrenadeBase", p.transform, new Vector3(-0.3f, 1.4f, 0.3f)).transform;
        player.InventoryTransform = Go("InventoryTransform", p.transform, new Vector3(0, 1, -0.3f)).transform;
        // The items the player shows (by name, as the menu's selection and the network name them).
        player.Items = new[] { "Pistol", "Rifle", "Grenade" }.Select(n =>
        {
            // Each shown item is an inactive child named after the item, so its GameObject name
            // equals its ItemName; items[n] must exist or this throws.
            var shown = Go(n, p.transform, default, false).AddComponent<Item>();
            var from = items[n];
            (shown.Type, shown.ItemName, shown.WeaponType, shown.Damage, shown.TimeBetweenShoot, shown.Automatic, shown.AmmoInCartridge, shown.Icon) =
                (from.Type, from.ItemName, from.WeaponType, from.Damage, from.TimeBetweenShoot, from.Automatic, from.AmmoInCartridge, from.Icon);
            // Only weapons get the shootbase and shellbase points, so the grenade copy has
            // neither.
            if (from.Type == Item.Types.Weapon)
            {
                Go("shootbase", shown.transform, new Vector3(0, 0, 0.4f));
                Go("shellbase", shown.transform, new Vector3(0.05f, 0.05f, 0));
            }
            return shown;
        }).ToArray();
        player.MuzzleFlashes = Pool("Muzzle flash", p.transform, 3, 0.05f);
        var effects = Go("Shells and hit marks", p.transform);
        // Shells and hit marks share one parent. Shells carry a Rigidbody and last 1 s; hit marks
        // last 2 s.
        player.Shells = Pool("Shell", effects.transform, 5, 1f, true);
        player.HitsMark = Pool("Hit mark", effects.transform, 5, 2f);
        health.Bloods = Pool("Blood", p.transform, 3, 1f);
        health.SmallBloods = Pool("Small blood", p.transform, 3, 1f);
        var canvas3D = Go("Canvas 3D", p.transform, new Vector3(0, 2.3f, 0)); canvas3D.AddComponent<Canvas>();
        Go("health bar", canvas3D.transform, default, false).AddComponent<Slider>().value = 1;
        // The name label starts inactive, as does the health bar beside it.
        Go("player name", canvas3D.transform, default, false).AddComponent<Text>();
        return item;
    }

    // ---- the scene ----

    static Text Label(Transform parent, string name, string text, bool active = true)
    {
        var t = Go(name, parent, default, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Btn(Transform parent, string name, UnityAction click, bool active = true)
    {
        var go = Go(name, parent, default, active);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        if (click != null) button.onClick.AddListener(click);
        return button;
    }

    static UIEffects Fade(Transform parent, string name, bool shown, bool perFrame = false)
    {
        var go = Go(name, parent);
        var group = go.AddComponent<CanvasGroup>();
        group.alpha = shown ? 1 : 0;
        group.blocksRaycasts = shown;
        var fx = go.AddComponent<UIEffects>();
        // Popups shown over a paused game fade per frame, as scaled time stands still then.
        if (perFrame) { fx.MultiplyByDeltaTime = false; fx.FadeSpeed = 0.25f; }
        return fx;
    }

    /// <summary>
    /// Builds the level's scene on top of the prefabs, and levelIndex goes to the Level component.
    /// Scenes maps "Road" to 2 and every other name to 1.
    /// </summary>
    public static void Build(int levelIndex)
    {
        Prefabs();
        // A 400 by 400 slab one unit thick, centred at y -0.5, so its top surface is at y 0.
        var ground = Go("Ground").AddComponent<BoxCollider>();
        (ground.size, ground.center) = (new Vector3(400, 1, 400), new Vector3(0, -0.5f, 0));
        // The wall at z 30 spans x -20 to 20 and y 0 to 4, so the spawn points at z 35 lie behind
        // it.
        var wall = Go("Wall", null, new Vector3(0, 0, 30)).AddComponent<BoxCollider>();
        (wall.size, wall.center) = (new Vector3(40, 4, 1), new Vector3(0, 2, 0));
        // A burning area at x -6: a 2-unit trigger cube resting on the ground, with
        // ApplyDamageOnTrigger set to 25.
        var fire = Go("Fire", null, new Vector3(-6, 0, 0));
        fire.AddComponent<ParticleSystem>();
        var burn = fire.AddComponent<BoxCollider>();
        (burn.isTrigger, burn.size, burn.center) = (true, new Vector3(2, 2, 2), new Vector3(0, 1, 0));
        fire.AddComponent<ApplyDamageOnTrigger>().Damage = 25;
        // Tagged "MainCamera" so that Camera.main finds it.
        var camera = Go("Main Camera", null, new Vector3(0, 4.6f, -9.7f));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Go("RCC Camera").AddComponent<RCC_Camera>();
        LevelCars.Build();
        // The level's only player spawn point, at the origin.
        var start = Go("Player start").transform;

        var gmGo = Go("GameManager");
        gmGo.AddComponent<PhotonView>();
        gmGo.AddComponent<Level>().IndexLevel = levelIndex;
        var gm = gmGo.AddComponent<GameManager>();
        gm.ItemCraftManager = gmGo.AddComponent<ItemCrafterManager>();
        gm.MusicAudioSource = gmGo.AddComponent<AudioSource>();
        // A silent mono clip of 44100 × 90 samples at 44100 Hz, which is 90 seconds.
        gm.Musics = new[] { AudioClip.Create("Level music", 44100 * 90, 1, 44100, false) };
        gm.SpawnPoints = new[] { start };
        // characters[0], the Businessman, is the level's player prefab.
        gm.PlayerPrefab = characters[0].gameObject;
        // The five pickup items: Pistol, Rifle, Grenade, Ammo and Medkit.
        gm.Items = items.Values.ToList();

        var canvas = Go("Canvas");
        canvas.AddComponent<Canvas>();
        var ui = canvas.transform;
        gm.RoundTxt = Label(ui, "Round", "1");
        gm.AmmoTxt = Label(ui, "Ammo", "");
        gm.ScoreTxt = Label(ui, "Score", "");
        // GameManager keeps no reference to this HUD health slider; it starts full.
        Go("health bar", ui).AddComponent<Slider>().value = 1;
        gm.ShootBt = Btn(ui, "Shoot", null).gameObject;
        // Grenade and Pause start hidden, while Shoot starts shown.
        gm.GrenadeBt = Btn(ui, "Grenade", null, false).gameObject;
        gm.PauseButton = Btn(ui, "Pause", gm.Pause, false).gameObject;
        // Leaves the level's game for the quick-match group (below); a level entered online has none.
        var quickMatch = GameData.Networked ? null : Btn(ui, "Quick match", gm.ExitGame).gameObject;

        // The inventory bar: each slot holds its icon (click opens "Use and drop"), its amount and the panel.
        var bar = Go("Inventory", ui);
        // One shared Sprite marks empty slots, and every slot icon starts with it.
        gm.InventoryEmptySpaceIcon = new Sprite { name = "Empty slot" };
        // Five slots, added in order, so InventoryItemsImages holds slot 0 first.
        for (int i = 0; i < 5; i++)
        {
            var slot = Go("Slot " + i, bar.transform);
            var collector = slot.AddComponent<GUIItemCollector>();
            var notifier = slot.AddComponent<ButtonWithNotification>();
            var icon = Go("Icon", slot.transform).AddComponent<Image>();
            icon.sprite = gm.InventoryEmptySpaceIcon;
            icon.gameObject.AddComponent<Shadow>();
            // icon and notifier are declared inside the loop, so each lambda acts on its own slot
            // rather than on the last one.
            icon.gameObject.AddComponent<Button>().onClick.AddListener(() => notifier.ClickItem(icon));
            collector.Icon = icon;
            Label(slot.transform, "Amount", "0");
            // The Use and drop pair starts hidden under the slot, and both buttons pass the same
            // icon to the notifier.
            var useAndDrop = Go("Use and drop", slot.transform, default, false).transform;
            Btn(useAndDrop, "Button (use)", () => notifier.UseItem(icon));
            Btn(useAndDrop, "Button (drop)", () => notifier.DropItem(icon));
            gm.InventoryItemsImages.Add(icon);
        }
        var large = Go("Large inventory", ui, default, false);
        gm.LargeInventoryContent = Go("Content", large.transform).AddComponent<RectTransform>();
        // The large-inventory cell is an asset created with a RectTransform, so the cast a few
        // lines down holds.
        var cell = EngineHost.MakeAsset(new GameObject("Large inventory item", typeof(RectTransform)));
        var cellCollector = cell.AddComponent<GUIItemCollector>();
        cellCollector.Icon = Go("Icon", cell.transform).AddComponent<Image>();
        gm.ItemInLargeInventoryPrefab = (RectTransform)cell.transform;

        gm.EnterCarBtImage = Btn(ui, "Enter car", null, false).GetComponent<Image>();
        gm.ExitCarBtImage = Btn(ui, "Exit car", null, false).GetComponent<Image>();
        // The car buttons start hidden. Each gets its own ButtonWithNotification before its
        // listener is bound to it.
        var enterCar = gm.EnterCarBtImage.gameObject.AddComponent<ButtonWithNotification>();
        gm.EnterCarBtImage.GetComponent<Button>().onClick.AddListener(enterCar.EnterToCar);
        var exitCar = gm.ExitCarBtImage.gameObject.AddComponent<ButtonWithNotification>();
        gm.ExitCarBtImage.GetComponent<Button>().onClick.AddListener(exitCar.ExitCar);

        // Panels that GameManager opens and closes by name.
        var pause = Go("Pause", ui, default, false);
        gm.PausePanel = Fade(pause.transform, "Pause background", true);
        // The pause background starts visible inside the inactive Pause panel and has a 0.5 s
        // "Open" clip.
        gm.PausePanel.gameObject.AddComponent<Animator>().AddClip("Open", 0.5f, null);
        Label(pause.transform, "Title", "PAUSED");
        Btn(pause.transform, "Resume", gm.Resume);
        Btn(pause.transform, "Replay", gm.ClickReplay);
        Btn(pause.transform, "Home", gm.ClickHome);
        var respawn = Go("Respawn", ui, default, false);
        Label(respawn.transform, "Title", "YOU DIED");
        var respawner = respawn.AddComponent<ButtonWithNotification>();
        // Both respawn choices go through the panel's own ButtonWithNotification.
        Btn(respawn.transform, "Respawn", respawner.Respawn);
        gm.BtWatchAdsToSpawnWithAllItems = Btn(respawn.transform, "Watch ads to respawn with items", respawner.WatchAdsToRespawnWithItems).gameObject;
        var remaining = Go("GetRemainingItems", ui, default, false);
        Btn(remaining.transform, "Watch ads to get remaining items", gm.WatchAdsToGetRemainingItems);
        // The name passed must match the GameObject name "GetRemainingItems" given above.
        Btn(remaining.transform, "Close", () => gm.ClosePanelByName("GetRemainingItems"));
        // The four panels GameManager opens and closes by name; all of them start inactive.
        gm.Panels = new[] { pause, respawn, remaining, large };

        // Both confirmations fade per frame and start hidden, with clicks passing through.
        gm.HomePopUpConfirmation = Fade(ui, "Home confirmation", false, true);
        Label(gm.HomePopUpConfirmation.transform, "Question", "GO HOME?");
        Btn(gm.HomePopUpConfirmation.transform, "Yes", () => gm.ConfirmHome(true));
        Btn(gm.HomePopUpConfirmation.transform, "No", () => gm.ConfirmHome(false));
        gm.ReplayPopUpConfirmation = Fade(ui, "Replay confirmation", false, true);
        Label(gm.ReplayPopUpConfirmation.transform, "Question", "REPLAY?");
        Btn(gm.ReplayPopUpConfirmation.transform, "Yes", () => gm.ConfirmReplay(true));
        Btn(gm.ReplayPopUpConfirmation.transform, "No", () => gm.ConfirmReplay(false));

        gm.GameOverPanel = Fade(ui, "Game over", false);
        var over = gm.GameOverPanel.transform;
        Label(over, "Title", "GAME OVER");
        gm.GameOverScoreTxt = Label(over, "Score", "");
        gm.EnemiesKilledTxt = Label(over, "Enemies killed", "");
        gm.TotalTimeTxt = Label(over, "Total time", "");
        gm.TotalMoneyTxt = Label(over, "Total money", "");
        // Retry calls Replay directly, unlike the pause panel's Replay button, which goes through
        // ClickReplay.
        gm.GameOverButtonRetry = Btn(over, "Retry", gm.Replay).gameObject;
        Btn(over, "Home", gm.Home);

        gm.LoadingScreen = Fade(ui, "Loading screen", false);
        gm.LoadingSlider = Go("Loading bar", gm.LoadingScreen.transform).AddComponent<Slider>();
        gm.LoadingAmountText = Label(gm.LoadingScreen.transform, "Loading", "");

        // Online only: the players' names and scores, spectating, the quick match entry.
        var players = Go("Players", ui, default, false);
        // Four name labels and four score labels, all hidden; index i of each array belongs to the
        // same row.
        gm.PlayersNicknameTxt = Enumerable.Range(0, 4).Select(i => Label(players.transform, "Name " + i, "", false)).ToArray();
        gm.PlayersScoreTxt = Enumerable.Range(0, 4).Select(i => Label(players.transform, "Score " + i, "", false)).ToArray();
        // The Players group is the only object listed for activation when the game is networked.
        gm.ActivateIfNetworked = new[] { players };
        gm.MultiplayerPausePanel = Fade(ui, "Multiplayer pause", false);
        gm.SpecterUI = Fade(ui, "Spectating", false);
        gm.SpectedPlayerNameTxt = Label(gm.SpecterUI.transform, "Spected player", "");
        Btn(gm.SpecterUI.transform, "Next", gm.NextPlayerToSpect);
        Btn(gm.SpecterUI.transform, "Previous", gm.PreviousPlayerToSpect);
        gm.WatchVideoToSpawnInstantlyBt = Btn(gm.SpecterUI.transform, "Watch video to spawn", gm.WatchVideoToSpawnInstantly, false).gameObject;
        gm.MenuGroup = Go("Quick match", ui, default, false);
        gm.NickNameInputField = Go("Nickname", gm.MenuGroup.transform).AddComponent<InputField>();
        gm.PlayButton = Btn(gm.MenuGroup.transform, "Play", gm.NickNameEntered).gameObject;

        // The Quick match button is null when networked and is dropped here, so the array never
        // holds null.
        gm.DesactivateOnPause = new[] { gm.ShootBt, gm.GrenadeBt, gm.PauseButton, quickMatch }.Where(b => b != null).ToArray();

        // The spawner: spawn points (two behind the wall, one in view, one out of reach) and its pool of zombies.
        var spawnerGo = Go("Enemy spawner");
        spawnerGo.AddComponent<PhotonView>();
        var spawner = spawnerGo.AddComponent<PUNEnemySpawner>();
        // MaxEnemies is 3, while the pool built below holds 4 zombies.
        spawner.MaxEnemies = 3;
        spawner.EnemyPrefabs = new[] { zombiePrefab };
        spawner.SpawnPoints = new[] { new Vector3(2, 0, 35), new Vector3(-1, 0, 35), new Vector3(0, 0, 15), new Vector3(0, 0, 80) }
            .Select((p, i) =>
            {
                // Points are numbered from 1. Each sits on the Ignore Raycast layer with a trigger
                // box half a unit up, and its CanSeeObject component is what the spawner keeps.
                var point = Go("Spawn point " + (i + 1), spawnerGo.transform, p);
                point.layer = Layer("Ignore Raycast");
                var marker = point.AddComponent<BoxCollider>();
                (marker.isTrigger, marker.center) = (true, new Vector3(0, 0.5f, 0));
                return point.AddComponent<CanSeeObject>();
            }).ToArray();
        var pickups = new[] { "Ammo", "Medkit" }.Select(n =>
        {
            // Instantiate adds "(Clone)" to the name, so the name is set back to the item name;
            // the copies start inactive.
            var pickup = Object.Instantiate(items[n].gameObject);
            pickup.name = n;
            pickup.SetActive(false);
            return pickup;
        }).ToArray();
        // The same two copies are switched off on replay and handed to every zombie below.
        gm.DesactivateOnReplay = pickups;
        var zombies = Go("Zombies");
        // i runs from 1 to 4: the first three are melee zombies named "Zombie 1" to "Zombie 3",
        // and the fourth is the shooter.
        spawner.Enemies = Enumerable.Range(1, 4).Select(i =>
        {
            var z = Zombie(i < 4 ? "Zombie " + i : "Zombie shooter", i == 4, zombies.transform, false);
            z.GetComponent<PUNZombie>().Pickups = pickups;
            return z;
        }).ToArray();
        // Runs last, once GameManager, the canvas and the items are all in place.
        LevelItems.Build(gm, ui, items);
    }
}

/// <summary>The start's scene list (example/Program.cs) takes the level's prefabs and scenes from here.</summary>
public static partial class Scenes
{
    /// <summary>
    /// Runs the level's prefab setup for the start's scene list.
    /// </summary>
    static partial void AddPrefabs() => LevelScene.AddPrefabs();
    /// <summary>
    /// "Road" builds level index 2; every other name, "City" included, builds 1.
    /// </summary>
    static partial void BuildLevel(string name) => LevelScene.Build(name == "Road" ? 2 : 1);
}
