/*
 * Plays a folder of MP4 clips so managed memory can be compared while switching between them.
 * Start fills marked fields with child components by reflection, lists the clips, opens the first
 * in FramePlayer2 and gives the first clips to MediaPlayers, one each. Update then steps the
 * shared index with Ctrl+arrows, which reopens the player, and logs memory for the current clip
 * while M is held.
 */
using LorbeRel.Video;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using LorbeRel;

public class VideoMemoryTestController: UIAssetModelController
{
#region Components
    [ComponentMappingAttribute]
    public MediaPlayerGUI FramePlayer;

    [ComponentMappingAttribute]
    public RenderHeads.Media.AVProVideo.MediaPlayer FramePlayer2;
#endregion

    private int _currentFrameIndex = -1;

    public int CurrentFrameIndex
    {
        get => _currentFrameIndex;
        set {
            // Wraps by one lap: with 3 frames, -1 becomes 2 and 3 becomes 0. With no frames the
            // index is -1.
            var index = (Frames != null && Frames.Length > 0) ? ((value + Frames.Length) % Frames.Length) : -1;
            if (_currentFrameIndex != index)
            {
                _currentFrameIndex = index;
                FramePath = _currentFrameIndex > -1 ? Frames[_currentFrameIndex] : "";
            }
        }
    }

    public string[] Frames;

    private string FramePath
    {
        set
        {
            if (!string.IsNullOrEmpty(value) && FramePlayer2)
            {
                // Autoplay happens only when the player is active and enabled. An empty path opens
                // nothing.
                var enable = FramePlayer2.isActiveAndEnabled;
                FramePlayer2.OpenVideoFromFile(FileLocation.AbsolutePathOrURL, value, enable);
            }
        }
    }

    public MediaPlayerGUI[] MediaPlayers;
    public Regex regex;

#region LifeCycle
    void Start()
    {
        var fields = GetType().GetFields().Where(field => field.IsDefined(typeof(ComponentMappingAttribute), false)).ToList();
        foreach (var field in fields)
        {
            var attribute = field.GetCustomAttributes(true).FirstOrDefault() as ComponentMappingAttribute;
            // The compiler leaves CallerMemberName unset on a field's attribute: the field's name is the default.
            var child = GetChildByName(attribute.GameObjectName ?? field.Name);
            if (child)
                field.SetValue(this, child.GetComponent(field.FieldType));
        }

        var root = "";
        // Every "Assets" in the data path becomes "Asset". If that folder lacks the media
        // directory, Frames stays unset and the index ends at -1.
        if (Directory.Exists(Path.Combine(Application.dataPath.Replace("Assets", "Asset"), "Media_VideoMemoryTest")))
        {
            root = Path.Combine(Application.dataPath.Replace("Assets", "Asset"), "Media_VideoMemoryTest");
            Frames = Directory.GetFiles(root, "*.mp4");
        }

        CurrentFrameIndex = 0;

        // The greedy capture keeps the text after the last backslash, so logs show only the file
        // name. A path with no backslash is logged whole.
        regex = new Regex(@".*\\(.*)");

        if (MediaPlayers != null)
        {
            for (int i = 0; i < MediaPlayers.Length; i++)
            {
                var player = MediaPlayers[i];
                // Stops at whichever runs out first, the players or the clips.
                if (Frames == null || i >= Frames.Length) { break; }
                player.Display(Frames[i], true);
            }
        }
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                CurrentFrameIndex--;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                CurrentFrameIndex++;
            }
        }

        // GetKey fires on every frame while the key is held, so one press can log many lines.
        if (Input.GetKey(KeyCode.M))
        {
            CaptureMemoryUsage();
        }
    }

    private void CaptureMemoryUsage()
    {
        if (_currentFrameIndex < 0) { return; }
        // Passing false reads managed heap bytes without forcing a collection first.
        Debug.Log($"---------[{Regex.Replace(Frames[_currentFrameIndex], regex.ToString(), @"$1")} Memory Usage]: {GC.GetTotalMemory(false)}---------");
    }

#endregion
}
