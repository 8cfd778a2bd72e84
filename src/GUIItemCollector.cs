/*
 * Holds the Item shown in one inventory or shortcut slot, with its icon, count text and owning
 * inventory, which the drag and drop handlers read and swap. When UpdateEnabled is set,
 * FixedUpdate shows the item's sprite while an item is held.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIItemCollector : MonoBehaviour
{
    public Item Item;
    public string Type = string.Empty;
    public Image Icon;
    public Text Num;
    public bool UpdateEnabled;
    [HideInInspector]
    public PlayerInventory currentInventory;

	void Start ()
    {
    }
    public void SetItemCollector(Item item)
    {
        Item = item;
    }
    void FixedUpdate ()
    {
        if (!UpdateEnabled)
        {
            return;
        }
        if(Item != null && Num != null && Icon != null)
        {
            Icon.enabled = true;
            Num.enabled = true;
            Icon.sprite = Item.Icon;
        }
        else if (Num != null)
        {
            // An empty slot only hides the count text; the icon keeps its last state.
            Num.enabled = false;
        }
    }
}
