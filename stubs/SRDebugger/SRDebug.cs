// Stand-in for SRDebugger's entry point (SRDebug) and its panel, in the plainest form of what the panel gives
// the player, built of ordinary UI widgets: Init (debug mode only) shows the button "SRDebuggerTrigger", which opens
// and closes the panel. The panel holds each SROptions property as a Toggle (bool) or a Slider (number) named by
// the property, reading and writing SROptions.Current, and the bug report sheet: the input fields "BugReportEmail"
// and "BugReportDescription", the button "SendBugReport", which hands a BugReport (with the system information,
// the console log collected since Init and a screenshot, blank as nothing is drawn) to the registered
// IBugReportService, and the label "BugReportStatus" showing what the service hands back.
using System;
using System.Collections.Generic;
using System.Reflection;
using SRDebugger.Services;
using SRF.Service;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class SRDebug
{
    public static void Init()
    {
        if (Object.FindObjectOfType<SRDebuggerPanel>() == null)
            new GameObject("SRDebugger", typeof(SRDebuggerPanel));
    }
}

public class SRDebuggerPanel : MonoBehaviour
{
    readonly List<ConsoleEntry> consoleLog = new List<ConsoleEntry>();
    readonly List<Action> refreshes = new List<Action>();
    InputField email, description;
    Text status;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Application.logMessageReceived += Collect;
        SROptions.Current.PropertyChanged += Refresh;
        GameObject panel = Widget<RectTransform>("SRDebuggerPanel", transform).gameObject;
        Widget<Button>("SRDebuggerTrigger", transform).onClick.AddListener(() => panel.SetActive(!panel.activeSelf));

        foreach (PropertyInfo p in typeof(SROptions).GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            PropertyInfo option = p;
            if (option.PropertyType == typeof(bool))
            {
                var toggle = Widget<Toggle>(option.Name, panel.transform);
                toggle.onValueChanged.AddListener(v => option.SetValue(SROptions.Current, v));
                refreshes.Add(() => toggle.isOn = (bool)option.GetValue(SROptions.Current));
            }
            else
            {
                // No range is declared on the options, so the slider spans the number type, as SRDebugger's does.
                var slider = Widget<Slider>(option.Name, panel.transform);
                slider.minValue = Convert.ToSingle(option.PropertyType.GetField("MinValue").GetValue(null));
                slider.maxValue = Convert.ToSingle(option.PropertyType.GetField("MaxValue").GetValue(null));
                slider.onValueChanged.AddListener(v => option.SetValue(SROptions.Current, Convert.ChangeType(v, option.PropertyType)));
                refreshes.Add(() => slider.value = Convert.ToSingle(option.GetValue(SROptions.Current)));
            }
        }
        Refresh(null, null);

        email = Widget<InputField>("BugReportEmail", panel.transform);
        description = Widget<InputField>("BugReportDescription", panel.transform);
        Widget<Button>("SendBugReport", panel.transform).onClick.AddListener(Send);
        status = Widget<Text>("BugReportStatus", panel.transform);
        panel.SetActive(false);
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= Collect;
        SROptions.Current.PropertyChanged -= Refresh;
    }

    static T Widget<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    void Collect(string message, string stackTrace, LogType type)
    {
        consoleLog.Add(new ConsoleEntry { LogType = type, Message = message, StackTrace = stackTrace });
    }

    void Refresh(object sender, string propertyName)
    {
        refreshes.ForEach(r => r());
    }

    void Send()
    {
        var report = new BugReport
        {
            Email = email.text,
            UserDescription = description.text,
            ConsoleLog = new List<ConsoleEntry>(consoleLog),
            ScreenshotData = new Texture2D(Screen.width, Screen.height).EncodeToPNG(),
        };
        report.SystemInformation["System"] = new Dictionary<string, object>
            { { "Operating System", SystemInfo.operatingSystem }, { "Device Model", SystemInfo.deviceModel } };
        report.SystemInformation["Unity"] = new Dictionary<string, object>
            { { "Version", Application.unityVersion }, { "Platform", Application.platform } };
        report.SystemInformation["App"] = new Dictionary<string, object>
            { { "Identifier", Application.identifier }, { "Version", Application.version } };
        report.SystemInformation["Display"] = new Dictionary<string, object>
            { { "Resolution", Screen.width + "x" + Screen.height }, { "DPI", Screen.dpi } };
        status.text = "Sending bug report...";
        SRServiceManager.GetService<IBugReportService>().SendBugReport(report,
            (ok, error) => status.text = ok ? "Bug report sent" : "Error sending bug report: " + error);
    }
}
