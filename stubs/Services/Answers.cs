// Stand-in for Fabric's Answers analytics (Fabric.Answers): custom events are recorded in Logged (for tests).
using System.Collections.Generic;

namespace Fabric.Answers
{
    public static class Answers
    {
        public static readonly List<(string EventName, Dictionary<string, object> Attributes)> Logged =
            new List<(string EventName, Dictionary<string, object> Attributes)>();

        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null) =>
            Logged.Add((eventName, customAttributes));
    }
}
