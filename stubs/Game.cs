// Stand-in for the game's own classes that the plugin reads: the player, the product list and the shelves' data,
// as plain fields that the host fills in.
using UnityEngine;

public class PlayerNetwork : Mirror.NetworkBehaviour { public int equippedItem, extraParameter1; }

public class ProductListing : MonoBehaviour
{
    public static ProductListing Instance;
    public ProductData[] productsData;
    private void Awake() { Instance = this; }
    public class ProductData { public Vector3 colliderSize; public bool isStackable; public int productContainerClass; }
}

public class Data_Container : MonoBehaviour
{
    public int[] productInfoArray;
    public float shelfLength, shelfWidth, shelfHeight, productVolumeLimit;
    public int containerClass;
    public bool isVolumeRestricted;
}
