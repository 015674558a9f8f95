// Stand-in for UnityEngine.UI.GraphicRaycaster: finds the graphics of its canvas under a screen point that
// take raycasts (enabled, raycastTarget, not below a CanvasGroup that blocks raycasts), for
// EventSystem.RaycastAll. Later graphics in the hierarchy lie on top (greater depth).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return canvas.worldCamera;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            var camera = eventCamera;
            var graphics = canvas.GetComponentsInChildren<Graphic>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                var graphic = graphics[depth];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled) continue;
                // A graphic belongs to its nearest canvas.
                if (graphic.GetComponentInParent<Canvas>() != canvas) continue;
                if (!ContainsScreenPoint(graphic.rectTransform, eventData.position, camera)) continue;
                if (!graphic.Raycast()) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    depth = depth,
                    sortingOrder = canvas.sortingOrder,
                    screenPosition = eventData.position
                });
            }
        }

        private static bool ContainsScreenPoint(RectTransform rt, Vector2 point, Camera camera)
        {
            if (rt == null) return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var screen = new Vector2[4];
            for (int i = 0; i < 4; i++)
                screen[i] = camera == null ? (Vector2)corners[i] : (Vector2)camera.WorldToScreenPoint(corners[i]);
            // Inside the (convex) quad when the point is on the same side of all four edges.
            bool hasPositive = false, hasNegative = false;
            for (int i = 0; i < 4; i++)
            {
                var a = screen[i];
                var b = screen[(i + 1) % 4];
                float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
                if (cross > 0) hasPositive = true;
                if (cross < 0) hasNegative = true;
            }
            return !(hasPositive && hasNegative);
        }
    }
}
