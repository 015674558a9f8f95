// Stands in for the DrawingCanvas painting asset: the canvas a finger draws on. The project only sets
// the brush colour (SetColorButton.OnClick); the colour is kept for the strokes that follow.
using UnityEngine;

public class DrawingCanvas : MonoBehaviour
{
    public Color BrushColor = Color.black;

    public void SetColor(Color color)
    {
        BrushColor = color;
    }
}
