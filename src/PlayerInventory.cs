using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ItemInInventory {
	public Image Image;
	public Item Item;
}

/// <summary>
/// Each slot's amount lives only as the text of a Text child under the icon's parent. Every read
/// uses int.Parse, so that text must always hold an integer.
/// </summary>
public class PlayerInventory : Photon.PunBehaviour {

	public float DropDistance = 3.0f;
	public int inventorySlots = 5;

	Item selectedItem;
	public Item usingItem;

	public List<Item> StartItems = new List<Item>();
	public List<ItemInInventory> ItemsInInventory = new List<ItemInInventory>();
	public List<ItemInInventory> ItemsInLargeInventory = new List<ItemInInventory>();

	int numRaw;
	int numItem;
	public int Size = 5;
	public float Spacing = 3.0f;

	void Start () {
		if (GameData.Networked && !photonView.isMine) return; // another player's copy: the inventory bar is the local player's
		// Restores saved items first; start items given instead are saved as each entry's shown
		// amount under CharacterName + item name + "AMOUNT" with the flag "true".
		OnLevelFinishedLoading();
		if(!PlayerPrefs.HasKey(PlayerData.CharacterData.CharacterName + "GiveStartItems"))
		foreach(ItemInInventory mItem in ItemsInInventory) {
			Text amountText = GetChildOfParent(mItem.Image.transform.parent, mItem.Image.transform.parent);
			PlayerPrefs.SetInt(PlayerData.CharacterData.CharacterName + mItem.Item.name + "AMOUNT", int.Parse(amountText.text));
			PlayerPrefs.SetString(PlayerData.CharacterData.CharacterName + mItem.Item.name, "true");
		}
	}

	void OnEnable() {
	}
	void OnDisable() {
	}

