/*
 * Turns link strings of the form command:value,key:value into navigation actions. Navigate parses
 * the link into a case-insensitive parameter table, maps the command word to a NavigateCommand and
 * dispatches to the matching Goto method with that command's value. The parameter table and
 * CurrentId persist after navigation and can be read through HasParameter and
 * NavigationParameters. They are cleared when MagicMirrorManager reports a change to a media whose
 * Id differs from CurrentId. KinectManager is fetched in Start, so the methods that close the
 * Kinect rely on Start having run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UMod;
using UnityEngine;
using UnityEngine.Events;

public class NavigationManager : MonoBehaviour, LorbeRel.INavigationManager
{
    private LorbeRel.IKinectManager KinectManager;
    #region Singleton
    private static LorbeRel.INavigationManager instance;
    /// <summary>
    /// Created on first access as a new GameObject carrying this component and kept across scene
    /// loads; later reads return the same object.
    /// </summary>
    internal static LorbeRel.INavigationManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = LorbeRel.GameObjectTool.CreateWithComponent<NavigationManager>();
                DontDestroyOnLoad((instance as NavigationManager).gameObject);
            }
            return instance;
        }
    }
    #endregion
    void Start () {
        KinectManager = LorbeRel.DorvaRoInterop.Instance.KinectManager;
        MagicMirrorManager.Instance.MediaChanged.AddListener(MediaIsChanged);
    }
    /// <summary>
    /// Keeps the parameters only while the new media's Id equals the value of the last parsed link:
    /// after "App:42", a change to media 42 keeps them, and a change to any other media, or to a
    /// media that tests false, clears them.
    /// </summary>
    private void MediaIsChanged(LorbeRel.Model.MMMedia media)
    {
        if (!media || CurrentId != media.Id)
        {
            CurrentId = "";
            _navigationParameters.Clear();
        }
    }
    private string CurrentId = "";
    private Dictionary<string, string> _navigationParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Matches word:value pairs. A value runs up to the next comma, so it can't contain a comma,
    /// and the first match supplies the command and CurrentId.
    /// </summary>
    private static Regex ParameterPattern = new Regex(@"(\w+)\:([^,]*)");

    public bool HasParameter
    {
        get
        {
            return _navigationParameters.Count > 0;
        }
    }

    public Dictionary<string, string> NavigationParameters
    {
        get
        {
            return _navigationParameters;
        }
    }

    public void Navigate(string link)
    {
        // For "App:42, Mode:full" the first match gives command "App" and CurrentId "42", and the
        // loop stores App=42 and Mode=full.
        var match = ParameterPattern.Match(link);
        string command = "";
        // Pairs from the previous link are dropped before parsing, so afterwards the table holds
        // only this link's pairs.
        _navigationParameters.Clear();
        if (match.Success)
        {
            command = match.Groups[1].Value.Trim();
            CurrentId = match.Groups[2].Value.Trim();
            foreach (Match m in ParameterPattern.Matches(link))
            {
                // A key repeated in the link, compared case-insensitively (as in "App:1,app:2"),
                // keeps its first value, as CurrentId does.
                if (!_navigationParameters.ContainsKey(m.Groups[1].Value.Trim()))
                    _navigationParameters.Add(m.Groups[1].Value.Trim(), m.Groups.Count > 2 ? m.Groups[2].Value.Trim() : "");
            }
        }
        else
        {
            // Fallback for links the pattern can't match, such as a bare "Layout", which is stored
            // as Layout with an empty value. CurrentId is left unchanged on this path.
            int pos = 0;
            if ((pos = link.IndexOf(":")) != -1)
            {
                command = link.Substring(0, pos);
                _navigationParameters.Add(command, link.Substring(pos + 1));
            }
            else
            {
                command = link;
                _navigationParameters.Add(command, "");
            }
        }
        // Text that names no NavigateCommand gives NONE, and the default branch returns without
        // navigating while the parsed parameters stay stored.
        var navigateCommand = LorbeRel.QuickMethods.TryParse<LorbeRel.NavigateCommand>(command, LorbeRel.NavigateCommand.NONE);
        switch (navigateCommand)
        {
            case LorbeRel.NavigateCommand.Layout:
                GotoLayout(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.App:
                GotoApp(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.Web:
                GotoWeb(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.Wayfinding:
                GotoWayfinding(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.WebBrowser:
                Web(_navigationParameters[command]);
                break;
            default:
                return;
        }
        return;
    }

    /// <summary>
    /// Parses the link like Navigate(link) but adds every matched pair without checking for an
    /// existing key. Only the Layout dispatch differs: id is passed as the layout and the command's
    /// value as the display name.
    /// </summary>
    public void Navigate(string link, string id)
    {
        var match = ParameterPattern.Match(link);
        string command = "";
        _navigationParameters.Clear();
        if (match.Success)
        {
            command = match.Groups[1].Value.Trim();
            CurrentId = match.Groups[2].Value.Trim();
            foreach (Match m in ParameterPattern.Matches(link))
            {
                _navigationParameters.Add(m.Groups[1].Value.Trim(), m.Groups.Count > 2 ? m.Groups[2].Value.Trim() : "");
            }
        }
        else
        {
            int pos = 0;
            if ((pos = link.IndexOf(":")) != -1)
            {
                command = link.Substring(0, pos);
                _navigationParameters.Add(command, link.Substring(pos + 1));
            }
            else
            {
                command = link;
                _navigationParameters.Add(command, "");
            }
        }
        var navigateCommand = LorbeRel.QuickMethods.TryParse<LorbeRel.NavigateCommand>(command, LorbeRel.NavigateCommand.NONE);
        switch (navigateCommand)
        {
            case LorbeRel.NavigateCommand.Layout:
                GotoLayoutNew(id, _navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.App:
                GotoApp(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.Web:
                GotoWeb(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.Wayfinding:
                GotoWayfinding(_navigationParameters[command]);
                break;
            case LorbeRel.NavigateCommand.WebBrowser:
                Web(_navigationParameters[command]);
                break;
            default:
                return;
        }
        return;
    }

    /// <summary>
    /// Closes the Kinect, then asks MagicMirrorManager to show the media with this Id.
    /// </summary>
    public void GotoApp(string id)
    {
        KinectManager.closeKinect();
        MagicMirrorManager.Instance.GotoMedia(id);
    }

    /// <summary>
    /// Logs the click, clears popups through RemoveAllPopups and hands the link value to a new
    /// WindowsWebPlugin's initialized call.
    /// </summary>
    public void GotoWeb(string id)
    {
        KinectManager.closeKinect();
        LorbeRel.ServerLogManager.Instance.CreateClickLog(LorbeRel.Database.MMLog.ActionNames.DirectLink, "Url: " + id);
        PopupInfoManager.Instance.RemoveAllPopups();
        Vuplex.WebView.WindowsWebPlugin windowWebPlugin = new Vuplex.WebView.WindowsWebPlugin();
        windowWebPlugin.initialized(id);
    }

    /// <summary>
    /// Loads the WayfindingMap mod from the application's mod asset path, activates it and loads
    /// its default scene asynchronously.
    /// </summary>
    public void GotoWayfinding(string id)
    {

        KinectManager.closeKinect();

        var mod = Mod.Load(new Uri(LorbeRel.MMApplication.GetModAssetPath("WayfindingMap")), true);
        mod.Activate();
        mod.Scenes.DefaultScene.LoadAsync(true);
    }
    /// <summary>
    /// Looks up an already loaded mod by name, then unloads it and destroys its mod objects.
    /// </summary>
    public void RemoveSelectedMod(string ModName)
    {
        var mod = UMod.Mod.GetLoadedMod(ModName);
        mod.UnloadMod();
        mod.DestroyModObjects();
    }

    //Label the layout on top of all layout
    public void GotoLayout(string id)
    {
        LorbeRel.LayoutManager.Instance.ShowLayoutAsPopUp(id);
    }

    public void GotoLayoutNew(string id, string DisplayName)
    {
        LorbeRel.LayoutManager.Instance.ShowLayoutAsPopUpNew(id, DisplayName);
    }

    /// <summary>
    /// Writes both a click log and a Pulsar click log. Adds the ModWebbrowser asset as a popup when
    /// one is returned, then looks up a scene object named ModWebbrowser. The link goes to that
    /// object's WebBrowserGUI, or to its WebBrowser when it has no GUI component; with no such
    /// object, only the logs remain.
    /// </summary>
    public void Web(string data)
    {
        KinectManager.closeKinect();
        LorbeRel.ServerLogManager.Instance.CreateClickLog(LorbeRel.Database.MMLog.ActionNames.DirectLink, "Url: " + data);
        LorbeRel.ServerLogManager.Instance.CreatePulsarClickLog(LorbeRel.Database.DBModelBase.Categories.DirectLink, "Url: " + data);
        GameObject obj = ModAssetManager.Instance.GetAsset("ModWebbrowser", "ModWebbrowser");
        if (obj)
        {
            PopupInfoManager.Instance.AddPopup(obj);
        }
        var browserObject = GameObject.Find("ModWebbrowser");
        if (browserObject)
        {
            var webBrowserGUI = browserObject.GetComponentInChildren<LorbeRel.UI.WebBrowserGUI>();
            if (webBrowserGUI != null)
            {
                webBrowserGUI.Url = data;
            }
            else
            {
                var webBrowser = browserObject.GetComponentInChildren<LorbeRel.UI.WebBrowser>();
                if (webBrowser != null) webBrowser.Url = data;
            }
        }
    }
}
