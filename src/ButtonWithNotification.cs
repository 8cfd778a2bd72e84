/*
 * Handles UI button presses for the item action panel, respawning and getting into or out of a
 * car. ClickItem stores the item's "Use and drop" panel in useAndDropGo and resets timer, and
 * UseItem, DropItem, OtherItemDisplayedPanel and Update then act on that stored panel, so UseItem
 * and DropItem expect a ClickItem call to have come first. Each instance registers for
 * "OtherItemDisplayedPanel" in Start and posts it when opening a panel, so other instances close
 * theirs. Update hides an open panel after 3 seconds.
 */
using Photon;
using UnityEngine;
using UnityEngine.UI;

public class ButtonWithNotification : PunBehaviour
{
    /// <summary>
    /// Set only in ClickItem; it stays null until an item has been clicked.
    /// </summary>
    GameObject useAndDropGo;
    /// <summary>
    /// Seconds the current panel has been open, reset when ClickItem opens a panel.
    /// </summary>
    float timer;

    // Use this for initialization
    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OtherItemDisplayedPanel");
    }

    public void UseItem(Image image)
    {
        useAndDropGo.SetActive(false);
        // Hides the panel first, then forwards the clicked slot image to the player object's
        // UseItem receiver, which must exist.
        GameManager.current.Player.SendMessage("UseItem", image, SendMessageOptions.RequireReceiver);
    }

    public void Respawn()
    {
        // Keys are prefixed with the character name, so only this character's saved start-items
        // flag, position and items are removed.
        PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + "GiveStartItems");
        PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + "PlayerPositionX");
        PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + "PlayerPositionY");
        PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + "PlayerPositionZ");

        // Item keys must be deleted before DeleteAll, because this loop reads the inventory that
        // DeleteAll then empties.
        foreach (ItemInInventory item in GameManager.current.LocalPlayerInventory.ItemsInInventory)
        {
            PlayerPrefs.DeleteKey(PlayerData.CharacterData.CharacterName + item.Item.name);
        }

        GameManager.current.LocalPlayerInventory.DeleteAll();
        GameManager.current.LocalPlayerInventory.OnLevelFinishedLoading();

        // Offline, the PUNHealth respawn coroutine runs directly; networked, respawn goes through
        // its RPC so other clients see it.
        if (!GameData.Networked)
        {
            GameManager.current.Player.GetComponent<PUNHealth>().StartCoroutine(GameManager.current.Player.GetComponent<PUNHealth>().Respawn());
        }
        else
        {
            GameManager.current.Player.GetComponent<PUNHealth>().SendRPCRespawn();
        }
        GameManager.current.ClosePanelByName("Respawn");
    }

    /// <summary>
    /// Deletes no PlayerPrefs and leaves the inventory as it is, so items survive. Networked,
    /// respawn goes through PUNHealth's RPC, as in Respawn.
    /// </summary>
    public void WatchAdsToRespawnWithItems()
    {   
        if (GameData.Networked) GameManager.current.Player.GetComponent<PUNHealth>().SendRPCRespawn();
        else GameManager.current.Player.GetComponent<PUNHealth>().StartCoroutine(GameManager.current.Player.GetComponent<PUNHealth>().Respawn());
        GameManager.current.ClosePanelByName("Respawn");
    }
	
    public void ClickItem(Image image)
    {
        // Empty slots show InventoryEmptySpaceIcon and open no panel.
        if (image.sprite != GameManager.current.InventoryEmptySpaceIcon)
        {
            GameObject useAndDrop = image.transform.parent.FindChild("Use and drop").gameObject;

            // A second check on the slot's Shadow child image, which must also not be empty.
            if (useAndDrop.transform.parent.GetComponentInChildren<Shadow>().GetComponent<Image>().sprite != GameManager.current.InventoryEmptySpaceIcon)
            {
                useAndDropGo = useAndDrop;
                // Clicking the same item again toggles its open panel closed.
                if (useAndDropGo.activeInHierarchy)
                {
                    useAndDropGo.SetActive(false);
                }
                else
                {
                    ItemInInventory mItemInInventory = null;
                    // The loop does not break, so if several entries share the image, the last one
                    // wins; the large inventory is searched only if the regular one has no match.
                    foreach (ItemInInventory itemInInventory in GameManager.current.LocalPlayerInventory.ItemsInInventory)
                    {
                        if (itemInInventory.Image.gameObject == image.gameObject)
                        {
                            mItemInInventory = itemInInventory;
                        }
                    }

                    if (mItemInInventory == null)
                    {
                        foreach (ItemInInventory itemInLargeInven in GameManager.current.LocalPlayerInventory.ItemsInLargeInventory)
                        {
                            // Large-inventory entries can have no Image, so they are skipped
                            // before comparing.
                            if (itemInLargeInven.Image != null)
                            {
                                if (itemInLargeInven.Image.gameObject == image.gameObject)
                                {
                                    mItemInInventory = itemInLargeInven;
                                }
                            }
                        }
                    }

                    // Posted while this panel is still inactive, so only other open panels are
                    // hidden.
                    NotificationCenter.DefaultCenter.PostNotification(this, "OtherItemDisplayedPanel");
                    // OnlyCraftable items get no use button; all others get it back, since the
                    // panel may have been hidden for an earlier item.
                    if (mItemInInventory.Item.Type == Item.Types.OnlyCraftable)
                    {
                        useAndDropGo.transform.FindChild("Button (use)").gameObject.SetActive(false);
                    }
                    else
                    {
                        useAndDropGo.transform.FindChild("Button (use)").gameObject.SetActive(true);
                    }
                    // Restarts the 3-second auto-hide countdown for this opening.
                    timer = 0;
                    useAndDropGo.SetActive(true);
                }
            }
        }
    }

    public void DropItem(Image image)
    {
        useAndDropGo.SetActive(false);
        GameManager.current.Player.SendMessage("DropItem", image, SendMessageOptions.RequireReceiver);
    }

    public void EnterToCar()
    {
        GameManager.current.DesactivateInputButtons();
        GameManager.current.ExitCarBtImage.gameObject.SetActive(true);
        // PlayerNearCar becomes PlayerCar, which ExitCar later relies on.
        GameManager.current.PlayerCar = GameManager.current.PlayerNearCar;
        GameManager.current.Player.GetComponent<RCC_EnterExitPlayer>().EnterCar();
        NotificationCenter.DefaultCenter.PostNotification(this, "ActivateChilds");

        if (GameData.Networked && GameManager.current.Player.photonView.isMine)
        {
            // Only the owning client sends the RPC, so every client hides the player object once.
            GameManager.current.Player.photonView.RPC("SetActiveThis", PhotonTargets.All, false);
        }
    }

    public void ExitCar()
    {
        GameManager.current.ActivateInputButtons();
        GameManager.current.ExitCarBtImage.gameObject.SetActive(false);
        // PlayerCar is used before it is cleared, so the two lines cannot swap.
        GameManager.current.PlayerCar.GetComponent<RCC_EnterExitCar>().ExitCar();
        GameManager.current.PlayerCar = null;
        NotificationCenter.DefaultCenter.PostNotification(this, "DesactivateChilds");

        if (GameData.Networked && GameManager.current.Player.photonView.isMine)
        {
            GameManager.current.Player.photonView.RPC("SetActiveThis", PhotonTargets.All, true);
        }
    }

    public void OtherItemDisplayedPanel()
    {
        if (useAndDropGo)
        {
            if (useAndDropGo.activeInHierarchy)
            {
                useAndDropGo.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (useAndDropGo)
        {
            if (useAndDropGo.activeInHierarchy)
            {
                // Time accumulates only while the panel is shown; at 3 seconds it is hidden and
                // the count restarts.
                timer += Time.deltaTime;
                if (timer >= 3)
                {
                    useAndDropGo.SetActive(false);
                    timer = 0;
                }
            }
        }
    }
}
