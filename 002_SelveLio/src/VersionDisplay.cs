/*
 * Shows a title, an app and mod version line, and browsable release-note entries on a collapsible
 * UI panel. An AbstractVersionProvider on the same object supplies the text. AppVersionProvider
 * takes names and versions from the current mod of ModManager's main host and parses release-note
 * JSON from MagicMirrorManager whenever that host changes. CoreVersionProvider uses the
 * application, UMod and SDK versions and parses a "ReleaseNote" text resource once in Start. Both
 * keep a selected index into the parsed versions and rebuild a rich-text note when the selection
 * changes, while VersionDisplay polls the provider each frame, wires the next and previous buttons
 * to it, and switches its height on click.
 */
using System;
using LorbeRel;
using LorbeRel.Model;
using Newtonsoft.Json;
using UMod;
using UMod.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
public abstract class AbstractVersionProvider : MonoBehaviour
{
    public string NumberFormat = "#,##0"; // 쉼표 찍기.
    public string Title;

    public abstract string Version { get; }

    public abstract string ModVersion { get; }

    public abstract string ExtraText { get; }

    public abstract string SelectedVer { get; }

    public abstract string SelectedNote { get; }

    public abstract bool Unreleased { get; }

    public abstract bool NextActive { get; }

    public abstract bool PrevActive { get; }

    public virtual void NextVersion() { }

    public virtual void PrevVersion() { }
}

// 앱(모드 런처)에서의 버전 정보를 제공하는 클래스
public class AppVersionProvider : AbstractVersionProvider
{
    private string version; // 앱 버전
    private string modVersion; // 모드 버전
    private ReleaseVersion _curVersion;
    private string _selectedNote = "";
    private int _versionIndex = -1;
    private ReleaseNote note;
    private ModHost _host;

    /// <summary>
    /// A null or empty value is shown as "0.0.0".
    /// </summary>
    public override string Version { get { return string.IsNullOrEmpty(version) ? "0.0.0" : version; } }

    public override string ModVersion { get { return string.IsNullOrEmpty(modVersion) ? "0.0.0" : modVersion; } }

    public override string ExtraText { get { return ""; } } // Mod에서는 SDK 버전을 표시하지 않는다

    public override string SelectedVer { get { return _curVersion != null ? _curVersion.Version : ""; } }

    public override bool Unreleased { get { return _curVersion != null && _curVersion.Unreleased; } }

    public override string SelectedNote { get { return _selectedNote; } }

    private int VersionIndex
    {
        get { return _versionIndex; }
        // Clamps the low end to 0 and reassigns CurVersion only when the index actually changes.
        // PrevVersion at index 0 gives -1, which is clamped back to 0, so nothing happens; setting
        // 0 when already 0 likewise leaves the selection as it was.
        set
        {
            // With no parsed note or an absent or empty version list the index is -1 and no
            // version is selected.
            if (note == null || note.Versions == null || note.Versions.Count == 0)
            {
                _versionIndex = -1;
                CurVersion = null;
            }
            else
            {
                int newValue = Mathf.Clamp(value, 0, note.Versions.Count);
                if (_versionIndex != newValue)
                {
                    _versionIndex = newValue;
                    CurVersion = note.Versions[_versionIndex];
                }
            }
        }
    }

    private ReleaseVersion CurVersion
    {
        // The note text is rebuilt only when a different version object is assigned.
        set
        {
            if (_curVersion != value)
            {
                _curVersion = value;
                ValidateCurrentVersion();
            }
        }
    }

    public ModHost Host
    {
        set
        {
            // Update assigns this every frame, so work happens only when the main host changes; a
            // null host gives the title "App" and versions "0.0.0".
            if (_host != value)
            {
                _host = value;
                ValidateAppHost();
            }
        }
    }

    /// <summary>
    /// Next is offered while the index is below the last entry, Prev while it is above 0.
    /// </summary>
    public override bool NextActive { get { return note != null && note.Versions != null && VersionIndex < note.Versions.Count - 1; } }

    public override bool PrevActive { get { return note != null && note.Versions != null && VersionIndex > 0; } }

    private void ValidateAppHost()
    {
        if (_host == null)
        {
            Title = "App";
            version = "0.0.0";
            modVersion = "0.0.0";
        }
        else
        {
            Title = _host.CurrentMod.NameInfo.ModName;
            version = _host.CurrentMod.NameInfo.ModVersion;
            modVersion = _host.CurrentMod.ModCoreVersion;
        }

        // The release-note JSON is parsed again from MagicMirrorManager on each host change, then
        // the first version is selected.
        note = JsonConvert.DeserializeObject<ReleaseNote>(MagicMirrorManager.Instance.ReleaseNote);
        
        VersionIndex = 0;
    }

