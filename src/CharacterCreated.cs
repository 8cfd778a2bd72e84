/*
 * Serializable record holding a character's prefab Item and its name.
 */
using System;

[Serializable]
public class CharacterCreated
{
    public Item CharacterPrefab;
    public string CharacterName;
}
