/*
 * A serializable pairing of an Item and the Amount of it a recipe needs.
 */
using UnityEngine;

[System.Serializable]
public class ItemNeed
{   
    public Item ItemNeeded;
    public int Amount;
    
}
