// Does the game's and BepInEx's part: builds a small store, loads the plugin as BepInEx loads it, runs a few
// frames and prints every outline. Usage: dotnet run --project example -- <product id>
using System;
using HighlightBoxPlaces;
using HighlightPlus;
using Mirror;
using StarterAssets;
using UnityEngine;
using UnityEngine.UI;

public static class Store
{
    public static GameObject Add(Transform parent, string name)
    {
        GameObject go = new GameObject(name); go.transform.SetParent(parent, false); go.AddComponent<Renderer>(); return go;
    }

    /// <summary>A shelf whose productInfoArray pairs (product id, quantity), with a label per row.</summary>
    public static Data_Container Shelf(Transform parent, string name, int containerClass, params int[] productInfo)
    {
        Data_Container shelf = Add(parent, name).AddComponent<Data_Container>();
        shelf.shelfLength = 1f; shelf.shelfWidth = .5f; shelf.shelfHeight = .5f; shelf.containerClass = containerClass; shelf.productInfoArray = productInfo;
        GameObject labels = new GameObject("Labels"); labels.transform.SetParent(shelf.transform, false);
        for (int i = 0; i < productInfo.Length / 2; i++) Add(labels.transform, name + " Label " + i);
        return shelf;
    }

    /// <summary>
    /// Level_SupermarketProps with a shelf and a storage box, the product listing and the local player holding
    /// the given product.
    /// </summary>
    public static GameObject Build(int held)
    {
        GameObject level = new GameObject("Level_SupermarketProps");
        ProductListing listing = Add(level.transform, "ProductListing").AddComponent<ProductListing>();
        listing.productsData = new[]
        {
            new ProductListing.ProductData { colliderSize = new Vector3(.2f, .3f, .2f) },
            new ProductListing.ProductData { colliderSize = new Vector3(.25f, .25f, .25f), isStackable = true },
        };
        // Product 0 fits 8 to a row: an empty, a part-filled and a full row; product 1 fits 3.
        Shelf(Add(level.transform, "Shelves").transform, "Shelf", 0, 0, 0, 0, 3, 0, 8, 1, 2);
        Data_Container box = Add(Add(level.transform, "StorageShelves").transform, "StorageBox").AddComponent<Data_Container>();
        box.productInfoArray = new[] { 0, 12, 1, 4 };
        Transform slots = Add(box.transform, "BoxContainer").transform, signs = new GameObject("CanvasSigns").transform;
        signs.SetParent(box.transform, false);
        for (int i = 0; i < 2; i++) { Add(slots, "Slot " + i); new GameObject("Sign " + i).AddComponent<Graphic>().transform.SetParent(signs, false); }
        GameObject player = new GameObject("Player"); player.transform.SetParent(level.transform, false);
        NetworkClient.localPlayer = player.AddComponent<NetworkIdentity>();
        player.AddComponent<FirstPersonController>();
        PlayerNetwork network = player.AddComponent<PlayerNetwork>(); network.equippedItem = 1; network.extraParameter1 = held;
        return level;
    }

    public static void Main(string[] args)
    {
        GameObject level = Build(args.Length > 0 ? int.Parse(args[0]) : 0);
        GameObject manager = new GameObject("BepInEx_Manager");
        Plugin plugin = manager.AddComponent<Plugin>();
        for (int frame = 0; frame < 3; frame++) manager.SendMessage("Update");
        foreach (HighlightEffect effect in plugin.GetComponentsInChildren<HighlightEffect>()) Console.WriteLine("{0}: {1} {2}", effect.target.gameObject.name, effect.outlineColor, effect.outlineVisibility);
        foreach (Outline outline in level.transform.GetComponentsInChildren<Outline>()) Console.WriteLine("{0}: {1} sign", outline.gameObject.name, outline.effectColor);
    }
}
