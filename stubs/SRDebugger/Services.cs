// Stand-in for SRDebugger's bug report and console types (SRDebugger.Services) that the game's
// BugReportService and the service interfaces in src/SRDebugger use.
using System.Collections.Generic;
using UnityEngine;

namespace SRDebugger.Services
{
    public interface IConsoleService
    {
    }

    public class ConsoleEntry
    {
        public LogType LogType;
        public string Message;
        public string StackTrace;
        public int Count = 1;
    }

    public class BugReport
    {
        public string Email;
        public string UserDescription;
        public Dictionary<string, Dictionary<string, object>> SystemInformation = new Dictionary<string, Dictionary<string, object>>();
        public List<ConsoleEntry> ConsoleLog = new List<ConsoleEntry>();
        public byte[] ScreenshotData;
    }
}

namespace SRDebugger
{
    public enum PinAlignment
    {
    }
}

namespace SRDebugger.Internal
{
    // Named by the service interfaces in src/SRDebugger; nothing reads their members.
    public class OptionDefinition
    {
    }

    public class InfoEntry
    {
    }

    public class CircularBuffer<T>
    {
    }
}
