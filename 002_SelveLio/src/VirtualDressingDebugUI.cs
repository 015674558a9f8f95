using System.Linq;
using UnityEngine;

/// <summary>
/// The virtual dressing debug box (DebugController's D key): while shown, an IMGUI window gives the
/// body-scale measurement of UserSizeManager (user, body ratios, registered body scalers).
/// Created on first use when the scene holds none.
/// </summary>
public class VirtualDressingDebugUI : MonoBehaviour
{
    public bool show = false;

    private static VirtualDressingDebugUI instance;

    public static VirtualDressingDebugUI Instance()
    {
        if (!instance)
        {
            new GameObject("VirtualDressingDebugUI", typeof(VirtualDressingDebugUI));
        }
        return instance;
    }

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void toggle()
    {
        show = !show;
    }

    private void OnGUI()
    {
        if (!show)
        {
            return;
        }
        GUILayout.Window(123457, new Rect(20, 20, 400, 160), DressingWindow, "Virtual Dressing");
    }

    private void DressingWindow(int windowID)
    {
        var sizeManager = UserSizeManager.Instance;
        if (!sizeManager)
        {
            GUILayout.Label("No UserSizeManager");
            return;
        }
        GUILayout.Label("User: " + sizeManager.CurrentBodyScaleUserId);
        GUILayout.Label("Body ratio: " + string.Join(", ", sizeManager.CurrentBodyRatio.Select(ratio => ratio.ToString("0.000"))));
        GUILayout.Label("Body scalers: " + sizeManager.BodyScalers.Count + ", blend shapes: " + sizeManager.HasBlendShapes());
    }
}
