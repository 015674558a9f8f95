using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Prev/Next bar of MagicMirrorManager, shown when the playlist allows manual switching.
/// </summary>
[Serializable]
public class NavigationOption
{
    public Button PrevButton;
    public Button NextButton;
    public CanvasGroup MainCanvas;
    public bool ShowPanel;
}
