/*
 * Builds a side menu of toggle buttons cloned from a template: one for each media in the current
 * playlist that is marked to show in the menu, and one for each layout of the current media. A
 * playlist change rebuilds every button, while a media change rebuilds only the layout buttons.
 * Each frame, Update turns on the layout button for the current layout, or else the media button
 * for the current media, or else turns all buttons off. Turning on a media button first leaves the
 * WebApp mod scene if it is loaded, then switches media; a layout button shows its layout.
 */
using KinectLibs;
using LorbeRel;
using LorbeRel.Model;
using LorbeRel.Video;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UMod;

public class SidePanelController : MonoBehaviour
{
    /// <summary>
    /// Keyed by media Id, ignoring case.
    /// </summary>
    public Dictionary<string, Toggle> MediaButtons = new Dictionary<string, Toggle>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by layout Id, ignoring case.
    /// </summary>
    public Dictionary<string, Toggle> LayoutButtons = new Dictionary<string, Toggle>(StringComparer.OrdinalIgnoreCase);

    public GameObject TemplateButton;
    public Transform MainGroup;
    public CanvasGroup canvasGroup;
    public ToggleGroup toggleGroup;

    void Start()
    {
        // The panel survives scene loads such as the WebApp scene.
        DontDestroyOnLoad(gameObject);

        MagicMirrorManager.Instance.PlaylistChanged.AddListener(PlaylistIsChanged);

        MagicMirrorManager.Instance.MediaChanged.AddListener(MediaIsChanged);

        // Without an assigned template, the first child Button is used.
        if (!TemplateButton)
        {
            var button = GetComponentInChildren<Button>();
            TemplateButton = button ? button.gameObject : null;
        }

        if (TemplateButton)
        {
            // The template stays hidden; only its clones are shown.
            TemplateButton.gameObject.SetActive(false);
        }


        // The listeners fire only on later changes, so the menu is built here once for the current
        // playlist and media.
        PlaylistIsChanged(MagicMirrorManager.Instance.CurrentPlaylist);
        MediaIsChanged(MagicMirrorManager.Instance.CurrentMedia);

        canvasGroup = GetComponent<CanvasGroup>();
        if (!canvasGroup)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        toggleGroup = GetComponentInChildren<ToggleGroup>();
    }

    void Update()
    {
        if (canvasGroup)
        {
            // Interactivity follows DataManager every frame.
            canvasGroup.interactable = MagicMirror.Main.DataManager.IsInteractable;
        }

        var selected = false;

        // A matching layout button takes precedence over a matching media button.
        if (!selected && LayoutButtons != null && LayoutButtons.Keys.Count > 0)
        {
            var layoutInfoId = DorvaRoInterop.Instance.LayoutManager.LayoutInfoId;
            if (!layoutInfoId.IsNullOrEmpty() && LayoutButtons.ContainsKey(layoutInfoId))
            {
                // Unity's Toggle calls its listeners only when isOn actually changes, so setting
                // it every frame does not repeat ShowLayout.
                LayoutButtons[layoutInfoId].isOn = true;
                selected = true;
            }
        }

        if (!selected && MediaButtons != null && MediaButtons.Keys.Count > 0)
        {
            var mediaId = MagicMirrorManager.Instance.CurrentMediaId;
            if (!mediaId.IsNullOrEmpty() && MediaButtons.ContainsKey(mediaId))
            {
                MediaButtons[mediaId].isOn = true;
                selected = true;
            }
        }

        if (!selected)
        {
            if (toggleGroup)
            {
                // With allowSwitchOff false the group keeps one toggle on, so it is relaxed while
                // every button is turned off, then restored.
                toggleGroup.allowSwitchOff = true;
            }

            LayoutButtons.Values.ToList().ForEach(button => button.isOn = false);
            MediaButtons.Values.ToList().ForEach(button => button.isOn = false);

            if (toggleGroup)
            {
                toggleGroup.allowSwitchOff = false;
            }
        }
    }

    void PlaylistIsChanged(MMPlaylist playlist)
    {
        ValidateMediasButtons(playlist);
    }

    /// <summary>
    /// Layout buttons are removed here too and come back only when MediaIsChanged runs again; a
    /// null playlist leaves the menu empty.
    /// </summary>
    void ValidateMediasButtons(MMPlaylist playlist)
    {
        RemoveAllButtons();

        if (!playlist)
        {
            return;
        }

        var medias = playlist.MediaLists.Where(m => m.ShowInMenu).ToList();

        foreach (var playlistMedia in medias)
        {
            var data = MagicMirrorManager.Instance.GetMedia(playlistMedia.Id);
            AddMediaButton(data);
        }
    }

