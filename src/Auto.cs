/// <summary>
/// Two-value option: Full is 0 and Semi is 1.
/// </summary>
public enum Auto
{
    Full,
    Semi,
}
