// Stands in for the sprite-baking studio asset's SpriteBakingStudio and StudioModel, a small working
// replacement written from StudioUtility's calls: the studio holds the model, camera, light and view
// settings; the model's box, centre, bottom and size come from the renderers under it, its facing from
// its transform and forward type.
using UnityEngine;

public class SpriteBakingStudio : MonoBehaviour
{
    public enum ViewType { Top, Bottom, Front, Rear, Left, Right, Quarter }
    public enum GridType { Diamond, HorizontalHexagon, VerticalHexagon }

    public StudioModel targetModel;
    public Camera targetCamera;
    public Light targetLight;
    public ViewType viewType;
    public GridType gridType;
    public float topViewAngle = 30f;
    /// <summary>Tile width to height, e.g. (2, 1) for a 2:1 isometric grid.</summary>
    public Vector2 gridRatio = new Vector2(2, 1);
    public bool adjustCameraSize = true;
    public float adjustTightness = 0.8f;
}

public class StudioModel : MonoBehaviour
{
    public enum ForwardType { PositiveZ, NegativeZ, PositiveX, NegativeX }

    public ForwardType forwordType;
    /// <summary>Whether a ground tile is shown under the model in quarter view.</summary>
    public bool tileAvailable = true;

    Renderer[] Renderers() => System.Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.enabled);

    Bounds Box()
    {
        var rs = Renderers();
        if (rs.Length == 0) return new Bounds(transform.position, Vector3.zero);
        Bounds b = rs[0].bounds;
        foreach (var r in rs) b.Encapsulate(r.bounds);
        return b;
    }

    /// <summary>Ready once it is in the scene with something to render.</summary>
    public bool IsReady() => gameObject.activeInHierarchy && Renderers().Length > 0;
    public bool IsTileAvailable() => tileAvailable && IsReady();
    public Vector3 GetExactSize() => Box().size;
    /// <summary>A cube of the largest side, so the camera distance does not change as the model turns.</summary>
    public Vector3 GetSize() { Vector3 s = Box().size; return Vector3.one * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); }
    public Vector3 GetMinPos() => Box().min;
    public Vector3 GetMaxPos() => Box().max;
    public Vector3 RealCenter => Box().center;
    public Vector3 RealBottom { get { Bounds b = Box(); return new Vector3(b.center.x, b.min.y, b.center.z); } }
    /// <summary>The model's forward axis unturned.</summary>
    public Vector3 OriForward =>
        forwordType == ForwardType.PositiveZ ? Vector3.forward : forwordType == ForwardType.NegativeZ ? Vector3.back :
        forwordType == ForwardType.PositiveX ? Vector3.right : Vector3.left;
    public Vector3 RealForward => transform.rotation * OriForward;
    public Vector3 RealRight => transform.rotation * Vector3.Cross(Vector3.up, OriForward);
}
