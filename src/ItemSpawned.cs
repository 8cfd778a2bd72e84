/*
 * Serializable data record pairing a name string with a 3D position.
 */
using UnityEngine;

/// <summary>
/// Lets Unity serialize this class's public fields.
/// </summary>
[System.Serializable]
public class ItemSpawned
{   
    public string name;
    public Vector3 position;
    
}
