/*
 * Keeps one scene-persistent instance reachable through Instance and starts the Vuplex Windows web
 * plugin on request.
 */
using UnityEngine;
using LorbeRel;
using Vuplex.WebView;

public class VulplexManager : MonoBehaviour, IVulplexWebManager
{
    private static VulplexManager _instance;
    public static VulplexManager Instance {
        get { return _instance; }
    }
    void Awake()
    {
        // The most recently awakened instance replaces any earlier one.
        _instance = this;
        DontDestroyOnLoad(this);
    }
    public void StartVulplexWeb() {
        var plugin = new WindowsWebPlugin();
        plugin.initialized("");
    }
}
