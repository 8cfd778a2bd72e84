/// <summary>
/// Three projectile kinds: Standard is 0, Seeker is 1 and ClusterBomb is 2.
/// </summary>
public enum ProjectileType
{
    Standard,
    Seeker,
    ClusterBomb,
}
