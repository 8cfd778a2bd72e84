// The level's items as an editor would have set them, called by LevelScene: a material that
// is only craftable, the shortcut numbers, drag and drop on the inventory bar and the large inventory's
// cell, the crafting panel (recipes, their need rows) and pickups lying in the world.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class LevelItems
{
    static GameObject Go(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static Text Label(Transform parent, string name) => Go(name, parent).AddComponent<Text>();

    static Button Btn(Transform parent, string name, UnityEngine.Events.UnityAction click)
    {
        var go = Go(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(click);
        return button;
    }

    /// <summary>Adds the material Scrap to the item prefabs, numbers their shortcuts, and points the characters' throwing hand up.</summary>
    public static void Prefabs(Dictionary<string, Item> items, Item[] characters)
    {
        var go = EngineHost.MakeAsset(new GameObject("Scrap"));
        go.tag = "Item";
        var scrap = go.AddComponent<Item>();
        (scrap.Type, scrap.ItemName, scrap.Icon) = (Item.Types.OnlyCraftable, "Scrap", new Sprite { name = "Scrap" });
        Go("Glow", go.transform).AddComponent<ParticleSystem>();
        go.AddComponent<SphereCollider>().isTrigger = true;
        go.AddComponent<Pickup>();
        items["Scrap"] = scrap;
        int shortcut = 1;
        foreach (var item in items.Values) item.Shortcut = shortcut++;
        foreach (var c in characters) c.GetComponent<PUNPlayer>().GrenadeBase.localRotation = Quaternion.Euler(-35, 0, 0);
    }

    /// <summary>The scene's part: drag and drop, the crafting panel and its button, pickups behind the start.</summary>
    public static void Build(GameManager gm, Transform ui, Dictionary<string, Item> items)
    {
        foreach (var icon in gm.InventoryItemsImages)
        {
            var slot = icon.transform.parent.gameObject;
            slot.AddComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
            slot.AddComponent<DragShortcut>();
            slot.AddComponent<DropSwapShortcut>();
        }
        var cell = gm.ItemInLargeInventoryPrefab;
        cell.sizeDelta = new Vector2(50, 50);
        cell.gameObject.AddComponent<DropSwapItem>();
        cell.GetComponent<GUIItemCollector>().Icon.gameObject.AddComponent<DraggableItem>();

        var craft = Go("Crafting", ui, false);
        var loader = craft.AddComponent<GUICraftListLoader>();
        loader.Needs = Enumerable.Range(1, 3).Select(i =>
        {
            var row = Go("Need " + i, craft.transform).AddComponent<GUIItemDataNeed>();
            row.Icon = Go("Icon", row.transform).AddComponent<Image>();
            row.Name = Label(row.transform, "Name");
            row.Num = Label(row.transform, "Num");
            return row;
        }).ToArray();
        var recipes = new[] {
            (items["Grenade"], new[] { ("Scrap", 2) }),
            (items["Medkit"], new[] { ("Scrap", 1), ("Ammo", 1) }) };
        for (int i = 0; i < recipes.Length; i++)
        {
            var entry = Go("Recipe " + (i + 1), craft.transform).AddComponent<GUICraft>();
            entry.Icon = Go("Icon", entry.transform).AddComponent<Image>();
            entry.Name = Label(entry.transform, "Name");
            (entry.Index, entry.CrafterLoader) = (i, loader);
            entry.Crafter = new ItemCrafter { ItemResult = recipes[i].Item1, ItemNeeds = recipes[i].Item2
                .Select(n => new ItemNeed { ItemNeeded = items[n.Item1], Amount = n.Item2 }).ToArray() };
            Btn(entry.transform, "Craft", entry.Craft);
        }
        Btn(craft.transform, "Close", () => gm.ClosePanelByName("Crafting"));
        gm.Panels = gm.Panels.Append(craft).ToArray();
        Btn(ui, "Open crafting", () => gm.OpenPanelByName("Crafting"));

        // A row behind the start, that the player walks over backwards.
        var lying = new[] { "Ammo", "Scrap", "Scrap", "Medkit", "Rifle", "Grenade" };
        for (int i = 0; i < lying.Length; i++)
        {
            var pickup = Object.Instantiate(items[lying[i]].gameObject);
            pickup.name = lying[i];
            pickup.transform.position = new Vector3(0, 0, -5 - 2 * i);
        }
    }
}
