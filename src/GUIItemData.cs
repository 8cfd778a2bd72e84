/*
 * Displays an Item's icon and name in UI elements that are hidden in Start and shown each frame
 * once Item is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIItemData : MonoBehaviour
{
    public Image Icon;
    public Text Name;
    public Text Num;
    public Item Item;
    void Start ()
    {
        if (Icon)
        {
            Icon.enabled = false;
        }
        if (Name)
        {
            Name.enabled = false;
        }
        if (Num)
        {
            Num.enabled = false;
        }
    }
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
            // The count text stays hidden here; GUIItemDataNeed fills it in.
            if(Num)
            {
            }
        }
	}
}
