/*
 * Lets the user slide the assigned keyboard object vertically by dragging this UI element: a press
 * enables dragging, each drag moves it and release stops it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragKeyboard : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    private bool isDragging;
    public GameObject keyboard;
    Vector3 screenPoint;
    Vector3 offset;
    private Vector3 originalPosition;
    void Start()
    {
        originalPosition = keyboard.transform.position;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = true;
        bool kbActive = keyboard.activeInHierarchy;
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (isDragging == true)
        { 
            // Keeps x, sets y to the pointer's screen y minus 180 (pointer at 500 gives 320), and
            // z becomes 0 through the Vector2 conversion.
            keyboard.transform.position = new Vector2(keyboard.transform.position.x, eventData.position.y - 180);

        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }

    void LateUpdate()
    {


    }
}