    private void ValidateCurrentVersion()
    {
        // Builds one rich-text line per note element as bold type, colon and message; a type "Fix"
        // with message "Crash" gives "<b>Fix</b>: Crash" plus a newline. With no version selected
        // the note is empty.
        _selectedNote = "";

        // notes
        if (_curVersion != null)
        {
            foreach (ReleaseNoteElement releaseNoteElement in _curVersion.Notes)
            {
                _selectedNote +=
                    "<b>" + releaseNoteElement.Type + "</b>: " + releaseNoteElement.Message + Environment.NewLine;
            }
        }
    }

    public override void NextVersion()
    {
        VersionIndex++;
    }
    public override void PrevVersion()
    {
        VersionIndex--;
    }

    private void Update()
    {
        // Polled each frame; the Host setter ignores an unchanged value.
        Host = ModManager.Instance.MainHost;
    }
}

/// <summary>
/// Reports the application, UMod and SDK versions, and reads its release notes from a "ReleaseNote"
/// text resource rather than from a mod host.
/// </summary>
public class CoreVersionProvider : AbstractVersionProvider
{
    private string version;
    private string modVersion;
    private ReleaseVersion _curVersion;
    private string _selectedNote = "";
    private int _versionIndex = -1;
    private ReleaseNote note;

    public override string Version
    {
        get { return Application.version; }
    }

    public override string ModVersion
    {
        get { return ModVersion<UModVersion>.VersionString; }
    }

    public override string ExtraText
    {
        get { return "SDK " + UnitySDKVersion.VersionString; }
    }

    public override string SelectedVer
    {
        get { return _curVersion != null ? _curVersion.Version : ""; }
    }

    public override bool Unreleased
    {
        get { return _curVersion != null && _curVersion.Unreleased; }
    }

    public override string SelectedNote
    {
        get { return _selectedNote; }
    }

    private int VersionIndex
    {
        get { return _versionIndex; }
        set
        {
            // Same selection rules as AppVersionProvider: index -1 and no version without entries,
            // otherwise the low end is clamped to 0.
            if (note == null || note.Versions == null || note.Versions.Count == 0)
            {
                _versionIndex = -1;
                CurVersion = null;
            }
            else
            {
                int newValue = Mathf.Clamp(value, 0, note.Versions.Count);
                if (_versionIndex != newValue)
                {
                    _versionIndex = newValue;
                    CurVersion = note.Versions[_versionIndex];
                }
            }
        }
    }

    private ReleaseVersion CurVersion
    {
        set
        {
            if (_curVersion != value)
            {
                _curVersion = value;
                ValidateCurrentVersion();
            }
        }
    }

    public override bool NextActive
    {
        get { return note != null && note.Versions != null && VersionIndex < note.Versions.Count - 1; }
    }
    public override bool PrevActive
    {
        get { return note != null && note.Versions != null && VersionIndex > 0; }
    }

    private void ValidateCurrentVersion()
    {
        _selectedNote = "";

        // notes
        if (_curVersion != null)
        {
            foreach (ReleaseNoteElement releaseNoteElement in _curVersion.Notes)
            {
                _selectedNote +=
                    "<b>" + releaseNoteElement.Type + "</b>: " + releaseNoteElement.Message + Environment.NewLine;
            }
        }
    }

    public override void NextVersion()
    {
        VersionIndex++;
    }
    public override void PrevVersion()
    {
        VersionIndex--;
    }

    void Start()
    {
        //텍스트 에셋 로드
        var source = Resources.Load("ReleaseNote") as TextAsset;
        // Without the resource the note stays null and the index stays -1, so no version text
        // shows and both buttons stay inactive.
        if (source)
        {
            note = JsonConvert.DeserializeObject<ReleaseNote>(source.text);

            VersionIndex = 0;
        }
    }

    void Update()
    {
    }
}

/// <summary>
/// As a LayoutElement it passes its minHeight and preferredHeight to the parent layout, and a click
/// on it can toggle the collapsed state.
/// </summary>
public class VersionDisplay : LayoutElement, IPointerClickHandler
{
    /// <summary>
    /// Size given to an Image this component adds itself; its height also serves as the fallback
    /// expanded height.
    /// </summary>
    public static readonly Vector2 DefaultSize = new Vector2(600, 192);

    [Tooltip("Whether the panel toggles its collapsed state when touched.")]
    public bool TouchToggleCollapsed = true;

    [Tooltip("Whether the panel is collapsed (true) or expanded (false).")] [SerializeField]
    public bool _collapsed = true;

    [Tooltip("Whether the panel should show a text with values. A Text should be set to this work properly.")]
    [SerializeField]
    private bool _showText = true;

    private AbstractVersionProvider _valueProvider;
    private int _textHeight = 36;
    [SerializeField]
    private float _expandedHeight = 380;
    public Image Img;
    public Text MainText;
    public Text CurVersionText;
    public Text CurVersionNote;
    public ScrollRect NoteScroll;
    public Button NextButton;
    public Button PrevButton;
    private RectTransform _imageRectTransform;

