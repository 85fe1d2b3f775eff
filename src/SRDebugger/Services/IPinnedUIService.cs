/*
 * Pins and unpins option definitions, tracks whether the profiler is pinned, and raises an event
 * with the option and a pin flag.
 */
namespace SRDebugger.Services
{
    using System;
    using Internal;

    public interface IPinnedUIService
    {
        bool IsProfilerPinned { get; set; }

        void Pin(OptionDefinition option, int order = -1);

        void Unpin(OptionDefinition option);

        void UnpinAll();

        bool HasPinned(OptionDefinition option);

        event Action<OptionDefinition, bool> OptionPinStateChanged;
    }
}
