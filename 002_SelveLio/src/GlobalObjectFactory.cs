using System;
using UnityEngine;

using LorbeRel;
using LorbeRel.UI;

/// <summary>
/// Opens the kiosk's shared pages as popups (MagicMirror.Main.ObjectFactory): each page is the
/// asset of the same name in the shared asset mod of that name (ModAssetManager), like
/// NavigationManager's "ModWebbrowser".
/// </summary>
public class GlobalObjectFactory : IGlobalObjectFactory
{
    private static GlobalObjectFactory _instance;
    public static GlobalObjectFactory Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GlobalObjectFactory();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Shows the browser page with the url; null when the asset is missing.
    /// </summary>
    public GameObject DisplayWebBrowser(string url)
    {
        var page = DisplayPopup("ModWebbrowser");
        if (page)
        {
            var gui = page.GetComponentInChildren<WebBrowserGUI>();
            if (gui != null)
            {
                gui.Url = url;
            }
            else
            {
                var browser = page.GetComponentInChildren<WebBrowser>();
                if (browser != null) browser.Url = url;
            }
        }
        return page;
    }

    /// <summary>
    /// Shows every page, in PageName order.
    /// </summary>
    public void DisplayPages()
    {
        foreach (PageName pageName in Enum.GetValues(typeof(PageName)))
        {
            DisplayPage(pageName);
        }
    }

    public GameObject DisplayPage(PageName pageName)
    {
        return DisplayPopup(pageName.ToString());
    }

    private GameObject DisplayPopup(string name)
    {
        var page = ModAssetManager.Instance.GetAsset(name, name);
        if (page && DorvaRoInterop.Instance.PopupInfoManager != null)
        {
            DorvaRoInterop.Instance.PopupInfoManager.AddPopup(page);
        }
        return page;
    }
}
