/*
 * Points the embedded browser at pages served by a local web server and makes sure that server is
 * running. LoadUrl prefixes the page path with the local host address once checkServer has looked
 * for a running node process. When no such process is found, checkServer launches the server start
 * batch file in a hidden window. Unload blanks the browser and clears the wayfinding IDs on
 * WayFindingManager.
 */
using System.Diagnostics;

using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

public class WebBrowserController : MonoBehaviour
{
    static WebBrowserController instance;
    public Browser browser;

    private string _host = "http://localhost:8083/html/";
    private string _serverFile = "StartWebServer.bat";

    /// <summary>
    /// Set in Awake; the public setter also allows other code to replace it.
    /// </summary>
    public static WebBrowserController Instance
    {
        get
        {
            return instance;
        }
        set
        {
            instance = value;
        }
    }
    void Awake()
    {
        instance = this;
    }
    void Start()
    {
    }

    void Update()
    {

    }

    public void LoadUrl(string url)
    {
        UnityEngine.Debug.Log("WebBrowser Url:" + url);

        browser.GetComponentInChildren<Browser>().Url = setHTML(url);

    }
    public void Unload()
    {
        browser.GetComponentInChildren<Browser>().Url = "";
        WayFindingManager.Instance.Schedule_ID = "";
        WayFindingManager.Instance.Playlist_ID = "";
        WayFindingManager.Instance.Media_ID = "";
        WayFindingManager.Instance.Device_ID = "";
    }

    /// <summary>
    /// For app "map/index.html" the result is _host followed by that path; a failed server check
    /// gives an empty URL instead.
    /// </summary>
    private string setHTML(string app)
    {
        if (checkServer())
        {
            return _host + app;
        }
        else
        {
            return "";
        }
    }

    private bool checkServer()
    {
        bool IsServerStarted = false;
        System.Diagnostics.Process[] pProcess;
        pProcess = System.Diagnostics.Process.GetProcesses();
        foreach (System.Diagnostics.Process p in pProcess)
        {
            // A process that exits during the scan throws here; the scan goes on with the next.
            try
            {
                if (p.ProcessName != "")
                {
                    if (p.ProcessName == "node")
                    {
                        IsServerStarted = true;
                    }
                }
            }
            catch { }
        }
        // A successful launch counts as started at once; the method doesn't wait for the server to
        // answer.
        if (IsServerStarted == false)
        {
            try
            {
                Process myProcess = new Process();
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.FileName = _serverFile;
                myProcess.Start();
                IsServerStarted = true;
            }
            catch
            {
                // A launch failure is only logged, and the method then returns false.
                UnityEngine.Debug.Log("Error: Start server script not found!");
            }
        }
        return IsServerStarted;
    }
    
}
