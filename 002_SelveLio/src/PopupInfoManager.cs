/*
 * Popups are kept in _popups in screen order, with the last one drawn on top, and each layout
 * popup is tied to its layout id in _layoutIds. DisplayProductInfo loads a popup through
 * LoadPopupInfoObject and AddPopup, then tags it with the layout id and fills its productField
 * texts. RemovePopup drops the tag, destroys the object and raises LayoutRemoved. Reads go through
 * Popups, which first prunes popups destroyed elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using LorbeRel;
using LorbeRel.Model;

/// <summary>
/// Keeps the kiosk's popups as a stack on a popup canvas above the scene (kept across app scene
/// loads). A layout popup is the mod asset named by the layout's Template (ModAssetManager, as
/// LayoutManager shows a layout in the scene); its "productField" Text shows the display name, and
/// the popup's own scripts read CurrentProduct. Removing a layout popup raises LayoutRemoved with
/// the layout's id.
/// </summary>
public class PopupInfoManager : MonoBehaviour, IPopupInfoManager
{
    private static PopupInfoManager _instance;
    public static PopupInfoManager Instance
    {
        get
        {
            if (!_instance)
            {
                // Adding the component runs Awake at once, which sets _instance and keeps the
                // object across scene loads.
                new GameObject("PopupInfoManager", typeof(PopupInfoManager));
            }
            return _instance;
        }
    }

    private readonly List<GameObject> _popups = new List<GameObject>();
    private readonly Dictionary<GameObject, string> _layoutIds = new Dictionary<GameObject, string>();
    private readonly LayoutPopupRemovedEvent _layoutRemoved = new LayoutPopupRemovedEvent();
    private Transform _popupCanvas;

    public LayoutPopupRemovedEvent LayoutRemoved { get { return _layoutRemoved; } }

    public MMLayoutInfo CurrentProduct { get; set; }

    public bool IsPopupInfoObjExist
    {
        get { return Popups.Count > 0; }
        set
        {
            // Only false has an effect, and it closes every popup; setting true does nothing.
            if (!value)
            {
                RemoveAllPopups();
            }
        }
    }

    /// <summary>
    /// The open popups, bottom first; popups destroyed elsewhere are dropped.
    /// </summary>
    public List<GameObject> Popups
    {
        get
        {
            // A destroyed GameObject compares as false in Unity, so this drops popups that were
            // destroyed without going through RemovePopup.
            _popups.RemoveAll(popup => !popup);
            return _popups;
        }
    }

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private Transform PopupCanvas
    {
        get
        {
            if (!_popupCanvas)
            {
                // The canvas is a child of this object, so it also survives scene loads. Sorting
                // order 100 draws it above canvases with lower orders, and it scales against a
                // 1080x1920 portrait reference.
                _popupCanvas = CreateCanvas("PopupCanvas", transform, RenderMode.ScreenSpaceOverlay, null, 100,
                    CanvasScaler.ScaleMode.ScaleWithScreenSize, CanvasScaler.ScreenMatchMode.MatchWidthOrHeight, new Vector2(1080, 1920));
            }
            return _popupCanvas;
        }
    }

    public void AddPopup(GameObject newPopup)
    {
        if (!newPopup || Popups.Contains(newPopup))
        {
            return;
        }
        // Passing false keeps the popup's local layout rather than its world position; making it
        // the last sibling draws it on top.
        newPopup.transform.SetParent(PopupCanvas, false);
        newPopup.transform.SetAsLastSibling();
        _popups.Add(newPopup);
    }

    public void RemovePopup()
    {
        if (Popups.Count > 0)
        {
            RemovePopup(_popups[_popups.Count - 1]);
        }
    }

    public void RemovePopup(GameObject popupObject)
    {
        // Objects not in the list are ignored, so a second removal neither destroys nor raises the
        // event again.
        if (!popupObject || !_popups.Remove(popupObject))
        {
            return;
        }
        string layoutId;
        if (_layoutIds.TryGetValue(popupObject, out layoutId))
        {
            _layoutIds.Remove(popupObject);
        }
        Destroy(popupObject);
        // Unity destroys the object at the end of the frame, so listeners to the event can still
        // reach it this frame.
        if (layoutId != null)
        {
            LayoutRemoved.Invoke(layoutId);
        }
    }

    public void RemoveAllPopups()
    {
        // Each pass removes the top popup, so the loop ends once the list is empty.
        while (Popups.Count > 0)
        {
            RemovePopup();
        }
    }

    public void ShowLayoutPopup(MMLayoutInfo layoutInfo)
    {
        DisplayProductInfo(layoutInfo, layoutInfo.Template, layoutInfo.DisplayName);
    }

    public void ShowLayoutPopuPNew(MMLayoutInfo layoutInfo, string DisplayName)
    {
        DisplayProductInfo(layoutInfo, layoutInfo.Template, DisplayName);
    }

    public void LoadPopupInfoObject(string popupObjCategory, string popupAssetName = "")
    {
        // An empty asset name means the category name is also used as the asset name.
        var popup = ModAssetManager.Instance.GetAsset(popupObjCategory,
            popupAssetName.IsNullOrEmpty() ? popupObjCategory : popupAssetName);
        // AddPopup ignores a null result, so an unknown asset adds nothing.
        AddPopup(popup);
    }

    public void DisplayProductInfo(MMLayoutInfo product, string popupAssetName, string popupName = "")
    {
        // CurrentProduct is set even when no new popup opens, so the popup scripts always read the
        // latest layout.
        CurrentProduct = product;
        // A layout already up keeps its one popup (the side panel's toggle shows it again).
        if (product && Popups.Exists(popup => _layoutIds.ContainsKey(popup) && _layoutIds[popup] == product.Id))
        {
            return;
        }
        LoadPopupInfoObject(popupAssetName);
        if (Popups.Count == 0)
        {
            return;
        }
        // The top popup gets the layout id and the display name.
        var popup = _popups[_popups.Count - 1];
        if (product)
        {
            _layoutIds[popup] = product.Id;
        }
        // Passing true includes inactive children, so a hidden productField is filled too.
        foreach (var text in popup.GetComponentsInChildren<Text>(true))
        {
            if (text.name == "productField")
            {
                text.text = popupName;
            }
        }
    }

    public void RemovePopupInfoObject(string popupObjName = "")
    {
        if (popupObjName.IsNullOrEmpty())
        {
            RemovePopup();
            return;
        }
        // With several popups of that name, the topmost is removed; if none matches, null is
        // passed and nothing happens.
        RemovePopup(Popups.FindLast(popup => popup.name == popupObjName));
    }

    public Transform CreateCanvas(string name, Transform parent, RenderMode renderMode, Camera camera, int sortingOrder, CanvasScaler.ScaleMode scaleMode, CanvasScaler.ScreenMatchMode screenMatchMode, Vector2 referenceResolution)
    {
        var newGameObject = new GameObject(name);

        var newCanvas = newGameObject.AddComponent<Canvas>();
        newCanvas.renderMode = renderMode;
        newCanvas.worldCamera = camera;
        newCanvas.sortingOrder = sortingOrder;

        var newScaler = newGameObject.AddComponent<CanvasScaler>();
        newScaler.uiScaleMode = scaleMode;
        newScaler.screenMatchMode = screenMatchMode;
        newScaler.referenceResolution = referenceResolution;

        newGameObject.GetComponent<RectTransform>().SetParent(parent, false);
        // The raycaster lets the popups' UI receive clicks and touches.
        newGameObject.AddComponent<GraphicRaycaster>();

        return newGameObject.transform;
    }
}
