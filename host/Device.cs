// The device's screen and finger, for the console and the tests: what can be tapped now (active objects
// with pointer handlers, with the texts shown beside them), the labels on screen, and a tap delivered
// as the EventSystem would (pointer down, up, click).
using System;
using System.Collections.Generic;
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

        public static bool Tap(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current);
            bool down = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            bool up = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
            bool click = ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            return down || up || click;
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
            List<GameObject> tappables = Tappables();
            sb.AppendLine("Tap:");
            foreach (var (name, go) in Named())
            {
                List<string> texts = Texts(go);
                sb.AppendLine("  " + name + (texts.Count > 0 ? "  \"" + string.Join("\" \"", texts) + "\"" : ""));
            }
            var labels = Object.FindObjectsOfType<Graphic>()
                .Where(g => (g is Text || g is TMP_Text) && !tappables.Any(t => Within(g.transform, t.transform)))
                .Select(g => (g.name, text: g is Text t ? t.text : ((TMP_Text)g).text))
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
