// Stand-in for the game's own classes (global namespace, as the game has them): the managers the
// mod asks about, the levels (a lobby, a plain level and two shop levels), the items, the team's
// money and purchases, and a shop manager that fills the shop's item volumes by the game's rules.
// Methods that the mod patches are kept from inlining.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    public enum itemType
    {
        drone, orb, cart, item_upgrade, player_upgrade, power_crystal, grenade, melee, healthPack, gun, tracker, mine,
        pocket_cart, tool, gun_rocket, truck_full
    }

    public static bool IsMultiplayer() { return PhotonNetwork.CurrentRoom != null; }
    public static bool IsMasterClient() { return PhotonNetwork.IsMasterClient; }
    public static bool IsMasterClientOrSingleplayer() { return !IsMultiplayer() || IsMasterClient(); }
    public static bool RunIsShop() { return RunManager.instance != null && RunManager.instance.levelCurrent != null && RunManager.instance.levelCurrent.ShopLayout > 0; }

    /// <summary>Whether the mouse is over the game's HUD: a free cursor on the screen counts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UIMouseHover()
    {
        var m = Input.mousePosition;
        return Cursor.visible && m.x >= 0f && m.y >= 0f && m.x < Screen.width && m.y < Screen.height;
    }
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    private void Awake() { instance = this; }
}

public class Level
{
    public string Name;
    /// <summary>0 for a level that is not a shop, else which shop layout (1 or 2).</summary>
    public int ShopLayout;
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public Level levelCurrent;
    public readonly Level levelLobby = new Level { Name = "Lobby" };
    public readonly Level levelMain = new Level { Name = "Level" };
    public readonly Level levelShop1 = new Level { Name = "Shop 1", ShopLayout = 1 };
    public readonly Level levelShop2 = new Level { Name = "Shop 2", ShopLayout = 2 };

    private void Awake() { instance = this; }

    public void ChangeLevel(Level level)
    {
        levelCurrent = level;
        LevelGenerator.Instance.StartCoroutine(LevelGenerator.Instance.Generate(level));
    }
}

public class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Start, Main, Outro, End }
    public static GameDirector instance;
    public gameState currentState = gameState.Load;
    private void Awake() { instance = this; }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    /// <summary>While above 0, the player's own input is ignored; it runs down with time.</summary>
    public float InputDisableTimer;
    private void Awake() { instance = this; transform.position = new Vector3(0f, 0f, 0f); }
    private void Update() { InputDisableTimer = Mathf.Max(0f, InputDisableTimer - Time.deltaTime); }
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public float disableAimingTimer;
    private void Awake() { instance = this; }
    private void Update() { disableAimingTimer = Mathf.Max(0f, disableAimingTimer - Time.deltaTime); }
    public void DisableAiming(float time) { disableAimingTimer = Mathf.Max(disableAimingTimer, time); }
}

public class Item
{
    public string itemName;
    public SemiFunc.itemType itemType;
    /// <summary>Price in thousands.</summary>
    public int value;
    /// <summary>How many of it the game puts in a shop at most.</summary>
    public int maxAmountInShop = 1;
    /// <summary>The game sells it only maxPurchaseAmount times in a run.</summary>
    public bool maxPurchase;
    public int maxPurchaseAmount;
    public override string ToString() { return itemName; }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public readonly Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    /// <summary>Bought in this run, per item name.</summary>
    public readonly Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    /// <summary>The team's money, in thousands.</summary>
    public int runCurrency = 25;

    private void Awake() { instance = this; }
    private void Start() { LoadItems(); }

