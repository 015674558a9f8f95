using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The F5 data-loading panel of MagicMirrorManager: the device file list, Load and Unload, the
/// AutoLoad toggle and the panel's canvas (MainTransform is taken from MainCanvas at start).
/// </summary>
[Serializable]
public class DataLoadingOption
{
    public Dropdown JsonDropdown;
    public Button LoadButton;
    public Button UnloadButton;
    public Toggle AutoToggle;
    public CanvasGroup MainCanvas;
    [NonSerialized]
    public RectTransform MainTransform;
    public bool ShowPanel;
}
