// The start: stands in for the game's executable with the BepInEx loader in it. It does the
// loader's part (the manager object with ExtraShelvesPlugin and any plug-in in
// BepInEx/plugins/*.dll), then the game's part, and runs frames as commands on standard input ask.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using ExtraShelves;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public static class Host
{
    private const string Help = "commands: frames N | key NAME | click X Y | drag X1 Y1 X2 Y2 | type TEXT | screen | lobby | level | shop N"
        + " | mp off|host|client | buy ITEM | grab ITEM | tree [TEXT] | quit";

    private static readonly Room SharedRoom = new Room { Name = "Room" };

    private static void Main()
    {
        Start();
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null && Do(line)) { }
        Engine.Quit();
    }

    /// <summary>A fresh world: the loader's part, then the game's, in single player.</summary>
    public static void Start()
    {
        Engine.Reset();
        // Real Photon PUN has no setters for CurrentRoom or IsMasterClient, which change only by
        // joining or leaving a room and by master-client handover; this stub lets the Host assign
        // both directly, so each fresh world starts outside any room and counted as master.
        PhotonNetwork.CurrentRoom = null;
        PhotonNetwork.IsMasterClient = true;
        SharedRoom.CustomProperties.Clear();
        Chainloader.Start(typeof(ExtraShelvesPlugin));
        GameStart.Boot();
        Frames(3);
    }

    /// <summary>Runs one command line; false for quit.</summary>
    public static bool Do(string line)
    {
        line = line.Trim();
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        try
        {
            return Run(a[0].ToLowerInvariant(), a, line);
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine("? " + e.Message + "  (" + Help + ")");
            return true;
        }
    }

    private static bool Run(string cmd, string[] a, string line)
    {
        switch (cmd)
        {
            case "frames": Frames(int.Parse(a[1], CultureInfo.InvariantCulture)); break;
            case "key":
                var code = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                Engine.Frame(new List<Event> { new Event { type = EventType.KeyDown, keyCode = code } });
                break;
            case "click":
                var at = new Vector2(F(a[1]), F(a[2]));
                Mouse(EventType.MouseDown, at);
                Mouse(EventType.MouseUp, at);
                break;
            case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4]))); break;
            case "type":
                string text = line.Substring(line.IndexOf(' ') + 1);
                Engine.Frame(text.Select(c => new Event { type = EventType.KeyDown, character = c }).ToList());
                break;
            case "screen":
                foreach (var d in GUIUtility.drawnTexts.OrderBy(d => Mathf.RoundToInt(d.rect.y)).ThenBy(d => d.rect.x))
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,5:0} {1,5:0} {2,4:0}x{3,-3:0} {4}", d.rect.x, d.rect.y, d.rect.width, d.rect.height, d.text.Replace("\n", " / ")));
                break;
            case "lobby": Go(RunManager.instance.levelLobby); break;
            case "level": Go(RunManager.instance.levelMain); break;
            case "shop": Go(a.Length > 1 && a[1] == "2" ? RunManager.instance.levelShop2 : RunManager.instance.levelShop1); break;
            case "mp":
                // Entering "multiplayer" is one assignment here rather than a network join: any
                // word but off puts this machine in the one shared room at once, with no callbacks
                // or server round trip as real PUN would have.
                PhotonNetwork.CurrentRoom = a[1] == "off" ? null : SharedRoom;
                PhotonNetwork.IsMasterClient = a[1] != "client";
                Console.WriteLine("multiplayer: " + a[1]);
                Frames(1);
                break;
            case "buy":
                var bought = Find(a);
                StatsManager.instance.ItemPurchase(bought.item.itemName);
                UnityEngine.Object.Destroy(bought.gameObject);
                Console.WriteLine("bought " + bought.item.itemName + " (" + StatsManager.instance.Purchased(bought.item.itemName) + " this run, team money " + StatsManager.instance.runCurrency + "K)");
                Frames(1);
                break;
            case "grab":
                var held = Find(a);
                held.GetComponent<PhysGrabObject>().Grab();
                Console.WriteLine("holding " + held.item.itemName);
                Frames(1);
                break;
            case "tree":
                string filter = a.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
                foreach (var g in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Tree(g, filter, 0, filter.Length == 0);
                break;
            case "quit": return false;
            default: Console.WriteLine(Help); break;
        }
        return true;
    }

    private static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    private static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

    private static void Mouse(EventType type, Vector2 at) { Engine.Frame(new List<Event> { new Event { type = type, mousePosition = at } }); }

    /// <summary>Press, then move in steps over a third of a second, hold still a moment, release.</summary>
    private static void Drag(Vector2 from, Vector2 to)
    {
        Mouse(EventType.MouseDown, from);
        for (int i = 1; i <= 20; i++) Mouse(EventType.MouseDrag, from + (to - from) * (i / 20f));
        for (int i = 0; i < 10; i++) Mouse(EventType.MouseDrag, to);
        Mouse(EventType.MouseUp, to);
    }

    /// <summary>Changes the level and runs frames until it is generated.</summary>
    private static void Go(Level level)
    {
        RunManager.instance.ChangeLevel(level);
        for (int i = 0; i < 100 && !LevelGenerator.Instance.Generated; i++) Engine.Frame();
        Frames(2);
        Console.WriteLine("level: " + level.Name + (level.ShopLayout > 0 ? ", " + UnityEngine.Object.FindObjectsOfType<ItemAttributes>().Length + " items for sale" : ""));
    }

    /// <summary>A standing item whose name holds the given words.</summary>
    private static ItemAttributes Find(string[] a)
    {
        string name = string.Join(" ", a.Skip(1));
        return UnityEngine.Object.FindObjectsOfType<ItemAttributes>().FirstOrDefault(i => i.item.itemName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0 && i.OnVolume)
            ?? throw new ArgumentException("no item \"" + name + "\" stands in the shop");
    }

    private static void Tree(Transform t, string filter, int depth, bool show)
    {
        show = show || t.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        if (show)
        {
            var parts = t.gameObject.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c is Renderer || c is Light || c is BoxCollider ? c.ToString() : c.GetType().Name);
            Console.WriteLine(new string(' ', depth * 2) + t.name + " " + t.position + (t.gameObject.activeSelf ? "" : " (inactive)") + (parts.Any() ? "  [" + string.Join("; ", parts) + "]" : ""));
        }
        foreach (Transform child in t) Tree(child, filter, show ? depth + 1 : depth, show);
    }
}
