/*
 * Fills a set of version labels and a release-notes text from the running mod host, and fades a
 * version panel in or out. Each label keeps its own caption up to the last colon and gets the
 * current value appended, and ResetVersionText strips those values again. Both coroutines rely on
 * the regex built in Start. The release notes come from JSON held by MagicMirrorManager.
 */
using LorbeRel;
using LorbeRel.Model;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UMod;
using UnityEngine;
using UnityEngine.UI;
using Environment = System.Environment;

public class VersionReader : UIAssetModelController
{
    protected static VersionReader _instance;

    public static VersionReader Instance { get => _instance; set => _instance = value; }

    public Text AppModName;

    public Text AppVersion;

    public Text AppModVersion;

    public Text CoreBuildVersion;

    public Text CoreModVersion;

    public Text ReleaseNoteText;

    public GameObject VersionPanel;

    public Regex regex = null;
    public string result = null;

    public bool isDisplay;

    private void Awake()
    {
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        regex = new Regex(@"(.*:).*");
    }

    // Update is called once per frame
    void Update()
    {
        // Alpha moves by a full unit every 0.2 seconds, rising while isDisplay is true and falling
        // otherwise; Toggle flips that flag.
        VersionPanel.GetComponent<CanvasGroup>().alpha += Time.deltaTime / 0.2f * (isDisplay ? 1 : -1);
    }

    public IEnumerator ReadDisplayVersion(ModHost host)
    {
        // If Start has not built the regex yet, this waits one frame before going on.
        if (regex == null) { yield return null; }
        Debug.Log($"[Current Mod Path]: {host.CurrentModPath}");


        // The greedy pattern keeps everything through the last colon, so "Mod Name: old" becomes
        // "Mod Name:" and then "Mod Name: " plus the new name. Text without a colon is left whole
        // and the value is appended to it.
        result = Regex.Replace(AppModName.text ?? "", regex.ToString(), "$1");
        AppModName.text = result + " " + host.CurrentMod.NameInfo.ModName;


        result = Regex.Replace(AppVersion.text ?? "", regex.ToString(), "$1");
        AppVersion.text = result + " " + host.CurrentMod.NameInfo.ModVersion;


        result = Regex.Replace(AppModVersion.text ?? "", regex.ToString(), "$1");
        AppModVersion.text = result + " " + host.CurrentMod.ModCoreVersion;


        result = Regex.Replace(CoreBuildVersion.text ?? "", regex.ToString(), "$1");
        CoreBuildVersion.text = result + " " + Application.version;

        result = Regex.Replace(CoreModVersion.text ?? "", regex.ToString(), "$1");
        CoreModVersion.text = result + " " + UMod.Shared.ModVersion<UMod.UModVersion>.VersionString;


        string releaseNoteString = "";
        if (!MagicMirrorManager.Instance.ReleaseNote.IsNullOrEmpty())
        {
            var releaseNote = JsonConvert.DeserializeObject<ReleaseNote>(MagicMirrorManager.Instance.ReleaseNote);

            // Each version produces one line with its version string, followed by one "Type:
            // Message" line per note.
            foreach (var releaseVersion in releaseNote.Versions)
            {
                releaseNoteString += releaseVersion.Version + Environment.NewLine;

                foreach (var releaseNoteElement in releaseVersion.Notes)
                {
                    releaseNoteString += releaseNoteElement.Type + ": " + releaseNoteElement.Message + Environment.NewLine;
                }
            }
        }

        ReleaseNoteText.text = releaseNoteString;
    }

    public IEnumerator ResetVersionText()
    {
        if (regex == null) { yield return null; }

        // Only direct children of this object are visited.
        foreach (Transform item in transform)
        {
            var versionText = item.GetComponent<Text>();
            SetEmptyVersionText(versionText);
        }
    }

    /// <summary>
    /// バージョンテキストを空に設定する。
    /// </summary>
    /// <param name="objTxt"></param>
    private void SetEmptyVersionText(Text objTxt)
    {

        if (!string.IsNullOrEmpty(objTxt.text.ToString()))
        {
            string rtnStr = Regex.Replace(objTxt.text, regex.ToString(), "$1");
            objTxt.text = rtnStr + " " + string.Empty;
        }
    }

    public void Toggle()
    {
        isDisplay = !isDisplay;
    }
}
