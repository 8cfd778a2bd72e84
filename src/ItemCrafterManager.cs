using System.Collections;
using UnityEngine;

/// <summary>
/// Crafts recipes for GameManager (its ItemCraftManager). Craft takes every need from the
/// inventory and adds ItemResult there after CraftTime; when a need is missing it takes nothing
/// and returns false.
/// </summary>
public class ItemCrafterManager : MonoBehaviour
{
    public bool Craft(ItemCrafter crafter, PlayerInventory inventory)
    {
        foreach (ItemNeed need in crafter.ItemNeeds)
        {
            if (!inventory.CheckItem(need.ItemNeeded, need.Amount))
            {
                return false;
            }
        }
        foreach (ItemNeed need in crafter.ItemNeeds)
        {
            inventory.RemoveItem(need.ItemNeeded, need.Amount);
        }
        StartCoroutine(GiveResult(crafter, inventory));
        return true;
    }

    IEnumerator GiveResult(ItemCrafter crafter, PlayerInventory inventory)
    {
        yield return new WaitForSeconds(crafter.CraftTime);
        inventory.AddItemByItemData(crafter.ItemResult, 1);
    }
}
