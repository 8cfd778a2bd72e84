// The start: does the engine's part and no more. It registers the scenes, loads the menu, runs the
// frames, takes the player's input as typed lines and prints what the screen shows and the log.
// Usage: dotnet run --project example [-- --prefs file.json]   (or env ZS_PREFS; default playerprefs.json)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Commands are parsed and values printed with the invariant culture, so "0.5" reads and prints the
// same whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
int at = Array.IndexOf(args, "--prefs");
// A "--prefs" given as the last argument, with no path after it, is ignored.
if (at >= 0 && at + 1 < args.Length) PlayerPrefs.FilePath = args[at + 1];
var log = new List<string>();
// Plain logs are kept as their text and other types get their type as a prefix, such as "Warning:
// ..."; View.Print shows and then clears them.
Debug.LogHandler = (type, text) => log.Add(type == LogType.Log ? text : type + ": " + text);
// Scenes must be registered before "Menu" can be loaded by name.
Scenes.Register();
SceneManager.LoadScene("Menu");
// Runs the engine for one second, the same as "wait 1", so the menu is built before the first
// print.
EngineHost.Run(1);
View.Print(log);
string line;
// The loop ends when the game asks to quit, when input runs out, or on "quit", which returns from
// the program.
while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
{
    // With piped or file input the command is echoed, so the transcript shows each command above
    // its output.
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    // Splits into at most three words and keeps the third whole, so "type Name Bob Smith" gives
    // "Bob Smith" as w[2].
    var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    // rest is all text after the command word, so "click Play Online" looks for "Play Online".
    string a1 = w.Length > 1 ? w[1] : "", rest = line.Trim().Substring(w[0].Length).Trim();
    // Only an exact third word "down" presses; a missing or other word releases.
    bool down = w.Length > 2 && w[2] == "down";
    float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    // A bad number, an unknown enum name, a missing word or a First with no match lands in the
    // catch below, which prints "bad command" and skips the frame run.
    try
    {
        switch (w[0])
        {
            case "quit": return;
            case "click":
                var b = View.Find<Button>(rest);
                // A name that matches nothing and a press that returns false both print the
                // message.
                if (b == null || !b.Press()) Console.WriteLine("no button to click: " + rest);
                break;
            // A name that matches nothing does nothing, and an object with no Hover method is
            // allowed.
            case "hover": View.Find<Transform>(rest)?.gameObject.SendMessage("Hover", SendMessageOptions.DontRequireReceiver); break;
            case "drag":
                var ends = rest.Split(" onto ");
                // Needs exactly one " onto ", so "drag Slot 1 onto Slot 3" splits into "Slot 1"
                // and "Slot 3".
                if (ends.Length != 2 || View.Find<Transform>(ends[0]) is not Transform from || View.Find<Transform>(ends[1]) is not Transform to) { Console.WriteLine("nothing to drag: " + rest); break; }
                View.Drag(from.gameObject, to.gameObject);
                break;
            case "type":
                var f = View.Find<InputField>(a1);
                if (f == null) { Console.WriteLine("no field: " + a1); break; }
                f.text = w.Length > 2 ? w[2] : "";
                // The text is copied into every Text under the field, inactive ones included,
                // because the screen print reads Text components and not fields.
                foreach (var t in f.GetComponentsInChildren<Text>(true)) t.text = f.text;
                break;
            // Key names ignore case, so "key space down" works.
            case "key": Input.SetKey(Enum.Parse<KeyCode>(a1, true), down); break;
            case "axis": Input.SetAxis(a1, F(w[2])); break;
            case "mouse": Input.SetMouseButton(int.Parse(a1), down); break;
            case "scroll":
                var sb = View.Find<Scrollbar>(a1); var sl = View.Find<Slider>(a1);
                // When both exist under the same name, the scrollbar is set and the slider is not.
                if (sb != null) sb.value = F(w[2]); else if (sl != null) sl.value = F(w[2]); else Console.WriteLine("no scrollbar: " + a1);
                break;
            case "wait": EngineHost.Run(F(a1)); break;
            case "platform": Application.platform = Enum.Parse<RuntimePlatform>(a1, true); break;
            case "touch": UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetButton(a1, down); break;
            case "stick": UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis(a1, F(w[2])); break;
            case "ad": UnityEngine.Advertisements.Advertisement.NextResult = Enum.Parse<UnityEngine.Advertisements.ShowResult>(a1, true); break;
            // "down" makes the server unreachable and the internet NotReachable; any other word
            // makes both reachable.
            case "server": PhotonServer.Reachable = a1 != "down"; Application.internetReachability = a1 != "down" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; break;
            case "peer": // another copy of the game: open <room> <max> <map> <nick> | join <room> <nick> | spawn <nick> | leave <nick>
                var p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The room is opened with the map from p[3] under "m" and 1 under "r".
                if (p[0] == "open") PhotonServer.OpenRoom(p[1], int.Parse(p[2]), new ExitGames.Client.Photon.Hashtable { { "m", p[3] }, { "r", 1 } }, p[4]);
                else if (p[0] == "join") PhotonServer.Join(p[1], p[2]);
                else if (p[0] == "spawn") // his character in our level, and the names he sends
                {
                    // Spawns the named other player's character at (2, 0, 2); an unknown nick
                    // throws and is reported as a bad command.
                    PhotonServer.Instantiate(PhotonNetwork.otherPlayers.First(x => x.NickName == p[1]), "PlayerOldMan", new Vector3(2, 0, 2), Quaternion.identity);
                    // The name and score RPCs follow, so the screen lists the newly spawned
                    // player.
                    PhotonServer.RPC(GameManager.current.photonView, "SetPlayersNames");
                    PhotonServer.RPC(GameManager.current.photonView, "SetPlayersScore");
                }
                else PhotonServer.Leave(PhotonServer.Rooms.SelectMany(r => r.Players).First(x => x.NickName == p[1]));
                break;
            // Unknown commands skip the frame run and print.
            default: Console.WriteLine("commands: click|hover <name or path>, drag <name or path> onto <name or path>, type <field> <text>, key <KeyCode> down|up, axis <name> <value>, mouse <0|1> down|up, scroll <name> <value>, ad finished|skipped|failed, platform <name>, touch <button> down|up, stick <axis> <value>, wait <seconds>, server up|down, peer open <room> <max> <map> <nick>|join <room> <nick>|spawn <nick>|leave <nick>, quit"); continue;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException) { Console.WriteLine("bad command: " + line); continue; }
    // Each handled command is followed by one second of frames and a print of the screen and log.
    EngineHost.Run(1);
    View.Print(log);
}

/// <summary>The scenes in build order: the menu, then the levels that src loads by name.</summary>
public static partial class Scenes
{
    /// <summary>Menu.Maps, LevelSettings.MapName and MenuManager.currentScene name these.</summary>
    public static readonly string[] Levels = MenuScene.Maps;

    public static void Register()
    {
        // Prefabs come first, so OnlineLevel can add its parts to them before any scene is built.
        AddPrefabs();
        OnlineLevel.AddPrefabs();
        SceneManager.AddScene("Menu", MenuScene.Build);
        // Each loop pass has its own level variable, so every scene's builder builds its own map.
        foreach (var level in Levels) SceneManager.AddScene(level, () => BuildLevel(level));
    }

    // example/LevelScene.cs supplies these: the level's prefabs (Resources) and the level scene.
    static partial void AddPrefabs();
    static partial void BuildLevel(string name);
}

/// <summary>What the screen shows: visible texts, bar values and the buttons a click reaches; and finding them by name.</summary>
public static class View
{
    public static bool Visible(GameObject go)
    {
        // An object that is inactive or not under a canvas is never drawn.
        if (!go.activeInHierarchy || go.GetComponentInParent<Canvas>() == null) return false; // UI draws only under a canvas
        for (var t = go.transform; t != null; t = t.parent)
            if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0)) return false;
        return true;
    }
    static bool Clickable(Button b) => b.isActiveAndEnabled && b.IsInteractable() && Visible(b.gameObject) &&
        Groups(b).All(g => g.blocksRaycasts);
    static IEnumerable<CanvasGroup> Groups(Component c)
    {
        for (var t = c.transform; t != null; t = t.parent) foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled) yield return g;
    }

    /// <summary>
    /// A segment matches by object name or by the text of an enabled Text on the object or its
    /// direct children, ignoring case, so a button whose child label reads "Play" matches "Play".
    /// </summary>
    static bool Is(Transform t, string seg) => string.Equals(t.name, seg, StringComparison.OrdinalIgnoreCase) ||
        t.GetComponents<Text>().Concat(t.Cast<Transform>().SelectMany(c => c.GetComponents<Text>()))
            .Any(x => x.enabled && string.Equals(x.text, seg, StringComparison.OrdinalIgnoreCase));

    /// <summary>By name, path ("Pistol/Buy") or label; an ancestor in the path may be matched by its label ("Bob/Play").</summary>
    public static T Find<T>(string path) where T : Component
    {
        var segs = path.Split('/');
        bool Match(Transform t)
        {
            // The last segment must match the object itself.
            if (!Is(t, segs[^1])) return false;
            int i = segs.Length - 2;
            // Earlier segments are matched from the nearest ancestor outward and non-matching
            // ancestors are skipped; for "Bob/Play", i starts at 0 and becomes -1 once some
            // ancestor matches "Bob".
            for (var p = t.parent; p != null && i >= 0; p = p.parent) if (Is(p, segs[i])) i--;
            return i < 0;
        }
        var found = EngineHost.Objects.SelectMany(g => g.GetComponents<T>()).Where(c => Match(c.transform)).ToList();
        var all = found.ToList();
        // A match nested inside another match is dropped; all is a separate copy, so removing
        // items does not change the check.
        found.RemoveAll(c => all.Any(o => c.transform.parent != null && c.transform.parent.IsChildOf(o.transform))); // the outermost
        // the last in the hierarchy is drawn on top and takes the click
        return found.LastOrDefault(c => c is Button b ? Clickable(b) : Visible(c.gameObject)) ?? found.FirstOrDefault();
    }

    // the path below the root (the canvas)
    /// <summary>A pointer dragged from one object and released over another: the handlers the event system would call.</summary>
    public static void Drag(GameObject from, GameObject to)
    {
        var data = new UnityEngine.EventSystems.PointerEventData { pointerDrag = from, pointerEnter = to, position = new Vector2(100, 40) };
        // Handlers run in the order begin drag, drag, drop on the target, end drag on the source,
        // so the end handler runs after the drop.
        foreach (var h in from.GetComponents<UnityEngine.EventSystems.IBeginDragHandler>()) h.OnBeginDrag(data);
        foreach (var h in from.GetComponents<UnityEngine.EventSystems.IDragHandler>()) h.OnDrag(data);
        foreach (var h in to.GetComponents<UnityEngine.EventSystems.IDropHandler>()) h.OnDrop(data);
        foreach (var h in from.GetComponents<UnityEngine.EventSystems.IEndDragHandler>()) h.OnEndDrag(data);
    }

    /// <summary>
    /// The root is left out, so Canvas/Panel/Title prints as "Panel/Title" and a root prints only
    /// its own name.
    /// </summary>
    static string Path(Transform t) => t.parent == null || t.parent.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    public static void Print(List<string> log)
    {
        foreach (var t in EngineHost.Objects.SelectMany(g => g.GetComponents<Text>()))
            if (t.enabled && t.text != "" && Visible(t.gameObject)) Console.WriteLine("  " + Path(t.transform) + ": " + t.text.Replace("\n", " | "));
        foreach (var i in EngineHost.Objects.SelectMany(g => g.GetComponents<Image>()))
            if (i.enabled && !string.IsNullOrEmpty(i.sprite?.name) && Visible(i.gameObject)) Console.WriteLine("  " + Path(i.transform) + ": [" + i.sprite.name + "]");
        foreach (var go in EngineHost.Objects.Where(Visible))
            foreach (var v in go.GetComponents<Scrollbar>().Select(x => x.value).Concat(go.GetComponents<Slider>().Select(x => x.value)))
                Console.WriteLine("  " + Path(go.transform) + " = " + v.ToString("0.##", CultureInfo.InvariantCulture));
        var buttons = EngineHost.Objects.SelectMany(g => g.GetComponents<Button>()).Where(Clickable).Select(b => b.name);
        // Prints clickable button names in brackets, like "[Play] [Quit]", and "[]" when there are
        // none.
        Console.WriteLine("  [" + string.Join("] [", buttons) + "]");
        foreach (var l in log) Console.WriteLine("  log: " + l);
        // Clearing the log makes each entry print only once.
        log.Clear();
    }
}