	//Cuando se crea un jugador nuevo (a través de la red) este script vuelve a comunicar si el player local que tiene el item en uso en el prefab del player. 
	override public void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		base.OnPhotonPlayerConnected(newPlayer);
		Debug.Log("OnPhotonPlayerConnected");
		if(photonView.isMine) {
			Debug.Log("OnPhotonPlayerConnected (ismine)");
			//Verificar si el jugador tiene un item en uso para replicar la transmición 
			if(usingItem)
			{
				//Identificar el item en uso del player por el índice del array ITEMS en lugar de hacerlo por el ID (networked) del Item (id cambia entre jugadores)
				PUNPlayer mPlayer = GetComponent<PUNPlayer>();
				// If no name matches, index 0 is sent.
				int usingItemIndex = 0;
				for (int i = 0; i < mPlayer.Items.Length; i++) {
					if(mPlayer.Items[i].ItemName == usingItem.ItemName) {
						usingItemIndex = i;
						break;
					}
				}

				// Sends an index into PUNPlayer.Items instead of a view ID, so every client must
				// list Items in the same order.
				photonView.RPC("UsingItemToPlayerConnected", PhotonTargets.Others, new object[] { usingItemIndex, PhotonNetwork.player.ID});
			}
		}
	}

	[PunRPC]
	void UsingItemToPlayerConnected(int itemIndex, int playerOwnerID) {
		Debug.Log("UsingItemToPlayerConnected ITEM " + itemIndex);
		UseItemNetworked(itemIndex, playerOwnerID);
		
	}
		//Agregar item en la shortcut laptop
	public void AddItemByItemData(Item item, int amount) {

		// Makes one copy per unit, and AddItem raises the slot count by one per copy.
		for (int i = 0; i < amount; i++) {
			GameObject GM = Instantiate(item.gameObject);
			// Instantiate appends "(Clone)". Stripping it lets the name match the prefab names
			// used as PlayerPrefs keys and in CheckItem.
			GM.name = GM.name.Remove(GM.name.IndexOf("(Clone)"));
			Item GMI = GM.GetComponent<Item>();

			// Stored copies stay inactive with Pickup disabled, so they are hidden and cannot be
			// collected again until DropItem enables them.
			if(GMI.gameObject.GetComponentInChildren<ParticleSystem>()) {
				GMI.gameObject.GetComponentInChildren<ParticleSystem>().gameObject.SetActive (false);
			}
			GMI.gameObject.GetComponent<Pickup>().enabled = false;
			GMI.gameObject.SetActive(false);
			AddItem(GMI);
		}
	}

	//Agregar item en la shortcut, pero en un indice específico
	public void AddItemInIndexByItemData(Item item, int index) {
		GameObject GM = Instantiate(item.gameObject);
		GM.name = GM.name.Remove(GM.name.IndexOf("(Clone)"));
		Item GMI = GM.GetComponent<Item>();
		
		if(GMI.gameObject.GetComponentInChildren<ParticleSystem>()) {
			GMI.gameObject.GetComponentInChildren<ParticleSystem>().gameObject.SetActive (false);
		}
		GMI.gameObject.GetComponent<Pickup>().enabled = false;
		GMI.gameObject.SetActive(false);
		AddItemInIndex(GMI, index);
	}

	/// <summary>
	/// Counts the icons in use, not entries. For example, three pistol entries (one icon) and two
	/// grenade entries (an icon each) give 3.
	/// </summary>
	private int GetSlotsUsed() {
		int used = 0;
		List<Image> itemList = new List<Image>();
		foreach(ItemInInventory mItem in ItemsInInventory) {
			if(!itemList.Contains(mItem.Image)) {
				itemList.Add(mItem.Image);
				used++;
			}
		}
		return used;
	}
	public void DeleteAll() {
		ItemsInInventory = new List<ItemInInventory>();
		if(usingItem) {
			Destroy(usingItem.gameObject);
		}
		usingItem = null;

		for (int i = 0; i < GameManager.current.InventoryItemsImages.Count; i++) {
			GameManager.current.InventoryItemsImages[i].sprite = GameManager.current.InventoryEmptySpaceIcon;
			Text textComponentAmount = GetChildOfParent(GameManager.current.InventoryItemsImages[i].transform.parent, GameManager.current.InventoryItemsImages[i].transform.parent);
			int mAmount = int.Parse(textComponentAmount.text);
			mAmount = 0;
			textComponentAmount.text = mAmount.ToString();
		}
	}

	public bool CanPickupItem(Item _item) {

		if(GetSlotsUsed() < inventorySlots) {
			return true;
		}

		ItemInInventory itemX = new ItemInInventory();
		foreach (Image icon in GameManager.current.InventoryItemsImages) {
			bool exists = false;
			Item itemR = null;

			foreach(ItemInInventory mItem in ItemsInInventory) {
				if(mItem.Image == icon) {
					itemR = mItem.Item;
					exists = true;
				}
			}

			// When every slot is taken, a pickup is still allowed if an icon already holds an item
			// with the same name, unless it is a grenade, which needs an icon of its own.
			if(exists && itemR.ItemName == _item.ItemName && itemR.Type != Item.Types.Grenade) {
				return true;
			}
		}
		return false;
	}

	public int CheckItemAmount(Item _item) {

		int mAmount = 0;
		foreach(ItemInInventory mItem in ItemsInInventory) {
			if(mItem.Item && mItem.Item.ItemName == _item.ItemName) {
				
				Text textComponentAmount = GetChildOfParent(mItem.Image.transform.parent, mItem.Image.transform.parent);
				mAmount = int.Parse(textComponentAmount.text);
				break;
			}
		}
		
		return mAmount;
	}
	/// <summary>
	/// Walks the icons in order. A unit stacks on the first icon holding the same name, except
	/// grenades, which each take a free icon. Every unit gets its own entry, so several entries can
	/// share one Image.
	/// </summary>
	public void AddItem(Item _item) {
		if(CanPickupItem(_item)) {

			_item.IsShortcut = true;

		int x = 0;
		ItemInInventory item = new ItemInInventory();
		foreach (Image icon in GameManager.current.InventoryItemsImages) {

			//si es mismo item y no destruido
			bool exists = false;
			Item itemR = null;
				foreach(ItemInInventory  mItem in ItemsInInventory) {
					if(mItem.Image == icon) {
					itemR = mItem.Item;
						exists = true;
					}
				}
			//si existe y es del mismo item
			if(exists && itemR.ItemName == _item.ItemName && itemR.Type != Item.Types.Grenade) {
				icon.sprite = _item.Icon;
					item.Image = icon;
					Text textComponentAmount = GetChildOfParent(item.Image.transform.parent, item.Image.transform.parent);
					int value = int.Parse(textComponentAmount.text);
					value ++;
					textComponentAmount.text = value.ToString(); 
					break;
				}
			
			//sino, si no está siendo usado
			if(!exists && GetSlotsUsed() < inventorySlots)
			{
				icon.sprite = _item.Icon;
				item.Image = icon;
				Text textComponentAmount = GetChildOfParent(item.Image.transform.parent, item.Image.transform.parent);
				int value = int.Parse(textComponentAmount.text);
				value ++;
				textComponentAmount.text = value.ToString();

				//En caso de que el item se pone en la vieta de un item que se había removido (tenía amount == 0), volvale a añadir el item collector nuevamente
				item.Image.transform.parent.GetComponent<GUIItemCollector>().Item = _item;
				item.Image.transform.parent.GetComponent<GUIItemCollector>().Icon = item.Image;
				break;
			}
					
			// x ends as the index of the chosen icon and becomes the item's InventoryIndex.
			x++;
		}

			
		item.Item = _item;
		item.Item.InventoryIndex = x;
		ItemsInInventory.Add(item);
		}
	}

	/// <summary>
	/// Every call passes the same transform twice, which selects the amount label that is a direct
	/// child of the slot. Inactive Text objects are not searched, and null is returned if none is
	/// found.
	/// </summary>
	public Text GetChildOfParent(Transform t, Transform _parent) {
		Text[] texts = t.GetComponentsInChildren<Text>();
		foreach(Text child in texts) {
			if(child.transform.parent == _parent) {
				return child;
			}
		}
		return null;
	}

	public Image AddItemToRaw(Item item) {
		GameObject gm = Instantiate(GameManager.current.ItemInLargeInventoryPrefab.gameObject, Vector3.zero, Quaternion.identity);
		
		GUIItemCollector componentCollector = gm.GetComponent<GUIItemCollector>();
		if(componentCollector) {
			componentCollector.Item = item;
			componentCollector.currentInventory = this;
			if(item.Icon) {
				componentCollector.Icon.sprite = item.Icon;
			}
		}
		gm.transform.SetParent(GameManager.current.LargeInventoryContent.gameObject.transform);
		RectTransform rTransform = gm.GetComponent<RectTransform>();
		// For example, with sizeDelta 50x50, Spacing 3, numItem 2 and numRaw 1, the position is
		// (109, -56). Negative y places rows downward.
		rTransform.anchoredPosition = new Vector2((rTransform.sizeDelta.x + Spacing) * numItem + Spacing, -((rTransform.sizeDelta.y + Spacing) * numRaw + Spacing));
		rTransform.localScale = GameManager.current.ItemInLargeInventoryPrefab.gameObject.transform.localScale;

		numItem++;

		// Wraps to a new row after Size cells.
		if(numItem >= Size) {
			numItem = 0;
			numRaw++;
		}

		// The prefab must carry a GUIItemCollector, whose Icon is returned.
		return componentCollector.Icon;
	}

	public void SwarpShortcut(Item item1, Item item2) {
		Item TEMP = new Item();
		
		CopyShortcut(TEMP, item1);
		CopyShortcut(item1, item2);
		CopyShortcut(item2, TEMP);
	}

	public void CopyShortcut(Item item, Item source) {
		if(item != null && source != null) {
			item.Shortcut = source.Shortcut;
		}
	}

	/// <summary>
	/// Returns the first entry whose Shortcut equals index, or null.
	/// </summary>
	public Item GetItemByShortCutIndex(int index) {
		foreach(ItemInInventory itemInInventory in ItemsInInventory) {
			if(itemInInventory != null && itemInInventory.Item.Shortcut == index) {
				return itemInInventory.Item; 
			}
		}
		return null;
	}
	public void CopyCollector(ref Item item, Item source) {
		int tempShortcut = source.Shortcut;
		item = source;
		item.Shortcut = tempShortcut;
	}
	public void SwarpCollector(ref Item item1, ref Item item2) {
		Item TEMP = new Item();
		
		CopyCollector(ref TEMP, item1);
		CopyCollector(ref item1, item2);
		CopyCollector(ref item2, TEMP);
	}
	//Añadir en la inventario rápido de las laptop (shorcuts)
	public void AddItemInIndex(Item _item, int index) {
		if(CanPickupItem(_item)) {
			ItemInInventory item = new ItemInInventory();
			GameManager.current.InventoryItemsImages[index].sprite = _item.Icon;
			item.Image = GameManager.current.InventoryItemsImages[index];
			Text textComponentAmount = GetChildOfParent(item.Image.transform.parent, item.Image.transform.parent);
			int value = int.Parse(textComponentAmount.text);
			value ++;
			textComponentAmount.text = value.ToString();

			//En caso de que el item se pone en la vieta de un item que se había removido (tenía amount == 0), volvale a añadir el item collector nuevamente
			item.Image.transform.parent.GetComponent<GUIItemCollector>().Item = _item;
			item.Image.transform.parent.GetComponent<GUIItemCollector>().Icon = item.Image;

			item.Item = _item;
			_item.IsShortcut = true;
			item.Item.InventoryIndex = index;
			ItemsInInventory.Add(item);
		}
	}
	//Remover item. itemsToRemove -> amount, destroy -> ¿Destruir objeto?
	public void RemoveItem(Item item, int itemsToRemove, bool destroy = true, bool lessAmount = true) {
		int removedItems = 0;
		for (int i = 0; i < itemsToRemove; i++) {
			
			ItemInInventory itemToRemove = null;
			ItemInInventory own = ItemsInInventory.Find(m => m.Item == item);
			foreach(ItemInInventory mItem in ItemsInInventory) {
				// The passed instance is taken when it is held, else any unit with that name.
				if(own != null ? mItem == own : mItem.Item.ItemName == item.ItemName ) {
					itemToRemove = mItem;
					Text textComponentAmount = GetChildOfParent(itemToRemove.Image.transform.parent, itemToRemove.Image.transform.parent);
					int amountz = int.Parse(textComponentAmount.text);
					// The icon is emptied once the shown amount is 0.
					if(amountz > 0) {
						amountz--;
					}if(amountz == 0) {

						//Lo quitamos de la vista
						itemToRemove.Image.sprite = GameManager.current.InventoryEmptySpaceIcon;
					}
					if(lessAmount)
						textComponentAmount.text = amountz.ToString();
					removedItems++;
					break;
				}
			}
			if(destroy) {
				Destroy(itemToRemove.Item.gameObject);
			}
			ItemsInInventory.Remove(itemToRemove);
		}
	}

	/// <summary>
	/// Removes and destroys the entry whose Item is usingItem; UseItem already took it from the
	/// slot's amount and emptied the icon at 0.
	/// </summary>
	public void RemoveUsingItem() {
		ItemInInventory itemInv = null;
		foreach(ItemInInventory mItem in ItemsInInventory) {
			foreach(Image icon in GameManager.current.InventoryItemsImages) {
				if(mItem.Item == usingItem && mItem.Image == icon) {
					itemInv = mItem;
					break;
				}
			}
		}

		if(itemInv != null) {
			ItemsInInventory.Remove(itemInv);
			Destroy(itemInv.Item.gameObject);
		}
	}
	//check by name
	public bool CheckItem(Item item, int amount) {
		int itemsF = 0;
		foreach(ItemInInventory mItem in ItemsInInventory) {
			if(mItem.Item) {
				if( mItem.Item.name == item.name) {
					itemsF ++;
				}
			}
		}

		foreach(ItemInInventory mItem in ItemsInLargeInventory) {
			if(mItem.Item) {
				if( mItem.Item.name == item.name) {
					itemsF ++;
				}
			}
		}

		if(itemsF >= amount) {
			return true;
		}
		return false;
	}

	//Coloca el Icon en el mundo
	public void DropItem(Image iconImage) {
		ItemInInventory itemInv = null;
		int amount = -9999;
		foreach(ItemInInventory mItem in ItemsInInventory) {
			if(mItem.Image == iconImage && mItem.Item != usingItem) {
				itemInv = mItem;
				Text textComponentAmount = GetChildOfParent(mItem.Image.transform.parent, mItem.Image.transform.parent);
				amount = int.Parse(textComponentAmount.text);
				amount--;
				textComponentAmount.text = amount.ToString();
				break;
			}
		}

		// Unparents the item, places it DropDistance units ahead (3 by default) and re-enables
		// Pickup so it can be collected again.
		itemInv.Item.transform.parent = null;
		if(amount == 0) {
			itemInv.Image.sprite = GameManager.current.InventoryEmptySpaceIcon;
		}
		
		itemInv.Item.gameObject.GetComponent<Pickup>().enabled = true;
		itemInv.Item.transform.position = transform.position + transform.forward * DropDistance;
		itemInv.Item.gameObject.SetActive(true);
		ItemsInInventory.Remove(itemInv);
	}

	/// <summary>
	/// The order matters: the previous item goes back to its slot (+1) before one is taken from the
	/// chosen slot (-1). Picking the item already in use therefore nets no change.
	/// </summary>
	public void UseItem(Image iconImage) {
		//Buscar item con el icono correspondiente
		ItemInInventory itemInv = null;
		foreach(ItemInInventory mItem in ItemsInInventory) {
			if(mItem.Image.gameObject == iconImage.gameObject) {
				itemInv = mItem;
			}
		}
		if(itemInv == null) {
			foreach(ItemInInventory mItem in ItemsInLargeInventory) {
				if(mItem.Image.gameObject == iconImage.gameObject) {
					itemInv = mItem;
				}
			}
		}
		//Devolver item que estaba en uso al inventario
		if(usingItem) {
			ItemInInventory _itemToReInventory = null;
			foreach(ItemInInventory mItem in ItemsInInventory) {
				if(mItem.Item == usingItem) {
					_itemToReInventory = mItem;
				}
			}
			Text textComponentAmount = GetChildOfParent(_itemToReInventory.Image.transform.parent, _itemToReInventory.Image.transform.parent);
			int amount = int.Parse(textComponentAmount.text);
			amount++;
			textComponentAmount.text = amount.ToString();

			_itemToReInventory.Image.sprite = usingItem.Icon;
			usingItem.gameObject.SetActive(false);

		}

		//Seleccionar item a usar
		if(itemInv.Item) {
			usingItem = itemInv.Item;
			//Restar uno de la cantidad
			Text textComponentAmount = GetChildOfParent(itemInv.Image.transform.parent, itemInv.Image.transform.parent);
			int amount = int.Parse(textComponentAmount.text);
			amount--;
			textComponentAmount.text = amount.ToString();
			// The icon is emptied when the last unit is taken.
			if(amount == 0) {
				itemInv.Image.sprite = GameManager.current.InventoryEmptySpaceIcon;
			}
		}

		if(GameData.Networked && photonView.isMine) {
			PUNPlayer mPlayer = GetComponent<PUNPlayer>();

			//Identificar el item en uso por el índice del array ITEMS en lugar de hacerlo por el ID (networked) del Item (id cambia entre jugadores)
			int usingItemIndex = 0;
			for (int i = 0; i < mPlayer.Items.Length; i++) {
				if(mPlayer.Items[i].ItemName == usingItem.ItemName) {
					usingItemIndex = i;
					break;
				}
			}
			// All includes the sender, so the local copy is activated through the same RPC path as
			// remote ones.
			photonView.RPC("UseItemNetworked", PhotonTargets.All, new object[] { usingItemIndex, PhotonNetwork.player.ID});
		}
		else {
			PUNPlayer mPlayer = GetComponent<PUNPlayer>();
			//this is for offline only
			usingItem.gameObject.AddComponent<ItemToLevel>();
			ItemToLevel itemToLevel = usingItem.GetComponent<ItemToLevel>();
			itemToLevel.player = mPlayer;
			usingItem.gameObject.SetActive(true);
		}
	}

	[PunRPC]
	void UseItemNetworked(int itemIndex, int playerOwnerID) {
		PUNPlayer mPlayer = GetComponent<PUNPlayer>();
		
		for (int i = 0; i < mPlayer.Items.Length; i++) {
			if(i == itemIndex) {
				//gameObject with Item
				// Off first: ItemToLevel added to a shown item would wake before its player is set, and stay.
				mPlayer.Items[i].gameObject.SetActive(false);
				mPlayer.Items[i].gameObject.AddComponent<ItemToLevel>();
				foreach (ConnectedPlayers connectedPlayerI in GameManager.current.Players) {
					if(connectedPlayerI.ID == playerOwnerID) {
						mPlayer.Items[i].gameObject.GetComponent<ItemToLevel>().player = connectedPlayerI.PlayerInstance.GetComponent<PUNPlayer>();
						break;
					}
				}

				mPlayer.Items[i].gameObject.SetActive(true);
			}
			else {
				mPlayer.Items[i].gameObject.SetActive(false);
			}
		}
	}


	public int ItemAmountInList(Item item, List<Item> list) {
		int mAmount = 0;
		foreach (Item mItem in list) {
			if(mItem.ItemName == item.ItemName) {
				mAmount ++;
			}
		}
		return mAmount;
	}
	/// <summary>
	/// Every known item flagged "true" with a saved amount above 0 is added once per saved unit.
	/// </summary>
	public void OnLevelFinishedLoading() {
		//Items repetidos -----
		List<Item> NewItems = new List<Item>();
		foreach (Item knownItem in GameManager.current.Items) {
			if(PlayerPrefs.GetString(PlayerData.CharacterData.CharacterName + knownItem.name) == "true" && PlayerPrefs.GetInt(PlayerData.CharacterData.CharacterName + knownItem.name + "AMOUNT") > 0) {
				for (int i = 0; i < PlayerPrefs.GetInt(PlayerData.CharacterData.CharacterName + knownItem.name + "AMOUNT"); i++) {
					NewItems.Add(knownItem);
				}
			}
		}
		
		//Guardar los items en el display inventario...
		foreach (Item mItem in NewItems) {
			// Written only when at least one unit is restored. After that HasKey is true, so start
			// items are skipped and the saved position is used instead.
			PlayerPrefs.SetString(PlayerData.CharacterData.CharacterName + "GiveStartItems", "false");
			GameObject GM = Instantiate(mItem.gameObject);
			GM.name = GM.name.Remove(GM.name.IndexOf("(Clone)"));
			Item GMI = GM.GetComponent<Item>();
			if(GMI.gameObject.GetComponentInChildren<ParticleSystem>()) {
				GMI.gameObject.GetComponentInChildren<ParticleSystem>().gameObject.SetActive (false);
			}
			GMI.gameObject.GetComponent<Pickup>().enabled = false;
			GMI.gameObject.SetActive(false);
			AddItem(GMI);
		}
		if(!PlayerPrefs.HasKey(PlayerData.CharacterData.CharacterName + "GiveStartItems")) {
		int i = 0;
		
		// Keeps the first item of each ItemName. For example, [Pistol, Pistol, Grenade] gives icon
		// 0 Pistol "2" and icon 1 Grenade "1", with one instance each.
		List<Item> UniqueItems = new List<Item>();
		foreach (Item mitem in StartItems) {
			bool isNew = true;
			foreach (Item mitem2 in UniqueItems) {
				if(mitem2.ItemName == mitem.ItemName) {
					isNew = false;
				}
			}
			if(isNew) {
				UniqueItems.Add (mitem);
			}
		}
		foreach (Item mItem in UniqueItems) {
			Item GM = Instantiate(mItem);
			GM.name = GM.name.Remove(GM.name.IndexOf("(Clone)"));
			Item GMI = GM.GetComponent<Item>();
			// Needs at least as many icons as distinct start items.
			GameManager.current.InventoryItemsImages[i].sprite = GMI.Icon;
				ItemInInventory item = new ItemInInventory();
				item.Image = GameManager.current.InventoryItemsImages[i];
				item.Image.transform.parent.GetComponent<GUIItemCollector>().Item = GMI;
				Text textComponentAmount = GetChildOfParent(item.Image.transform.parent, item.Image.transform.parent);
				textComponentAmount.text = ItemAmountInList(mItem, StartItems).ToString();
			item.Item = GMI;
			ItemsInInventory.Add(item);
			if(GMI.gameObject.GetComponentInChildren<ParticleSystem>()) {
				GMI.gameObject.GetComponentInChildren<ParticleSystem>().gameObject.SetActive (false);
			}
			GMI.gameObject.GetComponent<Pickup>().enabled = false;
			GMI.gameObject.SetActive(false);
			i++;
		}
		}
	else {
			// GetFloat returns 0 for keys that are missing.
			transform.position = new Vector3(PlayerPrefs.GetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionX")
			                                 ,PlayerPrefs.GetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionY")
			                                 ,PlayerPrefs.GetFloat(PlayerData.CharacterData.CharacterName + "PlayerPositionZ"));
		}
	}
}
