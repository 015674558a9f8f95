/*
 * Builds one toggle per language from the localization manager's data and fades the whole panel in
 * or out depending on the app state. Start hides the template toggle, subscribes to data changes
 * and builds the first set of toggles. Each data change destroys all toggles and rebuilds them
 * from the template. Each frame, Update decides visibility; a change of IsDisplay starts a
 * coroutine that steps AlphaValue toward 0 or 1, and the alpha setter drives the CanvasGroup.
 * Turning a toggle on asks the manager to switch to that language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LorbeRel;
using LorbeRel.State;
using LorbeRel.Video;

public class LanguagePanelController : MonoBehaviour
{
    /// <summary>
    /// Keyed by language code ignoring case, so two codes that differ only by case collide and Add
    /// throws on the second.
    /// </summary>
    public Dictionary<string, Toggle> LanguageButtons = new Dictionary<string, Toggle>(StringComparer.OrdinalIgnoreCase);
    public GameObject TemplateButton;
    public Transform MainGroup;

    /// <summary>
    /// Only one fade runs at a time; a new change of IsDisplay stops the running one before
    /// starting another.
    /// </summary>
    private Coroutine visibilityRoutine;

    private bool _isDisplay = true;
    public bool IsDisplay { get {
            return _isDisplay;
        }
        set {
            if (_isDisplay != value)
            {
                _isDisplay = value;
                if (visibilityRoutine != null)
                {
                    StopCoroutine(visibilityRoutine);
                }
                visibilityRoutine = StartCoroutine(UpdateVisibility());
            }
        } }

    [SerializeField]
    private float _alphaValue = 1f;
    public float AlphaValue
    {
        get { return _alphaValue; }

        set
        {
            _alphaValue = Mathf.Clamp(value, 0f, 1f);
            if (canvasGroup)
            {
                // Eases the fade as 1 − (1 − a)², so a linear value of 0.5 shows as 0.75.
                canvasGroup.alpha = 1 - Mathf.Pow(1 - _alphaValue, 2);
                // The panel takes clicks only when fully opaque, so it can't be used mid-fade.
                canvasGroup.interactable = canvasGroup.blocksRaycasts =  canvasGroup.alpha == 1;
            }
        }
    }
    
    public CanvasGroup canvasGroup;
    public string CurrentLanguage;

    public IEnumerator UpdateVisibility()
    {
        var targetAlpha = _isDisplay ? 1 : 0;
        var dir = _isDisplay ? 1 : -1;
        // The exact comparison ends the loop because the setter clamps to 0..1, so the last step
        // lands on the bound. A full fade takes 0.5 s, so each 60 fps frame moves the value by
        // about 0.033.
        while (_alphaValue != targetAlpha)
        {
            AlphaValue += Time.deltaTime / 0.5f * dir;
            yield return null;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Kept across scene loads, so the panel and the listener added next survive scene changes.
        DontDestroyOnLoad(gameObject);

        LocalizationManager.Instance.OnLocalizationDataChanged.AddListener(OnLocalizationDataChanged);

        // With no template assigned, the first Toggle under the panel becomes the template.
        if (!TemplateButton)
        {
            var templateToggle = GetComponentInChildren<Toggle>();
            TemplateButton = templateToggle ? templateToggle.gameObject : null;
        }

        if (TemplateButton)
        {
            // Hidden so only the clones show; clones copy its inactive state and are switched on
            // in CreateButton.
            TemplateButton.gameObject.SetActive(false);
        }

        OnLocalizationDataChanged(LocalizationManager.Instance.LanguageDic);

        canvasGroup = GetComponent<CanvasGroup>();

        if (!canvasGroup)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        // Assigned to the fields directly, not through the properties, so no fade starts and the
        // CanvasGroup's current alpha is kept; exactly 1 counts as shown, anything else as hidden.
        _alphaValue = canvasGroup.alpha;
        _isDisplay = _alphaValue == 1;
    }

    // Update is called once per frame
    void Update()
    {
        if (AppController.Main)
        {
            // The panel is shown in the idle and start states; without an AppController, it is
            // shown while the data manager reports the app not in use.
            IsDisplay = AppController.Main.MainState == AppState.Idle
                || AppController.Main.MainState == AppState.Start;
        }
        else
        {
            IsDisplay = !MagicMirror.Main.DataManager.AppInUse;
        }
    }

    private void OnLocalizationDataChanged (Dictionary<string, LocalizationData> data)
    {
        // Old toggles go first, so a null or empty dictionary leaves the panel with no buttons.
        RemoveAllButtons();

        if (data == null)
        {
            return;
        }
            
        foreach(var localInfo in data.Values)
        {
            AddLanguageButton(localInfo);
        }
    }

    private void AddLanguageButton (LocalizationData localInfo)
    {
        // Entries with no code get no toggle.
        if (!QuickMethods.IsNullOrEmpty(localInfo.Code))
        {
            var iconPath = MMApplication.Instance.GetGraphics($"lang_{localInfo.Code.ToLower()}.png");
            var sharedSelectPath = MMApplication.Instance.GetGraphics($"lang_select.png");
            var languageSelectPath = MMApplication.Instance.GetGraphics($"lang_{localInfo.Code.ToLower()}_select.png");
            // The selected image falls back from the language's own select image to the shared
            // one, and finally to the icon itself.
            var selectPath = File.Exists(languageSelectPath) ? languageSelectPath : File.Exists(sharedSelectPath) ? sharedSelectPath : iconPath;

            var button = CreateButton(iconPath, selectPath, (flag) =>
            {
                if (flag)
                {
                    LocalizationManager.Instance.ChangeLanguage(localInfo.Code);
                }
            });


            // With no separate select image, the unselected state is dimmed to 60% alpha so on and
            // off still look different.
            if (iconPath == selectPath)
            {
                button.targetGraphic.color = new Color(1, 1, 1, 0.6f);
            }

            button.transform.SetAsLastSibling();
            button.isOn = LocalizationManager.Instance.CurrentLanguageData == localInfo;
            LanguageButtons.Add(localInfo.Code, button);
        }
    }

    private Toggle CreateButton (string iconPath, string selectPath, UnityEngine.Events.UnityAction<bool> onValueChanged)
    {
        var lang = Instantiate(TemplateButton, MainGroup);
        // The includeInactive flag is needed because the clone starts inactive, copied from the
        // hidden template.
        var toggle = lang.GetComponentInChildren<Toggle>(true);
        (toggle.targetGraphic as MediaPlayerGUI).Display(iconPath);
        ((MediaPlayerGUI)toggle.graphic).Display(selectPath);

        if (toggle)
        {
            toggle.onValueChanged.AddListener((flag)=> {
                onValueChanged(flag);
            });
        }

        lang.SetActive(true);

        return toggle;
    }

    private void RemoveAllButtons ()
    {
        foreach (var key in LanguageButtons.Keys)
        {
            // DestroyImmediate removes the old objects before the rebuild in the same call adds
            // new ones under MainGroup.
            DestroyImmediate(LanguageButtons[key].gameObject);
        }

        LanguageButtons.Clear ();
    }
}
