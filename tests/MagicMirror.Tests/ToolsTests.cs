using System;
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
                kiosk.Type("key F9");
                Assert.True(UnityEngine.Object.FindObjectOfType<UiHierarchyControl>().IsShow);

                // F12 slides the debug panel down; its keys toggle a tool and put the panel away.
                kiosk.Type("key F12");
                kiosk.Run(2);
                Assert.Equal(0f, panel.localPosition.y, 1);
                kiosk.Type("key P");
                Assert.True(PerformanceLogger.Instance().fpsWatcher.activeSelf);
                kiosk.Run(2);
                Assert.Equal(hidden, panel.localPosition.y, 1);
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
    }
}
