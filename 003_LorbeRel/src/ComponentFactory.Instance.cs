using LorbeRel;
using UnityEngine;

public partial class ComponentFactory : MonoBehaviour
{
    /// <summary>
    /// The factory the program uses (MainComponentFactory sets itself here when it is made); null
    /// until then, which WebKeyboard and WebBrowserGUI wait out.
    /// </summary>
    public static IComponentFactory Instance { get; set; }
}
