/*
 * The same five states as CharacterState, Idle through Jumping, declared as a separate type.
 */
using UnityEngine;

public enum PickupCharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping,
}
