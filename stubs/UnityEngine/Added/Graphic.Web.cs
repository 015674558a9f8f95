// Graphic.canvasRenderer (StandardWebBrowser's QR loading image): the graphic's CanvasRenderer, added
// with the graphic as in Unity (here on first use).
namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
        }
    }
}
