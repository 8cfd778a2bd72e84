/*
 * A serializable recipe pairing a resulting Item with the ItemNeeds it takes and a CraftTime.
 */
using UnityEngine;

[System.Serializable]
public class ItemCrafter
{    
    public Item ItemResult;
    public ItemNeed[] ItemNeeds;
    public float CraftTime = 2f;
	
}
