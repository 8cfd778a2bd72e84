/*
 * Extends the item display with a required amount, colored by whether the inventory already holds
 * enough.
 */
using UnityEngine;

public class GUIItemDataNeed : GUIItemData
{
    public PlayerInventory Inventory;
    public int Need;
    public Color Ready = Color.green;
    public Color NotReady = Color.red;

    /// <summary>
    /// Repeats the base icon and name steps and adds the count. Example: Need 3 gives "X 3 Ready"
    /// in the Ready color when Inventory.CheckItem reports enough, else "X 3" in NotReady; with no
    /// Inventory the text is left unchanged.
    /// </summary>
    void Update ()
    {
        if(Item)
        {
            if(Icon)
            {
                Icon.enabled = true;
                Icon.sprite = Item.Icon;
            }
            if(Name)
            {
                Name.enabled = true;
                Name.text = Item.ItemName;
            }
            if(Num)
            {
                Num.enabled = true;
                if(Inventory)
                {
                    if (Inventory.CheckItem(Item, Need))
                    {
                        Num.text = "X " + Need + " Ready";
                        Num.color = Ready;
                    }
                    else
                    {
                        Num.text = "X " + Need;
                        Num.color = NotReady;
                    }
                }
            }
        }
	}
}
