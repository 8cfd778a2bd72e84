using UnityEngine;

/// <summary>
/// Marks an actor that strolls about instead of pursuing; the trailer only looks it up, so it
/// holds no behaviour of its own.
/// </summary>
public class Wander : MonoBehaviour
{
}
