using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class DraggableItem : MonoBehaviour, IDropHandler {
				public void OnDrop (PointerEventData data) {
		
								// Only a drag whose source object has a GUIItemCollector counts as
								// a drop; anything else is ignored.
								GUIItemCollector slot = GetItemDrop(data);  
								if (slot != null)  {
												ItemInInventory currentSlot = null;
												// Matches the inventory entry by its image object
												// being the dropped collector's icon; if several
												// match, the last wins; if none does (an empty slot),
												// the drop is ignored.
												foreach (ItemInInventory slotInInventory in GameManager.current.LocalPlayerInventory.ItemsInInventory)
												{
							if(slotInInventory.Image.gameObject == slot.Icon.gameObject)
															currentSlot = slotInInventory;
												}
												if (currentSlot == null) { return; }
												// The item placed comes from the collector on this
												// object's parent, not from the dragged object.
												currentSlot.Item = transform.parent.GetComponent<GUIItemCollector>().Item;
												currentSlot.Image.sprite = transform.parent.GetComponent<GUIItemCollector>().Item.Icon;
								}
				}

				private GUIItemCollector GetItemDrop(PointerEventData data) { 
								GameObject go = data.pointerDrag;
								if (go == null) { return null; }
								if (go.GetComponent<GUIItemCollector>()) {
												return go.GetComponent<GUIItemCollector>();
								}

								return null;
				}
}
