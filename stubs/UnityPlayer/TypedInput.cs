// Typed lines stand in for the kiosk's keyboard and touch screen (nothing is drawn, so one line prints what
// the screen shows). Lines may come from any thread (Enqueue); they are carried out at the start of the
// next frame's Update, and the input they simulate is seen from the frame after. Commands:
//   key F5                          presses a key for one frame
//   key LeftShift+LeftAlt+RightArrow holds the first keys while the last one is pressed and let go
//   click LoadButton[#n]            clicks the n-th (default first, in hierarchy order) reachable button or
//                                   toggle of that name
//   choose JsonDropdown Device2.json chooses a dropdown option by its text or its index
//   texts                           prints the visible UI texts (and the page the browser shows)
//   page ReadEvent RouteCount       the browser's page answers the next call of its function (a tap on
//                                   the way-finding map: ReadEvent InsertIntoSQLite:shop|Cafe); from then
//                                   on the page's other calls are printed, e.g. initializeMap(...)
//   quit                            Application.Quit
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityPlayer
{
    public class TypedInput : MonoBehaviour
    {
        static readonly Queue<string> s_Lines = new Queue<string>();
        readonly List<KeyValuePair<int, KeyCode>> _releases = new List<KeyValuePair<int, KeyCode>>();
        string _pageFunction;
        ZenFulcrum.EmbeddedBrowser.JSONNode[] _pageCallSeen;

        /// <summary>Where command output goes (stdout in the player).</summary>
        public static Action<string> Output = text => System.Console.WriteLine(text);

        public static void Enqueue(string line)
        {
            lock (s_Lines) s_Lines.Enqueue(line);
        }

        void Update()
        {
            foreach (var release in _releases.Where(r => r.Key <= Time.frameCount).ToList())
            {
                Input.SimulateKeyHeld(release.Value, false);
                _releases.Remove(release);
            }
            while (true)
            {
                string line;
                lock (s_Lines)
                {
                    if (s_Lines.Count == 0) break;
                    line = s_Lines.Dequeue();
                }
                var output = Execute(line);
                if (!string.IsNullOrEmpty(output)) Output(output);
            }
            if (_pageFunction != null) PrintPageCalls();
        }

        void OnDestroy()
        {
            lock (s_Lines) s_Lines.Clear();
        }

        /// <summary>Carries out one command; returns what it prints.</summary>
        public string Execute(string line)
        {
            var parts = (line ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "key": return Key(argument);
                case "click": return Click(argument);
                case "choose": return Choose(argument);
                case "texts": return Texts();
                case "page": return Page(argument);
                case "quit": Application.Quit(); return null;
                default: return "commands: key K[+K...], click NAME[#n], choose DROPDOWN OPTION, texts, page FUNCTION ANSWER, quit";
            }
        }

        string Key(string chord)
        {
            var keys = new List<KeyCode>();
            foreach (var name in chord.Split('+'))
            {
                KeyCode key;
                if (!Enum.TryParse(name.Trim(), true, out key)) return "no key " + name;
                keys.Add(key);
            }
            if (keys.Count == 0) return "key: which key?";
            // The held keys are let go two frames on, after the last key's release frame.
            foreach (var held in keys.Take(keys.Count - 1))
            {
                Input.SimulateKeyHeld(held, true);
                _releases.Add(new KeyValuePair<int, KeyCode>(Time.frameCount + 2, held));
            }
            Input.SimulateKeyDown(keys[keys.Count - 1]);
            return null;
        }

        string Click(string target)
        {
            var name = target;
            int index = 1;
            var hash = target.LastIndexOf('#');
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out index)) name = target.Substring(0, hash);
            var found = Reachable<Selectable>(name).Where(s => s is Button || s is Toggle).ElementAtOrDefault(index - 1);
            if (found == null) return "nothing to click named " + target;
            ExecuteEvents.Execute(found.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            return null;
        }

        string Choose(string argument)
        {
            var parts = argument.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return "choose DROPDOWN OPTION";
            var dropdown = Reachable<Dropdown>(parts[0]).FirstOrDefault();
            if (dropdown == null) return "no dropdown named " + parts[0];
            int value = dropdown.options.FindIndex(o => o.text == parts[1].Trim());
            if (value < 0 && !int.TryParse(parts[1], out value)) return "no option " + parts[1];
            if (!dropdown.IsInteractable()) return null;
            dropdown.value = value;
            return null;
        }

        string Page(string argument)
        {
            var parts = argument.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return "page FUNCTION ANSWER";
            var browser = WebBrowserController.Instance.browser;
            browser.QueueAnswer(parts[0], parts[1].Trim());
            _pageFunction = parts[0];
            _pageCallSeen = browser.PageCalls.Select(c => c.Value).LastOrDefault();
            return null;
        }

        /// <summary>Prints the calls the page got since the last frame, but those of the answered function.</summary>
        void PrintPageCalls()
        {
            var calls = WebBrowserController.Instance.browser.PageCalls;
            var seen = calls.FindLastIndex(c => c.Value == _pageCallSeen);
            foreach (var call in calls.Skip(seen + 1).Where(c => c.Key != _pageFunction))
                Output("page got " + call.Key + "(" + string.Join(", ", call.Value.Select(a => "'" + a + "'")) + ")");
            if (calls.Count > 0) _pageCallSeen = calls[calls.Count - 1].Value;
        }

        /// <summary>The visible texts, each with its object's path, what OnGUI drew, then the browser's page if shown.</summary>
        public static string Texts()
        {
            var text = new StringBuilder();
            foreach (var label in FindObjectsOfType<Text>())
            {
                if (!label.isActiveAndEnabled || string.IsNullOrEmpty(label.text) || Alpha(label.transform) < VisibleAlpha) continue;
                text.AppendLine(Path(label.transform) + ": " + label.text);
            }
            foreach (var drawn in PlayerLoop.DrawnGUI) text.AppendLine("GUI " + drawn);
            var controller = WebBrowserController.Instance;
            if (controller && controller.browser && controller.browser.gameObject.activeInHierarchy && !string.IsNullOrEmpty(controller.browser.Url))
            {
                text.AppendLine("Browser: " + controller.browser.Url + " (" + (controller.browser.IsLoaded ? "HTTP " + controller.browser.StatusCode : "loading") + ")");
            }
            return text.Length == 0 ? "(no text shown)" : text.ToString().TrimEnd();
        }

        /// <summary>Below this opacity (of its CanvasGroups together) a text counts as not shown.</summary>
        const float VisibleAlpha = 0.01f;

        /// <summary>
        /// Objects of that name a touch can reach: active, and under no CanvasGroup that lets
        /// touches through.
        /// </summary>
        static IEnumerable<T> Reachable<T>(string name) where T : Component
        {
            return FindObjectsOfType<T>().Where(c => c.gameObject.name == name && c.gameObject.activeInHierarchy
                && BlocksRaycasts(c.transform)).OrderBy(c => Order(c.transform), StringComparer.Ordinal);
        }

        /// <summary>Sorts objects in hierarchy order: the root's name, then the sibling positions.</summary>
        static string Order(Transform transform)
        {
            if (transform.parent == null) return transform.name;
            int index = 0;
            foreach (Transform sibling in transform.parent)
            {
                if (sibling == transform) break;
                index++;
            }
            return Order(transform.parent) + "/" + index.ToString("D6");
        }

        static float Alpha(Transform transform)
        {
            float alpha = 1f;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    alpha *= group.alpha;
                    if (group.ignoreParentGroups) return alpha;
                }
            }
            return alpha;
        }

        static bool BlocksRaycasts(Transform transform)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts) return false;
                    if (group.enabled && group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        static string Path(Transform transform)
        {
            return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
        }
    }
}