    void AddMediaButton(MMMedia media)
    {
        // Looks for the media's own asset folder, then falls back to a shared "media_" folder for
        // its SubType; with neither, no button is made.
        var dir = MMApplication.Instance.GetAsssetPath(media.Id, true);

        if (!Directory.Exists(dir))
        {
            dir = Path.Combine(MMApplication.Instance._mediaAssetPath, "media_" + media.SubType);
            if (!Directory.Exists(dir))
            {
                return;
            }
        }
       
        // The icon is the first file named AppIcon with any extension; without one there is no
        // button, while the selected icon may be missing.
        var icon = Directory.GetFiles(dir, "AppIcon.*").FirstOrDefault();
        var selecticon = Directory.GetFiles(dir, "AppSelected.*").FirstOrDefault();

        if (!icon.IsNullOrEmpty())
        {
            var button = CreateButton(icon, selecticon, isOn =>
            {
                if (isOn)
                {
                    // Before switching media, the active scene's root objects and the Kinect
                    // manager are re-enabled, then the WebApp scene and its mod are unloaded.
                    if (SceneManager.GetSceneByName("WebApp").IsValid())
                    {
                        ModHost _loadedMod = Mod.GetLoadedMod("WebApp");
                        foreach (GameObject _root in SceneManager.GetActiveScene().GetRootGameObjects())
                            _root.SetActive(true);
                        if (KinectManager.Instance)
                            KinectManager.Instance.gameObject.SetActive(true);
                        SceneManager.UnloadSceneAsync("WebApp");
                        _loadedMod.UnloadMod(false);
                    }
                    MagicMirrorManager.Instance.GotoMedia(media);
                }
            });

            // Dictionary.Add throws if a playlist lists the same media Id twice.
            MediaButtons.Add(media.Id, button);
        }
    }

    /// <summary>
    /// Layout buttons depend on the current media, so they are rebuilt on every media change, and
    /// removed when it has no layout data.
    /// </summary>
    void MediaIsChanged(MMMedia media)
    {
        if (DorvaRoInterop.Instance.LayoutManager.HasLayoutInfoData)
        {
            var layoutdatas = DorvaRoInterop.Instance.LayoutManager.GetLayoutInfoWithIcon();
            ValidateLayoutButton(layoutdatas);
        }
        else
        {
            RemoveLayoutButtons();
        }
    }

    void ValidateLayoutButton(List<MMLayoutInfo> layoutdatas)
    {
        RemoveLayoutButtons();

        // A null list leaves the panel with no layout buttons.
        if (layoutdatas == null)
        {
            return;
        }

        for (int i = 0; i < layoutdatas.Count; i++)
        {
            var data = layoutdatas[i];
            AddLayoutButton(data);
        }
    }

    void AddLayoutButton(MMLayoutInfo layout)
    {
        // Every layout button shares the same Select.png image for its selected state; a layout
        // whose icon texture is absent gets no button.
        var icon = Path.Combine(MMApplication.Instance.MediaAssetPath, layout.IconPath.Trim());
        var selecticon = Path.Combine(MMApplication.Instance.MediaAssetPath, "Select.png");

        if (ResourcesTool.HasTexture(icon))
        {
            var button = CreateButton(icon, selecticon, isOn =>
            {
                if (isOn)
                {
                    DorvaRoInterop.Instance.LayoutManager.ShowLayout(layout.Id);
                }
                else if (DorvaRoInterop.Instance.LayoutManager.LayoutInfoId == layout.Id)
                {
                    DorvaRoInterop.Instance.PopupInfoManager.RemoveAllPopups();
                }
            });
            // Keeps layout buttons after the media buttons in MainGroup.
            button.transform.SetAsLastSibling();

            LayoutButtons.Add(layout.Id, button);
        }
    }

    Toggle CreateButton(string iconPath, string selectPath, UnityAction<bool> onValueChanged)
    {
        var button = Instantiate(TemplateButton, MainGroup);

        var toggle = button.GetComponentInChildren<Toggle>(true);

        // Both toggle graphics are cast directly to MediaPlayerGUI, so the template's toggle must
        // use that type for both.
        var targetImage = (MediaPlayerGUI)toggle.targetGraphic;
        if (targetImage)
        {
            targetImage.Display(iconPath, true);
        }

        var selectedImage = (MediaPlayerGUI)toggle.graphic;
        if (selectedImage)
        {
            selectedImage.Display(selectPath, true);
        }

        if (toggle)
        {
            toggle.onValueChanged.AddListener(isOn => onValueChanged(isOn));
        }

        // Clones copy the template's inactive state, so each must be activated.
        button.SetActive(true);
        return toggle;
    }

    void RemoveAllButtons()
    {
        RemoveMediaButtons();
        RemoveLayoutButtons();
    }

    void RemoveMediaButtons()
    {
        foreach (var key in MediaButtons.Keys)
        {
            // DestroyImmediate removes the old buttons at once, before replacements are cloned;
            // the dictionary is cleared after the loop, because changing it during the loop would
            // throw.
            DestroyImmediate(MediaButtons[key].gameObject);
        }

        MediaButtons.Clear();
    }

    void RemoveLayoutButtons()
    {
        foreach (var key in LayoutButtons.Keys)
        {
            DestroyImmediate(LayoutButtons[key].gameObject);
        }

        LayoutButtons.Clear();
    }
}
