/*
 * Five movement states, Idle through Jumping, numbered 0 to 4 in declaration order.
 */
using UnityEngine;

public enum CharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping,
}
