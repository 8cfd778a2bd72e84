/*
 * Shows a floating copy of a slot's icon while the slot is dragged across a UI canvas. OnBeginDrag
 * builds the icon under the nearest parent Canvas and picks the plane it moves on, OnDrag and
 * SetDraggedPosition keep it under the pointer, and OnEndDrag destroys it. m_DraggingIcon and
 * m_DraggingPlane are the state these callbacks share; with no Canvas above, no icon is made and
 * later drag calls do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragShortcut : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;

    public bool dragOnSurfaces = true;

    void Start()
    {

    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;
        m_DraggingIcon = new GameObject("icon");

        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        // Making it the last sibling draws the icon above the canvas's other children.
        m_DraggingIcon.transform.SetAsLastSibling();

        var image = m_DraggingIcon.AddComponent<Image>();

        var canvasGroup = m_DraggingIcon.AddComponent<CanvasGroup>();
        // The icon sits under the pointer, so it must not block raycasts or it would become the
        // drop target instead of the slot beneath it.
        canvasGroup.blocksRaycasts = false;

        // Needs a GUIItemCollector on this same object, whose Icon supplies the sprite and color.
        var iconObject = gameObject.GetComponent<GUIItemCollector>().Icon.gameObject;
        if (iconObject != null)
        {
            image.color = iconObject.GetComponent<Image>().color;
            image.sprite = iconObject.GetComponent<Image>().sprite;
        }

        image.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
        // With dragOnSurfaces the plane starts as this slot and then follows the UI element under
        // the pointer; otherwise the icon moves on the canvas plane.
        if (dragOnSurfaces)
            m_DraggingPlane = transform as RectTransform;
        else
            m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the screen point cannot be mapped onto the plane, the icon keeps its last position
        // and rotation.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(
            m_DraggingPlane,
            data.position,
            data.pressEventCamera,
            out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_DraggingIcon != null)
            Destroy(m_DraggingIcon);
    }
    /// <summary>
    /// Returns the first T on go or on its ancestors walking upward, or null when none exists or go
    /// is null.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        var comp = go.GetComponent<T>();

        if (comp != null)
            return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
