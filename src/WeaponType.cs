/// <summary>
/// Three weapon kinds, Projectile, Raycast and Beam, numbered 0 to 2.
/// </summary>
public enum WeaponType
{
    Projectile,
    Raycast,
    Beam,
}
