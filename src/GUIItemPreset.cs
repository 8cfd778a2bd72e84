using UnityEngine;
using UnityEngine.UI;

public class GUIItemPreset : MonoBehaviour
{
    public GameObject Purchased;
    public GameObject NotPurchased;
    public Text Price;
    public RawImage GUIImage;
    public Text Name;
    public string Description;
    public Item ItemPrefab;

    /// <summary>
    /// Purchase state is whether a PlayerPrefs key named after the item's GameObject exists, the key
    /// ProcessPurchase saves.
    /// </summary>
    public void UpdateStatus()
    {
        Debug.Log("update status");
        if (PlayerPrefs.HasKey(ItemPrefab.gameObject.name))
        {
            Purchased.SetActive(true);
            NotPurchased.SetActive(false);
        }
        else
        {
            Purchased.SetActive(false);
            NotPurchased.SetActive(true);
        }
    }
    public void Select()
    {
        Purchaser purchaser = (Purchaser)FindObjectOfType(typeof(Purchaser));
        purchaser.BuyItem(ItemPrefab);
    }
    /// <summary>
    /// Writes into the store's description text.
    /// </summary>
    public void Hover()
    {
        MenuManager menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
        if (menu)
        {
            menu._Shop.Description.text = Description;
        }
    }
}
