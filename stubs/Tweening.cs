// Stands in for the DOTween library: src only names its namespace in a using.
namespace DG.Tweening { }
