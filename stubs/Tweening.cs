// Stands in for the DOTween library: src only names its namespace in a using, and a namespace
// reaches another assembly only through a public type in it.
namespace DG.Tweening
{
    public static class DOTween { }
}
