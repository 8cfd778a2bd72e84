/*
 * Swaps shortcut entries when one slot is dropped onto another, passing this slot's item and the
 * dragged slot's item to the local player's inventory through SwarpShortcut. Items are passed as
 * they are, null included.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropSwapShortcut : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    private GUIItemCollector guiItem;
    public void Start()
    {
        guiItem = GetComponent<GUIItemCollector>();
    }
    public void OnDrop(PointerEventData data)
    {
        // The same dragged collector is looked up twice for one event.
        if (GetDroppedCollector(data) != null)
        {
            GameManager.current.LocalPlayerInventory.SwarpShortcut(guiItem.Item, GetDroppedCollector(data).Item);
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
        var originalObj = data.pointerDrag;
        if (originalObj == null)
            return null;
        var src = originalObj.GetComponent<GUIItemCollector>();
        if (!src)
            return null;
        return src;
    }
}
