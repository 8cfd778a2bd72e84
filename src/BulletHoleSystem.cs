/// <summary>
/// Three selection keys, Tag, Material and Physic_Material, numbered 0 to 2.
/// </summary>
public enum BulletHoleSystem
{
    Tag,
    Material,
    Physic_Material
}
