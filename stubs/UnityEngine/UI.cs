// Stands in for the engine's UI module (UnityEngine.UI components, plus Canvas, CanvasGroup, RenderMode and
// RectTransformUtility from UnityEngine): the components kept as plain state, no drawing.
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class RectTransformUtility
    {
        // The screen point's ray meets the rect's plane. The ray is an overlay canvas's (no camera, as this
        // game's canvases are): straight along +Z from the screen; a camera's own ray comes with Camera.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100), dir = Vector3.forward;
            Vector3 n = rect.rotation * Vector3.back;
            float den = Vector3.Dot(dir, n);
            if (Mathf.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, n) / den;
            if (t < 0) return false;
            worldPoint = origin + dir * t;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Shadow : MonoBehaviour { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        // as the engine decides: its own flag and every enclosing CanvasGroup's
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // Host entry: a click reaches the button only when it is active, enabled, interactable and no
        // enclosing CanvasGroup lets raycasts through it; then onClick runs. Returns whether it ran.
        public bool Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.blocksRaycasts) return false;
            onClick.Invoke();
            return true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float _max = 1, _value;
        public float maxValue { get => _max; set { _max = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }
        void Set(float v)
        {
            v = Mathf.Clamp(v, 0, _max);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        float _value;
        public float value
        {
            get => _value;
            set { float v = Mathf.Clamp01(value); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}
