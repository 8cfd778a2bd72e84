// The level's item jobs (G7 inventory, G8 its UI, G9 grenades, G10 crafting) through the start's level
// scene, then the inventory's rules that were mended: icons per slot and grenades, stacks, saving.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class ItemsTests : SceneTests
{

    /// <summary>Into the level as the character Ann, the spawner stopped; fresh: a new run of the game with its own prefs.</summary>
    void Play(bool fresh = true)
    {
        // With fresh false, as LeaveAndComeBack passes it, no new session is started. The prefs
        // and data left by the earlier visit then carry into the level, so a test can check what
        // was saved.
        if (fresh) Session.Start(prefs);
        // The name Ann is the prefix of the saved keys the tests read, such as AnnScrapAMOUNT.
        PlayerData.CharacterData = new CharacterCreated { CharacterName = "Ann", CharacterPrefab = LevelScene.Characters[0] };
        // A fixed seed makes the level's random choices repeat from run to run, so slot amounts
        // and positions can be asserted exactly.
        UnityEngine.Random.InitState(7);
        SceneManager.LoadScene("City");
        // A tenth of a second lets the loaded scene come up before its spawner is reached.
        EngineHost.Run(0.1f);
        // With MaxEnemies at 0 no zombies come on their own, so only pickups and zombies a test
        // places itself act on the player.
        PUNEnemySpawner.current.MaxEnemies = 0;
    }

    static GameManager Gm => GameManager.current;
    static PUNPlayer Player => Gm.Player;
    static PlayerInventory Inventory => Gm.LocalPlayerInventory;
    static PUNHealth Health => Player.GetComponent<PUNHealth>();
    /// <summary>
    /// This looks in the manager's item prefab list, not in the scene. First throws when no item
    /// has the name.
    /// </summary>
    static Item Prefab(string name) => Gm.Items.First(i => i.name == name);
    /// <summary>
    /// These are the Amount texts of the five shortcut slots, 0 to 4, joined by spaces. For
    /// example, "1 1 1 2 2" means slots 3 and 4 each hold a stack of two.
    /// </summary>
    static string Slots() => string.Join(" ", Enumerable.Range(0, 5).Select(i => View.Find<Text>("Slot " + i + "/Amount").text));
    /// <summary>
    /// A slot with nothing in it shows the sprite named "Empty slot".
    /// </summary>
    static string Icon(int slot) => Gm.InventoryItemsImages[slot].sprite.name;
    static string[] Held() => Inventory.ItemsInInventory.Select(i => i.Item.name).ToArray();
    /// <summary>
    /// Only a pickup with no parent counts as lying in the world. Gives null when none matches.
    /// </summary>
    static GameObject Lying(string name) => Object.FindObjectsOfType<Pickup>().Select(p => p.gameObject).FirstOrDefault(g => g.name == name && g.transform.parent == null);
    /// <summary>
    /// The slot's "Use and drop" panel is what clicking its icon opens and closes.
    /// </summary>
    static bool Open(int slot) => View.Find<Transform>("Slot " + slot + "/Use and drop").gameObject.activeSelf;
    /// <summary>
    /// The null-conditional turns a button that is not found into a failed assert naming the path.
    /// The frame after the press lets it take effect.
    /// </summary>
    static void Click(string path) { Assert.True(View.Find<Button>(path)?.Press() == true, path); EngineHost.Frame(); }
    /// <summary>
    /// The icon click opens the slot's panel, and only then is its use button pressed. Drop follows
    /// the same order.
    /// </summary>
    static void Use(int slot) { Click("Slot " + slot + "/Icon"); Click("Slot " + slot + "/Button (use)"); }
    static void Drop(int slot) { Click("Slot " + slot + "/Icon"); Click("Slot " + slot + "/Button (drop)"); }
    /// <summary>Forward, or backward for negative metres.</summary>
    static void Walk(float metres) { Input.SetAxis("Vertical", Mathf.Sign(metres)); EngineHost.Run(Mathf.Abs(metres) / 10); Input.SetAxis("Vertical", 0); EngineHost.Frame(); }

    /// <summary>Back along the row of pickups: the ammo (used at once, to free its slot), then both scraps.</summary>
    static void GatherScrap()
    {
        // Walking 5.5 m back reaches the ammo. G7 sees slot 4 fill with it here.
        Walk(-5.5f);
        // Using the ammo empties slot 4, so the two scraps can stack there.
        Use(4);
        // Four more metres pick up both scraps. G10 then reads "1 1 1 1 2".
        Walk(-4);
    }

    /// <summary>Scrap gathered and crafted into a second grenade, which takes slot 4.</summary>
    static void CraftGrenade()
    {
        GatherScrap();
        // Recipe 1 is the grenade, as G10 checks by its name and icon.
        Click("Open crafting");
        Click("Recipe 1/Craft");
        // The crafted item is not there 1.5 s after the craft but is by 2.1 s, as G10 shows.
        EngineHost.Run(2.1f);
    }

    /// <summary>
    /// Goes home through the pause menu with the same waits as LevelTests, then re-enters without a
    /// fresh session so saved state carries over.
    /// </summary>
    void LeaveAndComeBack()
    {
        Click("Pause");
        EngineHost.Run(0.6f);
        Click("Pause/Home");
        EngineHost.Run(0.1f);
        Click("Home confirmation/Yes");
        EngineHost.Run(1);
        // Failing here shows that the trip home never happened, rather than a later level check
        // failing.
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Play(false);
    }

    [Fact]
    public void G7_PickupsStackWithinTheSlotsAndUsingEquipsHealsAndLoadsAmmo()
    {
        Play();
        // The start items fill slots 0 to 3 (pistol, rifle, grenade, medkit, as LevelTests G1
        // lists), and slot 4 stays empty.
        Assert.Equal("1 1 1 1 0", Slots());
        Walk(-5.5f);
        Assert.Equal("1 1 1 1 1", Slots());
        Assert.Equal("Ammo", Icon(4));
        Use(4);
        // The ammo adds 60 to the 988 start bullets, giving 1048. The total is kept both on the
        // player and in prefs.
        Assert.Equal((1048, 1048), (Player.BulletsAmmount, PlayerPrefs.GetInt("PlayerBulletsAmount")));
        // [^1..] is the last character, slot 4's amount.
        Assert.Equal(("0", "Empty slot"), (Slots()[^1..], Icon(4)));

        // Six metres back, a second item stacks into each of slots 3 and 4.
        Walk(-6);
        Assert.Equal("1 1 1 2 2", Slots());
        Use(1);
        // The item in hand is still an inventory item, and its slot shows empty while it is used.
        var rifle = Inventory.usingItem;
        // The rifle's stats become the player's: 20 damage, 0.1 s between shots, automatic.
        Assert.Equal(("Rifle", 20f, 0.1f, true), (rifle.name, Player.Damage, Player.ShootInterval, Player.AutomaticWeapon));
        Assert.Same(Player.PistolBase, rifle.transform.parent);
        Assert.Same(rifle.transform.Find("shootbase"), Player.ShootBase);
        Assert.Equal(("1 0 1 2 2", "Empty slot"), (Slots(), Icon(1)));
        // Four more metres pick up a spare rifle into slot 1, whose icon comes back.
        Walk(-4);
        Assert.Equal(("1 1 1 2 2", "Rifle"), (Slots(), Icon(1)));
        // Every icon is taken: the grenade, which needs one of its own, stays where it lies, spinning.
        var grenade = Lying("Grenade");
        Assert.True(grenade.activeSelf);
        Assert.NotEqual(0, grenade.transform.eulerAngles.y);
        Assert.Equal(8, Held().Length);

        // The rifle dropped from the slot is the spare one, not the one in hand.
        Drop(1);
        // Only the slot's count drops. The rifle in hand stays under PistolBase.
        Assert.Equal("1 0 1 2 2", Slots());
        var dropped = Lying("Rifle");
        Assert.NotSame(rifle.gameObject, dropped);
        // The item is dropped three metres ahead of the player and one up.
        Assert.Equal(Player.transform.position + Player.transform.forward * 3 + Vector3.up, dropped.transform.position);
        Assert.Same(Player.PistolBase, rifle.transform.parent);
        // Walking three metres forward runs over the dropped rifle. It is picked up again and
        // hidden, and slot 1 is back to 1.
        Walk(3);
        Assert.False(dropped.activeSelf);
        Assert.Equal("1 1 1 2 2", Slots());

        // 60 damage leaves 40. One medkit brings that to 90, so it heals 50. The second reaches
        // only 100, not 140, and empties slot 3.
        Health.TakeDamage(60, Vector3.zero, Vector3.zero, false, 0);
        Use(3);
        Assert.Equal(90, Health.currentHealth);
        Assert.Equal(("1 2 1 1 2", "Medkit"), (Slots(), Icon(3)));
        Use(3);
        Assert.Equal(100, Health.currentHealth);
        Assert.Equal(("1 2 1 0 2", "Empty slot"), (Slots(), Icon(3)));

        // The large inventory lays its cells out in rows of Size.
        var cells = Enumerable.Range(0, 6).Select(_ => (RectTransform)Inventory.AddItemToRaw(Prefab("Scrap")).transform.parent).ToArray();
        // Each raw add makes a new cell under LargeInventoryContent. Cell 1 sits 53 to the right
        // of cell 0, and cell 5 starts a second row 53 lower, so rows here hold five.
        Assert.All(cells, c => Assert.Same(Gm.LargeInventoryContent, c.parent));
        Assert.Equal(new[] { new Vector2(3, -3), new Vector2(56, -3), new Vector2(3, -56) }, new[] { cells[0], cells[1], cells[5] }.Select(c => c.anchoredPosition));
        Assert.Equal("Scrap", cells[5].GetComponent<GUIItemCollector>().Icon.sprite.name);

        Use(1);
        var held = Inventory.usingItem.gameObject;
        // DeleteAll destroys the held rifle too. Unity destroys at the end of the frame, and the
        // == null check is true for a destroyed object, hence the frame.
        Inventory.DeleteAll();
        EngineHost.Frame();
        Assert.True(held == null);
        Assert.Equal(("0 0 0 0 0", "Empty slot"), (Slots(), Icon(0)));
        // The index form places the medkit straight into slot 2. That slot's collector refers to
        // the same item object as the inventory list.
        Inventory.AddItemInIndexByItemData(Prefab("Medkit"), 2);
        Assert.Equal(("0 0 1 0 0", "Medkit"), (Slots(), Icon(2)));
        Assert.Same(Inventory.ItemsInInventory.Single().Item, View.Find<GUIItemCollector>("Slot 2").Item);
    }

    [Fact]
    public void G8_SlotPanelsOpenCloseAndTimeOutAndShortcutsSwapByDragAndDrop()
    {
        Play();
        GatherScrap();
        // The slots are opened after GatherScrap, so slot 4 holds the scraps.
        Click("Slot 0/Icon");
        Assert.True(Open(0));
        Assert.True(View.Find<Transform>("Slot 0/Button (use)").gameObject.activeSelf);
        // Opening one slot's panel closes any other. Clicking the open slot's icon again closes
        // it.
        Click("Slot 4/Icon");
        Assert.False(Open(0));
        Assert.True(Open(4));
        // Scrap is only craftable: it can be dropped, not used.
        Assert.False(View.Find<Transform>("Slot 4/Button (use)").gameObject.activeSelf);
        Click("Slot 4/Icon");
        Assert.False(Open(4));

        // The panel is opened, closed by a click after 2 s, and reopened. It is still open 2.5 s
        // later but shut by 3.1 s, so reopening restarts its time-out, which ends between those
        // two times.
        Click("Slot 0/Icon");
        EngineHost.Run(2);
        Click("Slot 0/Icon");
        Click("Slot 0/Icon");
        EngineHost.Run(2.5f);
        Assert.True(Open(0));
        EngineHost.Run(0.6f);
        Assert.False(Open(0));

        var slot0 = View.Find<Transform>("Slot 0").gameObject;
        // While dragging, an "icon" copy under the Canvas shows the dragged slot's sprite. A frame
        // later it is gone and the two shortcuts have swapped.
        View.Drag(slot0, View.Find<Transform>("Slot 1").gameObject);
        var dragged = View.Find<Transform>("Canvas").Find("icon");
        Assert.Equal("Pistol", dragged.GetComponent<Image>().sprite.name);
        EngineHost.Frame();
        Assert.True(dragged == null);
        Assert.Equal(("Rifle", "Pistol"), (Inventory.GetItemByShortCutIndex(1).name, Inventory.GetItemByShortCutIndex(2).name));

        // A slot dropped on a cell of the large inventory takes the cell's item; an empty slot is ignored.
        var cell = Inventory.AddItemToRaw(Prefab("Medkit"));
        View.Drag(slot0, cell.gameObject);
        Assert.Equal(("Medkit", "Medkit"), (Inventory.ItemsInInventory[0].Item.name, Icon(0)));
        // Drop(3) empties slot 3, whose single medkit is the one whose dragged-in empty slot then
        // changes nothing.
        Drop(3);
        View.Drag(View.Find<Transform>("Slot 3").gameObject, cell.gameObject);
        Assert.Equal(("Empty slot", 5), (Icon(3), Inventory.ItemsInInventory.Count));

        // Dropped on the cell itself, the slot and the cell swap their items; the large inventory shown, a cell that
        // updates itself shows its new item and its count.
        var collector = cell.transform.parent.GetComponent<GUIItemCollector>();
        (collector.Num, collector.UpdateEnabled) = (new GameObject("Num").AddComponent<Text>(), true);
        // The large inventory's panel is made active and a frame is run so the cell's own refresh
        // runs before the drag.
        Gm.LargeInventoryContent.parent.gameObject.SetActive(true);
        EngineHost.Frame();
        // The two items are captured before the drag so the swap can be checked both ways.
        var (mine, its) = (slot0.GetComponent<GUIItemCollector>().Item, collector.Item);
        View.Drag(slot0, collector.gameObject);
        EngineHost.Frame();
        Assert.Equal((its, mine), (slot0.GetComponent<GUIItemCollector>().Item, collector.Item));
        Assert.Equal(("Pistol", true), (cell.sprite.name, collector.Num.enabled));
    }

    [Fact]
    public void G9_RightMouseThrowsTheGrenadeThatHurtsByDistanceKillsAndLeavesTheInventory()
    {
        Play();
        // Equipping the grenade parents it on GrenadeBase and lists it in PlayerGrenades.
        Use(2);
        var grenade = Inventory.usingItem.GetComponent<Grenade>();
        Assert.Same(Player.GrenadeBase, grenade.transform.parent);
        Assert.Equal(new[] { grenade }, Player.PlayerGrenades);
        // One frame of the right button starts the throw. Since 0.3 s later it is still in hand,
        // frames are run until it leaves its parent.
        Input.SetMouseButton(1, true);
        EngineHost.Frame();
        Input.SetMouseButton(1, false);
        EngineHost.Run(0.3f);
        Assert.Same(Player.GrenadeBase, grenade.transform.parent);
        while (grenade.transform.parent != null) EngineHost.Frame();
        // Once thrown, the grenade is no longer among PlayerGrenades.
        Assert.Empty(Player.PlayerGrenades);
        EngineHost.Run(1.95f);
        Assert.True(grenade.transform.position.z > 3);

        // Zombies placed around it just before it goes off: two hurt already, one further, one reaching in but beyond its radius.
        var zombies = PUNEnemySpawner.current.Enemies;
        var health = zombies.Select(z => z.GetComponent<PUNHealth>()).ToArray();
        // The zombies stand 0.3 further in z and 0.9, 1.6, 2.8 and 0.9 across in x, so their flat
        // distances are about 0.95, 1.63, 2.82 and 0.95.
        var at = grenade.transform.position;
        for (int i = 0; i < 4; i++)
        {
            zombies[i].transform.position = new Vector3(at.x + new[] { 0.9f, -1.6f, 2.8f, -0.9f }[i], 0, at.z + 0.3f);
            zombies[i].SetActive(true);
        }
        (health[0].currentHealth, health[3].currentHealth) = (40, 10);
        float distance = 0;
        // Time.time < 4 bounds the wait. The distance is taken each frame, so it is the one at the
        // moment zombie 1 was hurt.
        while (health[1].currentHealth == 100 && Time.time < 4)
        {
            EngineHost.Frame();
            distance = (grenade.transform.position - zombies[1].transform.position).magnitude;
        }
        Assert.True(health[0].isDead && health[3].isDead);
        // The blast leaves health at 100 × distance / 2.5. For example, at 1.6 m zombie 1 keeps
        // 64, and beyond 2.5 m nothing is taken, which is why zombie 2 at 2.8 m keeps 100.
        Assert.Equal(100 * distance / 2.5f, health[1].currentHealth, 2);
        Assert.Equal(100, health[2].currentHealth);
        Assert.Equal(100, Health.currentHealth);
        // Two kills are counted in all, both by grenade, and the grenade count is saved in prefs.
        Assert.Equal((2, 2, 2), (PlayerData.EnemiesKilled, PlayerData.EnemiesKilledWithGrenade, PlayerPrefs.GetInt("ZombiesKilledWithGrenade")));
        // The frame lets the used grenade be destroyed and removed from the list, leaving slot 2
        // empty.
        EngineHost.Frame();
        Assert.DoesNotContain("Grenade", Held());
        Assert.True(grenade == null);
        Assert.Equal(("1 1 0 1 0", "Empty slot"), (Slots(), Icon(2)));
    }

    [Fact]
    public void G10_CraftingShowsTheNeedsTakesThemAndGivesTheResultOrAsksForTheRest()
    {
        Play();
        GatherScrap();
        // Slot 4 holds both scraps as one stack.
        Assert.Equal("1 1 1 1 2", Slots());
        Click("Open crafting");
        Assert.Equal(("Grenade", "Grenade"), (View.Find<Text>("Recipe 1/Name").text, View.Find<Image>("Recipe 1/Icon").sprite.name));
        // Recipe 2 makes a medkit from one scrap and one ammo. The scrap is ready (green, two
        // held), but the ammo is not (red), since GatherScrap used it. With two needs, Need 3 is
        // hidden.
        Click("Recipe 2/Craft");
        Assert.Equal(("Medkit", 2), (Gm.itemCrafter.ItemResult.name, Gm.itemCrafter.ItemNeeds.Length));
        Assert.Equal(("Scrap", "X 1 Ready", Color.green), (View.Find<Text>("Need 1/Name").text, View.Find<Text>("Need 1/Num").text, View.Find<Text>("Need 1/Num").color));
        Assert.Equal(("Ammo", "X 1", Color.red), (View.Find<Text>("Need 2/Name").text, View.Find<Text>("Need 2/Num").text, View.Find<Text>("Need 2/Num").color));
        Assert.False(View.Find<Transform>("Need 3").gameObject.activeSelf);
        Assert.True(View.Find<Transform>("GetRemainingItems").gameObject.activeSelf);
        // Asking for the rest closes crafting after a second and takes nothing from the slots.
        EngineHost.Run(1);
        Assert.False(View.Find<Transform>("Crafting").gameObject.activeSelf);
        Assert.Equal("1 1 1 1 2", Slots());

        Click("Open crafting");
        Click("Recipe 1/Craft");
        // The grenade recipe takes both scraps at once ("X 2"), so slot 4 empties before the
        // result arrives.
        Assert.Equal(("1 1 1 1 0", "Empty slot"), (Slots(), Icon(4)));
        Assert.Equal("X 2", View.Find<Text>("Need 1/Num").text);
        // The icon of an empty slot opens no panel.
        Click("Slot 4/Icon");
        Assert.False(Open(4));
        EngineHost.Run(1.5f);
        Assert.Equal("1 1 1 1 0", Slots());
        EngineHost.Run(0.6f);
        Assert.Equal(("1 1 1 1 1", "Grenade"), (Slots(), Icon(4)));
        // The crafted grenade arrives after 1.5 s but by 2.1 s and goes into slot 4 and the end of
        // the list.
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Medkit", "Grenade" }, Held());
    }

    [Fact]
    public void Grenades_EachTakesAnIconOfItsOwnAndAThrownOneLeavesItsOwnSlot()
    {
        Play();
        CraftGrenade();
        // No icon is left for a third grenade, though medkits still stack.
        Assert.False(Inventory.CanPickupItem(Prefab("Grenade")));
        // Both grenades take an icon of their own, so no icon is left for a third. A medkit stacks
        // onto the slot already holding medkits.
        Assert.True(Inventory.CanPickupItem(Prefab("Medkit")));
        Walk(-6);
        // The grenade on the ground is walked over but stays lying.
        Assert.True(Lying("Grenade").activeSelf);
        Assert.Equal("1 2 1 2 1", Slots());
        // Every inventory entry keeps an image.
        Assert.All(Inventory.ItemsInInventory, i => Assert.NotNull(i.Image));

        // Taken in hand, put back for the other one: the one in hand is thrown, and the right slot empties.
        var first = Inventory.ItemsInInventory[2].Item;
        // Taking the slot-4 grenade puts the slot-2 one back. After the throw, slot 2 shows a
        // grenade and slot 4 is empty.
        Use(2);
        Use(4);
        Input.SetMouseButton(1, true);
        EngineHost.Frame();
        Input.SetMouseButton(1, false);
        EngineHost.Run(3);
        Assert.Equal(("1 2 1 2 0", "Grenade", "Empty slot"), (Slots(), Icon(2), Icon(4)));
        // The first grenade survives, hidden, as the one grenade left in the list. The throw lands
        // far enough away to leave the player at 100.
        Assert.True(first != null && !first.gameObject.activeSelf);
        Assert.Equal(100, Health.currentHealth);
        Assert.Same(first, Inventory.ItemsInInventory.Single(i => i.Item.name == "Grenade").Item);
    }

    [Fact]
    public void Saving_KeepsBothGrenadesAndForgetsWhatWasCraftedAway()
    {
        Play();
        GatherScrap();
        // After 30 s the two scraps are found saved under AnnScrapAMOUNT.
        EngineHost.Run(30);
        Assert.Equal(2, PlayerPrefs.GetInt("AnnScrapAMOUNT"));
        Click("Open crafting");
        Click("Recipe 1/Craft");
        EngineHost.Run(2.1f);
        LeaveAndComeBack();
        // Back in the level, both grenades are restored and the scrap is not, having been crafted
        // away.
        Assert.Equal(new[] { "Pistol", "Rifle", "Grenade", "Grenade", "Medkit" }, Held());
        Assert.Equal("1 1 1 1 1", Slots());
    }
}
