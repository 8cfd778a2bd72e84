// Stands in for the engine's Sprite, Texture and Camera as bare types the UI needs (Image.sprite,
// RawImage.texture, PointerEventData.pressEventCamera) until the cameras and textures work replaces them.
namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Camera : Behaviour { }
}
