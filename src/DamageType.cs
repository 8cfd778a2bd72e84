/*
 * Two damage kinds: Direct is 0 and Explosion is 1.
 */
using UnityEngine;

public enum DamageType
{
    Direct,
    Explosion
}
