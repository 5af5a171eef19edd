/*
 * Drives the plugin end to end on the example store and checks which outlines it lights and in
 * what colour. xUnit makes a new PluginTests for each test, so the field initializer builds a
 * fresh level with product 0 in hand. Load writes any settings text, then adds the plugin to a new
 * manager, and Frame sends one Update and gathers the lit effects. The constructor and Dispose
 * delete the config file so no test sees another's settings. StockRulesTests checks the capacity
 * and fill arithmetic alone, without a scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HighlightBoxPlaces;
using HighlightPlus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public sealed class PluginTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/HighlightBoxPlaces.cfg";
    /// <summary>
    /// The default colours, which the file stores as hex: Empty's .25 green is .25 × 255 = 63.75,
    /// rounded to 64, or 40, giving FF4033FF.
    /// </summary>
    private static readonly Color Empty = new Color(1f, .25f, .2f), Partial = new Color(1f, .75f, .15f), Full = new Color(.2f, .9f, .4f), Storage = new Color(.15f, .65f, 1f);
    private GameObject level = Store.Build(0), manager;
    private Plugin plugin;

    public PluginTests() { Directory.CreateDirectory("BepInEx/config"); File.Delete(ConfigPath); }
    /// <summary>
    /// manager is still null when a test never loaded, and Destroy returns at once on null.
    /// </summary>
    public void Dispose() { UnityEngine.Object.Destroy(level); UnityEngine.Object.Destroy(manager); File.Delete(ConfigPath); }

    private void Load(string settings = null)
    {
        UnityEngine.Object.Destroy(manager);
        // Written before the plugin exists because its base constructor, run by AddComponent,
        // reads the file.
        if (settings != null) File.WriteAllText(ConfigPath, settings);
        manager = new GameObject("BepInEx_Manager"); plugin = manager.AddComponent<Plugin>();
    }

    /// <summary>
    /// ToDictionary throws if two lit effects share a target name, so such a duplicate fails the
    /// test.
    /// </summary>
    private Dictionary<string, Color> Frame()
    {
        manager.SendMessage("Update");
        return plugin.GetComponentsInChildren<HighlightEffect>().Where(e => e.highlighted).ToDictionary(e => e.target.gameObject.name, e => e.outlineColor);
    }

    private PlayerNetwork Player { get { return level.transform.Find("Player").GetComponent<PlayerNetwork>(); } }

    [Fact]
    public void LoadingWritesDefaultsAndTakesEditedClampedValues()
    {
        Load();
        string[] lines = File.ReadAllLines(ConfigPath).Where(l => l.Contains(" = ")).ToArray();
        Assert.Equal(new[] { "Enabled = true", "Storage = true", "Through Walls = true", "Refresh Interval = 0.25", "Empty = FF4033FF", "Needs Stock = FFBF26FF", "Full = 33E666FF", "Storage = 26A6FFFF" }, lines);
        // Refresh Interval 5 comes back as 2 and 0 as 0.1, so the setting is held to 0.1 to 2
        // seconds, and the clamped value is what gets written back.
        Load("[General]\nEnabled = false\n[Display]\nRefresh Interval = 5\n");
        Assert.Contains("Enabled = false", File.ReadAllLines(ConfigPath));
        Assert.Contains("Refresh Interval = 2", File.ReadAllLines(ConfigPath));
        Load("[Display]\nRefresh Interval = 0\n");
        Assert.Contains("Refresh Interval = 0.1", File.ReadAllLines(ConfigPath));
    }

    [Fact]
    public void ShelvesTakeTheColourOfTheirStock()
    {
        Transform shelves = level.transform.Find("Shelves");
        // Each call takes the class, then (product, quantity) pairs: Stocked holds a full row of
        // 8, Bare two empty rows, and Without only product 1.
        Store.Shelf(shelves, "Stocked", 0, 0, 8);
        Store.Shelf(shelves, "Bare", 0, 0, 0, 0, 0);
        Store.Shelf(shelves, "OtherClass", 1, 0, 0);
        Data_Container restricted = Store.Shelf(shelves, "Restricted", 0, 0, 0); restricted.isVolumeRestricted = true; restricted.productVolumeLimit = 1f;
        Store.Shelf(shelves, "Without", 0, 1, 0);
        Load();
        Dictionary<string, Color> outlines = Frame();
        // Only rows holding the held product 0 are lit; OtherClass, Restricted and Without get
        // nothing. Shelf, with an empty, a part-filled and a full row, takes Partial.
        Assert.Equal(new Dictionary<string, Color>
        {
            { "Shelf Label 0", Empty }, { "Shelf Label 1", Partial }, { "Shelf Label 2", Full }, { "Shelf", Partial },
            { "Stocked Label 0", Full }, { "Stocked", Full }, { "Bare Label 0", Empty }, { "Bare Label 1", Empty }, { "Bare", Empty },
            { "Slot 0", Storage }, { "StorageBox", Storage },
        }, outlines);
    }

    [Fact]
    public void StorageOutlinesBoxSlotAndVisibleSign()
    {
        Transform box = level.transform.Find("StorageShelves/StorageBox");
        box.GetComponent<Data_Container>().productInfoArray = new[] { 0, 12, 0, 4 };
        box.Find("CanvasSigns/Sign 1").gameObject.SetActive(false);
        Load();
        Dictionary<string, Color> outlines = Frame();
        Assert.Equal(Storage, outlines["Slot 1"]);
        // The hidden sign gets no Outline, so the plugin owns one.
        Assert.Equal(1, plugin.OwnedSignCount);
        Assert.Equal(Storage, box.Find("CanvasSigns/Sign 0").GetComponent<Outline>().effectColor);
        Assert.Null(box.Find("CanvasSigns/Sign 1").GetComponent<Outline>());
        Load("[Display]\nStorage = false\n");
        outlines = Frame();
        Assert.DoesNotContain("StorageBox", outlines.Keys);
        Assert.DoesNotContain("Slot 0", outlines.Keys);
        Assert.Equal(0, plugin.OwnedSignCount);
    }

    [Fact]
    public void OutlinesFollowTheHand()
    {
        Load();
        Assert.Equal(Empty, Frame()["Shelf Label 0"]);
        // extraParameter1 is the held product id, and this assertion also checks the order of the
        // keys.
        Player.extraParameter1 = 1;
        Assert.Equal(new[] { "Shelf Label 3", "Shelf", "Slot 1", "StorageBox" }, Frame().Keys);
        Player.equippedItem = 2;
        Assert.Empty(Frame());
        Player.equippedItem = 1; StarterAssets.FirstPersonController.Instance.allowPlayerInput = false;
        Assert.Empty(Frame());
        // A product id with no entry in the two-item listing lights nothing.
        StarterAssets.FirstPersonController.Instance.allowPlayerInput = true; Player.extraParameter1 = 2;
        Assert.Empty(Frame());
        Player.extraParameter1 = 0;
        Assert.Equal(Empty, Frame()["Shelf Label 0"]);
        // The next frame still shows Empty because stock is read again only after the 0.25 s
        // refresh interval; the 300 ms sleep outlasts it, since the stub's Time reads the real
        // clock.
        level.transform.Find("Shelves/Shelf").GetComponent<Data_Container>().productInfoArray[1] = 8;
        Assert.Equal(Empty, Frame()["Shelf Label 0"]);
        Thread.Sleep(300);
        Assert.Equal(Full, Frame()["Shelf Label 0"]);
        Load("[General]\nEnabled = false\n");
        Assert.Empty(Frame());
    }

    [Fact]
    public void OutlineSettingsSetVisibilityAndColour()
    {
        Load();
        Frame();
        Assert.All(plugin.GetComponentsInChildren<HighlightEffect>(), e => Assert.Equal(Visibility.AlwaysOnTop, e.outlineVisibility));
        Load("[Display]\nThrough Walls = false\n[Colors]\nEmpty = 00FF00FF\n");
        Assert.Equal(new Color(0f, 1f, 0f), Frame()["Shelf Label 0"]);
        Assert.All(plugin.GetComponentsInChildren<HighlightEffect>(), e => Assert.Equal(Visibility.Normal, e.outlineVisibility));
    }

    [Fact]
    public void SceneChangeAndUnloadDropOutlines()
    {
        Load();
        Assert.NotEmpty(Frame());
        SceneManager.LoadScene("Next");
        Assert.Empty(plugin.GetComponentsInChildren<HighlightEffect>());
        Assert.Equal(0, plugin.OwnedSignCount);
        UnityEngine.Object.Destroy(level); level = Store.Build(1);
        Assert.Contains("Shelf Label 3", Frame().Keys);
        // The last check reads the event's field by reflection, which is null once the destroyed
        // plugin has left no handler on sceneLoaded.
        UnityEngine.Object.Destroy(manager);
        Assert.Empty(level.transform.GetComponentsInChildren<Outline>());
        Assert.Null(typeof(SceneManager).GetField("sceneLoaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
    }
}

public sealed class StockRulesTests
{
    [Fact]
    public void Capacity()
    {
        Assert.Equal(8, StockRules.Capacity(1f, .5f, 1f, .2f, .3f, .2f, false));
        Assert.Equal(24, StockRules.Capacity(1f, .5f, 1f, .2f, .3f, .2f, true));
        foreach (float bad in new[] { 0f, -1f, float.PositiveInfinity, float.NaN })
        {
            Assert.Equal(0, StockRules.Capacity(bad, 1f, 1f, .2f, .2f, .2f, false));
            Assert.Equal(0, StockRules.Capacity(1f, 1f, 1f, .2f, bad, .2f, false));
        }
        Assert.Equal(1, StockRules.Capacity(1f, 1f, 1f, 5f, 5f, 5f, true));
        // A 1000-long row of unit products is held to 100.
        Assert.Equal(100, StockRules.Capacity(1000f, 1f, 1f, 1f, 1f, 1f, false));
    }

    [Fact]
    public void State()
    {
        // State takes (count, capacity): a count of zero or less is Empty even at capacity 0, and
        // a count at or over capacity is Full.
        Assert.Equal(FillState.Empty, StockRules.State(0, 0));
        Assert.Equal(FillState.Empty, StockRules.State(-1, 5));
        Assert.Equal(FillState.Full, StockRules.State(5, 5));
        Assert.Equal(FillState.Full, StockRules.State(6, 5));
        Assert.Equal(FillState.Partial, StockRules.State(3, 5));
    }
}
