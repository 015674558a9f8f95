/*
 * Sends its inspector-set color to the assigned DrawingCanvas on click, or logs an error when none
 * is assigned.
 */
using UnityEngine;

public class SetColorButton : MonoBehaviour
{
    public Color color;

    public DrawingCanvas drawingCanvas;

    public void OnClick()
    {
        if (drawingCanvas == null)
        {
            Debug.LogError("No DrawingCanvas assigned to button", gameObject);
            return;
        }

        drawingCanvas.SetColor(color);
    }
}
