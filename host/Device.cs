// The device's screen and finger, for the console and the tests: the open native popups with their
// buttons, what can be tapped now (active objects with pointer handlers, with the texts shown beside
// them, a slider's value, an input field's text, a toggle's state), the labels on screen (drawn GUI
// labels too), a tap delivered as the EventSystem would (pointer down, up, click) with the touch it is,
// and typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.Platform.WebApi.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Device
    {
        // Points the client's server configuration (both environments) at the given base URL.
        public static void UseServer(string baseUrl)
        {
            WebApiConfig config = WebApiConfig.Instance;
            config.SwitchToDev();
            Point(WebApiConfig.Instance, baseUrl);
            config.SwitchToProd();
            Point(WebApiConfig.Instance, baseUrl);
        }

        static void Point(WebApiConfig config, string baseUrl)
        {
            config.ApiUrl = baseUrl;
            config.IpUrl = baseUrl + "ip";
        }

        // Active objects with an active pointer handler (buttons, toggles, event triggers...), in scene order.
        public static List<GameObject> Tappables()
        {
            return Object.FindObjectsOfType<MonoBehaviour>()
                .Where(c => (c is IPointerClickHandler || c is IPointerDownHandler) && c.isActiveAndEnabled)
                .Select(c => c.gameObject).Distinct().ToList();
        }

        // The tappables by the names the console shows: the object's name, or "parent/name" where
        // several share it, with "#2", "#3"... for any still alike.
        public static List<(string name, GameObject go)> Named()
        {
            List<GameObject> all = Tappables();
            var named = all.Select(g => (name: all.Count(o => o.name == g.name) > 1 && g.transform.parent != null
                ? g.transform.parent.name + "/" + g.name : g.name, go: g)).ToList();
            var seen = new Dictionary<string, int>();
            for (int i = 0; i < named.Count; i++)
            {
                seen[named[i].name] = seen.TryGetValue(named[i].name, out int n) ? n + 1 : 1;
                if (seen[named[i].name] > 1) named[i] = (named[i].name + "#" + seen[named[i].name], named[i].go);
            }
            return named;
        }

        // The tappable object the console shows under this name, or the first of this object name.
        public static GameObject Tappable(string name)
        {
            return Named().FirstOrDefault(n => n.name == name).go ?? Tappables().FirstOrDefault(g => g.name == name);
        }

        // A tappable object of this name, else the first active object of this name.
        public static GameObject Find(string name) => Tappable(name) ?? GameObject.Find(name);

        public static bool Tap(string name) => Tappable(name) is GameObject target && Tap(target);

        public static bool Tap(GameObject target) => Touch(target, null);

        // A finger on the object: the touch begins (mouse button 0 down) with pointer down, is held for a
        // frame (a drag moves it then), lifts with pointer up (and a click if it did not drag), and the
        // touch ends on the next frame.
        static bool Touch(GameObject target, Action drag)
        {
            var data = new PointerEventData(EventSystem.current);
            Input.PressMouseButton(0);
            bool down = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            EngineLoop.Step();
            drag?.Invoke();
            bool up = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            bool click = drag == null && ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            Input.ReleaseMouseButton(0);
            return down || up || click;
        }

        // A typed line: an open native popup's button label presses it (the last opened first); a key
        // name presses the key for a frame; "<input field> = <text>" types into the field; "<slider>
        // <value>" drags the slider to the value; else the line names an object to tap. False if none.
        public static bool Enter(string line)
        {
            if (MNPopup.Open.LastOrDefault(p => p.Buttons.Contains(line)) is MNPopup popup)
                return popup.Press(line);
            if (Enum.TryParse(line, true, out KeyCode key) && key != KeyCode.None)
            {
                Input.PressKey(key);
                return true;
            }
            int eq = line.IndexOf('=');
            if (eq > 0 && Tappable(line.Substring(0, eq).Trim())?.GetComponent<InputField>() is InputField field)
                return Touch(field.gameObject, () => field.text = line.Substring(eq + 1).Trim());
            int space = line.LastIndexOf(' ');
            if (space > 0 && float.TryParse(line.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                && Tappable(line.Substring(0, space).Trim())?.GetComponent<Slider>() is Slider slider)
                return Touch(slider.gameObject, () => { if (slider.IsInteractable()) slider.value = value; });
            return Tap(line);
        }

        // The non-empty texts shown in the object or its active children.
        public static List<string> Texts(GameObject go)
        {
            return go.GetComponentsInChildren<Text>().Select(t => t.text)
                .Concat(go.GetComponentsInChildren<TMP_Text>().Select(t => t.text))
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Replace("\n", " ").Trim()).ToList();
        }

        // One line per tappable object, then the other texts on screen (wallet, titles...).
        public static string Describe()
        {
            var sb = new StringBuilder();
            foreach (MNPopup popup in MNPopup.Open)
            {
                sb.AppendLine("Popup: \"" + popup.Title + "\" \"" + popup.Message + "\"");
                foreach (string button in popup.Buttons) sb.AppendLine("  " + button);
            }
            List<GameObject> tappables = Tappables();
            sb.AppendLine("Tap:");
            foreach (var (name, go) in Named())
            {
                List<string> texts = Texts(go);
                sb.AppendLine("  " + name + (texts.Count > 0 ? "  \"" + string.Join("\" \"", texts) + "\"" : "")
                    + (go.GetComponent<Slider>() is Slider s ? "  [slider " + s.value.ToString(CultureInfo.InvariantCulture) + "]" : "")
                    + (go.GetComponent<InputField>() is InputField f ? "  [text \"" + f.text + "\"]" : "")
                    + (go.GetComponent<Toggle>() is Toggle o ? (o.isOn ? "  [on]" : "  [off]") : ""));
            }
            var labels = Object.FindObjectsOfType<Graphic>()
                .Where(g => (g is Text || g is TMP_Text) && !tappables.Any(t => Within(g.transform, t.transform)))
                .Select(g => (g.name, text: g is Text t ? t.text : ((TMP_Text)g).text))
                .Concat(GUI.Labels.Select(text => (name: "GUI", text)))
                .Where(l => !string.IsNullOrWhiteSpace(l.text)).ToList();
            if (labels.Count > 0)
                sb.AppendLine("Labels: " + string.Join(", ", labels.Select(l => l.name + "=\"" + l.text.Replace("\n", " ").Trim() + "\"")));
            return sb.ToString();
        }

        static bool Within(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.parent)
                if (t == ancestor) return true;
            return false;
        }
    }
}
