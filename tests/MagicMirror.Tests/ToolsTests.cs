using System;
using System.IO;
using System.Linq;
using KinectLibs;
using LorbeRel;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 21: the debug tools of the started kiosk, reached by their keys.
    public class ToolsTests : IDisposable
    {
        public void Dispose()
        {
            // MagicMirrorManager.Awake started LoggerTool for the whole process.
            typeof(LoggerManager).GetField("_main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            NLog.LogManager.Configuration = null;
        }

        [Fact]
        public void DebugKeysOpenConsoleDebugPanelHierarchyAndSnapshot()
        {
            using (var kiosk = new StartedKiosk().Start())
            {
                var debug = UnityEngine.Object.FindObjectOfType<DebugController>();
                var panel = debug.MainPanel;
                var hidden = panel.localPosition.y;
                kiosk.Type("key F11");
                Assert.True(Console.Instance().show);
                Debug.Log("Console line");
                kiosk.Run(0.1f);
                Assert.Matches(@"GUI Window: Console\n(GUI Label: .*\n)*GUI Label: Console line\n", kiosk.Type("texts"));
                kiosk.Type("key F9");
                Assert.True(UnityEngine.Object.FindObjectOfType<UiHierarchyControl>().IsShow);
                Assert.Contains("GUI Box: currentSelectedGameObject: NULL", kiosk.Type("texts"));

                // F12 slides the debug panel down; its keys toggle a tool and put the panel away.
                kiosk.Type("key F12");
                kiosk.Run(2);
                Assert.Equal(0f, panel.localPosition.y, 1);
                // With a recorded Kinect frame, a body frame comes each Update: in frames of 0.1 s, both rates are 10.
                var frame = Path.GetTempFileName();
                KinectFrames.Frame().Save(frame);
                KinectManager.Instance.frameFile = frame;
                kiosk.Type("key P");
                Assert.True(PerformanceLogger.Instance().fpsWatcher.activeSelf);
                kiosk.Run(3);
                Assert.Equal(hidden, panel.localPosition.y, 1);
                var texts = kiosk.Type("texts");
                File.Delete(frame);
                Assert.Matches(@"Debug/FPS: FPS: (9|10)\.\d \(\d+\.\d ms\), average \d+\.\d\n", texts);
                Assert.Matches(@"Debug/Memory: Memory: [1-9][\d,]* KB\n", texts);
                Assert.Matches(@"Debug/KinectFPS: Kinect FPS: (9|10)\.\d \(min ", texts);
                kiosk.Type("key F12");
                kiosk.Type("key C");
                Assert.False(Console.Instance().show);
                kiosk.Type("key F12");
                kiosk.Type("key D");
                Assert.True(VirtualDressingDebugUI.Instance().show);

                var snapshot = UnityEngine.Object.FindObjectOfType<TransitionController>().MainImage;
                kiosk.Type("key L");
                Assert.Equal(Screen.width, snapshot.texture.width);
                Assert.Equal(Screen.height, snapshot.texture.height);
            }
        }

        // The console's object tracker shows an object's members with their values (a string's
        // indexer is not one of them).
        [Fact]
        public void ObjectTrackerShowsTheMembersOfAnObject()
        {
            var tracker = new ConsoleObjectTracker();
            tracker.AddObject("Mirror");
            var members = tracker.GetMembers(tracker.GetMembers()[0].Object);
            Assert.Equal(new[] { "Length: 6", "Empty: " }, members.Select(m => m.Name + ": " + m.Value));
        }
    }
}
