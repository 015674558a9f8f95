/*
 * Keeps one manager alive across scene loads and fills a dropdown with the JSON files in the
 * application's Json data folder. It remembers the chosen file between sessions through
 * PlayerPrefs. Start restores the last choice and wires the load button, and OnLoadClick saves the
 * current selection.
 */
using LorbeRel;
using LorbeRel.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UMod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DevelopmentMagicMirrorManager : MonoBehaviour
{
    private static DevelopmentMagicMirrorManager _instance;
    public static DevelopmentMagicMirrorManager Instance => _instance;

    public Dropdown JsonDropdown;
    public Button LoadButton;

    private string[] JsonFiles;

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(EventSystem.current.gameObject);

        InitializeDorvaRoInterop();

        // Full paths are kept here while the dropdown shows only file names. Option indices still
        // match this array because the options are added in the same order.
        JsonFiles = Directory.GetFiles(Path.Combine(Application.dataPath, "Json"), "*.json");

        if (JsonDropdown)
        {
            JsonDropdown.ClearOptions();
            JsonDropdown.AddOptions(JsonFiles.Select((s) => Path.GetFileName(s)).ToList());

            // The stored value is a full path, as written by OnLoadClick, so it is matched against
            // JsonFiles rather than against the displayed names.
            var lastItem = PlayerPrefs.GetString("DorvaRo.Manager.Json");
            if (JsonFiles.Contains(lastItem))
            {
                JsonDropdown.value = JsonFiles.ToList().IndexOf(lastItem);
            }
        }

        if (LoadButton)
        {
            LoadButton.onClick.AddListener(OnLoadClick);
        }

        Dictionary<string, object> sample = new Dictionary<string, object>();
        sample["asd"] = new DateTime(2017, 2, 20);
    }

    private void InitializeDorvaRoInterop()
    {

    }

    private void OnLoadClick()
    {

        var selectedFile = JsonFiles[JsonDropdown.value];
        PlayerPrefs.SetString("DorvaRo.Manager.Json", selectedFile);
    }
}
