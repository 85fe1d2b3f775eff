// Stand-in for the AppsFlyer tracking SDK (v4 static API): every call is recorded in Calls (for tests).
using System.Collections.Generic;

public static class AppsFlyer
{
    public static readonly List<(string Method, object[] Args)> Calls = new List<(string Method, object[] Args)>();

    public static void setAppsFlyerKey(string key) => Calls.Add((nameof(setAppsFlyerKey), new object[] { key }));

    public static void setAppID(string appId) => Calls.Add((nameof(setAppID), new object[] { appId }));

    public static void setCustomerUserID(string id) => Calls.Add((nameof(setCustomerUserID), new object[] { id }));

    public static void setIsDebug(bool isDebug) => Calls.Add((nameof(setIsDebug), new object[] { isDebug }));

    /// <summary>
    /// init only appends its key here, whereas the real SDK starts tracking and reports to
    /// AppsFlyer.
    /// </summary>
    public static void init(string key) => Calls.Add((nameof(init), new object[] { key }));

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) =>
        Calls.Add((nameof(trackRichEvent), new object[] { eventName, eventValues }));
}
