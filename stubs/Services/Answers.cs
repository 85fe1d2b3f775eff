// Stand-in for Fabric's Answers analytics (Fabric.Answers): custom events are dropped.
using System.Collections.Generic;

namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes)
        {
        }
    }
}