    /// <summary>The game's own items; other mods add theirs to itemDictionary.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadItems()
    {
        void Add(string name, SemiFunc.itemType type, int price, int inShop, int onlyOnce = 0)
        {
            itemDictionary[name] = new Item { itemName = name, itemType = type, value = price, maxAmountInShop = inShop, maxPurchase = onlyOnce > 0, maxPurchaseAmount = onlyOnce };
        }
        Add("Item Upgrade Player Health", SemiFunc.itemType.item_upgrade, 6, 3);
        Add("Item Upgrade Player Stamina", SemiFunc.itemType.item_upgrade, 5, 3);
        Add("Item Upgrade Player Strength", SemiFunc.itemType.item_upgrade, 8, 3);
        Add("Item Upgrade Map Player Count", SemiFunc.itemType.item_upgrade, 4, 1, onlyOnce: 1);
        Add("Item Health Pack Small", SemiFunc.itemType.healthPack, 2, 4);
        Add("Item Health Pack Large", SemiFunc.itemType.healthPack, 6, 2);
        Add("Item Power Crystal", SemiFunc.itemType.power_crystal, 8, 1);
        Add("Item Melee Baseball Bat", SemiFunc.itemType.melee, 5, 1);
        Add("Item Melee Sledge Hammer", SemiFunc.itemType.melee, 12, 1);
        Add("Item Gun Handgun", SemiFunc.itemType.gun, 18, 1);
        Add("Item Gun Shotgun", SemiFunc.itemType.gun, 35, 1);
        Add("Item Grenade Explosive", SemiFunc.itemType.grenade, 4, 2);
        Add("Item Grenade Stun", SemiFunc.itemType.grenade, 3, 2);
        Add("Item Mine Explosive", SemiFunc.itemType.mine, 6, 1);
        Add("Item Rocket Launcher", SemiFunc.itemType.gun_rocket, 60, 1);
        Add("Item Drone Battery", SemiFunc.itemType.drone, 9, 1);
        Add("Item Drone Feather", SemiFunc.itemType.drone, 11, 1);
        Add("Item Orb Zero Gravity", SemiFunc.itemType.orb, 10, 1);
        Add("Item Valuable Tracker", SemiFunc.itemType.tracker, 7, 1);
        Add("Item Tool Wrench", SemiFunc.itemType.tool, 3, 1);
        Add("Item Cart Medium", SemiFunc.itemType.cart, 15, 1);
        Add("Item Cart Small", SemiFunc.itemType.pocket_cart, 10, 1);
        Add("Item Vehicle Truck", SemiFunc.itemType.truck_full, 40, 1);
    }

    public int Purchased(string itemName) { return itemsPurchased.TryGetValue(itemName, out var n) ? n : 0; }

    public void ItemPurchase(string itemName)
    {
        itemsPurchased[itemName] = Purchased(itemName) + 1;
        runCurrency -= itemDictionary[itemName].value;
    }
}

/// <summary>A spot in the shop that holds one item.</summary>
public class ItemVolume : MonoBehaviour { }

/// <summary>An item standing in the level.</summary>
public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public ItemVolume volume;
    /// <summary>Still where the shop put it, and nobody holds it.</summary>
    public bool OnVolume => volume != null && !GetComponent<PhysGrabObject>().grabbed && Vector3.Distance(volume.transform.position, transform.position) < 0.1f;
}

