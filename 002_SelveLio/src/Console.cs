/*
 * Keeps an in-game copy of every message Unity logs while the component is enabled, and draws it
 * in a draggable IMGUI window. HandleLog is subscribed in OnEnable and appends each message. OnGUI
 * draws the window through ConsoleWindow only while show is true, and F11 flips show in Update.
 * Awake stores the component in a static field that Instance returns, so the last instance to wake
 * is the one returned.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class Console : MonoBehaviour
{

    struct Log
    {
        public string message;
        public string stackTrace;
        public LogType type;
    }

    public bool show = false;

    Vector2 scrollPosition;
    
    public KeyCode toggleKey = KeyCode.BackQuote;
    
    List<Log> logs = new List<Log>();
    bool collapse;
    
    static Console instance;

    public static Console Instance()
    {
        return instance;
    }

    // Visual elements:

    static readonly Dictionary<LogType, Color> logTypeColors = new Dictionary<LogType, Color>()
    {
        { LogType.Assert, Color.white },
        { LogType.Error, Color.red },
        { LogType.Exception, Color.red },
        { LogType.Log, Color.white },
        { LogType.Warning, Color.yellow },
    };

    const int margin = 20;

    Rect windowRect;

    Rect titleBarRect;

    GUIContent clearLabel = new GUIContent("Clear", "Clear the contents of the console.");

    GUIContent collapseLabel = new GUIContent("Collapse", "Hide repeated messages.");
    
    GUIContent autoScrollLabel = new GUIContent("AutoScroll", "Auto scroll messages.");

    private bool autoScroll = true;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F11))
        {
            Toggle();
        }
    }


    public void Toggle()
    {
        show = !show;
    }


    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Lower third of the screen, inset by margin: at 1920x1080 this gives x 20, y 740, width
        // 1880 and height 320.
        windowRect = new Rect(margin, Screen.height / 1.5f + margin, Screen.width - (margin * 2), Screen.height - (Screen.height / 1.5f) - (margin * 2));
        // Only the top 20 pixels act as the drag handle; the large width covers the title bar at
        // any window width.
        titleBarRect = new Rect(0, 0, 10000, 20);
    }

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    private void OnGUI()
    {
        if (!show)
        {
            return;
        }

        windowRect = GUILayout.Window(123456, windowRect, ConsoleWindow, "Console");
    }

    /// <summary>
    /// A window that displays the recorded logs.
    /// </summary>
    /// <param name="windowID">Window ID.</param>
    void ConsoleWindow(int windowID)
    {
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);

        // Iterate through the recorded logs.
        for (int i = 0; i < logs.Count; i++)
        {
            var log = logs[i];

            // Combine identical messages if collapse option is chosen.
            if (collapse && i > 0 && log.message == logs[i - 1].message)
            {
                continue;
            }
        
            GUI.contentColor = logTypeColors[log.type];
            GUILayout.Label(log.message);
        }

        GUILayout.EndScrollView();

        // Resets the colour left over from the last label, so the buttons below are drawn white.
        GUI.contentColor = Color.white;
        
        GUILayout.BeginHorizontal();

        if (GUILayout.Button(clearLabel))
        {
            logs.Clear();
           
            
        }

        collapse = GUILayout.Toggle(collapse, collapseLabel, GUILayout.ExpandWidth(false));
        autoScroll = GUILayout.Toggle(autoScroll, autoScrollLabel, GUILayout.ExpandWidth(false));
                

        GUILayout.EndHorizontal();

        GUI.DragWindow(titleBarRect);
    }

    /// <summary>
    /// Records a log from the log callback.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="stackTrace">Trace of where the message came from.</param>
    /// <param name="type">Type of message (error, exception, warning, assert).</param>
    void HandleLog(string message, string stackTrace, LogType type)
    {
        
        if (autoScroll)
        {
            // A very large y pushes the scroll view to its bottom on the next draw, which shows
            // the newest entry.
            scrollPosition = new Vector2(0, float.MaxValue);
        }
        
        logs.Add(new Log()
        {
            message = message,
            stackTrace = stackTrace,
            type = type,
        });
        
        
        
        // When the list reaches 1001 entries, the oldest 800 are dropped and the newest 201 are
        // kept.
        if (logs.Count > 1000)
        {
            logs = logs.Skip(800).ToList();
        }
        
        
        
    }
}
