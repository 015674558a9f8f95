// The start scene that the Unity player loads (scenes are not in the repository): its root objects are
// made here from the program's own classes, with the fields the scene sets, in the order of the scene's
// hierarchy. Every root is built inactive and activated at the end, so Awake sees its fields set, as when
// Unity loads a scene.
using System.Collections.Generic;
using System.IO;
using KinectLibs;
using LorbeRel.Video;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace UnityPlayer
{
    public static class StartScene
    {
        /// <summary>
        /// The data folder becomes Application.dataPath (Unity: the player's _Data folder), where the
        /// program reads Json/ and writes Database/, Logs/ and Temp/.
        /// </summary>
        public static void UseDataFolder(string folder)
        {
            // Unity's Application.dataPath is read-only and set by the player; here it is
            // assigned, so this has to run before anything reads the data folder.
            Application.dataPath = Path.GetFullPath(folder).TrimEnd('/', '\\').Replace('\\', '/');
        }

        /// <summary>
        /// Creates and activates the scene's root objects; returns them in hierarchy order.
        /// </summary>
        public static List<GameObject> Build()
        {
            var roots = new List<GameObject>();

            var eventSystem = Root(roots, "EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<TypedInput>();

            var camera = Root(roots, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<CaptureFromCamera>();
            camera.AddComponent<ScreenshotCamera>()._camera = camera.GetComponent<Camera>();

            var kinect = Root(roots, "KinectController");
            kinect.AddComponent<KinectManager>();
            kinect.AddComponent<FacetrackingManager>();
            kinect.AddComponent<BackgroundRemovalManager>();

            Root(roots, "ModManager").AddComponent<ModManager>();
            Object.DontDestroyOnLoad(Root(roots, "WayFindingManager").AddComponent<WayFindingManager>());
            Root(roots, "VulplexManager").AddComponent<VulplexManager>();
            Object.DontDestroyOnLoad(Root(roots, "UserSizeManager").AddComponent<UserSizeManager>());

            var webBrowser = Root(roots, "WebBrowser");
            var browser = Child(webBrowser, "Browser").AddComponent<Browser>();
            webBrowser.AddComponent<WebBrowserController>().browser = browser;

            var liveView = Root(roots, "LiveView");
            Object.DontDestroyOnLoad(liveView);
            var liveViewCanvas = liveView.AddComponent<Canvas>();
            liveViewCanvas.renderMode = RenderMode.WorldSpace;
            liveViewCanvas.worldCamera = camera.GetComponent<Camera>();
            var liveViewController = liveView.AddComponent<LiveViewController>();
            liveViewController.liveViewCanvas = liveViewCanvas;
            liveViewController.liveViewImage = Child(liveView, "LiveViewImage").AddComponent<RawImage>();

            var magicMirror = BuildMagicMirror(roots, browser.gameObject);
            Root(roots, "ModMain").AddComponent<ModMain>();

            var sidePanel = Canvas(roots, "SidePanel", 10);
            var sideController = sidePanel.AddComponent<SidePanelController>();
            sideController.MainGroup = Child(sidePanel, "MainGroup").transform;
            sideController.TemplateButton = IconToggle(sideController.MainGroup.gameObject, "SideButton");

            var languagePanel = Canvas(roots, "LanguagePanel", 10);
            var languageController = languagePanel.AddComponent<LanguagePanelController>();
            languageController.MainGroup = Child(languagePanel, "MainGroup").transform;
            languageController.TemplateButton = IconToggle(languageController.MainGroup.gameObject, "LanguageButton");

            var versions = Canvas(roots, "Versions", 20);
            Object.DontDestroyOnLoad(versions);
            var versionReader = versions.AddComponent<VersionReader>();
            versionReader.VersionPanel = Child(versions, "VersionPanel");
            versionReader.VersionPanel.AddComponent<CanvasGroup>().alpha = 0f;
            versionReader.AppModName = Label(versionReader.VersionPanel, "AppModName", "");
            versionReader.AppVersion = Label(versionReader.VersionPanel, "AppVersion", "");
            versionReader.AppModVersion = Label(versionReader.VersionPanel, "AppModVersion", "");
            versionReader.CoreBuildVersion = Label(versionReader.VersionPanel, "CoreBuildVersion", "");
            versionReader.CoreModVersion = Label(versionReader.VersionPanel, "CoreModVersion", "");
            versionReader.ReleaseNoteText = Label(versionReader.VersionPanel, "ReleaseNoteText", "");
            VersionPanel<AppVersionProvider>(versions, "AppVersionDisplay", "App");
            VersionPanel<CoreVersionProvider>(versions, "CoreVersionDisplay", "Core");
            versions.AddComponent<VersioningDisplayController>();

            var debug = Canvas(roots, "Debug", 30);
            var debugPanel = Child(debug, "DebugPanel");
            debugPanel.AddComponent<Image>();
            debug.AddComponent<DebugController>().MainPanel = debugPanel.GetComponent<RectTransform>();
            debug.AddComponent<Console>();
            var performance = debug.AddComponent<PerformanceLogger>();
            performance.fpsWatcher = Label(debug, "FPS", "").gameObject;
            performance.memoryWatcher = Label(debug, "Memory", "").gameObject;
            performance.KinectFpsWatcher = Label(debug, "KinectFPS", "").gameObject;
            debug.AddComponent<UiHierarchyControl>();
            var transition = Child(debug, "Transition").AddComponent<RawImage>();
            debug.AddComponent<TransitionController>().MainImage = transition;

            // Roots are activated one by one in list order, while Unity sets no order for Awake
            // between objects of a scene it loads.
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
            return roots;
        }

        /// <summary>
        /// MagicMirrorManager on the main canvas, with its idle panel, the F5 data-loading panel, the
        /// Prev/Next bar and the hidden exit button.
        /// </summary>
        static GameObject BuildMagicMirror(List<GameObject> roots, GameObject browser)
        {
            var root = Canvas(roots, "MagicMirror", 0);
            var manager = root.AddComponent<MagicMirrorManager>();
            manager.WebBrowser = browser.transform.parent.gameObject;

            var idle = Child(root, "IdlePanel");
            idle.AddComponent<CanvasGroup>();
            var idleController = idle.AddComponent<MainIdlePanelController>();
            idleController.TimeText = Label(idle, "TimeText", "");
            idleController.MessageText = Label(idle, "MessageText", "");

            var dataLoading = Child(root, "DataLoadingPanel");
            manager.DataLoading.MainCanvas = dataLoading.AddComponent<CanvasGroup>();
            dataLoading.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 400);
            var dropdown = Child(dataLoading, "JsonDropdown").AddComponent<Dropdown>();
            dropdown.captionText = Label(dropdown.gameObject, "Label", "");
            manager.DataLoading.JsonDropdown = dropdown;
            manager.DataLoading.LoadButton = TextButton(dataLoading, "LoadButton", "Load");
            manager.DataLoading.UnloadButton = TextButton(dataLoading, "UnloadButton", "Unload");
            var autoLoad = Child(dataLoading, "AutoLoadToggle").AddComponent<Toggle>();
            autoLoad.graphic = Child(autoLoad.gameObject, "Checkmark").AddComponent<Image>();
            Label(autoLoad.gameObject, "Label", "AutoLoad");
            manager.DataLoading.AutoToggle = autoLoad;

            var navigation = Child(root, "NavigationPanel");
            manager.Navigation.MainCanvas = navigation.AddComponent<CanvasGroup>();
            manager.Navigation.PrevButton = TextButton(navigation, "PrevButton", "Prev");
            manager.Navigation.NextButton = TextButton(navigation, "NextButton", "Next");

            var exit = TextButton(root, "ExitButton", "Exit");
            exit.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 120);
            manager.exitButton = exit.GetComponent<RectTransform>();
            return root;
        }

        /// <summary>
        /// A version panel (F12 then V shows it): its provider of the texts, the version line, the selected
        /// release's version and notes, and the buttons that step through the releases.
        /// </summary>
        static VersionDisplay VersionPanel<TProvider>(GameObject parent, string name, string title) where TProvider : AbstractVersionProvider
        {
            var go = Child(parent, name);
            go.AddComponent<TProvider>().Title = title;
            var panel = go.AddComponent<VersionDisplay>();
            panel.MainText = Label(go, "MainText", "");
            panel.CurVersionText = Label(go, "CurVersionText", "");
            panel.CurVersionNote = Label(go, "CurVersionNote", "");
            panel.NextButton = TextButton(go, "NextVersionButton", "Next");
            panel.PrevButton = TextButton(go, "PrevVersionButton", "Prev");
            return panel;
        }

        static GameObject Root(List<GameObject> roots, string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        static GameObject Canvas(List<GameObject> roots, string name, int sortingOrder)
        {
            var go = Root(roots, name);
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>().sortingOrder = sortingOrder;
            go.AddComponent<CanvasScaler>();
            go.AddComponent<GraphicRaycaster>();
            return go;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static Text Label(GameObject parent, string name, string text)
        {
            var label = Child(parent, name).AddComponent<Text>();
            label.text = text;
            return label;
        }

        static Button TextButton(GameObject parent, string name, string text)
        {
            var go = Child(parent, name);
            var image = go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            button.targetGraphic = image;
            Label(go, "Text", text);
            return button;
        }

        /// <summary>
        /// A menu toggle, one of its parent's toggle group, whose normal and selected icons are
        /// MediaPlayerGUIs (the side and language panels clone it).
        /// </summary>
        static GameObject IconToggle(GameObject parent, string name)
        {
            var go = Child(parent, name);
            var toggle = go.AddComponent<Toggle>();
            toggle.group = parent.GetComponent<ToggleGroup>() ?? parent.AddComponent<ToggleGroup>();
            toggle.targetGraphic = Child(go, "Icon").AddComponent<MediaPlayerGUI>();
            toggle.graphic = Child(go, "SelectedIcon").AddComponent<MediaPlayerGUI>();
            Label(go, "Label", "");
            return go;
        }
    }
}
