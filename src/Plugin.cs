/*
 * Outlines shelves, shelf label rows and storage boxes that hold the product the local player is
 * carrying while equippedItem is 1, and colors them by how full each matching row is. Update works
 * out the held product id every frame. No more often than the configured interval, it calls
 * RefreshForProduct, which refills the wanted and targets maps, keyed by transform instance id,
 * and then calls Apply. Apply reconciles those maps with owned: it drops outlines that are no
 * longer wanted and creates or updates a HighlightEffect for each 3D target or a UI Outline for
 * each Graphic without renderers. Clear, scene loads, disabling and destroying remove everything
 * in owned.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HighlightPlus;
using Mirror;
using StarterAssets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace HighlightBoxPlaces
{
    internal enum FillState { Empty, Partial, Full }

    /// <summary>
    /// Arithmetic for how many units of a product fit in one shelf row and how a row's quantity
    /// maps to a fill state.
    /// </summary>
    internal static class StockRules
    {
        /// <summary>
        /// Returns 0 if any size is zero, negative, infinite or NaN. Otherwise it multiplies the
        /// fits per axis, pairing length with x, width with z and height with y, and uses a single
        /// layer when the product is not stackable. Example: length 1, width 0.5, product x 0.2 and
        /// z 0.2, not stackable: floor(1/0.22)=4 times floor(0.5/0.22)=2 gives 8.
        /// </summary>
        internal static int Capacity(float length, float width, float height, float x, float y, float z, bool stackable)
        {
            if (!Valid(length) || !Valid(width) || !Valid(height) || !Valid(x) || !Valid(y) || !Valid(z)) return 0;
            return Axis(length, x) * Axis(width, z) * (stackable ? Axis(height, y) : 1);
        }

        private static bool Valid(float value)
        {
            return value > 0f && !float.IsInfinity(value) && !float.IsNaN(value);
        }

        /// <summary>
        /// Divides by the product size plus a ten percent margin, floors the result and clamps it
        /// to 1..100, so a product larger than the shelf still counts as fitting once.
        /// </summary>
        private static int Axis(float size, float product)
        {
            return System.Math.Max(1, System.Math.Min(100, (int)System.Math.Floor(size / (product * 1.1f))));
        }

        /// <summary>
        /// With capacity 8, a quantity of 0 or less is Empty, 3 is Partial, and 8 or 9 is Full.
        /// </summary>
        internal static FillState State(int quantity, int capacity)
        {
            return quantity <= 0 ? FillState.Empty : quantity >= capacity ? FillState.Full : FillState.Partial;
        }
    }

    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_VERSION)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// One outline this plugin created: either a HighlightEffect on a separate holder object or
        /// an Outline added to the target itself, plus the renderer hash and color last applied so
        /// that Apply can skip redundant material updates.
        /// </summary>
        private sealed class OwnedHighlight
        {
            internal Transform Target;
            internal HighlightEffect Effect;
            internal Outline UiEffect;
            internal int RendererHash;
            internal Color Color;
        }

        /// <summary>
        /// Outlines that currently exist, keyed by the target transform's instance id; wanted and
        /// targets use the same keys and are rebuilt on every refresh.
        /// </summary>
        private readonly Dictionary<int, OwnedHighlight> owned = new Dictionary<int, OwnedHighlight>();
        private readonly Dictionary<int, Color> wanted = new Dictionary<int, Color>();
        private readonly Dictionary<int, Transform> targets = new Dictionary<int, Transform>();
        private readonly List<Data_Container> shelves = new List<Data_Container>();
        private readonly List<Data_Container> storage = new List<Data_Container>();
        /// <summary>
        /// Scratch list that lets entries be removed from owned without modifying it while it is
        /// being enumerated.
        /// </summary>
        private readonly List<int> obsolete = new List<int>();
        /// <summary>
        /// Product id currently outlined, or -1 when nothing valid is held or the feature is off.
        /// </summary>
        private int product = -1;
        private ConfigEntry<bool> featureEnabled;
        private ConfigEntry<bool> showStorage;
        private ConfigEntry<bool> throughWalls;
        private ConfigEntry<float> refreshInterval;
        private ConfigEntry<Color> emptyColor, partialColor, fullColor, storageColor;
        private float nextRefresh, nextIndex;
        /// <summary>
        /// Counts only UI outlines whose Outline component still exists.
        /// </summary>
        internal int OwnedSignCount { get { int count = 0; foreach (OwnedHighlight highlight in owned.Values) if (highlight.UiEffect) count++; return count; } }

        private void Awake()
        {
            featureEnabled = Config.Bind("General", "Enabled", true, "Show matching locations for the box in your hands.");
            showStorage = Config.Bind("Display", "Storage", true, "Show matching storage boxes and reserved storage slots.");
            throughWalls = Config.Bind("Display", "Through Walls", true, "Show outlines through walls and other shelves.");
            refreshInterval = Config.Bind("Display", "Refresh Interval", .25f, new ConfigDescription("Seconds between stock and outline updates.", new AcceptableValueRange<float>(.1f, 2f)));
            emptyColor = Config.Bind("Colors", "Empty", new Color(1f, .25f, .2f), "An assigned shelf row has no stock.");
            partialColor = Config.Bind("Colors", "Needs Stock", new Color(1f, .75f, .15f), "A matching shelf row has room for more stock.");
            fullColor = Config.Bind("Colors", "Full", new Color(.2f, .9f, .4f), "Matching shelf rows are full.");
            storageColor = Config.Bind("Colors", "Storage", new Color(.15f, .65f, 1f), "A storage box or reserved storage slot matches.");
            // Scene loads discard the cached containers and outlines; OnDestroy unsubscribes this
            // handler.
            SceneManager.sceneLoaded += SceneLoaded;
            Logger.LogInfo("HighlightBoxPlaces loaded. Outlines use this player's held product and local stock data.");
        }

        private void Update()
        {
            PlayerNetwork player = NetworkClient.localPlayer ? NetworkClient.localPlayer.GetComponent<PlayerNetwork>() : null;
            // Falls back to the PlayerNetwork on the first-person controller when no networked
            // local player is available.
            if (!player && FirstPersonController.Instance) player = FirstPersonController.Instance.GetComponent<PlayerNetwork>();
            bool handling = FirstPersonController.Instance && FirstPersonController.Instance.allowPlayerInput;
            // Only a held box (equippedItem 1) with player input allowed yields a product id, read
            // from extraParameter1; every other case yields -1.
            int current = featureEnabled.Value && handling && player && player.isLocalPlayer && player.equippedItem == 1 ? player.extraParameter1 : -1;
            if (!ProductListing.Instance || current < 0 || current >= ProductListing.Instance.productsData.Length) current = -1;
            // Any change of product, including to -1, removes all outlines at once and zeroes
            // nextRefresh so the new product refreshes on this same frame.
            if (current != product) { Clear(); product = current; nextRefresh = 0f; }
            if (product < 0 || Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + refreshInterval.Value;
            RefreshForProduct(product);
        }

        /// <summary>
        /// Rebuilds wanted from current stock data, then Apply makes the owned outlines match it;
        /// an out-of-range id clears everything.
        /// </summary>
        internal void RefreshForProduct(int productId)
        {
            if (!ProductListing.Instance || productId < 0 || productId >= ProductListing.Instance.productsData.Length) { Clear(); return; }
            // Rescans both scene parents at most once per second, so shelves that are added or
            // removed appear or disappear within a second.
            if (Time.unscaledTime >= nextIndex) { nextIndex = Time.unscaledTime + 1f; Reindex(shelves, "Level_SupermarketProps/Shelves"); Reindex(storage, "Level_SupermarketProps/StorageShelves"); }
            wanted.Clear(); targets.Clear();
            ProductListing.ProductData data = ProductListing.Instance.productsData[productId];
            foreach (Data_Container shelf in shelves)
            {
                if (!shelf || !shelf.gameObject.activeInHierarchy || shelf.productInfoArray == null) continue;
                int capacity = StockRules.Capacity(shelf.shelfLength, shelf.shelfWidth, shelf.shelfHeight, data.colliderSize.x, data.colliderSize.y, data.colliderSize.z, data.isStackable);
                // Skips shelves of a different container class, and volume-restricted shelves when
                // the product's collider volume is below the limit.
                if (capacity <= 0 || shelf.containerClass != data.productContainerClass || (shelf.isVolumeRestricted && data.colliderSize.x * data.colliderSize.y * data.colliderSize.z < shelf.productVolumeLimit)) continue;
                Transform labels = shelf.transform.Find("Labels");
                int totalQuantity = 0, assignedRows = 0; bool shelfNeeds = false;
                // productInfoArray holds pairs of product id and quantity, so the pair starting at
                // i is row i/2 and maps to the Labels child with that index; a trailing unpaired
                // element is ignored. Example: [5,3,7,0,5,8] with product 5 and capacity 8 gives
                // row 0 Partial and row 2 Full.
                for (int i = 0; i + 1 < shelf.productInfoArray.Length; i += 2)
                {
                    if (shelf.productInfoArray[i] != productId) continue;
                    // Negative quantities count as zero.
                    int quantity = Mathf.Max(0, shelf.productInfoArray[i + 1]); assignedRows++; totalQuantity += quantity; shelfNeeds |= quantity < capacity; int row = i / 2;
                    if (labels && row < labels.childCount) Want(labels.GetChild(row), ColorFor(StockRules.State(quantity, capacity)));
                }
                // The shelf is Empty only when its matching rows total zero, Partial when any
                // matching row is below capacity, and Full otherwise; the example above makes it
                // Partial.
                if (assignedRows > 0) Want(shelf.transform, ColorFor(totalQuantity == 0 ? FillState.Empty : shelfNeeds ? FillState.Partial : FillState.Full));
            }
            // Storage matches always use the storage color, whatever their quantity.
            if (showStorage.Value) foreach (Data_Container box in storage)
            {
                if (!box || !box.gameObject.activeInHierarchy || box.productInfoArray == null) continue;
                Transform parts = box.transform.Find("BoxContainer"), signs = box.transform.Find("CanvasSigns");
                bool any = false;
                // Each matching pair outlines the BoxContainer child with the same row index and,
                // if it is active, the CanvasSigns child with that index.
                for (int i = 0; i + 1 < box.productInfoArray.Length; i += 2) if (box.productInfoArray[i] == productId)
                { any = true; int row = i / 2; if (parts && row < parts.childCount) Want(parts.GetChild(row), storageColor.Value); if (signs && row < signs.childCount && signs.GetChild(row).gameObject.activeInHierarchy) Want(signs.GetChild(row), storageColor.Value); }
                if (any) Want(box.transform, storageColor.Value);
            }
            Apply();
        }

        private static void Reindex(List<Data_Container> destination, string path)
        {
            destination.Clear(); GameObject parent = GameObject.Find(path); if (!parent) return;
            for (int i = 0; i < parent.transform.childCount; i++) { Data_Container found = parent.transform.GetChild(i).GetComponent<Data_Container>(); if (found) destination.Add(found); }
        }
        private Color ColorFor(FillState state) { return state == FillState.Full ? fullColor.Value : state == FillState.Empty ? emptyColor.Value : partialColor.Value; }
        /// <summary>
        /// Keys by instance id, so a second call for the same transform keeps only the last color.
        /// </summary>
        private void Want(Transform target, Color color) { if (!target) return; int id = target.GetInstanceID(); targets[id] = target; wanted[id] = color; }
        private void Apply()
        {
            // First drops entries that are no longer wanted or whose target or effects were
            // destroyed elsewhere; any that are still wanted are recreated below.
            obsolete.Clear(); foreach (var pair in owned) if (!wanted.ContainsKey(pair.Key) || !pair.Value.Target || (!pair.Value.Effect && !pair.Value.UiEffect)) obsolete.Add(pair.Key);
            foreach (int id in obsolete) Remove(id);
            foreach (var pair in wanted)
            {
                Transform target = targets[pair.Key]; Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
                // A target with no renderers in its hierarchy can only receive a UI Outline, and
                // only if it has a Graphic; otherwise any earlier outline for it is removed.
                if (renderers.Length == 0)
                {
                    if (target.GetComponent<Graphic>()) { OwnedHighlight ui; if (!owned.TryGetValue(pair.Key, out ui)) { ui = new OwnedHighlight { Target = target, UiEffect = target.gameObject.AddComponent<Outline>() }; ui.UiEffect.effectDistance = new Vector2(2, -2); owned.Add(pair.Key, ui); } ui.UiEffect.effectColor = pair.Value; }
                    else if (owned.ContainsKey(pair.Key)) Remove(pair.Key);
                    continue;
                }
                // Hash over renderer instance ids, in order, that detects when the set of
                // renderers under the target changes.
                int hash = 17; foreach (Renderer renderer in renderers) hash = hash * 31 + renderer.GetInstanceID();
                bool created = false; OwnedHighlight item;
                if (!owned.TryGetValue(pair.Key, out item))
                {
                    // The HighlightEffect lives on its own child of the plugin object rather than
                    // on the target, so removing it later destroys only that holder.
                    GameObject holder = new GameObject("HighlightBoxPlaces Outline"); holder.transform.SetParent(transform, false);
                    // Zero fade durations make outlines appear and vanish immediately, and glow is
                    // turned off.
                    HighlightEffect effect = holder.AddComponent<HighlightEffect>(); effect.fadeInDuration = effect.fadeOutDuration = 0f; effect.outline = 1f; effect.glow = 0f; effect.outlineIndependent = true; effect.outlineQuality = QualityLevel.Medium;
                    item = new OwnedHighlight { Target = target, Effect = effect }; owned.Add(pair.Key, item); created = true;
                }
                Visibility visibility = throughWalls.Value ? Visibility.AlwaysOnTop : Visibility.Normal;
                // Material properties are pushed again only when the color, visibility mode or
                // renderer set has changed.
                bool needsUpdate = created || item.Color != pair.Value || item.Effect.outlineVisibility != visibility;
                if (created || item.RendererHash != hash) { item.Effect.SetTargets(target, renderers); item.RendererHash = hash; needsUpdate = true; }
                if (needsUpdate) { item.Color = pair.Value; item.Effect.outlineColor = pair.Value; item.Effect.outlineVisibility = visibility; item.Effect.UpdateMaterialProperties(); }
                item.Effect.highlighted = true;
            }
        }
        private void Remove(int id)
        {
            OwnedHighlight item = owned[id];
            // Disables the effects before Destroy, which completes only at the end of the frame;
            // for UI targets only the added Outline is destroyed and the target itself is kept.
            if (item.Effect) { item.Effect.highlighted = false; item.Effect.enabled = false; Destroy(item.Effect.gameObject); }
            if (item.UiEffect) { item.UiEffect.enabled = false; Destroy(item.UiEffect); }
            owned.Remove(id);
        }
        internal void Clear()
        {
            // Copies the keys first because Remove modifies owned.
            obsolete.Clear(); obsolete.AddRange(owned.Keys);
            foreach (int id in obsolete) Remove(id);
        }
        /// <summary>
        /// Resetting product to -1 and both timers to 0 forces a fresh index and refresh on the
        /// first Update in the new scene.
        /// </summary>
        private void SceneLoaded(Scene scene, LoadSceneMode mode) { Clear(); shelves.Clear(); storage.Clear(); nextIndex = nextRefresh = 0f; product = -1; }
        private void OnDisable() { Clear(); }
        private void OnDestroy() { SceneManager.sceneLoaded -= SceneLoaded; Clear(); }
    }
}
