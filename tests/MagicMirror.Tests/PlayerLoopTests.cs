using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicMirror.Tests
{
    // Issue 3: the engine's player loop drives a project MonoBehaviour through Awake, Start, Update and
    // a coroutine: the idle panel binds its texts by child name, shows the clock and types a new message.
    public class PlayerLoopTests : IDisposable
    {
        public PlayerLoopTests() { PlayerLoop.Reset(); }
        public void Dispose() { PlayerLoop.Reset(); }

        static Text AddText(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent.transform, false);
            return go.GetComponent<Text>();
        }

        [Fact]
        public void IdlePanelShowsTheClockAndTypesTheNextMessage()
        {
            var panel = new GameObject("IdlePanel", typeof(RectTransform), typeof(CanvasGroup));
            var clock = AddText(panel, "TimeText");
            var message = AddText(panel, "MessageText");
            message.text = "left over";
            var idle = panel.AddComponent<MainIdlePanelController>();
            Assert.False(idle.Initialized);

            // Start (before the first Update) binds the texts and clears the message; Update shows HH:mm.
            var before = DateTime.Now.ToString("HH:mm");
            PlayerLoop.Frame(0.1f);
            Assert.True(idle.Initialized);
            Assert.Same(clock, idle.TimeText);
            Assert.Equal("", message.text);
            Assert.Contains(clock.text, new[] { before, DateTime.Now.ToString("HH:mm") });

            // The typing coroutine shows a growing prefix over 0.8 s of frames.
            const string next = "Next Schedule : 10:00";
            idle.DisplayMessage = next;
            Assert.True(message.text.Length > 0 && message.text.Length < next.Length && next.StartsWith(message.text));
            Assert.True(PlayerLoop.Until(() => message.text == next, 12, 0.1f));

            // A new message first erases the old one from the front, then types itself.
            idle.DisplayMessage = "No Schedule";
            Assert.True(message.text.Length < next.Length && next.EndsWith(message.text));
            Assert.True(PlayerLoop.Until(() => message.text == "No Schedule", 20, 0.1f));
        }
    }
}
