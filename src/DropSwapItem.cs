/*
 * Lets an inventory slot accept another dragged slot and swap their items. On drop, when this slot
 * holds an item and an inventory, and the dragged object carries a GUIItemCollector that also
 * holds an item, both Item fields are passed by ref to that inventory's SwarpCollector. The
 * pointer enter and exit handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropSwapItem : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public GUIItemCollector GUIItem;
    public void Start()
    {
        // Falls back to the collector on the same object when none is assigned in the inspector.
        if (GUIItem == null)
        {
            GUIItem = GetComponent<GUIItemCollector>();
        }
    }
    public void OnDrop(PointerEventData data)
    {
        if (GUIItem == null || GUIItem.Item == null)
        {
            return;
        }
        if (GUIItem.currentInventory)
        {
            GUIItemCollector dropped = GetDroppedCollector(data);
            if(dropped != null && dropped.Item != null)
            {
                var copy = new Item();
                GUIItem.currentInventory.CopyCollector(ref copy, GUIItem.Item);
                GUIItem.currentInventory.SwarpCollector(ref GUIItem.Item, ref dropped.Item);
            }
        }
    }
    public void OnPointerEnter(PointerEventData data)
    {

    }
    public void OnPointerExit(PointerEventData data)
    {

    }
    private GUIItemCollector GetDroppedCollector(PointerEventData data)
    {
        // pointerDrag is the object the drag began on, the source slot.
        var originalObj = data.pointerDrag;
        if (originalObj == null)
            return null;
        if (originalObj.GetComponent<GUIItemCollector>())
        {
            return originalObj.GetComponent<GUIItemCollector>();
        }
        return null;
    }
}