public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;

    public void Grab()
    {
        grabbed = true;
        transform.position = PlayerController.instance.transform.position + new Vector3(0f, 1.2f, 0.5f);
    }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    /// <summary>How many items the game puts out per visit.</summary>
    public const int ItemsPerVisit = 16;
    /// <summary>The chance that an item the team can't afford is still in the running.</summary>
    public const float DearItemChance = 0.25f;

    public List<ItemVolume> itemVolumes = new List<ItemVolume>();
    public List<Item> potentialItems = new List<Item>();
    public int itemSpawnTargetAmount;

    private void Awake() { instance = this; }

    /// <summary>Fills the shop; only the host (or single player) does, the others get its items.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShopInitialize()
    {
        if (!SemiFunc.RunIsShop() || !SemiFunc.IsMasterClientOrSingleplayer()) return;
        itemSpawnTargetAmount = ItemsPerVisit;
        GetAllItemVolumesInScene();
        GetAllItemsFromStatsManager();
        Shuffle(potentialItems);
        int spawned = 0;
        foreach (var volume in itemVolumes)
        {
            if (spawned >= itemSpawnTargetAmount || potentialItems.Count == 0) break;
            SpawnItem(potentialItems[0], volume);
            potentialItems.RemoveAt(0);
            spawned++;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemVolumesInScene()
    {
        itemVolumes = Object.FindObjectsOfType<ItemVolume>().ToList();
        Shuffle(itemVolumes);
    }

    /// <summary>Each item as often as it may be in the shop; most items the team can't afford are left out.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager()
    {
        potentialItems.Clear();
        var stats = StatsManager.instance;
        foreach (var item in stats.itemDictionary.Values)
        {
            int amount = item.maxAmountInShop;
            if (item.maxPurchase) amount = Mathf.Min(amount, item.maxPurchaseAmount - stats.Purchased(item.itemName));
            if (item.value > stats.runCurrency && Random.value > DearItemChance) continue;
            for (int i = 0; i < amount; i++) potentialItems.Add(item);
        }
    }

    public GameObject SpawnItem(Item item, ItemVolume volume)
    {
        var g = new GameObject(item.itemName);
        g.transform.SetParent(LevelGenerator.Instance.LevelParent.transform, false);
        g.transform.position = volume.transform.position;
        g.transform.rotation = volume.transform.rotation;
        g.AddComponent<PhysGrabObject>();
        var a = g.AddComponent<ItemAttributes>();
        a.item = item;
        a.volume = volume;
        return g;
    }

    private static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public GameObject LevelParent;

    private void Awake() { Instance = this; }

    /// <summary>The old level goes at the end of this frame; the new one stands the next frame,
    /// then the shop is filled.</summary>
    public IEnumerator Generate(Level level)
    {
        Generated = false;
        GameDirector.instance.currentState = GameDirector.gameState.Load;
        if (LevelParent != null) Destroy(LevelParent);
        yield return null;
        LevelParent = new GameObject("Level Generator - " + level.Name);
        if (level.ShopLayout == 1) BuildShop(24f, 16f, new[] { -8f, -2.5f }, new[] { 2.5f, 8f }, true);
        else if (level.ShopLayout == 2) BuildShop(16f, 12f, new[] { -5f }, new[] { -5f, 0.5f }, false);
        else BuildRoom(20f, 20f);
        PlayerController.instance.transform.position = new Vector3(0f, 0f, 0f);
        if (level.ShopLayout > 0) ShopManager.instance.ShopInitialize();
        Generated = true;
        GameDirector.instance.currentState = GameDirector.gameState.Main;
    }

    private Transform Box(string name, Vector3 center, Vector3 size)
    {
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.SetParent(LevelParent.transform, false);
        g.transform.localPosition = center;
        g.transform.localScale = size;
        return g.transform;
    }

    /// <summary>A floor of w x d around the origin, walls outside it, a door in the west wall.</summary>
    private void BuildRoom(float w, float d)
    {
        Box("Floor", new Vector3(0f, -0.1f, 0f), new Vector3(w, 0.2f, d));
        Box("Wall", new Vector3(0f, 2f, d / 2f + 0.15f), new Vector3(w + 0.6f, 4f, 0.3f));
        Box("Wall", new Vector3(0f, 2f, -d / 2f - 0.15f), new Vector3(w + 0.6f, 4f, 0.3f));
        Box("Wall", new Vector3(w / 2f + 0.15f, 2f, 0f), new Vector3(0.3f, 4f, d));
        Box("Wall", new Vector3(-w / 2f - 0.15f, 2f, 0f), new Vector3(0.3f, 4f, d));
        Box("Door", new Vector3(-w / 2f + 1f, 1.5f, 0f), new Vector3(2f, 3f, 3f));
    }

    /// <summary>The game's shelves (5 m, ten item volumes each) along the north and south walls
    /// at the given x, and a counter along the east wall; with room left on the walls for extra
    /// shelves (the first layout has two such places, the second one).</summary>
    private void BuildShop(float w, float d, float[] north, float[] south, bool southFree)
    {
        BuildRoom(w, d);
        Box("Shop Counter", new Vector3(w / 2f - 0.5f, 0.55f, 0f), new Vector3(1f, 1.1f, d));
        foreach (var x in north) Shelf(new Vector3(x, 0f, d / 2f - 0.4f));
        foreach (var x in south) Shelf(new Vector3(x, 0f, -d / 2f + 0.4f));
        if (!southFree) Box("Shop Counter", new Vector3(w / 4f + 0.75f, 0.55f, -d / 2f + 0.5f), new Vector3(w / 2f - 3.5f, 1.1f, 1f));
    }

    private void Shelf(Vector3 at)
    {
        var shelf = Box("Shop Shelf", at + new Vector3(0f, 1.25f, 0f), new Vector3(5f, 2.5f, 0.8f));
        for (int i = 0; i < 10; i++)
        {
            var v = new GameObject("Item Volume");
            v.transform.SetParent(LevelParent.transform, false);
            v.transform.localPosition = at + new Vector3(-2f + (i % 5), i < 5 ? 0.8f : 1.6f, 0f);
            v.AddComponent<ItemVolume>();
        }
    }
}

/// <summary>The game's start: its managers, each on its own object, and the lobby.</summary>
public static class GameStart
{
    public static void Boot()
    {
        foreach (var manager in new[] { typeof(GameManager), typeof(RunManager), typeof(GameDirector), typeof(StatsManager), typeof(ShopManager), typeof(LevelGenerator), typeof(PlayerController), typeof(InputManager) })
            new GameObject(manager.Name).AddComponent(manager);
        RunManager.instance.ChangeLevel(RunManager.instance.levelLobby);
    }
}
