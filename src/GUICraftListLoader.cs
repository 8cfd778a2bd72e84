using UnityEngine;

/// <summary>
/// The crafting list. SelectCraft makes the entry's recipe GameManager.itemCrafter, shows its
/// needs in Needs (Ready or not, against the local inventory; spare rows hidden) and crafts it
/// through GameManager.ItemCraftManager; when a need is missing the "GetRemainingItems" panel
/// opens instead, where WatchAdsToGetRemainingItems can add what is missing.
/// </summary>
public class GUICraftListLoader : MonoBehaviour
{
    public GUIItemDataNeed[] Needs = new GUIItemDataNeed[0];

    public void SelectCraft(int index, ItemCrafter crafter)
    {
        GameManager manager = GameManager.current;
        manager.itemCrafter = crafter;
        for (int i = 0; i < Needs.Length; i++)
        {
            bool used = i < crafter.ItemNeeds.Length;
            Needs[i].gameObject.SetActive(used);
            if (used)
            {
                Needs[i].Item = crafter.ItemNeeds[i].ItemNeeded;
                Needs[i].Need = crafter.ItemNeeds[i].Amount;
                Needs[i].Inventory = manager.LocalPlayerInventory;
            }
        }
        if (!manager.ItemCraftManager.Craft(crafter, manager.LocalPlayerInventory))
        {
            manager.OpenPanelByName("GetRemainingItems");
        }
    }
}