    public bool Collapsed
    {
        get { return _collapsed; }
        // Until OnEnable has cached the image rect only the flag is stored; OnEnable reapplies it
        // at its end.
        set
        {
            _collapsed = value;
            if (_imageRectTransform == null)
                return;
            if (_collapsed)
            {
                Vector2 sizeDelta = _imageRectTransform.sizeDelta;
                sizeDelta.y = _textHeight;
                _imageRectTransform.sizeDelta = sizeDelta;
            }
            else
            {
                Vector2 sizeDelta = _imageRectTransform.sizeDelta;
                sizeDelta.y = _expandedHeight;
                _imageRectTransform.sizeDelta = sizeDelta;
            }
        }
    }

    public bool ShowText
    {
        get { return _showText; }
        // Text can be on only when MainText is set.
        set
        {
            _showText = value && MainText != null;
            if (MainText != null)
                MainText.enabled = _showText;
        }
    }

    protected override void OnEnable()
    {
        // In play mode a missing provider disables the whole object and stops here; in the editor
        // the rest still runs.
        if (_valueProvider == null)
        {
            _valueProvider = GetComponent<AbstractVersionProvider>();
            if (Application.isPlaying && _valueProvider == null)
            {
                Debug.LogError("There is no value provider for Profile Panel '" + gameObject.name +
                               "'. Disabling it.");
                gameObject.SetActive(false);
                return;
            }
        }

        if (MainText != null)
        {
            // The collapsed height is the text rect height floored, so 36.7 becomes 36.
            _textHeight = Mathf.FloorToInt(MainText.rectTransform.rect.height);
        }
        else
        {
            _showText = false;
        }

        if (Img == null)
        {
            Img = GetComponent<Image>();
            if (Img == null)
            {
                Img = gameObject.AddComponent<Image>();
                Img.rectTransform.sizeDelta = DefaultSize;
            }
        }

        if (!NoteScroll)
        {
            NoteScroll = GetComponentInChildren<ScrollRect>();
        }

        if (NextButton)
        {
            // Runtime listeners are cleared first so enabling again does not register the handler
            // twice.
            NextButton.onClick.RemoveAllListeners();
            NextButton.onClick.AddListener(NextButtonClicked);
        }

        if (PrevButton)
        {
            PrevButton.onClick.RemoveAllListeners();
            PrevButton.onClick.AddListener(PrevButtonClicked);
        }

        _imageRectTransform = Img.rectTransform;
        // The layout never gives the panel less than one text line.
        minHeight = _textHeight;
        // Applies the serialized collapsed state now that the image rect is known.
        Collapsed = _collapsed;
    }

    private void Update()
    {
        if (!_valueProvider)
            return;
        // Rebuilt every frame from the provider; for example Title "App", Version "1.2.0",
        // ModVersion "0.0.0" and empty ExtraText give "App 1.2.0 (Mod 0.0.0)" followed by two
        // spaces.
        MainText.text = _valueProvider.Title + " " + _valueProvider.Version + " (Mod " + _valueProvider.ModVersion +
                        ")  " + _valueProvider.ExtraText;
        CurVersionText.text = _valueProvider.SelectedVer + (_valueProvider.Unreleased ? " (Unreleased)" : "");
        CurVersionNote.text = _valueProvider.SelectedNote;

        if (NextButton)
        {
            // Buttons are enabled only while the provider reports a version in that direction.
            NextButton.interactable = _valueProvider.NextActive;
        }
        if (PrevButton)
        {
            PrevButton.interactable = _valueProvider.PrevActive;
        }
    }

    private void NextButtonClicked()
    {
        if (_valueProvider)
        {
            _valueProvider.NextVersion();
        }

        if (NoteScroll)
        {
            // A normalized position of 1 scrolls the note list back to the top for the newly
            // selected version.
            NoteScroll.verticalNormalizedPosition = 1;
        }
    }

    private void PrevButtonClicked()
    {
        if (_valueProvider)
        {
            _valueProvider.PrevVersion();
        }

        if (NoteScroll)
        {
            NoteScroll.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Collapsed, the preferred height is the text height. Expanded, the image height is measured:
    /// a zero height resets the image to 192, and any height at or below the text height is
    /// replaced by 192. The result becomes both preferredHeight and _expandedHeight, so the next
    /// expand restores it; with a text height of 36, a measured 30 gives 192 and 250 stays 250.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        if (_imageRectTransform == null)
            return;
        if (_collapsed)
        {
            preferredHeight = _textHeight;
        }
        else
        {
            float height = _imageRectTransform.rect.height;
            if (height <= float.Epsilon)
            {
                Vector2 sizeDelta = _imageRectTransform.sizeDelta;
                sizeDelta.y = DefaultSize.y;
                _imageRectTransform.sizeDelta = sizeDelta;
            }
            if (height <= _textHeight)
            {
                height = DefaultSize.y;
            }

            preferredHeight = _expandedHeight = height;
        }
    }

    public void ToggleCollapsed()
    {
        Collapsed = !_collapsed;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Each click flips the state only when TouchToggleCollapsed is on.
        if (TouchToggleCollapsed)
            ToggleCollapsed();
    }
}
